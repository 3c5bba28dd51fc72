/*
 * Converts between strings, numbers and dates in fixed MSS formats, always with the invariant
 * culture so results do not depend on machine settings.
 */
using System;
using System.Globalization;

namespace MSSDUtils
{
    public class cConversions
    {
        public static string sysDateToStringStamp(DateTime dt, bool bSeparators)
        {
            // Without separators the stamp is 17 digits down to milliseconds, and it sorts in the
            // same order as the times.
            return dt.ToString(bSeparators ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }

        public static int sysStringToInt(string s)
        {
            int iValue;
            // A failed parse leaves 0, so empty, null or non-numeric text returns 0.
            int.TryParse(s, out iValue);
            return iValue;
        }

        public static DateTime sysMSSDateToDateTime(string s)
        {
            // Throws FormatException unless the text is exactly a four-digit year, two-digit month
            // and two-digit day forming a valid date.
            return DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string sysMSSTimeFormated(string s, bool bNoSeconds)
        {
            // Expects HHmmss text: 143005 gives 14:30:05, or 14:30 with bNoSeconds. A four-digit
            // 1430 with seconds gives 14:30: because sysMiddle returns empty past the end.
            string sTime = cStrings.sysLeft(s, 2) + ":" + cStrings.sysMiddle(s, 2, 2);

            if (!bNoSeconds)
                sTime += ":" + cStrings.sysMiddle(s, 4, 2);

            return sTime;
        }

        public static string sysDateToMSSDate(DateTime dt)
        {
            return dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        //Aceita '.' ou ',' como separador decimal
        public static decimal sysStringToDecimal(string s)
        {
            decimal dValue;
            // Commas become dots before parsing, so text holding both, such as 1.234,5, fails and
            // returns 0.
            decimal.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
            return dValue;
        }

        public static string sysStringToDecimalAsString(string s, bool bRound, int iDecimals)
        {
            decimal dValue = sysStringToDecimal(s);

            if (bRound)
                dValue = Math.Round(dValue, iDecimals);

            return dValue.ToString(CultureInfo.InvariantCulture);
        }

        public static bool sysIsValidDate(string s, out DateTime dt)
        {
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }
    }
}
