/*
 * Lists one entry, TEXT at 0, so SIZE takes the value 1, the entry count.
 */
namespace DalsaTor
{
    public enum ADMIN_RECORD
    {
        TEXT,
        SIZE
    }
}
