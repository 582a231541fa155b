/*
 * Static routines step, compare and convert calendar timestamps held in a six-byte TChrono record,
 * reached through raw pointers: byte 0 is the day, 1 the month, 2 the year counted from 2000, 3
 * the hour, 4 the minute and 5 the second. The Browse methods change a record in place. They use
 * private increment and decrement helpers that return 1 on wraparound, so the next larger field is
 * then adjusted. DaysInDate and ChronoDif turn records into day counts and hour differences. Both
 * rely on DaysInMonth's rule that every year divisible by four is a leap year. Converters map
 * TChrono to and from HourDate, a packed HourDateReset word and DateTime.
 */
using System;
using System.Runtime.InteropServices;


namespace Vkt8
{
#pragma warning disable 0162

#pragma warning disable 219

    public partial class CCmpChronology : IDisposable
    {
        /// <summary>
        /// The values match the Direct argument of the Browse methods: 0 steps back and 1 steps
        /// forward.
        /// </summary>
        public enum TIME_DIRECTION
        {
            /// <summary>
            /// BrowseDec treats 2 like any value other than 1, as a step back; BrowseHour,
            /// BrowseDay, BrowseMonth and BrowseMin do nothing for it.
            /// </summary>
            TIME_SIZE = 2,
            TIME_FORWARD = 1,
            TIME_BACK = 0
        }

