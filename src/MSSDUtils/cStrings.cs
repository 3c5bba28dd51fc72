/*
 * String helpers for building SQL literals and for cutting fixed positions or separated pieces out
 * of text.
 */
using System;

namespace MSSDUtils
{
    public class cStrings
    {
        public static char sMSSSEPACL = '|';

        public static string sysQuotedStr(string s)
        {
            // Wraps the text as is; embedded quotes are doubled only by sysDuplicateSingleQuote.
            return "'" + s + "'";
        }

        public static string sysLeft(string s, int n)
        {
            return s.Length <= n ? s : s.Substring(0, n);
        }

        public static string sysRight(string s, int n)
        {
            return s.Length <= n ? s : s.Substring(s.Length - n);
        }

        //iStart começa em 0, como no String.Substring
        public static string sysMiddle(string s, int iStart, int iLength)
        {
            if (iStart >= s.Length)
                return "";

            // The length is clipped to what remains: sysMiddle of abc from 1 for 5 gives bc.
            return s.Substring(iStart, Math.Min(iLength, s.Length - iStart));
        }

        public static string sysDuplicateSingleQuote(string s)
        {
            return s.Replace("'", "''");
        }

        public static string sysExtractString(string s, int iIndex, char cSep)
        {
            return sysExtractString(s, iIndex, cSep.ToString());
        }

        //iIndex começa em 1
        public static string sysExtractString(string s, int iIndex, string sSep)
        {
            string[] aPieces = s.Split(sSep);

            // Pieces count from 1: a|b|c with index 2 gives b, and index 4 gives empty.
            if (iIndex > aPieces.Length)
                return "";

            return aPieces[iIndex - 1];
        }

        public static int sysStringCount(string s, string sSub)
        {
            // Counts non-overlapping matches from the length removed: aaa with aa leaves a, so
            // (3-1)/2 = 1. sSub must not be empty.
            return (s.Length - s.Replace(sSub, "").Length) / sSub.Length;
        }
    }
}
