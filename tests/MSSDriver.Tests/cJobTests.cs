/*
 * Runs one cDriver job per test against the shared BackOffice database. Each test seeds the tables
 * it reads through the cTestDb helpers, then asserts on return values, the sMsg message and rows
 * read back with pQuery. cDriver and cDatabase keep static state (current user, salesman, sync
 * rows, definitions), so each test resets what it depends on. Tests call the matching load
 * (pLoadSalesmanTables, pLoadDocuments, pLoadBOConfigs, pLoadLogs) before the lookups that read
 * its result.
 */
using System.Data;
using MSSDatabase;
using MSSDriver;
using Xunit;
using static MSSDriver.Tests.cTestDb;

namespace MSSDriver.Tests
{
    //Um teste por cada trabalho do cDriver
    public class cJobTests
    {
        /// <summary>
        /// Reused as the out/ref message of many calls; each call overwrites it, so an assert
        /// checks only the call just before it.
        /// </summary>
        private string sMsg;

        [Fact]
        public void Salesman_of_the_current_user()
        {
            // pSalesman seeds BOERPMSUSR with A1 as its third value, and the row it returns
            // carries it as USRArmazem.
            Assert.Equal("A1", pSalesman()["USRArmazem"]);
            Assert.Equal("V1", cDriver.pGetCodeCurrentSalesmanBY(out sMsg));

            // sUser is static; a user with no seeded row makes both lookups return null with the
            // same message naming that user.
            cDatabase.sUser = "nobody";
            Assert.Null(cDriver.pGetCurrentSalesmanByTerm(out sMsg));
            Assert.Equal("Não existe nenhum vendedor para o utilizador <nobody>", sMsg);
            Assert.Null(cDriver.pGetCodeCurrentSalesmanBY(out sMsg));
            Assert.Equal("Não existe nenhum vendedor para o utilizador <nobody>", sMsg);
        }

        [Fact]
        public void Last_sync_bookkeeping()
        {
            pSalesman();
            // Values are (id, table, VTBLSync, VTBLKill, date, time); the second row is keyed
            // MSS*TBL*EST instead of a salesman code.
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')", "('MSS*TBL*EST', 'EST', 1, 0, '20240101', '000000')");
            string sDate, sTime;
            cDriver.pGetLastSync("CLI", out sDate, out sTime);
            Assert.Equal("20240315|102000", sDate + "|" + sTime);
            // Passing true makes the lookup find the EST row keyed MSS*TBL*EST.
            cDriver.pGetLastSync("EST", true, out sDate, out sTime);
            Assert.Equal("20240101|000000", sDate + "|" + sTime);

            // Stamps have 17 digits; the asserts below show the first 8 stored as date and the
            // next 6 as time, so 20241231235959123 gives 20241231 and 235959.
            cDriver.pSetSalesmanTableLastSync("20241231235959123", "CLI", out sMsg);
            cDriver.pSetSalesmanLastSync("20241130080910123", out sMsg);
            cDriver.pSetSalesmanLastDashboardSync("20241029070809123", out sMsg);
            // This stamp lands on the EST sync row, not on BOERPMSUSR.
            cDriver.pSetSalesmanLastDashboardTerSync("20240928060708123", out sMsg);
            // Checks only the last of the four calls, since each overwrites sMsg.
            Assert.Equal("", sMsg);

            // Ordered by VTBLTblID, row 0 is CLI and row 1 is EST.
            DataTable dtSync = pQuery("SELECT VTBLLastSyncDate, VTBLLastSyncTime FROM BOERPUSRSync ORDER BY VTBLTblID");
            Assert.Equal("20241231|235959", dtSync.Rows[0][0] + "|" + dtSync.Rows[0][1]);
            Assert.Equal("20240928|060708", dtSync.Rows[1][0] + "|" + dtSync.Rows[1][1]);
            DataRow drUser = pQuery("SELECT USRLastSyncDate, USRLastSyncTime, USRLastSyncYearDash, USRLastSyncMonthDash FROM BOERPMSUSR").Rows[0];
            // Date and time come from pSetSalesmanLastSync; year 2024 and month 10 come from the
            // dashboard stamp 20241029070809123.
            Assert.Equal("20241130|080910|2024|10", string.Join("|", drUser.ItemArray));
        }