        /// <summary>
        /// Returns the first record minus the second, in hours. For example, day 2 10:30:00 minus
        /// day 1 09:00:00 of the same month gives 1*24 + 1 + 30/60 = 25.5; the result is negative
        /// when the first record is earlier.
        /// </summary>
        public unsafe static float ChronoDif(TChrono* ptrChrono1, TChrono* ptrChrono2)
        {
            float result = 0;
            sbyte hourDif;
            sbyte left = 0;
            sbyte right = 0;
            var num = DaysInDate(ptrChrono1) - DaysInDate(ptrChrono2);
            // The bytes are cast to sbyte before subtracting, so a later second record gives a
            // negative difference; fields of 0 to 59 fit the range.
            hourDif = (sbyte)((sbyte)((byte*)ptrChrono1)[3] - (sbyte)((byte*)ptrChrono2)[3]);
            left = (sbyte)((sbyte)((byte*)ptrChrono1)[4] - (sbyte)((byte*)ptrChrono2)[4]);
            right = (sbyte)((sbyte)((byte*)ptrChrono1)[5] - (sbyte)((byte*)ptrChrono2)[5]);
            result = (float)(num * 24d + hourDif + (left + right / 60d) / 60d);
            return result;
        }
        /// <summary>
        /// Counts days from day 1 of month 1 of year 0. Year 5, month 3, day 10 gives 1461 + 366 +
        /// 31 + 28 + 9 = 1895.
        /// </summary>
        public unsafe static int DaysInDate(TChrono* pDat)
        {
            int num = 0;
            int days = 0;
            int j = 0;
            int num2 = 0;
            int num3 = 0;
            int result;
            num = ((byte*)pDat)[2] / 4;
            num3 = ((byte*)pDat)[2] % 4;
            // 1461 is 4*365 + 1, the days in one four-year cycle with a single leap year.
            days = num * 1461;
            while (j < num3)
            {
                // The leftover years begin at a multiple of four, so only the first of them is a
                // leap year, which agrees with DaysInMonth.
                if (j % 4 == 0)
                {
                    num2 = 366;
                }
                else
                {
                    num2 = 365;
                }
                days += num2;
                j++;
            }
            j = 0;
            while (j < ((byte*)pDat)[1] - 1)
            {
                days += DaysInMonth((byte)(j + 1), (ushort)(((byte*)pDat)[2]));
                j += 1;
            }
            // The day is counted as day minus 1, so day 1 of year 0 yields 0.
            result = days + (*(byte*)pDat - 1);
            return result;
        }
        /// <summary>
        /// The hour wraps between 0 and 23, and the date moves only when HourInr or HourDcr reports
        /// that wrap. For example, 23:xx forward becomes 00:xx of the next day.
        /// </summary>
        public unsafe static void BrowseHour(byte Direct, TChrono* pDat)
        {
            switch (Direct)
            {
                case 0:
                    if (CCmpChronology.HourDcr(pDat) != 0)
                    {
                        CCmpChronology.DateDcr(pDat);
                        return;
                    }
                    break;
                case 1:
                    if (CCmpChronology.HourInr(pDat) != 0)
                    {
                        CCmpChronology.DateInr(pDat);
                    }
                    break;
                default:
                    return;
            }
        }
        public unsafe static void BrowseDay(byte Direct, TChrono* pDat)
        {
            switch (Direct)
            {
                case 0:
                    CCmpChronology.DateDcr(pDat);
                    return;
                case 1:
                    CCmpChronology.DateInr(pDat);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Moves between three report days of a month, given in pOtchDays, which the search expects
        /// in ascending order. With {10,20,31} in February of year 1: forward from 15 gives 20,
        /// forward from 20 gives 31 clamped to 28, and forward from 28 gives the 10th of March.
        /// </summary>
        public unsafe static void BrowseDec(byte Direct, TChrono* Dat, byte* pOtchDays)
        {
            byte b = 0;
            byte b2 = 0;
            if (Direct == 1)
            {
                b = 0;
                while (b < 3)
                {
                    // The first report day strictly later than the current day is the target; only
                    // the last one can exceed the month, so only it is clamped.
                    if (*(byte*)Dat < pOtchDays[b])
                    {
                        byte b3 = pOtchDays[b];
                        *(byte*)Dat = b3;
                        if (b == 2)
                        {
                            byte b4 = CCmpChronology.DaysInMonth(((byte*)Dat)[1], ((byte*)Dat)[2]);
                            if (*(byte*)Dat > b4)
                            {
                                *(byte*)Dat = b4;
                            }
                        }
                        return;
                    }
                    b += 1;
                }
                // No later report day exists in this month, so the record moves to the first
                // report day of the next month.
                CCmpChronology.BrowseMonth(1, Dat);
                *(byte*)Dat = *pOtchDays;
                return;
            }
            // Backward: the first report day at or after the current day is found, and the day
            // moves to the one before it. Index 0 means going back to the previous month's last
            // report day, clamped to that month's length. If the day is past all three, it becomes
            // the third. With {10,20,31}, going back from 25 gives 20.
            b = 0;
            while (b < 3)
            {
                if (*(byte*)Dat <= pOtchDays[b])
                {
                    if (b == 0)
                    {
                        CCmpChronology.BrowseMonth(0, Dat);
                        b2 = CCmpChronology.DaysInMonth(((byte*)Dat)[1], ((byte*)Dat)[2]);
                        *(byte*)Dat = pOtchDays[2];
                        if (*(byte*)Dat > b2)
                        {
                            *(byte*)Dat = b2;
                            return;
                        }
                    }
                    else
                    {
                        *(byte*)Dat = pOtchDays[b - 1];
                    }
                    return;
                }
                b += 1;
            }
            *(byte*)Dat = pOtchDays[2];
        }
        /// <summary>
        /// Only the month and year change; the day is left as it is, so 31 can remain in a 30-day
        /// month unless BrowseMonthControlDay is used.
        /// </summary>
        public unsafe static void BrowseMonth(byte Direct, TChrono* pDat)
        {
            switch (Direct)
            {
                case 0:
                    if (((byte*)pDat)[1] > 1)
                    {
                        ((byte*)pDat)[1] -= 1;
                        return;
                    }
                    ((byte*)pDat)[1] = 12;
                    ((byte*)pDat)[2] = (byte)(((byte*)pDat)[2] - 1);
                    return;
                case 1:
                    if (((byte*)pDat)[1] < 12)
                    {
                        ((byte*)pDat)[1] += 1;
                        return;
                    }
                    ((byte*)pDat)[1] = 1;
                    ((byte*)pDat)[2] = (byte)(((byte*)pDat)[2] + 1);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// After the month step, the day is clamped to the new month's length. For example, 31
        /// January forward becomes 28 or 29 February.
        /// </summary>
        public unsafe static void BrowseMonthControlDay(byte Direct, TChrono* pDat)
        {
            CCmpChronology.BrowseMonth(Direct, pDat);
            byte b = CCmpChronology.DaysInMonth(((byte*)pDat)[1], ((byte*)pDat)[2]);
            if (*(byte*)pDat > b)
                *(byte*)pDat = b;
            return;
        }

        /// <summary>
        /// Returns the smaller of report_day and the month's length; report_day 30 in February of
        /// year 2 gives 28.
        /// </summary>
        public static byte GetReportDayForDate(byte Mon, ushort Year, byte report_day)
        {
            var b = DaysInMonth(Mon, Year);
            byte result;
            if (b < report_day)
            {
                result = b;
            }
            else
            {
                result = report_day;
            }
            return result;
        }

        /// <summary>
        /// Year is the offset from 2000; as in DaysInDate, every fourth year from 0 is a leap year.
        /// </summary>
        public static byte DaysInMonth(byte Mon, ushort Year)
        {
            // Year 4 gives 29 and year 3 gives 28.
            if (Mon == 2)
            {
                return (byte)(Year % 4 == 0 ? 29 : 28);
            }
            return (byte)(Mon == 4 || Mon == 6 || Mon == 9 || Mon == 11 ? 30 : 31);
        }

        /// <summary>
        /// The &amp;&amp; short-circuit makes the hour change only when the minute wrapped, and the
        /// date change only when the hour wrapped too. For example, 23:59 forward becomes 00:00 of
        /// the next day.
        /// </summary>
        public unsafe static void BrowseMin(byte Direct, TChrono* pDat)
        {
            switch (Direct)
            {
                case 0:
                    if (CCmpChronology.MinDcr(pDat) != 0 && CCmpChronology.HourDcr(pDat) != 0)
                        CCmpChronology.DateDcr(pDat);
                    break;
                case 1:
                    if (CCmpChronology.MinInr(pDat) != 0 && CCmpChronology.HourInr(pDat) != 0)
                        CCmpChronology.DateInr(pDat);
                    break;
            }
            return;
        }
        /// <summary>
        /// Repeats single-minute steps Cnt times, so the cost grows with Cnt; a Cnt of 0 leaves the
        /// record unchanged.
        /// </summary>
        public unsafe static void BrowseMinCnt(byte Direct, TChrono* pDat, uint Cnt)
        {
            uint num = 0;
            for (;;)
            {
                if (num >= Cnt)
                {
                    break;
                }
                CCmpChronology.BrowseMin(Direct, pDat);
                num += 1;
            }
        }
        /// <summary>
        /// The destination is zeroed first, then the six fields are copied one by one, each
        /// reinterpreted from sbyte to byte.
        /// </summary>
        public unsafe static void HourDateToTChrono(HourDate* pSrc, TChrono* pDest)
        {
            Module1.memset((void*)pDest, 0, 6u);
            ((byte*)pDest)[2] = (byte)((sbyte*)pSrc)[2];
            ((byte*)pDest)[1] = (byte)((sbyte*)pSrc)[1];
            *(byte*)pDest = (byte)(*(sbyte*)pSrc);
            ((byte*)pDest)[3] = (byte)((sbyte*)pSrc)[3];
            ((byte*)pDest)[4] = (byte)((sbyte*)pSrc)[4];
            ((byte*)pDest)[5] = (byte)((sbyte*)pSrc)[5];
        }
        /// <summary>
        /// All eight bytes of the HourDate are zeroed, so its last two bytes stay 0 after the six
        /// fields are copied.
        /// </summary>
        public unsafe static void TChronoToHourDate(TChrono* pSrc, HourDate* pDest)
        {
            Module1.memset((void*)pDest, 0, 8u);
            ((sbyte*)pDest)[2] = (sbyte)((byte*)pSrc)[2];
            ((sbyte*)pDest)[1] = (sbyte)((byte*)pSrc)[1];
            *(sbyte*)pDest = (sbyte)(*(byte*)pSrc);
            ((sbyte*)pDest)[3] = (sbyte)((byte*)pSrc)[3];
            ((sbyte*)pDest)[4] = (sbyte)((byte*)pSrc)[4];
            ((sbyte*)pDest)[5] = (sbyte)((byte*)pSrc)[5];
        }
        /// <summary>
        /// Unpacks a 32-bit word: bits 0-4 hold the day, 5-8 the month, 9-13 the year, 14-18 the
        /// hour and 19-24 the minute. Seconds stay 0 from the memset. For example, 623 = 512 + 3*32
        /// + 15 unpacks to year 1, month 3, day 15.
        /// </summary>
        public unsafe static void HourDateResetToTChrono(HourDateReset* pSrc, TChrono* pDest)
        {
            Module1.memset((void*)pDest, 0, 6u);
            ((sbyte*)pDest)[2] = (sbyte)(*(uint*)pSrc >> 9 & 31);
            ((sbyte*)pDest)[1] = (sbyte)(*(uint*)pSrc >> 5 & 15);
            *(sbyte*)pDest = (sbyte)(*(uint*)pSrc & 31);
            ((sbyte*)pDest)[3] = (sbyte)(*(uint*)pSrc >> 14 & 31);
            ((sbyte*)pDest)[4] = (sbyte)(*(uint*)pSrc >> 19 & 63);
        }
        /// <summary>
        /// Truncates the record to the start of its hour.
        /// </summary>
        public unsafe static void ResetMinAndSecTChrono(TChrono* pStruct)
        {
            ((sbyte*)pStruct)[4] = 0;
            ((sbyte*)pStruct)[5] = 0;
        }
        public unsafe static DateTime TChronoToDateTime(TChrono* pSrc)
        {
            
            DateTime result = default(DateTime);
            // An all-zero record maps to a DateTime of zero ticks. Any other record is built with
            // the year plus 2000, and the DateTime constructor throws ArgumentOutOfRangeException
            // when a field is out of range, such as month 0.
            if (((byte*)pSrc)[2] == 0 && ((byte*)pSrc)[1] == 0 && *(byte*)pSrc == 0 && ((byte*)pSrc)[3] == 0 && ((byte*)pSrc)[4] == 0 && ((byte*)pSrc)[5] == 0)
            {
                DateTime dateTime = new DateTime(0L);
                result = dateTime;
            }
            else
            {
                DateTime dateTime2 = new DateTime((int)(((byte*)pSrc)[2]) + 2000, (int)(((byte*)pSrc)[1]), (int)(*(byte*)pSrc), (int)(((byte*)pSrc)[3]), (int)(((byte*)pSrc)[4]), (int)(((byte*)pSrc)[5]));
                result = dateTime2;
            }
            DateTime result2;
            result2 = result;
            return result2;
        }
        /// <summary>
        /// Returns 1 when the hour wrapped from 23 to 0, which signals the caller to advance the
        /// date; HourDcr does the same when wrapping from 0 to 23.
        /// </summary>
        private static unsafe sbyte HourInr(TChrono* pDat)
        {
            sbyte result;
            if (((byte*)pDat)[3] < 23)
            {
                ((byte*)pDat)[3] = (byte)(((byte*)pDat)[3] + 1);
                result = 0;
            }
            else
            {
                ((byte*)pDat)[3] = 0;
                result = 1;
            }
            return result;
        }
        private static unsafe sbyte HourDcr(TChrono* pDat)
        {
            sbyte result;
            if (((byte*)pDat)[3] > 0)
            {
                ((byte*)pDat)[3] = (byte)(((byte*)pDat)[3] - 1);
                result = 0;
            }
            else
            {
                ((byte*)pDat)[3] = 23;
                result = 1;
            }
            return result;
        }
        private static unsafe void DateInr(TChrono* pDat)
        {
            *(byte*)pDat = (byte)(*(byte*)pDat + 1);
            // When the day passes the month's length, it becomes 1 and the month advances,
            // carrying into the year after month 12.
            if (*(byte*)pDat > (sbyte)CCmpChronology.DaysInMonth(((byte*)pDat)[1], ((byte*)pDat)[2]))
            {
                *(byte*)pDat = 1;
                ((byte*)pDat)[1] = (byte)(((byte*)pDat)[1] + 1);
                if (((byte*)pDat)[1] > 12)
                {
                    ((byte*)pDat)[1] = 1;
                    ((byte*)pDat)[2] = (byte)(((byte*)pDat)[2] + 1);
                }
            }
        }
        private unsafe static void DateDcr(TChrono* pDat)
        {
            if (*(byte*)pDat > 1)
            {
                *(byte*)pDat = (byte)(*(byte*)pDat - 1);
            }
            else
            {
                // The month and year are stepped back before DaysInMonth is called, so day 1 of
                // March of year 4 becomes 29 February.
                if (((byte*)pDat)[1] > 1)
                {
                    ((byte*)pDat)[1] -= 1;
                }
                else
                {
                    ((byte*)pDat)[1] = 12;
                    ((byte*)pDat)[2] = (byte)(((byte*)pDat)[2] - 1);
                }
                *(byte*)pDat = CCmpChronology.DaysInMonth(((byte*)pDat)[1], ((byte*)pDat)[2]);
            }
        }
        /// <summary>
        /// Returns 1 when the minute wrapped from 59 to 0; MinDcr returns 1 when it wraps from 0 to
        /// 59.
        /// </summary>
        private static unsafe sbyte MinInr(TChrono* pDat)
        {
            sbyte result;
            if (((byte*)pDat)[4] < 59)
            {
                ((byte*)pDat)[4] = (byte)(((byte*)pDat)[4] + 1);
                result = 0;
            }
            else
            {
                ((byte*)pDat)[4] = 0;
                result = 1;
            }
            return result;
        }
        private static unsafe sbyte MinDcr(TChrono* pDat)
        {
            sbyte result;
            if (((byte*)pDat)[4] > 0)
            {
                ((byte*)pDat)[4] = (byte)(((byte*)pDat)[4] - 1);
                result = 0;
            }
            else
            {
                ((byte*)pDat)[4] = 59;
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// ReleaseResources runs only when the argument is true, which is what the public Dispose
        /// passes.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        /// GC.SuppressFinalize removes the object from finalization once resources have been
        /// released here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void ReleaseResources()
        {
        }

    }
}
