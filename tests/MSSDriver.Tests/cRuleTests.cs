/*
 * Pins down, job by job, the rules the cDriver jobs rely on: sync and kill decisions, export
 * SELECT building, keyword substitution, row validation, insert values, document lookups and
 * database errors. Each test reseeds its tables through cTestDb and reloads cDriver's static
 * state, then compares exact strings, so a changed rule shows up as a string mismatch. pSelect
 * builds one fixed CLI setup, so the SELECT tests differ only in table-definition values, salesman
 * and flag.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Odbc;
using MSSDatabase;
using MSSDriver;
using Xunit;
using static MSSDriver.Tests.cTestDb;

namespace MSSDriver.Tests
{
    //As regras em que os trabalhos assentam
    public class cRuleTests
    {
        private string sMsg;

        #region Sync

        [Fact]
        public void LastSync_defaults_when_the_table_has_no_sync_row()
        {
            pSalesman();
            // With no sync rows there is no CLI row, so the defaults 19000101 and 000000 come
            // back.
            pSync();
            string sDate, sTime;
            cDriver.pGetLastSync("CLI", out sDate, out sTime);

            Assert.Equal("19000101|000000", sDate + "|" + sTime);
        }

        [Fact]
        public void TableToSync_follows_VTBLSync_the_SQL_list_and_the_advanced_mode()
        {
            pSalesman();
            // CLI has VTBLSync 0; ART has VTBLSync 1 but an empty SQL list.
            pSync("('V1', 'CLI', 0, 0, '20240315', '102000')", "('V1', 'ART', 1, 0, '20240315', '102000')");
            pSeed("BOERPUSRTables", "('V1', 'ART', '')");
            cDriver.pLoadSalesmanTables(out sMsg);
            Assert.False(cDriver.pCheckTableToSync("CLI", 1));
            Assert.False(cDriver.pCheckTableToSync("ART", 1));

            // TDNSQL 99 with the sixth value 1 and an SQL text syncs, even though CLI's row has
            // VTBLSync 0.
            pTableDef("CLI", "99, '', '', '', 0, 1, 'SELECT 1', '', '', '', ''");
            Assert.True(cDriver.pCheckTableToSync("CLI", 99));
            pTableDef("CLI", "99, '', '', '', 0, 0, 'SELECT 1', '', '', '', ''");
            Assert.False(cDriver.pCheckTableToSync("CLI", 99));
        }

        [Fact]
        public void TableToKill_follows_VTBLKill_and_spares_the_special_tables()
        {
            // CFGExportStocks 0, and the salesman has all-records set.
            pPars("CFGExportStocks", "0");
            DataRow drSalesman = pSalesman(iAllRecords: 1);
            // VTBLKill is 1 for CLI, ARTEX1 and ART, and 2 for DCCANU.
            pSync("('V1', 'CLI', 1, 1, '20240315', '102000')", "('V1', 'ARTEX1', 1, 1, '', '')", "('V1', 'ART', 1, 1, '', '')", "('V1', 'DCCANU', 1, 2, '', '')");

            Assert.True(cDriver.pCheckTableToKill(pTableDef("CLI", "1, '', '', 'CLI', 0, 0, '', 'CLI.DataAlt', '', '', ''"), drSalesman));
            // ARTEX1, ART and DCCANU are spared here.
            Assert.False(cDriver.pCheckTableToKill(pTableDef("ARTEX1", "1, '', '', 'ART', 0, 0, '', '', '', '', ''"), drSalesman));
            Assert.False(cDriver.pCheckTableToKill(pTableDef("ART", "1, '', '', 'ART', 0, 0, '', '', '', '', ''"), drSalesman));
            Assert.False(cDriver.pCheckTableToKill(pTableDef("DCCANU", "1, '', '', 'DCC', 0, 0, '', '', '', '', ''"), drSalesman));
            // ZON has no sync row and the salesman is null, yet it is killed.
            Assert.True(cDriver.pCheckTableToKill(pTableDef("ZON", "1, '', '', 'ZON', 0, 0, '', '', '', '', ''"), null));

            // Without all-records the same CLI is no longer killed.
            drSalesman = pSalesman();
            Assert.False(cDriver.pCheckTableToKill(pTableDef("CLI", "1, '', '', 'CLI', 0, 0, '', 'CLI.DataAlt', '', '', ''"), drSalesman));
        }

        #endregion

        #region Export SELECT

        //SELECT da tabela CLI (CLICOD chave, CLIDTC data, CLIVAL número sem mapeamento) para o vendedor V1
        private string pSelect(DataRow drSalesman, string sTableValues, string sFlag = "E")
        {
            // Every SELECT here reads V1's CLI sync date 20240315 and time 102000; CLIVAL has no
            // map.
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')");
            DataRow drTable = pTableDef("CLI", sTableValues);
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,,1", "CLIDTC,DAT,,0", "CLIVAL,NUM,,0" }, "CLI.Cliente", "CLI.DataCriacao");
            return cDriver.pConstruct_SELECT_SQL(drTable, drSalesman, dvFields, sFlag);
        }

        [Fact]
        public void Select_takes_the_advanced_SQL_and_needs_a_master_table()
        {
            pPars();
            DataRow drSalesman = pSalesman();

            // With the sixth value 1 the seventh is returned as the SELECT, its ´ marks turned
            // into quotes.
            Assert.Equal("SELECT 'x' FROM T", pSelect(drSalesman, "1, '', '', 'CLI', 0, 1, 'SELECT ´x´ FROM T', '', '', '', ''"));
            // An empty master table gives an empty SELECT.
            Assert.Equal("", pSelect(drSalesman, "1, '', '', '', 0, 0, '', '', '', '', ''"));
        }

        [Fact]
        public void Select_for_delete_keeps_the_primary_keys_and_the_validate_filter()
        {
            pPars();

            // Flag D selects the table id and the key columns only, drops CLI.Inactivo = 0 and the
            // date filter, and keeps the validate filter.
            Assert.Equal("SELECT 'CLI', CLI.Cliente AS CLICOD FROM CLI WITH (nolock)  WHERE CLI.Valido = 1",
                pSelect(pSalesman(), "1, 'CLI.Inactivo = 0', '', 'CLI', 0, 0, '', 'CLI.DataAlt', '', '', 'CLI.Valido = 1'", "D"));
        }

        [Fact]
        public void Select_for_PHC_has_no_CONVERT_no_nolock_and_unquoted_dates()
        {
            pPars("CFGERPCode", "1");

            // @JOIN@ and @RIGHT@ become JOIN and RIGHT JOIN without nolock; the date is compared
            // unquoted with >= and has no time term; CLIDTC is not converted and the unmapped
            // CLIVAL is 0.
            Assert.Equal("SELECT  DISTINCT CLI.Cliente AS CLICOD, CLI.DataCriacao AS CLIDTC, 0 AS CLIVAL FROM CLI JOIN ZONAS ON ZONAS.Zona = CLI.Zona RIGHT JOIN PAIS ON PAIS.Cod = CLI.Pais WHERE ((CLI.DataAlt >= 20240315))",
                pSelect(pSalesman(), "1, '', '@JOIN@ZONAS@ON@ZONAS.Zona = CLI.Zona@RIGHT@PAIS@ON@PAIS.Cod = CLI.Pais', 'CLI', 1, 0, '', 'CLI.DataAlt', '', '', ''"));
        }

        [Fact]
        public void Select_filters_the_salesman_with_vendor_0_and_associates()
        {
            pPars();

            // IncludeVend0 1 adds '0' after V1, followed by the #-wrapped associates V2 and V3,
            // then the ;-separated V4 and V5.
            Assert.EndsWith(" WHERE (CLI.Vendedor = 'V1' OR CLI.Vendedor = '0' OR CLI.Vendedor = 'V2' OR CLI.Vendedor = 'V3' OR CLI.Vendedor = 'V4' OR CLI.Vendedor = 'V5')",
                pSelect(pSalesman("#V2##V3#", "V4;V5", 0, 1), "1, '', '', 'CLI', 0, 0, '', '', '', 'CLI.Vendedor', ''"));
            // The empty entry left by ## adds nothing.
            Assert.EndsWith(" WHERE (CLI.Vendedor = 'V1' OR CLI.Vendedor = 'V2')",
                pSelect(pSalesman("#V2##"), "1, '', '', 'CLI', 0, 0, '', '', '', 'CLI.Vendedor', ''"));
        }

        [Fact]
        public void Select_with_all_records_drops_the_date_filter()
        {
            pPars();

            // All-records drops the DataAlt/HoraAlt filter and keeps only the table filter.
            Assert.EndsWith("FROM CLI WITH (nolock)  WHERE CLI.Inactivo = 0", pSelect(pSalesman(iAllRecords: 1), "1, 'CLI.Inactivo = 0', '', 'CLI', 0, 0, '', 'CLI.DataAlt', 'CLI.HoraAlt', '', ''"));
        }

        #endregion

        #region Keywords

        [Fact]
        public void Keywords_take_month_and_day_from_the_sync_date()
        {
            pPars();
            pSalesman();
            pSync("('V1', 'CLI', 1, 0, '20240315', '102000')");

            // The sync date 20240315 gives 2024, 03, 15 and 15-03-2024; with a null salesman the
            // dashboard pair gives 2024 and 03.
            Assert.Equal("2024-03-15 15-03-2024 202403", cDriver.pCheckKeywords(null, "[SYNDATAANO]-[SYNDATAMES]-[SYNDATADIA] [SYNDATADMA] [VENDLASTYEARDASH][VENDLASTMONTHDASH]", "CLI", 1, 1));
        }

        [Fact]
        public void Keywords_dashboard_month_of_January_is_December_of_the_year_before()
        {
            pPars();

            // pSalesman stores dashboard year 2024 and month 01, which come out as 2023-12.
            Assert.Equal("2023-12", cDriver.pCheckKeywords(pSalesman(), "[VENDLASTYEARDASH]-[VENDLASTMONTHDASH]", "CLI", 1, 1));
        }

        [Fact]
        public void Keywords_quote_the_associates_except_for_ERPs_1_to_3()
        {
            pPars();
            DataRow drSalesman = pSalesman("#V2#", "V4");
            // With ERP 3, V1, associate V2 and V4 are listed unquoted.
            Assert.Equal("IN (V1,V2,V4)", cDriver.pCheckKeywords(drSalesman, "IN ([VENDIDASSOCIATE])", "CLI", 1, 1));

            pPars("CFGERPCode", "4");
            // Only the parameter changes, with no salesman reload, and ERP 4 quotes each code.
            Assert.Equal("IN ('V1','V2','V4')", cDriver.pCheckKeywords(drSalesman, "IN ([VENDIDASSOCIATE])", "CLI", 1, 1));
        }

        #endregion

        #region Validate row

        [Fact]
        public void ValidateRow_rejects_a_bad_country_and_an_empty_required_field()
        {
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,[NOTEMPTY],1", "CLIPAI,CT,,0" });
            DataTable dtRows = new DataTable();
            dtRows.Columns.Add("CLICOD");
            dtRows.Columns.Add("CLIPAI");
            int iColError;

            // XX is not a country code, so column 1 fails.
            Assert.False(cDriver.pValidateRow(dvFields, dtRows.Rows.Add("C1", "XX"), out iColError));
            Assert.Equal(1, iColError);
            // A single space fails [NOTEMPTY] on column 0.
            Assert.False(cDriver.pValidateRow(dvFields, dtRows.Rows.Add(" ", "PT"), out iColError));
            Assert.Equal(0, iColError);
        }

        [Fact]
        public void ValidateRow_reads_a_row_of_an_OdbcDataReader()
        {
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,[NOTEMPTY],1", "CLITIP,STR,;A;B;,0" });
            DataTable dtTable = new DataTable("CLI");
            dtTable.Columns.Add();
            dtTable.Columns.Add();
            int iColError;

            using (OdbcConnection odbcConn = new OdbcConnection(cDatabase.sConnectionString))
            {
                odbcConn.Open();
                OdbcDataReader odbcReader = new OdbcCommand("SELECT 'C1', 'A' UNION ALL SELECT 'C2', 'C'", odbcConn).ExecuteReader();
                odbcReader.Read();
                // With a null DataRow the values come from the reader's current row: C1/A passes.
                Assert.True(cDriver.pValidateRow(dvFields, null, odbcReader, dtTable, out iColError));
                odbcReader.Read();
                // C2/C fails CLITIP's ;A;B; list at column 1.
                Assert.False(cDriver.pValidateRow(dvFields, null, odbcReader, dtTable, out iColError));
                Assert.Equal(1, iColError);
            }
        }

        #endregion

        #region Insert values

        [Fact]
        public void InsertValues_work_out_the_special_values()
        {
            pPars("CFGERPCode", "1");
            pSeed("BOERPMSTPD", "('FT', 'FTERP', 'SER1', 'Fatura', 1)");
            DataView dvFields = pFields("DCC", new[] { "DCCA,STR,,0", "DCCB,STR,,0", "DCCC,STR,,0", "DCCD,STR,,0", "DCCE,DAT,,0", "DCCF,DAT,,0", "DCCG,NUM,,0" });
            object[] aRow = { "X[EXTSTR:a-b-c;2;-]", "[GETDPNTPD:FT]", "[GETDPNSER:FT]", "[GETDOCSTR:FT]", "[FIRSTDAYOFMONTH:3-2024]", "[LASTDAYOFMONTH:2-2024]", "[CD:10+5]" };
            DataTable dtPocData = null;

            // EXTSTR keeps the X prefix and takes piece 2 of a-b-c split on -, giving Xb; the GET
            // directives read the FT row; month 3-2024 starts on 20240301, and month 2-2024 ends
            // on 20240229 because 2024 is a leap year.
            Assert.Equal("'Xb', 'FTERP', 'SER1', 'Fatura', '20240301', '20240229', 14.5", cDriver.pCreateInsertValuesToPDASB(dvFields, "DCC", aRow, null, ref sMsg, false, ref dtPocData, "", false));
            // dtPocData was null, so the call itself filled it, with one row.
            Assert.Single(dtPocData.Rows);

            pPars();
            // With ERP 3 the GETDPNTPD directive stays a quoted literal.
            Assert.Contains("'[GETDPNTPD:FT]'", cDriver.pCreateInsertValuesToPDASB(dvFields, "DCC", aRow, null, ref sMsg, false, ref dtPocData, "", false));
        }

        [Fact]
        public void InsertValues_fall_back_on_plain_numbers_dates_times_and_quotes()
        {
            pPars();
            DataView dvFields = pFields("LOT", new[] { "LOTQTD,NUM,,0", "LOTDTA,DAT,,0", "LOTHOR,HOR,,0", "LOTLOT,STR,,0", "LOTOBS,STR,,1" });
            object[] aRow = { "abc", "20240315xx", "102030xx", "L'1", "O'K" };
            DataTable dtPocData = null;
            DataTable dtRows = new DataTable();
            foreach (DataRowView drv in dvFields)
                dtRows.Columns.Add(drv["FDName"].ToString());
            string sDelete = "LOTOBS = {0}";

            // abc gives 0, the trailing xx is dropped from date and time, and apostrophes are
            // doubled because CFGChangeQuote is not set.
            Assert.Equal("0, '20240315', '102030', 'L''1', 'O''K'", cDriver.pCreateInsertValuesToPDASB(dvFields, "LOT", aRow, null, ref sMsg, false, ref dtPocData, "", false));
            Assert.Equal("0, '20240315', '102030', 'L''1', 'O''K'", cDriver.pCreateInsertValuesToPDASB(dvFields, "LOT", dtRows.Rows.Add(aRow)));
            cDriver.pCreateInsertDeleteValuesToPDASB(dvFields, "LOT", aRow, null, ref sMsg, ref sDelete);
            // The key LOTOBS fills {0} with the same quoting.
            Assert.Equal("LOTOBS = 'O''K'", sDelete);
        }

        [Fact]
        public void InsertValues_of_a_transfer_log_a_validation_error()
        {
            pPars();
            pSeed("MSLOG");
            DataView dvFields = pFields("CLI", new[] { "CLICOD,STR,,1", "CLIPAI,CT,,0", "CLINOM,STR,,0" });
            object[] aRow = { "C1", "XX", "Nome" };
            DataTable dtPocData = null;

            // With the ninth argument true the values gain a trailing '1', sMsg names the failing
            // column and MSLOG stays empty.
            Assert.Equal("'C1', 'XX', 'Nome', '1'", cDriver.pCreateInsertValuesToPDASB(dvFields, "CLI", aRow, null, ref sMsg, false, ref dtPocData, "G1", true, true));
            Assert.Equal("Erro a validar a coluna 1", sMsg);
            Assert.Equal(0, pQuery("SELECT * FROM MSLOG").Rows.Count);

            // With it false the result is empty, and an MSLOG row in group G1 with LOGSTS 1 lists
            // the record's values joined by -.
            Assert.Equal("", cDriver.pCreateInsertValuesToPDASB(dvFields, "CLI", aRow, null, ref sMsg, false, ref dtPocData, "G1", false, true));
            Assert.Equal("Validation Error on Table CLI - Record : C1-XX-Nome - Columns: 1", pQuery("SELECT LOGMSG FROM MSLOG WHERE LOGGRP = 'G1' AND LOGSTS = 1").Rows[0][0]);
        }

        #endregion

        #region Documents and errors

        [Fact]
        public void Documents_say_when_none_is_configured_or_the_code_is_unknown()
        {
            pSeed("BOERPMSTPD");
            cDriver.pLoadDocuments(out sMsg);
            Assert.Null(cDriver.pGetDocumentByMSSCode("FT", out sMsg));
            // An empty BOERPMSTPD gives the no-documents message; an unknown code below gives the
            // not-configured one.
            Assert.Equal("Não existem documentos configurados", sMsg);

            pSeed("BOERPMSTPD", "('FT', 'FTERP', 'A', 'Fatura', 1)");
            cDriver.pLoadDocuments(out sMsg);
            Assert.Null(cDriver.pGetDocumentByMSSCode("NC", out sMsg));
            Assert.Equal("O documento não está configurado", sMsg);
        }

        [Fact]
        public void Database_errors_reach_the_caller_and_the_exception_file()
        {
            pPars();
            string sConnection = cDatabase.sConnectionString;
            // Points cDatabase at a database that does not exist.
            cDatabase.sConnectionString = "Driver={MariaDB Unicode};Server=localhost;Database=nodb;User=mss;Password=mss";
            try
            {
                cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3);
                // The failed load leaves dtTableDefs empty rather than throwing, and writes its
                // error to MSSDExceptions.log in the base directory.
                Assert.Equal(0, cDriver.dtTableDefs.Rows.Count);
                Assert.Contains("Erro a ler o tabledefs: ", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MSSDExceptions.log")));

                cDriver.pAddLog(0, "G1", "x", "", "", cDatabase.LogStatus.Error, 0, (cDatabase.LogTypes)1, out sMsg);
                // pAddLog passes back the error text, which names the database.
                Assert.Contains("nodb", sMsg);
            }
            finally
            {
                // Restores the shared static connection string for later tests.
                cDatabase.sConnectionString = sConnection;
            }
        }

        #endregion
    }
}