        [Fact]
        public void Tables_to_sync_and_to_kill()
        {
            DataRow drSalesman = pSalesman();
            DataRow drTable = pTableDef("CLI", "1, '', '', 'CLI', 0, 0, '', '', '', '', ''");
            // V2's row has VTBLSync 0; V1's has VTBLSync 1 and VTBLKill 2.
            pSync("('V2', 'CLI', 0, 0, '20240315', '102000')", "('V1', 'CLI', 1, 2, '20240315', '102000')");
            // V1's list of SQL numbers for CLI.
            pSeed("BOERPUSRTables", "('V1', 'CLI', '#1#3#')");
            cDriver.pLoadSalesmanTables(out sMsg);

            // 3 is in #1#3# and 2 is not, so only 3 syncs.
            Assert.True(cDriver.pCheckTableToSync("CLI", 3));
            Assert.False(cDriver.pCheckTableToSync("CLI", 2));
            Assert.True(cDriver.pCheckTableToKill(drTable, drSalesman));
        }

        [Fact]
        public void Documents()
        {
            // Two document types that differ, among other values, in the last column: 1 for FT, 0
            // for GR.
            pSeed("BOERPMSTPD", "('FT', 'FTERP', 'A', 'Fatura', 1)", "('GR', 'GRERP', 'A', 'Guia', 0)");
            cDriver.pLoadDocuments(out sMsg);

            Assert.Equal("FTERP", cDriver.pGetDocumentByMSSCode("FT", out sMsg)["DOCERP"]);
            Assert.Equal("FT", cDriver.pGetDocumentByERPCode("FTERP", out sMsg)["TPDCOD"]);
            // GRERP is seeded yet not returned, and sMsg gives the not-configured message.
            Assert.Null(cDriver.pGetDocumentByERPCode("GRERP", out sMsg));
            Assert.Equal("O documento não está configurado", sMsg);
        }

        [Fact]
        public void Sync_logs()
        {
            // Both log tables start empty, so Rows[0] and the queries below see only this test's
            // rows.
            pSeed("MSLOG");
            pSeed("BOERPUSRLogs");
            cDatabase.sUser = "u1";

            // Terminal 7, status Success, type 2; the assert below expects the apostrophe back
            // intact.
            cDriver.pAddLog(7, "20240315102000000", "Início d'a sync", "", "", cDatabase.LogStatus.Success, 0, (cDatabase.LogTypes)2, out sMsg);
            Assert.Equal("", sMsg);
            // Updates the log with this stamp: Error reads back as LOGSTS 2, and the observation
            // and reference are stored as given.
            cDriver.pSetLogStatus("20240315102000000", cDatabase.LogStatus.Error, "Falhou 'x'", "REF1", out sMsg);
            cDriver.pLoadLogs("20240315102000000");
            DataRow drLog = cDriver.dtDrvLogs.Rows[0];
            Assert.Equal("Início d'a sync|2|2|Falhou 'x'|REF1|7", drLog["LOGMSG"] + "|" + drLog["LOGTYP"] + "|" + drLog["LOGSTS"] + "|" + drLog["LOGOBS"] + "|" + drLog["LOGREF"] + "|" + drLog["LOGTER"]);

            // Writes to BOERPUSRLogs under the current user u1, storing Information as
            // InfoIcon.ico.
            cDriver.pAddVendLog("20240315102000000", cDatabase.LogStatus.Information, (cDatabase.LogTypes)2, out sMsg);
            Assert.Equal("InfoIcon.ico", pQuery("SELECT USRLStatus FROM BOERPUSRLogs WHERE USRLVendIdx = 'u1' AND USRLType = 2").Rows[0][0]);
            // Updates the row with the same stamp; Warning becomes WarningIcon.ico.
            cDriver.pSetSalesmanLogStatus("20240315102000000", cDatabase.LogStatus.Warning, out sMsg);
            Assert.Equal("WarningIcon.ico", pQuery("SELECT USRLStatus FROM BOERPUSRLogs WHERE USRLStamp = '20240315102000000'").Rows[0][0]);
        }

