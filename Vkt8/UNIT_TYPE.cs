/*
 * Lists five unit kinds, implicitly numbered 0 to 4, so UNIT_SIZE becomes 5.
 */
namespace Vkt8
{
    public enum UNIT_TYPE
    {
        UNIT_WARM_INPUT = 0,
        UNIT_WARM_PIPE,
        UNIT_GAS_PIPE,

        UNIT_EXT_PARAM_WARM,
        UNIT_EXT_PARAM_GAS,

        UNIT_SIZE
    };
}
