/*
 * STRING is 0 and NUMBER is 1, leaving SIZE at 2, the entry count.
 */
namespace DalsaTor
{
    public enum RECORD_SYS_SOST
    {
        STRING,
        NUMBER,
        SIZE
    }
}
