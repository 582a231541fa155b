/*
 * Names ten warm-input values, numbered 0 to 9 in three groups.
 */
namespace Vkt8
{
    public enum WARM_INPUT_W
    {
        // отработано
        dT_VALUE = 0,
        dM_VALUE = 1,
        Q_VALUE = 2,
        tNonCalcTime_VALUE = 3,
        // нс
        dTNs = 4,
        dMNs = 5,
        QNs = 6,

        //текущий итог
        dM_ITOG = 7,
        Q_ITOG = 8,
        tNonCalcTime_ITOG = 9,

        /// <summary>
        /// SIZE stays one past the last member.
        /// </summary>
        SIZE = 10
    };
}
