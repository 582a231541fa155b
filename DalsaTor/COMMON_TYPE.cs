/*
 * Three entries take 0 to 2 in order, so SIZE follows at 3, their count.
 */
namespace DalsaTor
{
    public enum COMMON_TYPE
    {
        CAUSE_OF_AVAR,
        BLOCKED_Z_NO,
        CURRENT_OPER,
        SIZE
    }
}
