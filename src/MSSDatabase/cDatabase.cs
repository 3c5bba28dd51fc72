/*
 * Holds shared static session state (connection string, user, salesman code, sync terminal, log
 * type) and runs back-office ODBC queries with it. It also has helpers that resolve
 * special-calculation tokens. Each query opens its own connection from sConnectionString, so that
 * string must be set before any call. Query failures are caught: they return an empty table or
 * false, with the exception message in the out parameter. Lookups built on them then return empty
 * strings.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using MSSDUtils;

namespace MSSDatabase
{
    public class cDatabase
    {
        public enum LogStatus { Success, Warning, Error, Information, InformationPartial }

        //Os valores são os guardados em MSLOG.LOGTYP / BOERPUSRLogs.USRLType
        public enum LogTypes { }

        //Os valores são os guardados em TDERP / FMERP / parâmetro CFGERPCode
        public enum ERPs { }

        public static string sConnectionString = "";

        public static string sUser = "";
        public static string sSalesMan = "";
        public static int iSyncTerminal = 0;
        /// <summary>
        /// Starts at 0, the default for the enum.
        /// </summary>
        public static LogTypes iLogType;

        #region BackOffice

        public static DataTable BO_RunQryWithResult(string sQry, out string sErro)
        {
            sErro = "";
            DataTable dtResult = new DataTable();

            try
            {
                using (OdbcConnection odbcConn = new OdbcConnection(sConnectionString))
                using (OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(sQry, odbcConn))
                    odbcAdapter.Fill(dtResult);
            }
            catch (Exception ex)
            {
                sErro = ex.Message;
                // Discards any partly filled table, so on failure callers get no rows and no
                // columns.
                dtResult = new DataTable();
            }

            return dtResult;
        }

        public static bool BO_RunQryNoResult(string sQry, out string sErro)
        {
            sErro = "";

            try
            {
                using (OdbcConnection odbcConn = new OdbcConnection(sConnectionString))
                using (OdbcCommand odbcCmd = new OdbcCommand(sQry, odbcConn))
                {
                    // Unlike the adapter, a command needs its connection opened before executing.
                    odbcConn.Open();
                    odbcCmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                sErro = ex.Message;
                return false;
            }
        }

        public static void BO_WriteLog(string sQry, out string sMsg)
        {
            // The success flag is dropped; a failure shows only as text in sMsg.
            BO_RunQryNoResult(sQry, out sMsg);
        }

        public static void pWriteException(string sMsg)
        {
            // Appends one line per call, stamped with separators, to a file in the application
            // base directory, creating the file if it is missing.
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "MSSDExceptions.log"), cConversions.sysDateToStringStamp(DateTime.Now, true) + " " + sMsg + Environment.NewLine);
        }

        public static string pGetParValue(string sPar)
        {
            string sErro;
            DataTable dtPar = BO_RunQryWithResult("SELECT CFGVAL FROM BOMSCFG WHERE CFGPAR = " + cStrings.sysQuotedStr(sPar), out sErro);

            // A missing parameter and a failed query both return empty.
            if (dtPar.Rows.Count > 0)
                return dtPar.Rows[0][0].ToString();

            return "";
        }

        #endregion

        #region Special Calcs

        //sArgs: "texto;n;separador"
        public static string pCheckSpecialCalc_ExtractString(string sArgs)
        {
            // Splits on ';' first, so the text cannot contain ';': a,b,c;2;, gives b.
            return cStrings.sysExtractString(cStrings.sysExtractString(sArgs, 1, ';'), cConversions.sysStringToInt(cStrings.sysExtractString(sArgs, 2, ';')), cStrings.sysExtractString(sArgs, 3, ';'));
        }

        //sArgs: descontos em cascata, ex: "10+5"
        public static string pCheckSpecialCalc_CalcDesc(string sArgs)
        {
            decimal dFactor = 1;

            foreach (string sDesc in sArgs.Split('+'))
                dFactor = dFactor * (1 - cConversions.sysStringToDecimal(sDesc) / 100);

            return (100 * (1 - dFactor)).ToString("0.##########", CultureInfo.InvariantCulture);
        }

        //sValue: "[GETDPNTPD:codigo]" ou "[GETDPNSER:codigo]"
        public static string pCheckSpecialCalc_GetDpnDoc(string sValue, string sWhat, ref DataTable dtPocData)
        {
            string sErro;
            if (dtPocData == null || dtPocData.Rows.Count == 0)
                dtPocData = BO_RunQryWithResult("SELECT TPDCOD, DOCERP, DOCSerie FROM BOERPMSTPD", out sErro);

            DataRow[] drDoc = dtPocData.Select("TPDCOD = " + cStrings.sysQuotedStr(pGetSpecialCalcCode(sValue)));
            if (drDoc.Length == 0)
                return "";

            // TPD selects DOCERP; any other sWhat selects DOCSerie.
            return drDoc[0][sWhat == "TPD" ? "DOCERP" : "DOCSerie"].ToString();
        }

        //sValue: "[GETDOCSTR:codigo]"
        public static string pCheckSpecialCalc_GetDocStr(string sValue)
        {
            string sErro;
            // Unlike pCheckSpecialCalc_GetDpnDoc, this queries the database on every call.
            DataTable dtDoc = BO_RunQryWithResult("SELECT DOCNome FROM BOERPMSTPD WHERE TPDCOD = " + cStrings.sysQuotedStr(pGetSpecialCalcCode(sValue)), out sErro);

            if (dtDoc.Rows.Count > 0)
                return dtDoc.Rows[0][0].ToString();

            return "";
        }

        private static string pGetSpecialCalcCode(string sValue)
        {
            // Takes the text between the first and second ':' and strips trailing brackets:
            // [GETDOCSTR:ABC] gives ABC.
            return cStrings.sysExtractString(sValue, 2, ':').TrimEnd(']');
        }

        #endregion
    }
}
