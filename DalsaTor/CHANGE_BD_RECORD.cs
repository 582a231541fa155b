/*
 * Holds one entry, TEXT at 0, so SIZE implicitly becomes 1, the entry count.
 */
namespace DalsaTor
{
    public enum CHANGE_BD_RECORD
    {
        TEXT,
        SIZE
    }  
}
