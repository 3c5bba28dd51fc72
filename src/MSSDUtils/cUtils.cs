namespace MSSDUtils
{
    public class cUtils
    {
        private static string[] aJoinMarks = new string[] { "@LEFT@", "@RIGHT@", "@JOIN@" };

        //Devolve o primeiro join de sJoins (até ao próximo @LEFT@, @RIGHT@ ou @JOIN@) e retira-o de sJoins
        public static string sysGetJoin(ref string sJoins)
        {
            if (sJoins == "")
                return "";

            int iNext = sJoins.Length;

            foreach (string sMark in aJoinMarks)
            {
                int iPos = sJoins.IndexOf(sMark, 1, System.StringComparison.Ordinal);
                if (iPos > 0 && iPos < iNext)
                    iNext = iPos;
            }

            string sJoin = sJoins.Substring(0, iNext);
            sJoins = sJoins.Substring(iNext);

            return sJoin;
        }
    }
}
