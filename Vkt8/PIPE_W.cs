/*
 * Names nineteen pipe fields, numbered 0 to 18 without gaps, so SIZE at 19 equals their count.
 */
namespace Vkt8
{
    public enum PIPE_W
    {
        DATE_TIME = 0,
        WI_NUM = 1,

        T_VALUE = 2,
        T_NS_MIN = 3,
        T_NS_MAX = 4,

        P_VALUE = 5,
        P_NS_MIN = 6,
        P_NS_MAX = 7,

        V_VALUE = 8,
        M_VALUE = 9,

        V_NS_MIN = 10,
        V_NS_MAX = 11,

        V_NS_OTS = 12,
        V_NS_SOST = 13,
        V_NS_SOST1 = 14,
        V_NS_APP = 15,

        V_ITOG = 16,
        M_ITOG = 17,

        F_VALUE = 18,

        /// <summary>
        /// When adding a field, renumber SIZE so it stays one above the highest value.
        /// </summary>
        SIZE = 19
    };
}