        [Fact]
        public void Table_definitions()
        {
            // Version 1 holds CLI (TDNSQL 1), DCC (11) and ETA (25); ART belongs to version 2 and
            // never appears.
            pSeed("BOERPTableDefs", "('1', 'CLI', 3, 1, '', '', 'CLI', 0, 0, '', '', '', '', '', 0)", "('1', 'DCC', 3, 11, '', '', '', 0, 0, '', '', '', '', '', 0)",
                "('1', 'ETA', 3, 25, '', '', '', 0, 0, '', '', '', '', '', 0)", "('2', 'ART', 3, 1, '', '', '', 0, 0, '', '', '', '', '', 0)");

            // The default load keeps two of the three version-1 rows.
            cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3);
            Assert.Equal(2, cDriver.dtTableDefs.Rows.Count);
            // The third argument true loads all three.
            cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3, true);
            Assert.Equal(3, cDriver.dtTableDefs.Rows.Count);
            // The fourth argument true leaves only ETA.
            cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3, false, true);
            Assert.Equal("ETA", cDriver.dtTableDefs.Rows[0]["TDTableID"]);
            Assert.Single(cDriver.dtTableDefs.Rows);
            // EST and OBJ are not seeded, so the fifth argument true must make the load supply
            // TDNSQL 99 rows for EST, ETA and OBJ.
            cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3, false, false, true);
            Assert.Equal(3, cDriver.dtTableDefs.Select("TDNSQL = 99 AND TDTableID IN ('EST', 'ETA', 'OBJ')").Length);
        }

        [Fact]
        public void Field_maps()
        {
            // Only CLICOD is mapped at FMNSQL 1, to CLI.Cliente; CLIACL_1 is field 2.
            pFields("CLI", new[] { "CLICOD,STR,,1", "CLIACL_1,STR,,0" }, "CLI.Cliente");
            pRun("INSERT INTO BOERPFieldMaps VALUES ('1', 3, 'CLI', 11, 2, '´X´')");
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')");
            // Set directly because pSalesman is not called; the last assert shows the result
            // follows V1's VTBLSync.
            cDatabase.sSalesMan = "V1";

            cDriver.pLoadFieldMaps("1", (cDatabase.ERPs)3);
            // Without the true flag the FMNSQL 11 field is not loaded, so null.
            Assert.Null(cDriver.pGetCamposUtilizadorTable("CLI", out sMsg));
            cDriver.pLoadFieldMaps("1", (cDatabase.ERPs)3, true);
            DataRow[] drUserFields = cDriver.pGetCamposUtilizadorTable("CLI", out sMsg);
            Assert.Single(drUserFields);
            Assert.Equal("CLIACL_1", cDriver.pGetMSSField(drUserFields[0], "CLI"));

            // With V1's CLI row at VTBLSync 0 the same call returns null, even though V2 syncs
            // CLI.
            pSync("('V1', 'CLI', 0, 0, '20240315', '102000')", "('V2', 'CLI', 1, 0, '20240315', '102000')");
            Assert.Null(cDriver.pGetCamposUtilizadorTable("CLI", out sMsg));
        }

        [Fact]
        public void Keywords()
        {
            pPars("CFGERPCode", "12", "CFGExportStocks", "1");
            // Terminal 4's row, chosen through iSyncTerminal below, supplies RA for [IVAREGIME].
            pSeed("MSTER", "(4, 'RIFA', 'RA')");
            // u1's MSUSM row supplies C9 for [MYMSSCLI].
            pSeed("MSUSM", "('u1', 'C9', 'L9')");
            DataRow drSalesman = pSalesman();
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')");
            cDatabase.iSyncTerminal = 4;

            string sSQL = cDriver.pCheckKeywords(drSalesman, "[VENDID] [VENDARMG] [SYNDATA] [SYNHORAHMS] [ARTEXT] [IVAREGIME] [MYMSSCLI] [SQLLOOP]", "CLI", 2, 1, 0, false, true);
            // V1's sync row 20240315/102000 renders as 20240315 and 10:20:00, and ARMG comes from
            // the MSUSR row.
            Assert.Equal("V1 ARMG 20240315 10:20:00 1 RA C9 2", sSQL);
        }

        [Fact]
        public void Export_select()
        {
            pPars();
            // Associates #V2#, so the vendor filter ORs V1 and V2.
            DataRow drSalesman = pSalesman("#V2#");
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')");
            // Filter CLI.Inactivo = 0, a LEFT join written with @LEFT@/@ON@ marks, master CLI,
            // date and time fields CLI.DataAlt/CLI.HoraAlt, vendor field CLI.Vendedor.
            DataRow drTable = pTableDef("CLI", "1, 'CLI.Inactivo = 0', '@LEFT@ZONAS@ON@ZONAS.Zona = CLI.Zona', 'CLI', 0, 0, '', 'CLI.DataAlt', 'CLI.HoraAlt', 'CLI.Vendedor', ''");
            // CLIDTC is DAT, so the SELECT wraps it in CONVERT(VARCHAR(24), …, 126).
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,,1", "CLIDTC,DAT,,0" }, "CLI.Cliente", "CLI.DataCriacao");

            int iStart, iEnd;
            // pCheckSQLLoop reads the {2..3} prefix into 2 and 3 and returns the SELECT without
            // it.
            string sSQL = cDriver.pCheckSQLLoop("{2..3}" + cDriver.pConstruct_SELECT_SQL(drTable, drSalesman, dvFields, "E"), out iStart, out iEnd);
            Assert.Equal("2..3", iStart + ".." + iEnd);
            // Last sync 20240315/102000 becomes a later date, or the same date at or after
            // 10:20:00; the table filter comes last.
            Assert.Equal("SELECT CLI.Cliente AS CLICOD, CONVERT(VARCHAR(24), CLI.DataCriacao, 126) AS CLIDTC FROM CLI WITH (nolock)  LEFT JOIN ZONAS WITH (nolock) ON ZONAS.Zona = CLI.Zona"
                + " WHERE (CLI.Vendedor = 'V1' OR CLI.Vendedor = 'V2') AND ((CLI.DataAlt > '20240315') OR ((CLI.DataAlt = '20240315') AND (CLI.HoraAlt >= '10:20:00'))) AND CLI.Inactivo = 0", sSQL);
        }

        [Fact]
        public void Dashboard_and_MyMSS_selects()
        {
            DataView dvFields = pFields("USM", new[] { "USMCLI,STR,,1", "USMST3,STR,,0", "USMLCE,STR,,0" });
            cDatabase.sUser = "u1";
            cDatabase.sSalesMan = "V1";

            // USMST3 is left out; only the current user u1's rows are read.
            Assert.Equal("SELECT USMCLI,USMLCE FROM MSUSM WHERE USMUSR = 'u1'", cDriver.pConstruct_SELECT_SQL_MyMSS(dvFields, "USM"));
            Assert.EndsWith("FROM MSOBJ OBJ WITH(NOLOCK) WHERE OBJVND = 'V1'", cDriver.pConstruct_SELECT_SQL_Dashboard(dvFields, "OBJ"));
        }

        [Fact]
        public void Row_validation()
        {
            // CLICOD must not be empty, CLIPAI must be a country code, and CLITIP must be one of
            // ;A;B;.
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,[NOTEMPTY],1", "CLIPAI,CT,,0", "CLITIP,STR,;A;B;,0" });
            DataTable dtRows = new DataTable();
            dtRows.Columns.Add("CLICOD");
            dtRows.Columns.Add("CLIPAI");
            dtRows.Columns.Add("CLITIP");
            int iColError;

            Assert.True(cDriver.pValidateRow(dvFields, dtRows.Rows.Add("C1", "pt", "B"), out iColError));
            Assert.False(cDriver.pValidateRow(dvFields, dtRows.Rows.Add("C1", "PT", "C"), out iColError));
            // Zero-based index of the failing column, CLITIP with C.
            Assert.Equal(2, iColError);

            string sColsError;
            // The _New variant returns true here yet lists every failing column, zero-based and
            // comma-separated: empty CLICOD and C.
            Assert.True(cDriver.pValidateRow_New(dvFields, new object[] { "", "PT", "C" }, out sColsError));
            Assert.Equal("0,2", sColsError);
        }

        [Fact]
        public void Terminal_rows_to_sql_values()
        {
            // With CFGChangeQuote 1 an apostrophe becomes a backtick instead of being doubled.
            pPars("CFGChangeQuote", "1");
            DataView dvFields = pFields("DCC", new[] { "DCCNDC,NUM,,1", "DCCDTA,DAT,,1", "DCCHOR,HOR,,0", "DCCOBS,STR,,0" });
            DataTable dtRows = new DataTable();
            foreach (DataRowView drv in dvFields)
                dtRows.Columns.Add(drv["FDName"].ToString());
            // "12,5" becomes 12.5, the ISO date becomes 20240315, the time becomes 102030, and the
            // text is trimmed.
            object[] aRow = new object[] { "12,5", "2024-03-15T10:20:00", "10:20:30", " d'Ávila " };
            DataTable dtPocData = null;

            Assert.Equal("12.5, '20240315', '102030', 'd`Ávila'", cDriver.pCreateInsertValuesToPDASB(dvFields, "DCC", dtRows.Rows.Add(aRow)));
            Assert.Equal("12.5, '20240315', '102030', 'd`Ávila'", cDriver.pCreateInsertValuesToPDASB(dvFields, "DCC", aRow, dtRows, ref sMsg, false, ref dtPocData, "", false));
            string sDelete = "DELETE FROM MSDCC WHERE DCCNDC = {0} AND DCCDTA = {1}";
            // Fills {0} and {1} with the values of the key fields DCCNDC and DCCDTA, in field
            // order.
            cDriver.pCreateInsertDeleteValuesToPDASB(dvFields, "DCC", aRow, dtRows, ref sMsg, ref sDelete);
            Assert.Equal("DELETE FROM MSDCC WHERE DCCNDC = 12.5 AND DCCDTA = '20240315'", sDelete);
        }

        [Fact]
        public void Gco_operator_of_a_delegation()
        {
            // Entries are split by £ and fields by §: delegation, user, password.
            pPars("CFGOperadoresGCO", "1§op1§pw1£2§op2§pw2");
            string sUser, sPass;

            cDriver.pGetGcoOper(2, out sUser, out sPass);
            Assert.Equal("op2/pw2", sUser + "/" + sPass);
            // With no entry for 3, or no parameter at all, both outputs are empty.
            cDriver.pGetGcoOper(3, out sUser, out sPass);
            Assert.Equal("/", sUser + "/" + sPass);

            pPars();
            cDriver.pGetGcoOper(1, out sUser, out sPass);
            Assert.Equal("/", sUser + "/" + sPass);
        }

        [Fact]
        public void BackOffice_configuration()
        {
            // pPars stores every parameter under group ERP, so group GERAL below finds nothing.
            pPars("CFGNivFam", "2");
            cDriver.pLoadBOConfigs(out sMsg);

            Assert.Equal("2", cDriver.pGetBOConfigValue("ERP", "CFGNivFam"));
            Assert.Equal("", cDriver.pGetBOConfigValue("GERAL", "CFGNivFam"));
        }
    }
}
