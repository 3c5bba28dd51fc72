/*
 * Caches back-office configuration in static DataTables: salesmen, per-salesman sync state, table
 * and field definitions, documents and config values. From that cache it decides which tables to
 * sync or wipe, builds the SELECT that pulls each table from the ERP, validates fetched rows and
 * turns them into SQL value lists. The pLoad* methods must run first, because every lookup filters
 * those tables in memory with DataTable.Select, and most lookups also key on cDatabase.sUser or
 * cDatabase.sSalesMan. Sync stamps default to 19000101 000000 when missing. Logging writes to
 * MSLOG, and pSetLogStatus updates the row that pAddLog last inserted, through the shared
 * sStampLog.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using MSSDUtils;
using MSSDatabase;
using MSSDefinitions;
using System.Globalization;

namespace MSSDriver
{
    /// <summary>
    /// Every member is static, so the cached tables and sStampLog are shared process-wide by all
    /// callers, and a reload replaces a table for everyone at once.
    /// </summary>
    public class cDriver
    {
        /// <summary>
        /// Holds error text for calls whose errors are not handed back to the caller, such as
        /// pLoadLogs and pLoadTableDefs. The load methods that declare an out sErro parameter
        /// shadow this field, so their errors go to the caller's variable instead.
        /// </summary>
        private static string sErro;

        #region Salesman

        /// <summary>
        /// Holds one row per back-office user joined to its MSUSR entry. Column 0 is MSUSR.USRVND,
        /// then every BOERPMSUSR column, then USRACL. Fields such as USRAllRecords, USRAssociados
        /// and USRLastSyncDate are read from the BOERPMSUSR part.
        /// </summary>
        public static DataTable dtDrvSalesmans = new DataTable();

        public static void pLoadSalesman(out string sErro)
        {
            // Clearing the old instance before the reassignment below also empties it for any code
            // still holding a reference to it; the field then points at the table the query
            // returns.
            dtDrvSalesmans.Rows.Clear();
            dtDrvSalesmans.Columns.Clear();

            // USRVND is selected first so that pGetCodeCurrentSalesmanBY can read it as column 0.
            dtDrvSalesmans = cDatabase.BO_RunQryWithResult("SELECT MSUSR.USRVND, BOERPMSUSR.*, MSUSR.USRACL FROM BOERPMSUSR JOIN MSUSR ON MSUSR.USRUSR = BOERPMSUSR.USRUSR", out sErro);

        }

        /// <summary>
        /// Looks up the cached row for the logged-in user cDatabase.sUser, so pLoadSalesman must
        /// have run first. If several rows match, the first one wins; if none match, it returns
        /// null and sMsg names the user.
        /// </summary>
        public static DataRow pGetCurrentSalesmanByTerm(out string sMsg)
        {
            sMsg = "";

            DataRow[] drGetSalesman = dtDrvSalesmans.Select("USRUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + "");

            if (drGetSalesman.Length > 0)
                return drGetSalesman[0];
            else
            {
                sMsg = "Não existe nenhum vendedor para o utilizador <" + cDatabase.sUser + ">";
                return null;
            }
        }

        /// <summary>
        /// Does the same lookup as pGetCurrentSalesmanByTerm but returns column 0 of the row, which
        /// is MSUSR.USRVND given the column order of the load query. Returns null with a message
        /// when the user has no row.
        /// </summary>
        public static string pGetCodeCurrentSalesmanBY(out string sMsg)
        {
            sMsg = "";

            DataRow[] drGetSalesman = dtDrvSalesmans.Select("USRUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + "");

            if (drGetSalesman.Length > 0)
                return drGetSalesman[0][0].ToString();
            else
            {
                sMsg = "Não existe nenhum vendedor para o utilizador <" + cDatabase.sUser + ">";
                return null;
            }
        }

        #endregion

        #region SalesmanSync

        /// <summary>
        /// Sync state per salesman and table from BOERPUSRSync, keyed by VTBLTblID and VTBLVendIdx,
        /// with VTBLSync, VTBLKill and the last sync date and time. Rows whose VTBLVendIdx is the
        /// literal 'MSS*TBL*EST' hold dashboard stamps rather than a salesman's.
        /// </summary>
        public static DataTable dtDrvSalesmanSync = new DataTable();

        public static void pLoadSalesmanSync(out string sErro)
        {
            dtDrvSalesmanSync.Rows.Clear();
            dtDrvSalesmanSync.Columns.Clear();

            dtDrvSalesmanSync = cDatabase.BO_RunQryWithResult("SELECT * FROM BOERPUSRSync", out sErro);
        }

        /// <summary>
        /// Reads the stamp for the current salesman, i.e. the non-dashboard row.
        /// </summary>
        public static void pGetLastSync(string sTableID, out string sDate, out string sTime)
        {
            pGetLastSync(sTableID, false, out sDate, out sTime);
        }

        /// <summary>
        /// Returns a table's last sync date (yyyyMMdd) and time (HHmmss) from dtDrvSalesmanSync.
        /// With bDash false the row is matched on cDatabase.sSalesMan; with bDash true it is
        /// matched on the fixed VendIdx 'MSS*TBL*EST' that pSetSalesmanLastDashboardTerSync writes.
        /// A missing row, an empty date or any exception, including a table not yet loaded, all end
        /// in the defaults set in the finally block.
        /// </summary>
        public static void pGetLastSync(string sTableID, bool bDash, out string sDate, out string sTime)
        {
            sDate = "";
            sTime = "";

            try
            {
                DataRow[] drResult = null;
                if (!bDash)
                    drResult = dtDrvSalesmanSync.Select("VTBLTblID = '" + sTableID + "' AND VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + "");
                else
                    drResult = dtDrvSalesmanSync.Select("VTBLTblID = '" + sTableID + "' AND VTBLVendIdx = 'MSS*TBL*EST'");

                // When several rows match, only the first is read.
                if (drResult.Length > 0)
                {
                    sDate = drResult[0]["VTBLLastSyncDate"].ToString();
                    sTime = drResult[0]["VTBLLastSyncTime"].ToString();
                }
            }
            catch
            {
                sDate = "";
                sTime = "";
            }
            finally
            {
                //Caso não exista na sincronização criar um padrão para evitar problemas
                if (sDate == "")
                {
                    // A date of 19000101 marks a table that has never synced: pCheckTableToKill
                    // tests for it, and as the lower bound in pDateTimeFilter it lets every dated
                    // record through. The time is reset as well, even when a row had a time but no
                    // date.
                    sDate = "19000101";
                    sTime = "000000";
                }
            }
        }

        /// <summary>
        /// Stores a table's new stamp for the current salesman. sLogStamp needs at least 14
        /// characters: the first 8 become the date and characters 8–13 the time, so
        /// "20240115093000" gives "20240115" and "093000". A shorter stamp makes Substring throw.
        /// Only an existing BOERPUSRSync row is updated, and the cached dtDrvSalesmanSync is left
        /// alone, so pGetLastSync keeps returning the old stamp until pLoadSalesmanSync runs again.
        /// </summary>
        public static void pSetSalesmanTableLastSync(string sLogStamp, string sTableId, out string sMsg)
        {
            sMsg = "";
            string sLastDate = cStrings.sysLeft(sLogStamp, 8);
            string sLastTime = sLogStamp.Substring(8, 6);

            string sQry = "UPDATE BOERPUSRSync SET VTBLLastSyncDate = " + cStrings.sysQuotedStr(sLastDate) + ", VTBLLastSyncTime = " + cStrings.sysQuotedStr(sLastTime) + " WHERE VTBLTblID = " + cStrings.sysQuotedStr(sTableId) + " AND VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + "";

            // A failed update is reported only through sMsg, which is copied from the shared sErro
            // field; nothing is thrown.
            if (!cDatabase.BO_RunQryNoResult(sQry, out sErro))
                sMsg = sErro;
        }

        /// <summary>
        /// Writes the stamp to the BOERPMSUSR row of the logged-in user, keyed by cDatabase.sUser
        /// rather than the salesman code. pCheckKeywords reads these columns back as
        /// [VENDLASTSyncDate] and [VENDLASTSyncTime] once dtDrvSalesmans has been reloaded.
        /// sLogStamp needs the same 14 characters as in pSetSalesmanTableLastSync.
        /// </summary>
        public static void pSetSalesmanLastSync(string sLogStamp, out string sMsg)
        {
            sMsg = "";
            string sLastDate = cStrings.sysLeft(sLogStamp, 8);
            string sLastTime = sLogStamp.Substring(8, 6);

            string sQry = "UPDATE BOERPMSUSR SET USRLastSyncDate = " + cStrings.sysQuotedStr(sLastDate) + ", USRLastSyncTime = " + cStrings.sysQuotedStr(sLastTime) + " WHERE USRUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + "";

            if (!cDatabase.BO_RunQryNoResult(sQry, out sErro))
                sMsg = sErro;
        }

        /// <summary>
        /// Records the dashboard year and month from the stamp, e.g. "20240315…" gives year "2024"
        /// and month "03". Every BOERPMSUSR user that MSUSR maps to the current salesman code is
        /// updated, not only the logged-in one. pCheckKeywords later derives [VENDLASTYEARDASH] and
        /// [VENDLASTMONTHDASH] from these columns. The Substring calls still need at least 14
        /// characters.
        /// </summary>
        public static void pSetSalesmanLastDashboardSync(string sLogStamp, out string sMsg)
        {
            sMsg = "";

            string sSyncYear = cStrings.sysLeft(sLogStamp, 4);
            string sSyncMonth = sLogStamp.Substring(4, 2);
            string sSyncTime = sLogStamp.Substring(8, 6);

            string sQry = "UPDATE BOERPMSUSR SET USRLastSyncYearDash = " + cStrings.sysQuotedStr(sSyncYear) + ", USRLastSyncMonthDash = " + cStrings.sysQuotedStr(sSyncMonth) + " WHERE USRUSR IN (SELECT USRUSR FROM MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + " GROUP BY USRUSR)";

            if (!cDatabase.BO_RunQryNoResult(sQry, out sErro))
                sMsg = sErro;
        }

        /// <summary>
        /// Sets the date and time on every BOERPUSRSync row whose VendIdx is 'MSS*TBL*EST',
        /// whatever its table. These are the rows that pGetLastSync reads when bDash is true and
        /// that pCheckKeywords exposes as [LASTMYTEAMSYNC].
        /// </summary>
        public static void pSetSalesmanLastDashboardTerSync(string sLogStamp, out string sMsg)
        {
            sMsg = "";

            string sSyncDate = cStrings.sysLeft(sLogStamp, 8);
            string sSyncTime = sLogStamp.Substring(8, 6);

            string sQry = "UPDATE BOERPUSRSync SET VTBLLastSyncDate = " + cStrings.sysQuotedStr(sSyncDate) + ", VTBLLastSyncTime = " + cStrings.sysQuotedStr(sSyncTime) + " WHERE VTBLVendIdx = 'MSS*TBL*EST'";

            if (!cDatabase.BO_RunQryNoResult(sQry, out sErro))
                sMsg = sErro;
        }
        #endregion

        #region Tables

        /// <summary>
        /// Optional per-salesman limit on which SQL numbers run for a table. VTBLSQLs holds the
        /// allowed numbers wrapped in '#' and is checked by pCheckTableToSync.
        /// </summary>
        public static DataTable dtDrvSalesmanTables = new DataTable();

        public static void pLoadSalesmanTables(out string sErro)
        {
            dtDrvSalesmanTables.Rows.Clear();
            dtDrvSalesmanTables.Columns.Clear();

            dtDrvSalesmanTables = cDatabase.BO_RunQryWithResult("SELECT * FROM BOERPUSRTables", out sErro);
        }

        #endregion

        #region Documents

        /// <summary>
        /// Document type configuration from BOERPMSTPD, looked up either by back-office code
        /// (TPDCOD) or by ERP code (DOCERP).
        /// </summary>
        public static DataTable dtDrvDocuments = new DataTable();

        public static void pLoadDocuments(out string sErro)
        {
            dtDrvDocuments.Rows.Clear();
            dtDrvDocuments.Columns.Clear();

            dtDrvDocuments = cDatabase.BO_RunQryWithResult("SELECT * FROM BOERPMSTPD", out sErro);
        }

        /// <summary>
        /// Returns the first BOERPMSTPD row whose TPDCOD matches and whose DOCIntegra is 1; a row
        /// with integration off counts as not configured. The two messages let the caller tell an
        /// empty cache, because pLoadDocuments has not run or found no rows, from a code that
        /// doesn't match.
        /// </summary>
        public static DataRow pGetDocumentByMSSCode(string sDocMSS, out string sMsg)
        {
            sMsg = "";

            if (dtDrvDocuments.Rows.Count == 0)
            {
                sMsg = "Não existem documentos configurados";
                return null;
            }

            DataRow[] drGetDoc = dtDrvDocuments.Select("TPDCOD = '" + sDocMSS + "' AND DOCIntegra = 1");

            if (drGetDoc.Length > 0)
                return drGetDoc[0];

            sMsg = "O documento não está configurado";
            return null;
        }

        /// <summary>
        /// Mirrors pGetDocumentByMSSCode but keys on DOCERP, with the same DOCIntegra = 1 rule and
        /// the same two messages.
        /// </summary>
        public static DataRow pGetDocumentByERPCode(string sDocERP, out string sMsg)
        {
            sMsg = "";

            if (dtDrvDocuments.Rows.Count == 0)
            {
                sMsg = "Não existem documentos configurados";
                return null;
            }

            DataRow[] drGetDoc = dtDrvDocuments.Select("DOCERP = '" + sDocERP + "' AND DOCIntegra = 1");

            if (drGetDoc.Length > 0)
                return drGetDoc[0];

            sMsg = "O documento não está configurado";
            return null;
        }

        #endregion

        #region Logs

        /// <summary>
        /// MSLOG rows for the current user and one log group, filled by pLoadLogs.
        /// </summary>
        public static DataTable dtDrvLogs = new DataTable();

        /// <summary>
        /// Stamp of the MSLOG row pAddLog wrote last, kept already wrapped in quotes so
        /// pSetLogStatus can append it straight to its WHERE clause. Because it is static, every
        /// pAddLog call overwrites it, so pSetLogStatus always targets the latest insert, whoever
        /// made it.
        /// </summary>
        public static string sStampLog = "";

        /// <summary>
        /// Loads one log group (LOGGRP) for cDatabase.sUser. Any query error stays in the private
        /// sErro field and is not returned.
        /// </summary>
        public static void pLoadLogs(string sLogStamp)
        {
            dtDrvLogs.Rows.Clear();
            dtDrvLogs.Columns.Clear();

            dtDrvLogs = cDatabase.BO_RunQryWithResult("SELECT * FROM MSLOG WHERE LOGUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + " AND LOGGRP = " + cStrings.sysQuotedStr(sLogStamp) + "", out sErro);
        }

        /// <summary>
        /// Appends one MSLOG row. sLogStamp is the group stamp stored in LOGGRP; LOGSTP gets a
        /// fresh stamp from the clock, which is also kept in sStampLog for pSetLogStatus. The
        /// optional trailing parameters fill the document key columns EXR, TPD, SER, NDC and the
        /// line number. LOGDT1–5, LOGACL and LOGST1–3 are written empty. No exception escapes;
        /// errors come back in sMsg.
        /// </summary>
        public static void pAddLog(int iTerminal, string sLogStamp, string sLogMessage, string sLogDetail, string sDocRef, cDatabase.LogStatus iStatus, int iParentOrder, cDatabase.LogTypes iLogType, out string sMsg, string EXR = "", string TPD = "", string SER = "", int ndc = 0, int linha = 0)
        {
            sMsg = "";

            try
            {
                // Waiting 10 ms before reading DateTime.Now spaces back-to-back calls apart, which
                // makes it less likely that two calls get the same stamp. The stamp is what
                // identifies the row in pSetLogStatus.
                System.Threading.Thread.Sleep(10);

                sStampLog = cStrings.sysQuotedStr(cConversions.sysDateToStringStamp(DateTime.Now, false));

                // The first 14 characters of the stamp are split into LOGDAT (characters 0–7) and
                // LOGHOR (characters 8–13).
                string sLogTime = cStrings.sysLeft(cConversions.sysDateToStringStamp(DateTime.Now, false), 14);
                string sLog = "INSERT INTO MSLOG(LOGSTP,LOGGRP,LOGDAT,LOGHOR,LOGTYP,LOGMSG,LOGOBS,LOGREF,LOGSTS,LOGPRT,LOGEXR,LOGTPD,LOGSER,LOGNDC,LOGLIN,LOGDT1,LOGDT2,LOGDT3,LOGDT4,LOGDT5,LOGUSR,LOGACL,LOGTER,LOGST1,LOGST2,LOGST3) VALUES(";
                sLog = sLog + sStampLog + ",";
                sLog = sLog + cStrings.sysQuotedStr(sLogStamp) + ", ";
                sLog = sLog + cStrings.sysQuotedStr(cStrings.sysLeft(sLogTime, 8)) + ", ";
                sLog = sLog + cStrings.sysQuotedStr(cStrings.sysMiddle(sLogTime, 8, 6)) + ", ";
                sLog = sLog + ((int)iLogType) + ", ";
                // Single quotes in the message and detail are doubled before quoting so they stay
                // inside the SQL string literal; sDocRef and the other text values are quoted as
                // given.
                sLog = sLog + cStrings.sysQuotedStr(cStrings.sysDuplicateSingleQuote(sLogMessage)) + ", ";
                sLog = sLog + cStrings.sysQuotedStr(cStrings.sysDuplicateSingleQuote(sLogDetail)) + ", ";
                sLog = sLog + cStrings.sysQuotedStr(sDocRef) + ", ";
                // Success and InformationPartial are stored as Information when the row is
                // inserted; pSetLogStatus later writes the final status, which it maps one-to-one.
                if (iStatus == cDatabase.LogStatus.InformationPartial || iStatus == cDatabase.LogStatus.Success)
                    iStatus = cDatabase.LogStatus.Information;
                sLog = sLog + ((int)iStatus) + ", ";
                // LOGPRT is written as a quoted string, unlike the NDC and line values that
                // follow, which are written as bare numbers.
                sLog = sLog + cStrings.sysQuotedStr(iParentOrder.ToString());
                sLog = sLog + "," + cStrings.sysQuotedStr(EXR);
                sLog = sLog + "," + cStrings.sysQuotedStr(TPD);
                sLog = sLog + "," + cStrings.sysQuotedStr(SER);
                sLog = sLog + "," + ndc;
                sLog = sLog + "," + linha;
                sLog += ",'','','','','',";
                sLog += cStrings.sysQuotedStr(cDatabase.sUser);
                sLog = sLog + ",''," + iTerminal.ToString() + ",'','','')";

                // BO_WriteLog signals failure through a non-empty message. Throwing it sends that
                // case into the same catch as any unexpected exception.
                cDatabase.BO_WriteLog(sLog, out sMsg);

                if (sMsg != "")
                    throw new Exception(sMsg);
            }
            catch (Exception ex)
            {
                // An exception with an empty message is replaced by a default text, so any failure
                // leaves sMsg non-empty.
                sMsg = ex.Message;
                if (sMsg == "")
                    sMsg = "Erro desconhecido ao inserir na MSLOG";
            }
        }

        /// <summary>
        /// Updates the status, detail and reference of the MSLOG row pAddLog inserted last, found
        /// by the current user and sStampLog. It must therefore run after that insert and before
        /// any other pAddLog call. The detail has its quotes doubled; sDocRef is quoted as given.
        /// </summary>
        public static void pSetLogStatus(string sLogStamp, cDatabase.LogStatus iStatus, string sLogDetail, string sDocRef, out string sMsg)
        {
            sMsg = "";

            int iIcon = 0;

            sLogDetail = cStrings.sysDuplicateSingleQuote(sLogDetail);

            // Each known status is stored as its own integer; any other value is stored as 0.
            switch (iStatus)
            {
                case cDatabase.LogStatus.Success:
                    iIcon = (int)cDatabase.LogStatus.Success;
                    break;
                case cDatabase.LogStatus.Warning:
                    iIcon = (int)cDatabase.LogStatus.Warning;
                    break;
                case cDatabase.LogStatus.Error:
                    iIcon = (int)cDatabase.LogStatus.Error;
                    break;
                case cDatabase.LogStatus.Information:
                    iIcon = (int)cDatabase.LogStatus.Information;
                    break;
                case cDatabase.LogStatus.InformationPartial:
                    iIcon = (int)cDatabase.LogStatus.InformationPartial;
                    break;
                default:
                    iIcon = 0;
                    break;
            }

            string sQry = "UPDATE MSLOG SET LOGSTS = " + iIcon + ", LOGOBS = " + cStrings.sysQuotedStr(sLogDetail) + ", " + "LOGREF = " + cStrings.sysQuotedStr(sDocRef) + " WHERE LOGUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + " AND LOGSTP = " + sStampLog;

            cDatabase.BO_WriteLog(sQry, out sMsg);

            // Whatever BO_WriteLog reported is discarded, so callers always get an empty sMsg.
            sMsg = "";
        }

        /// <summary>
        /// Inserts a summary row into BOERPUSRLogs, with cDatabase.sUser in USRLVendIdx. The status
        /// column gets an icon file name: InfoIcon for Information and InformationPartial,
        /// WarningIcon for Warning, ErrorIcon for Error. Success and any other status leave it
        /// empty. As in pSetLogStatus, the write's error message is discarded.
        /// </summary>
        public static void pAddVendLog(string sLogStamp, cDatabase.LogStatus iStatus, cDatabase.LogTypes iLogType, out string sMsg)
        {
            sMsg = "";

            string sIcon = "";
            string sQry = "INSERT INTO BOERPUSRLogs(USRLVendIdx,USRLStamp,USRLType,USRLStatus) VALUES (";
            sQry = sQry + cStrings.sysQuotedStr(cDatabase.sUser) + ", ";
            sQry = sQry + cStrings.sysQuotedStr(sLogStamp) + ", ";
            sQry = sQry + ((int)iLogType) + ", ";
            switch (iStatus)
            {
                case cDatabase.LogStatus.Information:
                    sIcon = "InfoIcon.ico";
                    break;
                case cDatabase.LogStatus.Warning:
                    sIcon = "WarningIcon.ico";
                    break;
                case cDatabase.LogStatus.Error:
                    sIcon = "ErrorIcon.ico";
                    break;
                case cDatabase.LogStatus.InformationPartial:
                    sIcon = "InfoIcon.ico";
                    break;
            }
            sQry = sQry + cStrings.sysQuotedStr(sIcon) + ")";

            cDatabase.BO_WriteLog(sQry, out sMsg);

            sMsg = "";
        }

        /// <summary>
        /// Changes the icon of the BOERPUSRLogs row for the same user and stamp, using the same
        /// status-to-icon mapping as pAddVendLog; Success sets it to an empty string. Errors are
        /// discarded.
        /// </summary>
        public static void pSetSalesmanLogStatus(string sLogStamp, cDatabase.LogStatus iStatus, out string sMsg)
        {
            sMsg = "";

            string sIcon = "";

            switch (iStatus)
            {
                case cDatabase.LogStatus.Information:
                    sIcon = "InfoIcon.ico";
                    break;
                case cDatabase.LogStatus.Warning:
                    sIcon = "WarningIcon.ico";
                    break;
                case cDatabase.LogStatus.Error:
                    sIcon = "ErrorIcon.ico";
                    break;
                case cDatabase.LogStatus.InformationPartial:
                    sIcon = "InfoIcon.ico";
                    break;
            }

            string sQry = "UPDATE BOERPUSRLogs SET USRLStatus = " + cStrings.sysQuotedStr(sIcon) + " WHERE USRLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sUser) + " AND USRLStamp = " + cStrings.sysQuotedStr(sLogStamp) + "";

            cDatabase.BO_WriteLog(sQry, out sMsg);

            sMsg = "";
        }
        #endregion

        #region Table Defs

        /// <summary>
        /// Table definitions, one row per table and SQL number (TDNSQL). Each row gives the master
        /// table, joins, filters, change-date and salesman fields, the distinct flag and the
        /// advanced-mode SQL.
        /// </summary>
        public static DataTable dtTableDefs = new DataTable();

        /// <summary>
        /// Defaults to leaving out the PC-only SQL number 11 and to no dashboard filtering.
        /// </summary>
        public static void pLoadTableDefs(string sMSSVersion, cDatabase.ERPs sERP)
        {
            pLoadTableDefs(sMSSVersion, sERP, false);
        }

        public static void pLoadTableDefs(string sMSSVersion, cDatabase.ERPs sERP, bool bToPC)
        {
            pLoadTableDefs(sMSSVersion, sERP, bToPC, false, false);
        }

        /// <summary>
        /// Fills dtTableDefs from BOERPTableDefs for the given version and ERP. When bDash is set
        /// it instead builds three synthetic rows for the dashboard tables EST, ETA and OBJ, which
        /// pConstruct_SELECT_SQL_Dashboard can build SQL for. Those rows have TDNSQL 99 and
        /// TDAdvMode 0, so pCheckTableToSync with SQL 99 returns false for them. Errors are written
        /// with pWriteException and not returned.
        /// </summary>
        public static void pLoadTableDefs(string sMSSVersion, cDatabase.ERPs sERP, bool bToPC, bool bDashST, bool bDash = false)
        {
            // Unlike the other loaders, this one drops the reference instead of clearing the old
            // table, so code still holding the old instance keeps its rows.
            dtTableDefs = null;

            string sQry = "";
            if (bDash)
            {
                // The aliases reproduce the BOERPTableDefs column names, so code reading
                // dtTableDefs works with either source; UNION ALL keeps all three rows.
                sQry = "SELECT " + cStrings.sysQuotedStr(sMSSVersion) + " AS 'TDVersion', 'EST' AS 'TDTableID', 0 AS 'TDERP', 99 AS 'TDNSQL', '' AS 'TDFilter', '' AS 'TDJoins', '' AS 'TDMaster', 0 AS 'TDDist',0 AS 'TDAdvMode','' AS 'TDSQLText','' AS 'TDFldDateChanged','' AS 'TDFldHourChanged','' AS 'TDFldSalesman','' AS 'TDFilterValidate',0 AS 'TDConnection' ";
                sQry += "UNION ALL SELECT " + cStrings.sysQuotedStr(sMSSVersion) + " AS 'TDVersion', 'ETA' AS 'TDTableID', 0 AS 'TDERP', 99 AS 'TDNSQL', '' AS 'TDFilter', '' AS 'TDJoins', '' AS 'TDMaster', 0 AS 'TDDist',0 AS 'TDAdvMode','' AS 'TDSQLText','' AS 'TDFldDateChanged','' AS 'TDFldHourChanged','' AS 'TDFldSalesman','' AS 'TDFilterValidate',0 AS 'TDConnection' ";
                sQry += "UNION ALL SELECT " + cStrings.sysQuotedStr(sMSSVersion) + " AS 'TDVersion', 'OBJ' AS 'TDTableID', 0 AS 'TDERP', 99 AS 'TDNSQL', '' AS 'TDFilter', '' AS 'TDJoins', '' AS 'TDMaster', 0 AS 'TDDist',0 AS 'TDAdvMode','' AS 'TDSQLText','' AS 'TDFldDateChanged','' AS 'TDFldHourChanged','' AS 'TDFldSalesman','' AS 'TDFilterValidate',0 AS 'TDConnection' ";
            }
            else
            {
                sQry = "SELECT * FROM BOERPTableDefs WHERE TDVersion = " + cStrings.sysQuotedStr(sMSSVersion) + " AND TDERP = " + (int)sERP;
                // SQL number 11 is left out unless bToPC is set. pLoadFieldMaps applies the same
                // rule, and pGetCamposUtilizadorTable reads FMNSQL 11 as the user-field mappings.
                if (!bToPC)
                    sQry += " AND TDNSQL <> 11";
                // bDashST limits the result further to SQL numbers 21 through 30, both ends
                // included.
                if (bDashST)
                    sQry += " AND TDNSQL BETWEEN 21 AND 30";

            }

            dtTableDefs = cDatabase.BO_RunQryWithResult(sQry, out sErro);
            if (sErro != "")
            {
                cDatabase.pWriteException("Erro a ler o tabledefs: " + sErro);
            }
        }

        /// <summary>
        /// Decides whether a table and SQL number should be synced for the current salesman. SQL 99
        /// is decided by dtTableDefs; every other number by dtDrvSalesmanSync and
        /// dtDrvSalesmanTables, which must both be loaded.
        /// </summary>
        public static bool pCheckTableToSync(string sTableID, int iSQL)
        {
            DataRow[] drResult = null;
            // SQL 99 runs only for a definition in advanced mode whose SQL text is not empty.
            if (iSQL == 99)
            {
                //Tabelas de correccao com o SQL Externo
                drResult = dtTableDefs.Select("TDTableID = " + cStrings.sysQuotedStr(sTableID) + " AND TDNSQL = 99");
                if (drResult == null || drResult.Length == 0)
                    return false;
                else
                {
                    //marcar a tabela a sincronizar se o Modo Avancado estiver activo no BackOffice
                    if (drResult[0]["TDAdvMode"].ToString() == "1" && drResult[0]["TDSQLText"].ToString() != "")
                        return true;
                    else
                        return false;
                }
            }
            else
            {
                // A missing sync row, or VTBLSync "0", means the table is not synced for this
                // salesman at all.
                drResult = dtDrvSalesmanSync.Select("VTBLTblID = '" + sTableID + "' AND VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan));
                if (drResult.Length == 0)
                    return false;
                else if (drResult[0]["VTBLSync"].ToString() == "0")
                    return false;
                else
                {
                    // If no table limits are loaded, or none exist for this salesman and table,
                    // every SQL number of a synced table runs. A limit row with empty VTBLSQLs
                    // blocks every number. Otherwise the number must appear wrapped in '#':
                    // "#1#3#" allows 1 and 3 but not 2, and the delimiters keep 1 from matching
                    // inside "#11#".
                    if (dtDrvSalesmanTables.Rows.Count > 0)
                        drResult = dtDrvSalesmanTables.Select("VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + " AND VTBLTblID = " + cStrings.sysQuotedStr(sTableID) + "");
                    else
                        return true;

                    if (drResult.Length == 0) //Não existem mais config para esta tabela neste vendedor
                        return true;
                    else if (drResult[0]["VTBLSQLs"].ToString() == "")
                        return false;
                    else if (drResult[0]["VTBLSQLs"].ToString().IndexOf("#" + iSQL.ToString() + "#") >= 0)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Decides whether a table's destination copy should be emptied before loading. A null
        /// salesman row always means yes. With no BOERPUSRSync row for the table and salesman the
        /// answer is no. Otherwise VTBLKill decides: "1" means a conditional wipe, "2" a wipe of
        /// everything except the five derived tables, and any other value no wipe.
        /// </summary>
        public static bool pCheckTableToKill(DataRow drTable, DataRow drSalesman)
        {
            bool bResult = false;

            if (drSalesman == null)
                bResult = true;
            else
            {
                DataRow[] drGetForceSync = dtDrvSalesmanSync.Select("VTBLTblID = " + cStrings.sysQuotedStr(drTable["TDTableID"].ToString()) + " AND VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + "");

                if (drGetForceSync.Length == 0)
                    return bResult;

                string sLastDate = "";
                string sLastTime = "";

                // With VTBLKill "1" a wipe is due in three cases: the salesman takes all records,
                // the table is tracked by a change-date field but has never synced (the 19000101
                // default from pGetLastSync), or the table has no change-date field and is always
                // sent in full.
                if (drGetForceSync[0]["VTBLKill"].ToString() == "1")
                {
                    pGetLastSync(drTable["TDTableID"].ToString(), out sLastDate, out sLastTime);

                    if (drSalesman["USRAllRecords"].ToString() == "1")
                        bResult = true;
                    else if (drTable["TDFldDateChanged"].ToString() != "" && sLastDate == "19000101")
                        bResult = true;
                    else if (drTable["TDFldDateChanged"].ToString() == "")
                        bResult = true;

                    // This overrides the result above. ARTEX1, ARTEX0, CLIRES, DCCANU and RCCANU
                    // are never wiped. ART and LOT keep the result only when USRAllRecords and
                    // CFGExportStocks are both something other than "0".
                    if (drTable["TDTableID"].ToString() == "ARTEX1" || drTable["TDTableID"].ToString() == "ARTEX0" || drTable["TDTableID"].ToString() == "CLIRES" || drTable["TDTableID"].ToString() == "DCCANU" || drTable["TDTableID"].ToString() == "RCCANU" || (drTable["TDTableID"].ToString() == "ART" && (drSalesman["USRAllRecords"].ToString() == "0" || cDatabase.pGetParValue("CFGExportStocks") == "0")) || (drTable["TDTableID"].ToString() == "LOT" && (drSalesman["USRAllRecords"].ToString() == "0" || cDatabase.pGetParValue("CFGExportStocks") == "0")))
                        bResult = false;
                }
                else if (drGetForceSync[0]["VTBLKill"].ToString() == "2")
                {
                    // Mode "2" wipes every table except the same five derived tables.
                    if (drTable["TDTableID"].ToString() != "ARTEX1" && drTable["TDTableID"].ToString() != "ARTEX0" && drTable["TDTableID"].ToString() != "CLIRES" && drTable["TDTableID"].ToString() != "DCCANU" && drTable["TDTableID"].ToString() != "RCCANU")
                        bResult = true;
                    else
                        bResult = false;
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        #endregion

        #region Field Maps

        /// <summary>
        /// Field mappings per table, ERP and SQL number. FMFldRowId points to a field definition,
        /// and FMDefValue holds the ERP expression or default value for that field.
        /// </summary>
        public static DataTable dtFieldMaps = new DataTable();

        public static void pLoadFieldMaps(string sMSSVersion, cDatabase.ERPs sERP)
        {
            pLoadFieldMaps(sMSSVersion, sERP, false);
        }

        public static void pLoadFieldMaps(string sMSSVersion, cDatabase.ERPs sERP, bool ToPC)
        {
            pLoadFieldMaps(sMSSVersion, sERP, ToPC, false);
        }

        /// <summary>
        /// Uses the same SQL-number rules as pLoadTableDefs: 11 is left out unless ToPC is set, and
        /// bDashST limits the range to 21–30. FMERP is compared with a quoted number, whereas TDERP
        /// is compared with a bare one. Query errors stay in the private sErro field.
        /// </summary>
        public static void pLoadFieldMaps(string sMSSVersion, cDatabase.ERPs sERP, bool ToPC, bool bDashST)
        {
            string sQry = "SELECT * FROM BOERPFieldMaps WHERE FMVersion = " + cStrings.sysQuotedStr(sMSSVersion) + " AND FMERP = " + cStrings.sysQuotedStr(((int)sERP).ToString());
            if (!ToPC)
                sQry += " AND FMNSQL <> 11";

            if (bDashST)
                sQry += " AND FMNSQL BETWEEN 21 AND 30";

            dtFieldMaps.Rows.Clear();
            dtFieldMaps.Columns.Clear();

            dtFieldMaps = cDatabase.BO_RunQryWithResult(sQry, out sErro);
        }

        /// <summary>
        /// Returns the user-field mappings (FMNSQL 11) of a table that have a real default, but
        /// only when the table is marked VTBLSync = 1 for the current salesman. Otherwise, or when
        /// no mapping qualifies, it returns null. '´´' is excluded along with the empty string,
        /// because ´ becomes ' wherever mappings are used and would yield an empty literal. An
        /// exception becomes a message naming the MS table, plus null.
        /// </summary>
        public static DataRow[] pGetCamposUtilizadorTable(string sTable, out string sMsg)
        {
            sMsg = "";
            try
            {
                DataRow[] drCamposUtilizador = null;

                //loop a detinição de campos e verificar os campos de utilizador
                drCamposUtilizador = dtDrvSalesmanSync.Select("VTBLTblID = '" + sTable + "' AND VTBLSync = 1 AND VTBLVendIdx = " + cStrings.sysQuotedStr(cDatabase.sSalesMan));
                // The same array variable is reused: when no sync row matched, its length stays 0
                // and the method returns null.
                if (drCamposUtilizador.Length > 0)
                    drCamposUtilizador = dtFieldMaps.Select("FMTableID = '" + sTable + "' AND FMNSQL = 11 AND (FMDefValue <> '' AND FMDefValue <> '´´')");

                if (drCamposUtilizador.Length > 0)
                    return drCamposUtilizador;

                return null;
            }
            catch (Exception ex)
            {
                sMsg = "Ocorreu um erro ao verificar os campos de utilizador da tabela MS" + sTable + ":" + Environment.NewLine;
                sMsg = sMsg + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Resolves a field-map row to its field name through cDefinitions.pGetFieldDef, using the
        /// numeric FMFldRowId. int.Parse throws on an id that isn't a number, and nothing here
        /// catches it.
        /// </summary>
        public static string pGetMSSField(DataRow dtLinhaCampos, string sTable)
        {
            DataRow drTableDefs = cDefinitions.pGetFieldDef(sTable, int.Parse(dtLinhaCampos["FMFldRowId"].ToString()));
            string sMSSField = drTableDefs["FDName"].ToString();
            return sMSSField;
        }

        #endregion

        #region Construct Select

        /// <summary>
        /// Expands the [TOKEN] placeholders in a SQL text with values from the salesman row,
        /// back-office parameters, sync stamps, loop counters and the terminal. Replacement is
        /// plain and case-sensitive, and unknown tokens stay in the text. Order matters: the
        /// salesman-based dashboard tokens are filled before the generic
        /// [VENDLASTYEARDASH]/[VENDLASTMONTHDASH] fallbacks taken from the sync date, so the
        /// fallbacks only apply to tokens still left.
        /// </summary>
        public static string pCheckKeywords(DataRow drSalesman, string sStrToCheck, string sTableID, int iSQLLoop, int iLoopCount, int iTerminal = 0, bool bFullSalesman = false, bool bMyMSS = false)
        {
            string sStrToReturn = sStrToCheck;
            string sMsg = "";

            string sLastDate;
            string sLastTime;
            // Both stamps come from dtDrvSalesmanSync and fall back to 19000101/000000, so the
            // date tokens always get a value.
            pGetLastSync(sTableID, out sLastDate, out sLastTime);

            string sLastDashDate;
            string sLastDashTime;
            // bDash reads the shared 'MSS*TBL*EST' row for this table, which feeds
            // [LASTMYTEAMSYNC].
            pGetLastSync(sTableID, true, out sLastDashDate, out sLastDashTime);

            sStrToReturn = sStrToReturn.Replace("[CLIFACTFIL]", cDatabase.pGetParValue("CFGFactFiliais"));
            sStrToReturn = sStrToReturn.Replace("[CLIFILSEP]", cDatabase.pGetParValue("CFGCliSeparator"));

            double dCount;

            if (drSalesman != null)
            {
                sStrToReturn = sStrToReturn.Replace("[VENDID]", cDatabase.sSalesMan);
                sStrToReturn = sStrToReturn.Replace("[VENDTERM]", cDatabase.iSyncTerminal.ToString());
                sStrToReturn = sStrToReturn.Replace("[VENDARMS]", drSalesman["USRArmazem"].ToString());
                // [VENDARMG] is the third segment of USRACL when split on sMSSSEPACL.
                sStrToReturn = sStrToReturn.Replace("[VENDARMG]", cStrings.sysExtractString(drSalesman["USRACL"].ToString(), 3, cStrings.sMSSSEPACL));
                sStrToReturn = sStrToReturn.Replace("[VENDSEC]", drSalesman["USRSeccao"].ToString());
                sStrToReturn = sStrToReturn.Replace("[VENDTECNICO]", drSalesman["USRTecnico"].ToString());
                sStrToReturn = sStrToReturn.Replace("[VENDLASTSyncDate]", drSalesman["USRLastSyncDate"].ToString());
                sStrToReturn = sStrToReturn.Replace("[VENDLASTSyncTime]", drSalesman["USRLastSyncTime"].ToString());
                sStrToReturn = sStrToReturn.Replace("[USERID]", drSalesman["USRUtilizador"].ToString());

                // The dashboard tokens refer to the month before the one stored in BOERPMSUSR, and
                // a stored month 1 rolls back to the previous year. So month 1 of 2024 gives 2023
                // and "12", and month 3 of 2024 gives 2024 and "02". The year is only adjusted
                // when both tokens are found past position 0; the month is handled separately
                // below.
                if (sStrToReturn.IndexOf("VENDLASTYEARDASH") > 0 && sStrToReturn.IndexOf("VENDLASTMONTHDASH") > 0)
                {
                    int iSyncMonth = cConversions.sysStringToInt(drSalesman["USRLastSyncMonthDash"].ToString());
                    int iSyncYear = cConversions.sysStringToInt(drSalesman["USRLastSyncYearDash"].ToString());

                    if (iSyncMonth == 1)
                        iSyncYear -= 1;

                    sStrToReturn = sStrToReturn.Replace("[VENDLASTYEARDASH]", iSyncYear.ToString());
                }

                // "D2" pads the month to two digits, so a stored 10 gives "09".
                if (sStrToReturn.IndexOf("VENDLASTMONTHDASH") > 0)
                {
                    int iSyncMonth = cConversions.sysStringToInt(drSalesman["USRLastSyncMonthDash"].ToString());

                    if (iSyncMonth == 1)
                        iSyncMonth = 12;
                    else
                        iSyncMonth -= 1;

                    sStrToReturn = sStrToReturn.Replace("[VENDLASTMONTHDASH]", iSyncMonth.ToString("D2"));
                }

                string sAssociateSalesmanList = "";
                string sAssociateOtherSalesmanList = "";
                char sSeparador = '#';
                string[] sAssociateSalesman = null;
                string[] sAssociateOtherSalesman = null;
                string sValue;
                // [VENDIDASSOCIATE] becomes a comma-separated list: the salesman code, then each
                // non-empty piece of USRAssociados split on '#', then of USROutrosAssociados split
                // on ';'. Values are quoted unless CFGERPCode is 1, 2 or 3. For example, code V1
                // with "#A##B#" and "C" under ERP 4 gives 'V1','A','B','C'. The empty pieces left
                // by doubled or edge '#' are skipped.
                if (sStrToReturn.IndexOf("VENDIDASSOCIATE") > 0)
                {
                    //Replace do vendId
                    sValue = cDatabase.sSalesMan;
                    //Tem que ter aspas.... caso isto seja guardado na MSIVD as strings de caracteres é que vao ser ID dos vendedores
                    if (sValue != "" && cDatabase.pGetParValue("CFGERPCode") != "3" && cDatabase.pGetParValue("CFGERPCode") != "2" && cDatabase.pGetParValue("CFGERPCode") != "1")
                        sValue = cStrings.sysQuotedStr(sValue);

                    if (drSalesman != null)
                    {
                        sAssociateSalesmanList = drSalesman["USRAssociados"].ToString();
                        sAssociateOtherSalesmanList = drSalesman["USROutrosAssociados"].ToString();
                        sAssociateSalesman = sAssociateSalesmanList.Split(new char[] { sSeparador });

                        string sAssociate = "";
                        foreach (string sAssoc in sAssociateSalesman)
                        {
                            if (sAssoc != "")
                            {
                                sAssociate = sAssoc;
                                if (sAssociate != "" && cDatabase.pGetParValue("CFGERPCode") != "3" && cDatabase.pGetParValue("CFGERPCode") != "2" && cDatabase.pGetParValue("CFGERPCode") != "1")
                                    sAssociate = cStrings.sysQuotedStr(sAssociate);

                                sValue = sValue + "," + sAssociate;
                            }
                        }
                        sAssociateOtherSalesman = sAssociateOtherSalesmanList.Split(new char[] { ';' });
                        foreach (string sAssoc in sAssociateOtherSalesman)
                        {
                            if (sAssoc != "")
                            {
                                sAssociate = sAssoc;
                                if (sAssociate != "" && cDatabase.pGetParValue("CFGERPCode") != "3" && cDatabase.pGetParValue("CFGERPCode") != "2" && cDatabase.pGetParValue("CFGERPCode") != "1")
                                    sAssociate = cStrings.sysQuotedStr(sAssociate);

                                sValue = sValue + "," + sAssociate;
                            }
                        }

                        sStrToReturn = sStrToReturn.Replace("[VENDIDASSOCIATE]", sValue);
                    }
                }
            }

            // The tokens from here on are replaced whether or not a salesman row was given.
            sStrToReturn = sStrToReturn.Replace("[ARTEXT]", cDatabase.pGetParValue("CFGExportStocks"));

            sStrToReturn = sStrToReturn.Replace("[SYNDATA]", sLastDate);
            sStrToReturn = sStrToReturn.Replace("[SYNDATADMA]", cConversions.sysMSSDateToDateTime(sLastDate).ToString("dd-MM-yyyy"));
            sStrToReturn = sStrToReturn.Replace("[SYNDATAMDA]", cConversions.sysMSSDateToDateTime(sLastDate).ToString("MM-dd-yyyy"));
            sStrToReturn = sStrToReturn.Replace("[SYNDATAAMD]", cConversions.sysMSSDateToDateTime(sLastDate).ToString("yyyy-MM-dd"));
            // The date parts are cut from the yyyyMMdd sync date, so 20240115 gives 2024, 01 and
            // 15.
            sStrToReturn = sStrToReturn.Replace("[SYNDATAANO]", cStrings.sysLeft(sLastDate, 4));
            sStrToReturn = sStrToReturn.Replace("[SYNDATAMES]", cStrings.sysMiddle(sLastDate, 4, 2));
            sStrToReturn = sStrToReturn.Replace("[SYNDATADIA]", cStrings.sysRight(sLastDate, 2));
            sStrToReturn = sStrToReturn.Replace("[SYNHORA]", sLastTime);
            sStrToReturn = sStrToReturn.Replace("[SYNHORAHMS]", cConversions.sysMSSTimeFormated(sLastTime, false));
            // Fallback for dashboard tokens that are still present, taken straight from the last
            // sync date without the one-month shift above; e.g. 20240315 gives 2024 and 03.
            sStrToReturn = sStrToReturn.Replace("[VENDLASTYEARDASH]", cStrings.sysLeft(sLastDate, 4));
            sStrToReturn = sStrToReturn.Replace("[VENDLASTMONTHDASH]", cStrings.sysMiddle(sLastDate, 4, 2));
            sStrToReturn = sStrToReturn.Replace("[LASTMYTEAMSYNC]", cStrings.sysLeft(sLastDashDate, 8));
            sStrToReturn = sStrToReturn.Replace("[CLICONTPREF]", cDatabase.pGetParValue("CFGCliContaPref"));
            // [CLILENCONTPREF] is the length of the account prefix, so "21" gives "2".
            sStrToReturn = sStrToReturn.Replace("[CLILENCONTPREF]", cDatabase.pGetParValue("CFGCliContaPref").Length.ToString());
            sStrToReturn = sStrToReturn.Replace("[CLILENCOD]", cDatabase.pGetParValue("CFGNDigCliNumero"));
            sStrToReturn = sStrToReturn.Replace("[CLILENFILIAL]", cDatabase.pGetParValue("CFGNDigFilial"));
            sStrToReturn = sStrToReturn.Replace("[ARTPREFDESC]", cDatabase.pGetParValue("CFGPrecoRefDesconto"));
            sStrToReturn = sStrToReturn.Replace("[USAQTDEMBUNID]", cDatabase.pGetParValue("CFGUsarQtdEmbUnidade"));
            sStrToReturn = sStrToReturn.Replace("[USAUNIDLOGCBR]", cDatabase.pGetParValue("CFGUsarUnidLogCBR"));
            sStrToReturn = sStrToReturn.Replace("[UNIDLOGCBRNDIGIT]", cDatabase.pGetParValue("CFGUnidLogCBRNDigit"));
            sStrToReturn = sStrToReturn.Replace("[USAUNIDLOGUND]", cDatabase.pGetParValue("CFGUsarUnidLogUND"));
            sStrToReturn = sStrToReturn.Replace("[UNIDLOGUNDNDIGIT]", cDatabase.pGetParValue("CFGUnidLogUNDNDigit"));
            //Phc iva regiao
            if (cDatabase.pGetParValue("CFGERPCode") == "1")
            {
                // For ERP code 1, [IVAREGIME] becomes a region name when CFGIVALocal is 1, 2 or 3.
                // Any other value leaves the token in place, and the later ERP-specific
                // replacements don't run for code 1.
                switch (cDatabase.pGetParValue("CFGIVALocal"))
                {
                    case "1":
                        sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", "Continente");
                        break;
                    case "2":
                        sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", "Madeira");
                        break;
                    case "3":
                        sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", "Açores");
                        break;
                }
            }
            //Contadores
            sStrToReturn = sStrToReturn.Replace("[ARTCONTADOR]", cDatabase.pGetParValue("CFGContadoresFlag"));
            dCount = 0;
            double.TryParse(cDatabase.pGetParValue("CFGContadoresMarca"), out dCount);
            // [ARTCONTMARCA] is 2 raised to CFGContadoresMarca, so 3 gives "8". A value that
            // doesn't parse leaves dCount at 0 and gives "1".
            sStrToReturn = sStrToReturn.Replace("[ARTCONTMARCA]", Math.Pow(2.0, dCount).ToString());
            sStrToReturn = sStrToReturn.Replace("[ARTNCHARFAM]", cDatabase.pGetParValue("CFGNDigCodFamilia"));
            sStrToReturn = sStrToReturn.Replace("[CODTABFORMPAG]", cDatabase.pGetParValue("CFGCodTabPag"));

            sStrToReturn = sStrToReturn.Replace("[DATAACTUAL]", cStrings.sysLeft(cConversions.sysDateToStringStamp(DateTime.Now, false), 8));
            sStrToReturn = sStrToReturn.Replace("[SQLLOOP]", iSQLLoop.ToString());
            sStrToReturn = sStrToReturn.Replace("[SQLLOOPRECNO]", iLoopCount.ToString());
            // [SQLLOOPRECNO-1] is the loop counter minus one, so a counter of 1 gives "0".
            sStrToReturn = sStrToReturn.Replace("[SQLLOOPRECNO-1]", (iLoopCount - 1).ToString());
            sStrToReturn = sStrToReturn.Replace("[SEPACL]", cStrings.sMSSSEPACL.ToString());
            sStrToReturn = sStrToReturn.Replace("[YEAR]", cStrings.sysLeft(cConversions.sysDateToStringStamp(DateTime.Now, false), 4));
            // [TERMINALSYNC] is only filled for a positive terminal; otherwise the token stays in
            // the text.
            if (iTerminal > 0)
                sStrToReturn = sStrToReturn.Replace("[TERMINALSYNC]", iTerminal.ToString());
            sStrToReturn = sStrToReturn.Replace("[TBLPRF]", cDatabase.pGetParValue("CFGTablePrefix"));
            sStrToReturn = sStrToReturn.Replace("[ARTNIVFAM]", cDatabase.pGetParValue("CFGNivFam"));
            sStrToReturn = sStrToReturn.Replace("[IVACLIISENTO]", cDatabase.pGetParValue("CFGDefaultCodIVACli"));
            sStrToReturn = sStrToReturn.Replace("[IVAARTISENTO]", cDatabase.pGetParValue("CFGDefaultCodIVAArt"));
            sStrToReturn = sStrToReturn.Replace("[CLINDIASGLOBAL]", cDatabase.pGetParValue("CFGNDiasGlobal"));
            if (cDatabase.pGetParValue("CFGERPCode") == "4")
                sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", cDatabase.pGetParValue("CFGIVALocal"));
            sStrToReturn = sStrToReturn.Replace("[MOEDA]", cDatabase.pGetParValue("CFGMoedaDefault"));
            sStrToReturn = sStrToReturn.Replace("[IVAINC]", cDatabase.pGetParValue("CFGIVAInc"));

            if (cDatabase.pGetParValue("CFGERPCode") == "5")
                sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", cDatabase.pGetParValue("CFGIVALocal"));

            // For ERP codes 12 and 14, the VAT regime comes from the terminal's RIFA parameter in
            // MSTER. cDatabase.iSyncTerminal is used instead of the iTerminal argument when it is
            // positive. A query error throws, unlike the rest of this method; no matching row
            // leaves the token untouched.
            if (cDatabase.pGetParValue("CFGERPCode") == "12" || cDatabase.pGetParValue("CFGERPCode") == "14")
            {
                int iTER = iTerminal;
                if (cDatabase.iSyncTerminal > 0)
                    iTER = cDatabase.iSyncTerminal;
                DataTable dtRI12 = cDatabase.BO_RunQryWithResult("SELECT TERVAL FROM MSTER WHERE TERPAR = 'RIFA' AND TERTER = " + iTER.ToString(), out sMsg);
                if (sMsg != "")
                    throw new Exception("Erro ao ler o parametro do regime de iva no backoffice!");

                if (dtRI12 != null && dtRI12.Rows.Count > 0)
                {
                    string sRI = dtRI12.Rows[0][0].ToString();
                    sStrToReturn = sStrToReturn.Replace("[IVAREGIME]", sRI);
                }
            }

            // With bMyMSS, the first two MSUSM columns of the current user fill [MYMSSCLI] and
            // [MYMSSLCE]. These tokens are left in the DCC and DCL queries by
            // pConstruct_SELECT_SQL_MyMSS. A read error throws.
            if (bMyMSS)
            {
                DataTable dtMyMSSUser = cDatabase.BO_RunQryWithResult("SELECT USMCLI, USMLCE FROM MSUSM WHERE USMUSR = " + cStrings.sysQuotedStr(cDatabase.sUser), out sMsg);
                if (sMsg != "")
                    throw new Exception("Erro ao ler os parametros do utilizador do MyMSS!");

                if (dtMyMSSUser != null && dtMyMSSUser.Rows.Count > 0)
                {
                    sStrToReturn = sStrToReturn.Replace("[MYMSSCLI]", dtMyMSSUser.Rows[0][0].ToString());
                    sStrToReturn = sStrToReturn.Replace("[MYMSSLCE]", dtMyMSSUser.Rows[0][1].ToString());
                }
            }

            return sStrToReturn;
        }

        /// <summary>
        /// Builds the extraction SELECT for one table definition. Advanced mode returns TDSQLText
        /// as it is, and a definition without TDMaster returns "". Otherwise the columns come from
        /// dvFields joined to dtFieldMaps, followed by FROM TDMaster and the TDJoins. The WHERE
        /// depends on sFlag: "E" combines TDFilter with the change-date and salesman filters, and
        /// any other flag uses TDFilterValidate. "D" also keeps only primary-key columns. The ´
        /// character in stored SQL is converted to ' throughout.
        /// </summary>
        public static string pConstruct_SELECT_SQL(DataRow drTable, DataRow drSalesman, DataView dvFields, string sFlag, bool bDistinct = false, bool bDashboards = false, bool bMYMSS = false)
        {
            string sStrToReturn = "";
            string sValue = "";
            string sFields = "";
            string sJoin = "";
            string sJoinToSplit = "";
            string sLastDate = "";
            string sLastTime = "";
            string sTableSQLfilter = drTable["TDFilter"].ToString().Replace("´", "'");

            string sTableFldDateChanged = drTable["TDFldDateChanged"].ToString();
            string sTableFldHourChanged = drTable["TDFldHourChanged"].ToString();
            string sTableFldSalesman = drTable["TDFldSalesman"].ToString();

            if (drTable["TDAdvMode"].ToString() == "1")
                return drTable["TDSQLText"].ToString().Replace("´", "'");
            else
            {
                if (drTable["TDMaster"].ToString() == "")
                    return "";
                else
                {
                    //Last datetime for this salesman and table
                    pGetLastSync(drTable["TDTableID"].ToString(), out sLastDate, out sLastTime);

                    //Transform the Fields column of Tabledefs and put the values on the dataview
                    DataView dvFieldMap = new DataView(dtFieldMaps);
                    
                    // The five derived tables start with two literal columns cut from the table
                    // id, e.g. ARTEX1 gives 'ART', 'EX1'. A delete ("D") adds the first three
                    // letters as a single literal.
                    if (drTable["TDTableID"].ToString() == "ARTEX1" || drTable["TDTableID"].ToString() == "ARTEX0" || drTable["TDTableID"].ToString() == "CLIRES" || drTable["TDTableID"].ToString() == "DCCANU" || drTable["TDTableID"].ToString() == "RCCANU")
                        sFields = sFields + cStrings.sysQuotedStr(cStrings.sysLeft(drTable["TDTableID"].ToString(), 3)) + ", " + cStrings.sysQuotedStr(cStrings.sysRight(drTable["TDTableID"].ToString(), 3));

                    if (sFlag == "D")
                        sFields += cStrings.sysQuotedStr(cStrings.sysLeft(drTable["TDTableID"].ToString(), 3));

                    // Column positions in dvFields: 3 holds the field row id, which is also used
                    // as the alias, and 6 holds its ERP type (NUM, DAT, HOR and others).
                    int iFieldRowID = 3;
                    int iFieldErpID = 6;
                    string sRowField = "";

                    foreach (DataRowView drv in dvFields)
                    {
                        //Se for para eliminar, so utilizar as Primary Keys
                        if (sFlag == "D" && drv.Row["FDIsPrimaryKey"].ToString() == "0")
                            continue;

                        // Fields whose row id contains "ACL_" after its first character are left
                        // out of the SELECT.
                        if (drv.Row[iFieldRowID].ToString().IndexOf("ACL_") > 0)
                        {
                            continue;
                        }

                        if (sFields != "")
                        {
                            sFields += ", ";
                        }

                        // The mapping is matched on the definition's table, ERP and SQL number
                        // plus the field index. Only the first match is used, and no match is
                        // treated like an empty mapping.
                        dvFieldMap.RowFilter = "FMTableID = " + cStrings.sysQuotedStr(drTable["TDTableID"].ToString()) + " AND FMERP = " + drTable["TDERP"].ToString() + " AND FMNSQL = " + drTable["TDNSQL"].ToString() + " AND FMFldRowId = " + drv.Row["FDIdx"].ToString();
                        if (dvFieldMap.Count > 0)
                            sValue = dvFieldMap[0]["FMDefValue"].ToString().Replace("´", "'");
                        else //se não existe mapeamento no backoffice meter '' no campo correspondente
                            sValue = "";

                        sRowField = drv.Row[iFieldErpID].ToString();
                        // A non-empty mapping takes one of three forms. If it contains the
                        // sMSSSEPACL separator, it is used after removing "%DEFAULT%." prefixes.
                        // Without %DEFAULT% or %OPTIONS% it is used as a plain expression.
                        // Otherwise the part after the first '.' is kept and its @CASE@ style
                        // markers are turned into SQL keywords.
                        if (sValue != "")
                        {
                            if (sValue.IndexOf(cStrings.sMSSSEPACL) > 0)
                            {
                                sValue = sValue.Replace("%DEFAULT%.", "");
                                sFields = sFields + sValue;
                            }
                            else if (sValue.IndexOf("%DEFAULT%") < 0 && sValue.IndexOf("%OPTIONS%") < 0)
                            {
                                // Date columns are converted with SQL Server style 126 (ISO 8601
                                // text) for every ERP except codes 1, 6, 8 and 15.
                                if (sRowField == "DAT" && cDatabase.pGetParValue("CFGERPCode") != "1" && cDatabase.pGetParValue("CFGERPCode") != "6" && cDatabase.pGetParValue("CFGERPCode") != "8" && cDatabase.pGetParValue("CFGERPCode") != "15")
                                    sValue = "CONVERT(VARCHAR(24), " + sValue + ", 126)";
                                sFields = sFields + sValue;
                                }
                                else
                                {
                                    // For example, "%OPTIONS%.@CASE@X@WHEN@1@THEN@'A'@END@"
                                    // becomes "CASE X WHEN 1 THEN 'A' END".
                                    sValue = sValue.Substring(sValue.IndexOf(".") + 1);
                                    sValue = sValue.Replace("@CASE@", "CASE ");
                                    sValue = sValue.Replace("@WHEN@", " WHEN ");
                                    sValue = sValue.Replace("@WHEN @", " WHEN ");
                                    sValue = sValue.Replace("@THEN@", " THEN ");
                                    sValue = sValue.Replace("@THEN @", " THEN ");
                                    sValue = sValue.Replace("@ELSE@", " ELSE ");
                                    sValue = sValue.Replace("@ELSE @", " ELSE ");
                                    sValue = sValue.Replace("@END@", " END");

                                    if (sRowField == "DAT" && cDatabase.pGetParValue("CFGERPCode") != "1" && cDatabase.pGetParValue("CFGERPCode") != "6" && cDatabase.pGetParValue("CFGERPCode") != "8" && cDatabase.pGetParValue("CFGERPCode") != "15")
                                        sValue = "CONVERT(VARCHAR(24), " + sValue + ", 126)";

                                    sFields = sFields + sValue;
                                }
                            }
                            else
                            {
                                // An unmapped field still gets a column, 0 for NUM and an empty
                                // string otherwise, so the result keeps the column layout of
                                // dvFields.
                                if (sRowField == "NUM")
                                {
                                    sValue = "0";
                                }
                                else
                                {
                                    sValue = "''";
                                }
                                sFields = sFields + sValue;
                            }
                            //Alias to be compatible with the datagrid fields
                            sFields = sFields + " AS " + drv.Row[iFieldRowID].ToString();
                        }

                    // If no column survived, no query is built.
                    if (sFields == "")
                        return "";

                    string sDistinct = "";
                    // DISTINCT comes from the definition's TDDist flag or from the bDistinct
                    // argument.
                    if (drTable["TDDist"].ToString() == "1" || bDistinct)
                        sDistinct = " DISTINCT ";

                    // For the listed ERP codes the master table gets WITH (nolock), a SQL Server
                    // hint that reads without waiting for row locks. The joins get the hint for
                    // the same codes except 9 and 10.
                    if (cDatabase.pGetParValue("CFGERPCode") == "3" || cDatabase.pGetParValue("CFGERPCode") == "2" || cDatabase.pGetParValue("CFGERPCode") == "5" || cDatabase.pGetParValue("CFGERPCode") == "4" || cDatabase.pGetParValue("CFGERPCode") == "9" || cDatabase.pGetParValue("CFGERPCode") == "10" || cDatabase.pGetParValue("CFGERPCode") == "14" || cDatabase.pGetParValue("CFGERPCode") == "12")
                        sStrToReturn = "SELECT " + sDistinct + sFields + " FROM " + drTable["TDMaster"].ToString().Replace("´", "'") + " WITH (nolock) ";
                    else
                        sStrToReturn = "SELECT " + sDistinct + sFields + " FROM " + drTable["TDMaster"].ToString().Replace("´", "'");

                    if (drTable["TDJoins"].ToString() != "")
                    {
                        sJoinToSplit = drTable["TDJoins"].ToString().Replace("´", "'");
                        // sysGetJoin is called with sJoinToSplit by reference until it returns an
                        // empty string, which ends the loop. Each piece has its @LEFT@, @RIGHT@,
                        // @JOIN@ and @ON@ markers turned into SQL keywords.
                        sJoin = cUtils.sysGetJoin(ref sJoinToSplit);

                        while (sJoin != "")
                        {
                            sJoin = sJoin.Replace("@LEFT@", " LEFT JOIN ");
                            sJoin = sJoin.Replace("@RIGHT@", " RIGHT JOIN ");
                            sJoin = sJoin.Replace("@JOIN@", " JOIN ");
                            if (cDatabase.pGetParValue("CFGERPCode") == "3" || cDatabase.pGetParValue("CFGERPCode") == "2" || cDatabase.pGetParValue("CFGERPCode") == "5" || cDatabase.pGetParValue("CFGERPCode") == "4" || cDatabase.pGetParValue("CFGERPCode") == "14" || cDatabase.pGetParValue("CFGERPCode") == "12")
                                sJoin = sJoin.Replace("@ON@", " WITH (nolock) ON ");
                            else
                                sJoin = sJoin.Replace("@ON@", " ON ");
                            sStrToReturn = sStrToReturn + sJoin;
                            sJoin = cUtils.sysGetJoin(ref sJoinToSplit);
                        }
                    }

                    //Datetime filter
                    if (!bDashboards && !bMYMSS)
                    {
                        // Outside dashboards and MyMSS, drSalesman is read here and must not be
                        // null. For a salesman who takes all records, extraction ("E") drops the
                        // change-date filter; USROnlyInfoVnd "0" drops the salesman filter.
                        if (drSalesman["USRAllRecords"].ToString() == "1" && sFlag == "E")
                        {
                            sTableFldDateChanged = "";
                            sTableFldHourChanged = "";
                        }
                        if (drSalesman["USROnlyInfoVnd"].ToString() == "0")
                            sTableFldSalesman = "";
                    }

                    // Each filter is wrapped in parentheses and placed in front of what is already
                    // there, joined by AND. With TDFilter "X=1" and both filters active, the
                    // result reads "(salesman) AND (date) AND X=1"; TDFilter itself is not
                    // wrapped.
                    if (sTableFldDateChanged != "")
                    {
                        if (sTableSQLfilter != "")
                            sTableSQLfilter = " AND " + sTableSQLfilter;
                        sTableSQLfilter = "(" + pDateTimeFilter(sTableFldDateChanged, sTableFldHourChanged, sLastDate, sLastTime) + ")" + sTableSQLfilter;
                    }

                    //Salesman filter
                    if (sTableFldSalesman != "")
                    {
                        if (sTableSQLfilter != "")
                            sTableSQLfilter = " AND " + sTableSQLfilter;
                        sTableSQLfilter = "(" + pSalesmanFilter(sTableFldSalesman, drSalesman) + ")" + sTableSQLfilter;
                    }

                    // Only extraction uses the combined filter. Every other flag, including "D",
                    // uses TDFilterValidate alone, with its ´ converted.
                    if (sFlag == "E")
                    {
                        if (sTableSQLfilter != "")
                            sStrToReturn = sStrToReturn + " WHERE " + sTableSQLfilter;
                    }
                    else
                    {
                        if (drTable["TDFilterValidate"].ToString() != "")
                            sStrToReturn = sStrToReturn + " WHERE " + drTable["TDFilterValidate"].ToString().Replace("´", "'");
                    }

                    return sStrToReturn;
                }
            }
        }
       

        /// <summary>
        /// Returns fixed aggregate queries over STMSDCC/STMSDCL, limited to the current salesman
        /// through DCCACL_38; documents with DCCACL_27 = 'S' count negatively. ETA sums line
        /// quantity and DCLACL_34 per client, year, month and article. EST sums the header DCCVLL
        /// per client, year and month. OBJ returns each MSOBJ objective with the value reached
        /// between its start and end dates. Any other id returns "".
        /// </summary>
        public static string pConstruct_SELECT_SQL_Dashboard(DataView dtfields, string sTableID)
        {
            string sStrToReturn = "";
            switch (sTableID)
            {
                case "ETA":
                    sStrToReturn = "SELECT CAB.DCCCLI AS ETACLI, YEAR(CAB.DCCDTA) AS ETAANO, MONTH(CAB.DCCDTA) AS ETAMES, LIN.DCLART AS ETAART, ";
                    sStrToReturn = sStrToReturn + "SUM(CASE WHEN CAB.DCCACL_27 = 'S' THEN (LIN.DCLQTD * -1) ELSE LIN.DCLQTD END) AS ETAQTD, ";
                    sStrToReturn = sStrToReturn + "SUM(CASE WHEN CAB.DCCACL_27 = 'S' THEN (LIN.DCLACL_34 * -1) ELSE LIN.DCLACL_34 END) AS ETAVAL, DCCACL_38 AS ETAACL ";
                    sStrToReturn = sStrToReturn + "FROM STMSDCL LIN WITH (NOLOCK) JOIN STMSDCC CAB WITH (NOLOCK) ON CAB.DCCEXR = LIN.DCLEXR AND CAB.DCCTPD = LIN.DCLTPD AND CAB.DCCSER = LIN.DCLSER AND CAB.DCCNDC = LIN.DCLNDC ";
                    sStrToReturn = sStrToReturn + "WHERE CAB.DCCACL_38 = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + " AND LIN.DCLART <> '' GROUP BY CAB.DCCCLI, YEAR(CAB.DCCDTA), MONTH(CAB.DCCDTA), LIN.DCLART, DCCACL_38";
                    break;
                case "EST":
                    sStrToReturn = "SELECT CAB.DCCCLI AS ESTCLI, YEAR(CAB.DCCDTA) AS ESTANO, MONTH(CAB.DCCDTA) AS ESTMES, ";
                    sStrToReturn = sStrToReturn + "SUM(CASE WHEN CAB.DCCACL_27 = 'S' THEN (CAB.DCCVLL * -1) ELSE CAB.DCCVLL END) AS ESTVLF, CAB.DCCACL_38 AS ESTACL ";
                    sStrToReturn = sStrToReturn + "FROM STMSDCC CAB WITH (NOLOCK) WHERE DCCACL_38 = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + " GROUP BY CAB.DCCCLI, YEAR(CAB.DCCDTA), MONTH(CAB.DCCDTA), CAB.DCCACL_38 ";
                    break;
                case "OBJ":
                    sStrToReturn = "SELECT " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + " AS OBJVND, OBJ.OBJDTI, OBJ.OBJDTF, OBJ.OBJDSC,OBJ.OBJVOB, ";
                    sStrToReturn = sStrToReturn + "(SELECT SUM(CASE WHEN CAB.DCCACL_27 = 'S' THEN (LIN.DCLACL_34 * -1) ELSE LIN.DCLACL_34 END) ";
                    sStrToReturn = sStrToReturn + "FROM STMSDCL LIN WITH (NOLOCK) JOIN STMSDCC CAB WITH (NOLOCK) ON CAB.DCCEXR = LIN.DCLEXR AND CAB.DCCTPD = LIN.DCLTPD AND CAB.DCCSER = LIN.DCLSER AND CAB.DCCNDC = LIN.DCLNDC ";
                    sStrToReturn = sStrToReturn + "WHERE CAB.DCCDTA >= OBJ.OBJDTI AND CAB.DCCDTA <= OBJ.OBJDTF AND CAB.DCCACL_38 = " + cStrings.sysQuotedStr(cDatabase.sSalesMan) + ") AS OBJVAT, '' AS OBJACL ";
                    sStrToReturn = sStrToReturn + "FROM MSOBJ OBJ WITH(NOLOCK) WHERE OBJVND = " + cStrings.sysQuotedStr(cDatabase.sSalesMan);
                    break;
            }

            return sStrToReturn;
        }

        /// <summary>
        /// Builds a SELECT over the MS tables for MyMSS. The columns are the dtfields row ids at
        /// position 3, minus those ending in "ST3"; FROM and WHERE depend on the table id. With no
        /// columns the result is empty, and an unknown id returns the column list without a FROM.
        /// </summary>
        public static string pConstruct_SELECT_SQL_MyMSS(DataView dtfields, string sTableID, int iTerminal = 0, string sDocumento = "", string sDocDestino = "")
        {
            string sStrToReturn = "";

            // Today minus one year, in MSS date form; it is the lower bound for closed destination
            // documents in DCC and DCL.
            string sYearForPaste = cConversions.sysDateToMSSDate(DateTime.Now.AddYears(-1));

            int iFieldRowId = 3;

            foreach (DataRowView drv in dtfields)
            {
                if (cStrings.sysRight(drv.Row[iFieldRowId].ToString(), 3) == "ST3")
                {
                    continue;
                }

                if (sStrToReturn == "")
                    sStrToReturn = "SELECT " + drv.Row[iFieldRowId];
                else
                    sStrToReturn = sStrToReturn + "," + drv.Row[iFieldRowId];
            }

            if (sStrToReturn != "")
            {
                //percorre os campos possíveis do MyMss (Clientes, Actividades, Documentos, mov. documentos)
                switch (sTableID)
                {
                    case "USM":
                        sStrToReturn = sStrToReturn + " FROM MSUSM WHERE USMUSR = " + cStrings.sysQuotedStr(cDatabase.sUser) + "";
                        break;
                    case "TEM":
                        sStrToReturn = sStrToReturn + " FROM MSTEM WHERE TEMUSM = '' OR TEMUSM = " + cStrings.sysQuotedStr(cDatabase.sUser) + "";
                        break;
                    case "TPD":
                        sStrToReturn = sStrToReturn + " FROM MSTPD WHERE TPDCOD = " + cStrings.sysQuotedStr(sDocumento) + " AND TPDTER = -1"; // origem por causa de precos, descontos, cativações
                        break;
                    case "TER":
                        sStrToReturn = sStrToReturn + " FROM MSTER WHERE TERTER = " + iTerminal.ToString() + "";
                        break;
                    case "SYN":
                        sStrToReturn += " FROM MSSYN WHERE SYNTER = -1";
                        break;
                    case "DCC":
                        // A document qualifies if it is open (DCCFCH <> 'S') and of the source or
                        // destination type, or if it is a closed destination document dated within
                        // the last year. '[MYMSSCLI]' is left for pCheckKeywords to fill when
                        // called with bMyMSS.
                        sStrToReturn = sStrToReturn + " FROM MSDCC WHERE ((DCCTPD = " + cStrings.sysQuotedStr(sDocumento) + " AND DCCFCH <> 'S') OR (DCCTPD = " + cStrings.sysQuotedStr(sDocDestino) + " AND DCCFCH <> 'S') OR (DCCTPD = " + cStrings.sysQuotedStr(sDocDestino) + " AND DCCFCH = 'S' AND DCCDTA >= " + cStrings.sysQuotedStr(sYearForPaste) + ")) AND DCCCLI = '[MYMSSCLI]'";
                        break;
                    case "DCL":
                        sStrToReturn = sStrToReturn + " FROM MSDCL, MSDCC WHERE DCCEXR = DCLEXR AND DCCTPD = DCLTPD AND DCCSER = DCLSER AND DCCNDC = DCLNDC AND ((DCCTPD = " + cStrings.sysQuotedStr(sDocumento) + " AND DCCFCH <> 'S') OR (DCCTPD = " + cStrings.sysQuotedStr(sDocDestino) + " AND DCCFCH <> 'S') OR (DCCTPD = " + cStrings.sysQuotedStr(sDocDestino) + " AND DCCFCH = 'S' AND DCCDTA >= " + cStrings.sysQuotedStr(sYearForPaste) + ")) AND DCCCLI = '[MYMSSCLI]'";
                        break;
                }
            }

            return sStrToReturn;
        }

        /// <summary>
        /// Builds the incremental condition on the change-date fields. With only a date field it
        /// keeps rows on or after the sync date. With both fields it keeps rows after that date, or
        /// on it at or after the sync time formatted by sysMSSTimeFormated. ERP code 1 gets no
        /// quotes around the values, and an empty date field returns "". The caller wraps the
        /// result in parentheses, so the OR doesn't bind to neighbouring AND terms.
        /// </summary>
        private static string pDateTimeFilter(string sDateField, string sTimeField, string sSyncDate, string sSyncTime)
        {
            string sFilter = "";
            string sQuote = "'";
            if (cDatabase.pGetParValue("CFGERPCode") == "1")
                sQuote = "";

            //Apenas a data (se o campo de hora estiver vazio)
            if (sDateField != "" && sTimeField == "")
                sFilter = "(" + sDateField + " >= " + sQuote + sSyncDate + sQuote + ")";
            //Se ambos os campos estiverem preenchidos (data e hora)
            else if (sDateField != "" && sTimeField != "")
                sFilter = "(" + sDateField + " > " + sQuote + sSyncDate + sQuote + ") OR ((" + sDateField + " = " + sQuote + sSyncDate + sQuote + ") AND (" + sTimeField + " >= " + sQuote + cConversions.sysMSSTimeFormated(sSyncTime, false) + sQuote + "))";

            return sFilter;
        }

        /// <summary>
        /// Builds an OR list that matches the salesman field to the current salesman, to '0' when
        /// USRIncludeVend0 is "1", and to each associate. USRAssociados holds '#'-wrapped codes, so
        /// "#A##B#" becomes "A&lt;sep&gt;B" and splits into A and B; USROutrosAssociados is split
        /// on ';'. For salesman V1 with include-0 on and associates A and B the result is "F = 'V1'
        /// OR F = '0' OR F = 'A' OR F = 'B'".
        /// </summary>
        private static string pSalesmanFilter(string sSalesmanField, DataRow drSalesman)
        {
            string sFilter = sSalesmanField + " = " + cStrings.sysQuotedStr(cDatabase.sSalesMan);
            string sFilterInclude0 = "";
            string sAssocs;
            string[] sListAssocs;
            string sFilterAssoc = "";
            string sFilterOtherAssoc = "";
            string sFilterToReturn = "";

            if (drSalesman["USRIncludeVend0"].ToString() == "1")
                sFilterInclude0 = sSalesmanField + " = '0'";

            if (drSalesman["USRAssociados"].ToString() != "")
            {
                sAssocs = drSalesman["USRAssociados"].ToString();
                sListAssocs = sAssocs.Replace("##", cStrings.sMSSSEPACL.ToString()).Replace("#", "").Split(cStrings.sMSSSEPACL);

                foreach (string sAssoc in sListAssocs)
                {
                    if (sAssoc != "#" && sAssoc != "")
                    {
                        if (sFilterAssoc != "")
                            sFilterAssoc += " OR ";

                        sFilterAssoc = sFilterAssoc + sSalesmanField + " = " + cStrings.sysQuotedStr(sAssoc);
                    }
                }
            }

            if (drSalesman["USROutrosAssociados"].ToString() != "")
            {
                sAssocs = drSalesman["USROutrosAssociados"].ToString();
                sListAssocs = sAssocs.Split(new char[] { ';' });

                foreach (string sAssoc in sListAssocs)
                {
                    if (sAssoc != "")
                    {
                        if (sFilterOtherAssoc != "")
                            sFilterOtherAssoc += " OR ";

                        sFilterOtherAssoc = sFilterOtherAssoc + sSalesmanField + " = " + cStrings.sysQuotedStr(sAssoc);
                    }
                }
            }

            sFilterToReturn = sFilter;
            if (sFilterInclude0 != "")
                sFilterToReturn = sFilterToReturn + " OR " + sFilterInclude0;
            if (sFilterAssoc != "")
                sFilterToReturn = sFilterToReturn + " OR " + sFilterAssoc;
            if (sFilterOtherAssoc != "")
                sFilterToReturn = sFilterToReturn + " OR " + sFilterOtherAssoc;

            return sFilterToReturn;
        }

        /// <summary>
        /// Reads an optional loop prefix in braces and returns the SQL after it. "{2..5}SELECT…"
        /// gives iStart 2 and iEnd 5; "{3}SELECT…" gives 1 and 3. Without a leading '{' the text
        /// comes back unchanged with a single pass from 1 to 1.
        /// </summary>
        public static string pCheckSQLLoop(string sSQL, out int iStart, out int iEnd)
        {
            string sStrToReturn = sSQL;

            iStart = 1;
            iEnd = 1;

            if (cStrings.sysLeft(sSQL, 1) == "{")
            {
                // If the text has no closing '}', IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                string syntaxLoop = sSQL.Substring(1, sSQL.IndexOf("}") - 1);

                if (syntaxLoop.IndexOf("..") >= 0)
                {
                    // A bound that doesn't parse is set to 0 by TryParse.
                    int.TryParse(cStrings.sysExtractString(syntaxLoop, 1, ".."), out iStart);
                    int.TryParse(cStrings.sysExtractString(syntaxLoop, 2, ".."), out iEnd);
                }
                else
                {
                    iStart = 1;
                    int.TryParse(syntaxLoop, out iEnd);
                }
                sStrToReturn = sSQL.Substring(sSQL.IndexOf("}") + 1);
            }

            return sStrToReturn;
        }
        #endregion

        #region Validate Row

        /// <summary>
        /// Checks a row against dvFields, whose rows must be in the same order as the row's
        /// columns: position 6 is the ERP type, 3 the row id and 7 the validation rule. It stops at
        /// the first failure and returns that column in iColError.
        /// </summary>
        public static bool pValidateRow(DataView dvFields, DataRow drValidate, out int iColError)
        {
            return pValidateRow(dvFields, drValidate, null, null, out iColError);
        }

        /// <summary>
        /// With dttable set, values are read from odbcdrValidate, the column count comes from
        /// dttable, and the VAT rule is chosen by the table name "IVA". Otherwise drValidate
        /// supplies both, and the rule applies to fields whose row id starts with "IVA". Any
        /// exception returns false with iColError still 0, for example an ERP type shorter than two
        /// characters in Substring, or fewer field rows than columns.
        /// </summary>
        public static bool pValidateRow(DataView dvFields, DataRow drValidate, OdbcDataReader odbcdrValidate, DataTable dttable, out int iColError)
        {
            iColError = 0;
            int iFieldERPId = 6;
            int iFieldRowId = 3;
            int iFieldInternalValidate = 7;

            string sValue = "";
            string sFieldRowId = "";
            string sValidate = "";

            try
            {
                if (dttable != null)
                {
                    for (int i = 0; i < dttable.Columns.Count; i++)
                    {
                        sValue = dvFields[i].Row[iFieldERPId].ToString();
                        sValidate = dvFields[i].Row[iFieldInternalValidate].ToString();

                        // ERP types starting with "CT" hold country codes, which are checked with
                        // cCountries.sysValidateCountryCode.
                        if (sValue.Substring(0, 2) == "CT")
                        {
                            if (!cCountries.sysValidateCountryCode(odbcdrValidate[i].ToString().Trim()))
                            {
                                iColError = i;
                                return false;
                            }
                        }
                        else if (dttable.TableName == "IVA")
                        {
                            // The VAT check runs only at column 4. A rate above 0 and below 15,
                            // with column 6 equal to "NOR" and column 9 starting with "PT", is
                            // rejected and reported as column 7; so 6 with NOR and PT fails, while
                            // 23 passes.
                            if (i == 4)
                            {
                                if (cConversions.sysStringToDecimal(odbcdrValidate[4].ToString()) > 0 && cConversions.sysStringToDecimal(odbcdrValidate[4].ToString()) < 15 && odbcdrValidate[6].ToString() == "NOR" && cStrings.sysLeft(odbcdrValidate[9].ToString(), 2) == "PT")
                                {
                                    iColError = 7;
                                    return false;
                                }
                            }
                        }
                        else if (sValidate != "")
                        {
                            // A "[NOTEMPTY]" rule rejects blank values. Any other rule is a
                            // ';'-wrapped list of allowed values: ";N;S;" accepts "S" because
                            // ";S;" occurs in it, and rejects "" because ";;" does not.
                            if (sValidate == "[NOTEMPTY]")
                            {
                                if (odbcdrValidate[i].ToString().Trim() == "")
                                {
                                    iColError = i;
                                    return false;
                                }
                            }
                            else
                            {
                                if (sValidate.IndexOf(";" + odbcdrValidate[i].ToString().Trim() + ";") < 0)
                                {
                                    iColError = i;
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The same rules, applied to drValidate, with the VAT rule keyed on the
                    // field's row id instead of the table name.
                    for (int i = 0; i < drValidate.ItemArray.Length; i++)
                    {
                        sValue = dvFields[i].Row[iFieldERPId].ToString();
                        sValidate = dvFields[i].Row[iFieldInternalValidate].ToString();
                        sFieldRowId = dvFields[i].Row[iFieldRowId].ToString();

                        if (sValue.Substring(0, 2) == "CT")
                        {
                            if (!cCountries.sysValidateCountryCode(drValidate[i].ToString().Trim()))
                            {
                                iColError = i;
                                return false;
                            }
                        }
                        else if (cStrings.sysLeft(sFieldRowId, 3) == "IVA")
                        {
                            if (i == 4)
                            {
                                if (cConversions.sysStringToDecimal(drValidate[4].ToString()) > 0 && cConversions.sysStringToDecimal(drValidate[4].ToString()) < 15 && drValidate[6].ToString() == "NOR" && cStrings.sysLeft(drValidate[9].ToString(), 2) == "PT")
                                {
                                    iColError = 7;
                                    return false;
                                }
                            }
                        }
                        else if (sValidate != "")
                        {
                            if (sValidate == "[NOTEMPTY]")
                            {
                                if (drValidate[i].ToString().Trim() == "")
                                {
                                    iColError = i;
                                    return false;
                                }
                            }
                            else
                            {
                                if (sValidate.IndexOf(";" + drValidate[i].ToString().Trim() + ";") < 0)
                                {
                                    iColError = i;
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Variant for raw value arrays that collects failing columns into sColsError as a
        /// comma-separated list such as "2,7". A country-code failure stops at once and returns
        /// false. VAT, [NOTEMPTY] and list failures are only recorded, so the method can return
        /// true with a non-empty sColsError. Any exception returns false.
        /// </summary>
        public static bool pValidateRow_New(DataView dvFields, object[] drValidate, out string sColsError)
        {
            sColsError = "";
            try
            {
                int iFieldERPId = 6;
                int iFieldRowId = 3;
                int iFieldInternalValidate = 7;

                for (int i = 0; i < drValidate.Length; i++)
                {
                    DataRow drField = dvFields[i].Row;

                    if (drField[iFieldERPId].ToString().StartsWith("CT"))
                    {
                        if (!cCountries.sysValidateCountryCode(drValidate[i].ToString().Trim()))
                        {
                            if (sColsError != "") sColsError = sColsError + ",";
                            sColsError = sColsError + i.ToString();
                            return false;
                        }
                    }
                    else if (drField[iFieldRowId].ToString().StartsWith("IVA"))
                    {
                        if (i == 4)
                        {
                            if (cConversions.sysStringToDecimal(drValidate[4].ToString()) > 0 && cConversions.sysStringToDecimal(drValidate[4].ToString()) < 15 && drValidate[6].ToString() == "NOR" && drValidate[9].ToString().StartsWith("PT"))
                            {
                                if (sColsError != "") sColsError = sColsError + ",";
                                sColsError = sColsError + "7";
                            }
                        }
                    }
                    else if (drField[iFieldInternalValidate].ToString() != "")
                    {
                        if (drField[iFieldInternalValidate].ToString() == "[NOTEMPTY]")
                        {
                            if (drValidate[i].ToString().Trim() == "")
                            {
                                if (sColsError != "") sColsError = sColsError + ",";
                                sColsError = sColsError + i.ToString();
                            }
                        }
                        else
                        {
                            if (drField[iFieldInternalValidate].ToString().IndexOf(";" + drValidate[i].ToString().Trim() + ";") < 0)
                            {
                                if (sColsError != "") sColsError = sColsError + ",";
                                sColsError = sColsError + i.ToString();
                            }
                        }
                    }
                }

                //As 'ist/sst devem ter menos colunas no ficheiro do que na config no BO
                if (dvFields.Count > drValidate.Length)
                {                    
                    // When there are more field definitions than values, the first definition
                    // without a value must not be an "ACL_" field; if it is, the row is rejected.
                    if (dvFields[drValidate.Length].Row[iFieldRowId].ToString().IndexOf("ACL_") > 0)
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region GCO

        /// <summary>
        /// Finds the GCO operator for a delegation in CFGOperadoresGCO. Entries are separated by
        /// '£', and each holds delegation, user and password separated by '§'. The first entry
        /// whose delegation equals nDeleg wins, so "1§a§b£2§c§d" with 2 gives c and d. With no
        /// match both outputs are empty strings.
        /// </summary>
        public static void pGetGcoOper(int nDeleg, out string sUser, out string sPass)
        {
            string sOper = cDatabase.pGetParValue("CFGOperadoresGCO");

            // The entry count is the number of separators plus one, so an empty parameter still
            // gets a single empty entry.
            int iCount = cStrings.sysStringCount(sOper, "£") + 1;

            int iDeleg = 0;
            string sRow;

            for (int i = 1; i <= iCount; i++)
            {
                sRow = cStrings.sysExtractString(sOper, i, '£');
                iDeleg = cConversions.sysStringToInt(cStrings.sysExtractString(sRow, 1, '§'));

                if (nDeleg == iDeleg)
                {
                    sUser = cStrings.sysExtractString(sRow, 2, '§');
                    sPass = cStrings.sysExtractString(sRow, 3, '§');
                    return;
                }
            }

            sUser = "";
            sPass = "";
        }

        #endregion

        #region Create Insert

        /// <summary>
        /// Turns a DataRow into the comma-separated VALUES list of an INSERT, without surrounding
        /// parentheses or a column list. Values are paired with dvFields rows by position, so
        /// dvFields needs at least as many rows as the row has columns.
        /// </summary>
        public static string pCreateInsertValuesToPDASB(DataView dvFields, string sTableId, DataRow dRow, bool bIsTRF = false)
        {
            StringBuilder sb = new StringBuilder();
            DateTime outDateTime;
            string sValue;

            int iFieldERPId = 6;
            int iFieldRowId = 3;

            string sChangeQuote = cDatabase.pGetParValue("CFGChangeQuote");
            string sColTypeErp = "";
            string sFieldRowId = "";

            for (int i = 0; i < dRow.ItemArray.Length; i++)
            {
                sColTypeErp = dvFields[i].Row[iFieldERPId].ToString();
                sFieldRowId = dvFields[i].Row[iFieldRowId].ToString();

                if (sb.ToString() != "")
                    sb.Append(", ");

                if (sColTypeErp == "NUM")
                {
                    // NUM values go through sysStringToDecimalAsString and are written without
                    // quotes.
                    sb.Append(cConversions.sysStringToDecimalAsString(dRow[i].ToString(), false, 0));
                }
                else if (sColTypeErp == "DAT")
                {
                    // A date that parses is written as quoted yyyyMMdd; anything else has its
                    // first 8 characters quoted as they are.
                    if (cConversions.sysIsValidDate(dRow[i].ToString(), out outDateTime))
                        sb.Append(cStrings.sysQuotedStr(outDateTime.Year.ToString() + outDateTime.Month.ToString("D2") + outDateTime.Day.ToString("D2")));
                    else
                        sb.Append(cStrings.sysQuotedStr(cStrings.sysLeft(dRow[i].ToString(), 8)));
                }
                else if (sColTypeErp == "HOR")
                {
                    // A time must match HH:mm:ss exactly to become HHmmss, so "09:30:05" gives
                    // '093005'; anything else keeps its first 6 characters.
                    if (DateTime.TryParseExact(dRow[i].ToString(), "HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out outDateTime))
                        sb.Append(cStrings.sysQuotedStr(outDateTime.Hour.ToString("D2") + outDateTime.Minute.ToString("D2") + outDateTime.Second.ToString("D2")));
                    else
                        sb.Append(cStrings.sysQuotedStr(cStrings.sysLeft(dRow[i].ToString(), 6)));
                }
                else
                {
                    sValue = dRow[i].ToString().Trim();

                    // Text is trimmed. LOTLOT and LOTNSR always have quotes doubled, so O'Neil
                    // gives 'O''Neil'. Other fields are doubled too unless CFGChangeQuote is "1",
                    // which turns the quote into a backtick: 'O`Neil'.
                    if (sFieldRowId == "LOTLOT" || sFieldRowId == "LOTNSR" || sChangeQuote != "1")
                        sValue = sValue.Replace("'", "''");
                    else if (sChangeQuote == "1")
                        sValue = sValue.Replace("'", "`");

                    sb.Append(cStrings.sysQuotedStr(sValue));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the VALUES list for a row of raw file values, formatting each value like the
        /// DataRow overload. Before formatting, it first expands special tokens such as [EXTSTR:…],
        /// [FIRSTDAYOFMONTH:m-yyyy], [LASTDAYOFMONTH:m-yyyy] and [CD:…]. For transfer rows it
        /// validates with pValidateRow_New, and outside test mode a failing row is logged and
        /// skipped.
        /// </summary>
        public static string pCreateInsertValuesToPDASB(DataView dvFields, string sTableId, object[] dRow, DataTable dtMSSTable, ref string sMSG, bool bSpecialCalc, ref DataTable dtPocData, string sLogStamp, bool bIsTestMode, bool bIsTRF = false, bool bMyMSS = false)
        {
            StringBuilder sb = new StringBuilder();
            DateTime outDateTime;
            string sValuefromFile, sValue, sExtString = "", sExtStringResult = "";
            sMSG = "";
            string sColumnsError = "";

            // Only sColumnsError is used, not the return value. A non-empty list outside test mode
            // logs a warning keyed by the first three values and skips the row by returning "".
            // pAddLog writes its own result into sMSG.
            if (bIsTRF && !bMyMSS)
                pValidateRow_New(dvFields, dRow, out sColumnsError);

            if (sColumnsError != "")
            {
                if (!bIsTestMode)
                {
                    pAddLog(cDatabase.iSyncTerminal, sLogStamp, "Validation Error on Table " + sTableId + " - Record : " + dRow[0].ToString() + "-" + dRow[1].ToString() + "-" + dRow[2].ToString() + " - Columns: " + sColumnsError, "", "", cDatabase.LogStatus.Warning, 0, cDatabase.iLogType, out sMSG);
                    return "";
                }
            }

            int iFieldERPId = 6;
            int iFieldInternalValidate = 7;
            int iFieldRowId = 3;
            string sColTypeErp = "";
            string sColInternalValidate = "";
            string sFieldRowId = "";
            string sChangeQuote = cDatabase.pGetParValue("CFGChangeQuote");

            for (int i = 0; i < dRow.Count(); i++)
            {
                // Values and field rows are paired by position, so dvFields needs at least as many
                // rows as dRow has values.
                DataRow drField = dvFields[i].Row;

                sColTypeErp = drField[iFieldERPId].ToString();
                sColInternalValidate = drField[iFieldInternalValidate].ToString();
                sFieldRowId = drField[iFieldRowId].ToString();

                // These checks only set sMSG, naming the last failing column; the value is still
                // written. An ERP type shorter than two characters makes Substring throw, and this
                // method doesn't catch it.
                if (sColTypeErp.Substring(0, 2) == "CT")
                {
                    if (!cCountries.sysValidateCountryCode(dRow[i].ToString().Trim()))
                    {
                        sMSG = "Erro a validar a coluna " + i.ToString();
                    }
                }
                else if (sColInternalValidate != "")
                {
                    if (sColInternalValidate.IndexOf(";" + dRow[i].ToString().Trim() + ";") < 0)
                    {
                        sMSG = "Erro a validar a coluna " + i.ToString();
                    }
                }

                sValuefromFile = dRow[i].ToString();
                sValue = sValuefromFile;

                // The bSpecialCalc argument is overwritten for every value, so whatever the caller
                // passed has no effect.
                bSpecialCalc = false;
                // Special tokens are only looked for when the value contains '['. "DAYOFMONTH:"
                // covers both the FIRST and the LAST form.
                if (sValuefromFile.IndexOf("[") >= 0)
                    bSpecialCalc = sValuefromFile.IndexOf("[EXTSTR:") >= 0 || sValuefromFile.IndexOf("[GETDPN") >= 0 || sValuefromFile.IndexOf("[GETDOCSTR:") >= 0 || sValuefromFile.IndexOf("DAYOFMONTH:") >= 0 || sValuefromFile.IndexOf("[CD:") >= 0;

                if (bSpecialCalc)
                {
                    if (sValuefromFile.IndexOf("[EXTSTR:") >= 0)
                    {
                        // EXTSTR takes the text from "[EXTSTR:" to the last ']' and passes what
                        // lies between the 8-character prefix and that bracket to
                        // pCheckSpecialCalc_ExtractString. The result replaces the token inside
                        // the value, so surrounding text is kept.
                        sExtString = sValuefromFile.Substring(sValuefromFile.IndexOf("[EXTSTR:"));
                        sExtString = sExtString.Substring(0, sExtString.LastIndexOf("]") + 1);
                        sExtStringResult = cDatabase.pCheckSpecialCalc_ExtractString(sExtString.Substring(8, sExtString.Length - 9));
                        sValue = sValuefromFile.Replace(sExtString, sExtStringResult);
                    }

                    // GETDPNTPD, GETDPNSER and GETDOCSTR are only evaluated for ERP code 1; for
                    // other ERPs the value passes through unchanged. The first two share dtPocData
                    // with the caller by reference.
                    if (sValuefromFile.IndexOf("[GETDPNTPD:") >= 0)
                        if (cDatabase.pGetParValue("CFGERPCode") == "1")
                            sValue = cDatabase.pCheckSpecialCalc_GetDpnDoc(sValuefromFile, "TPD", ref dtPocData);

                    if (sValuefromFile.IndexOf("[GETDPNSER:") >= 0)
                        if (cDatabase.pGetParValue("CFGERPCode") == "1")
                            sValue = cDatabase.pCheckSpecialCalc_GetDpnDoc(sValuefromFile, "SER", ref dtPocData);

                    if (sValuefromFile.IndexOf("[GETDOCSTR:") >= 0)
                        if (cDatabase.pGetParValue("CFGERPCode") == "1")
                            sValue = cDatabase.pCheckSpecialCalc_GetDocStr(sValuefromFile);

                    if (sValuefromFile.IndexOf("[FIRSTDAYOFMONTH:") >= 0)
                    {
                        // "[FIRSTDAYOFMONTH:3-2024]" is reduced to "3-2024", which gives month
                        // "03", year "2024" and the value "20240301". The edit changes
                        // sValuefromFile itself, so the later checks see the reduced text, and
                        // every ']' in it is removed.
                        sValuefromFile = sValuefromFile.Replace("[FIRSTDAYOFMONTH:", "");
                        sValuefromFile = sValuefromFile.Replace("]", "");
                        string sMes = cConversions.sysStringToInt(cStrings.sysExtractString(sValuefromFile, 1, "-")).ToString("D2");
                        string sAno = cStrings.sysExtractString(sValuefromFile, 2, "-");
                        sValue = sAno + sMes + "01";
                    }


                    if (sValuefromFile.IndexOf("[CD:") >= 0)
                    {
                        // sysMiddle from position 4 with length minus 5 strips "[CD:" and one
                        // trailing character, so "[CD:10+5]" passes "10+5" to
                        // pCheckSpecialCalc_CalcDesc.
                        sValuefromFile = cStrings.sysMiddle(sValuefromFile, 4, sValuefromFile.Length - 5);
                        sValue = cDatabase.pCheckSpecialCalc_CalcDesc(sValuefromFile);
                    }

                    if (sValuefromFile.IndexOf("[LASTDAYOFMONTH:") >= 0)
                    {
                        sValuefromFile = sValuefromFile.Replace("[LASTDAYOFMONTH:", "");
                        sValuefromFile = sValuefromFile.Replace("]", "");
                        // February gets 29 days in every year divisible by 4, so
                        // "[LASTDAYOFMONTH:2-2024]" gives "20240229" and 2-2023 gives "20230228".
                        // A month outside 1–12 leaves the day part empty.
                        int mm = cConversions.sysStringToInt(cStrings.sysExtractString(sValuefromFile, 1, "-"));
                        int yy = cConversions.sysStringToInt(cStrings.sysExtractString(sValuefromFile, 2, "-"));
                        string ld = "";
                        //calcular o ultimo dia do mês
                        switch (mm)
                        {
                            case 1:
                            case 3:
                            case 5:
                            case 7:
                            case 8:
                            case 10:
                            case 12:
                                ld = "31";
                                break;
                            case 2:
                                if (yy % 4 == 0)
                                    ld = "29";
                                else
                                    ld = "28";
                                break;
                            case 4:
                            case 6:
                            case 9:
                            case 11:
                                ld = "30";
                                break;
                        }
                        sValue = yy.ToString() + mm.ToString("D2") + ld;
                    }
                }

                if (sb.ToString() != "")
                    sb.Append(", ");

                if (sColTypeErp == "NUM")
                {
                    sb.Append(cConversions.sysStringToDecimalAsString(sValue, false, 0));
                }
                else if (sColTypeErp == "DAT")
                {
                    // The DAT and HOR branches try the raw file value first and only fall back to
                    // the computed sValue. A special token therefore takes effect only when the
                    // raw text is not a date or time, so the FIRSTDAYOFMONTH example is written as
                    // '20240301'.
                    if (cConversions.sysIsValidDate(dRow[i].ToString(), out outDateTime))
                        sb.Append(cStrings.sysQuotedStr(outDateTime.Year.ToString() + outDateTime.Month.ToString("D2") + outDateTime.Day.ToString("D2")));
                    else
                        sb.Append(cStrings.sysQuotedStr(cStrings.sysLeft(sValue, 8)));
                }
                else if (sColTypeErp == "HOR")
                {
                    if (DateTime.TryParseExact(dRow[i].ToString(), "HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out outDateTime))
                        sb.Append(cStrings.sysQuotedStr(outDateTime.Hour.ToString("D2") + outDateTime.Minute.ToString("D2") + outDateTime.Second.ToString("D2")));
                    else
                        sb.Append(cStrings.sysQuotedStr(cStrings.sysLeft(sValue, 6)));
                }
                else
                {
                    sValue = sValue.Trim();
                    if (sFieldRowId == "LOTLOT" || sFieldRowId == "LOTNSR" || sChangeQuote != "1")
                        sValue = sValue.Replace("'", "''");
                    else if (sChangeQuote == "1")
                        sValue = sValue.Replace("'", "`");

                    sb.Append(cStrings.sysQuotedStr(sValue));
                }
            }

            // For transfer rows the validation list is added as one extra value at the end, empty
            // when every column passed.
            if (bIsTRF)
                sb.Append(", " + cStrings.sysQuotedStr(sColumnsError));

            return sb.ToString();
        }

        /// <summary>
        /// Fills the {0}, {1}, … placeholders in sDelete with the row's primary-key values, i.e.
        /// fields whose position 8 equals 1, in field order. They are formatted like insert values,
        /// and non-key columns are skipped without advancing the counter. With keys A (NUM) and B
        /// (text "X"), "WHERE A = {0} AND B = {1}" becomes "WHERE A = &lt;number&gt; AND B = 'X'".
        /// A placeholder with no matching key stays in the text.
        /// </summary>
        public static void pCreateInsertDeleteValuesToPDASB(DataView dvFields, string sTableId, object[] dRow, DataTable dtMSSTable, ref string sMSG, ref string sDelete)
        {
            DateTime outDateTime;
            string sValue;

            sMSG = "";


            int iFieldERPId = 6;
            int iFieldInternalValidate = 7;
            int iFieldRowId = 3;
            int iFieldIsPrimaryKey = 8;

            string sColTypeErp = "";
            string sColInternalValidate = "";

            string sFieldRowId = "";

            int iIsPrimaryKey = 0;

            string sChangeQuote = cDatabase.pGetParValue("CFGChangeQuote");

            int iParams = 0;

            for (int i = 0; i < dRow.Count(); i++)
            {
                iIsPrimaryKey = cConversions.sysStringToInt(dvFields[i].Row[iFieldIsPrimaryKey].ToString());

                if (iIsPrimaryKey != 1)
                {
                    continue;
                }

                sColTypeErp = dvFields[i].Row[iFieldERPId].ToString();
                sColInternalValidate = dvFields[i].Row[iFieldInternalValidate].ToString();
                sFieldRowId = dvFields[i].Row[iFieldRowId].ToString();


                sValue = dRow[i].ToString();

                if (sColTypeErp == "NUM")
                {
                    sDelete = sDelete.Replace("{" + iParams + "}", cConversions.sysStringToDecimalAsString(sValue, false, 0));
                    iParams += 1; //continuar o id da tabela que representa os campos
                }
                else if (sColTypeErp == "DAT")
                {
                    if (cConversions.sysIsValidDate(dRow[i].ToString(), out outDateTime))
                        sDelete = sDelete.Replace("{" + iParams + "}", cStrings.sysQuotedStr(outDateTime.Year.ToString() + outDateTime.Month.ToString("D2") + outDateTime.Day.ToString("D2")));
                    else
                        sDelete = sDelete.Replace("{" + iParams + "}", cStrings.sysQuotedStr(cStrings.sysLeft(sValue, 8)));

                    iParams += 1;
                }
                else if (sColTypeErp == "HOR")
                {
                    if (DateTime.TryParseExact(dRow[i].ToString(), "HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out outDateTime))
                        sDelete = sDelete.Replace("{" + iParams + "}", cStrings.sysQuotedStr(outDateTime.Hour.ToString("D2") + outDateTime.Minute.ToString("D2") + outDateTime.Second.ToString("D2")));
                    else
                        sDelete = sDelete.Replace("{" + iParams + "}", cStrings.sysQuotedStr(cStrings.sysLeft(sValue, 6)));
                    iParams += 1;
                }
                else
                {
                    sValue = sValue.Trim();

                    if (sFieldRowId == "LOTLOT" || sFieldRowId == "LOTNSR" || sChangeQuote != "1")
                        sValue = sValue.Replace("'", "''");
                    else if (sChangeQuote == "1")
                        sValue = sValue.Replace("'", "`");

                    sDelete = sDelete.Replace("{" + iParams + "}", cStrings.sysQuotedStr(sValue));
                    iParams += 1;
                }
            }
        }

        #endregion

        #region BOConfigs
        public static DataTable dtBOConfigs = new DataTable();

        /// <summary>
        /// Replaces the BOMSCFG cache of group, parameter and value that pGetBOConfigValue reads.
        /// The null check skips clearing when the field holds no table.
        /// </summary>
        public static void pLoadBOConfigs(out string sErro)
        {
            if (dtBOConfigs != null)
            {
                dtBOConfigs.Rows.Clear();
                dtBOConfigs.Columns.Clear();
            }

            dtBOConfigs = cDatabase.BO_RunQryWithResult("SELECT CFGGRP, CFGPAR, CFGVAL FROM BOMSCFG", out sErro);
        }

        /// <summary>
        /// Returns CFGVAL for a group and parameter from the cached BOMSCFG rows, the first match
        /// if several exist, or "" when nothing matches.
        /// </summary>
        public static string pGetBOConfigValue(string sGroup, string sParName)
        {
            DataRow[] drConfigs = dtBOConfigs.Select("CFGGRP = '" + sGroup + "' AND CFGPAR = '" + sParName + "'");

            if (drConfigs.Length > 0)
                return drConfigs[0]["CFGVAL"].ToString();
            else
                return "";
        }
        #endregion

        #region Language

        /// <summary>
        /// Language ids run from 1 to 4 in the same order as aLanguagesPrefixes.
        /// </summary>
        public static int iLangPT = 1;
        public static int iLangES = 2;
        public static int iLangEN = 3;
        public static int iLangFR = 4;

        /// <summary>
        /// The array is zero-based, so language id n lines up with element n - 1; for example
        /// iLangEN (3) lines up with "en".
        /// </summary>
        public static string[] aLanguagesPrefixes = new string[] { "pt", "es", "en", "fr" };

        #endregion
    }
}
