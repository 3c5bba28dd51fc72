using System;
using System.Data;
using MSSDatabase;
using MSSDriver;
using Xunit;

//Os testes partilham o estado estático do cDriver e do cDatabase e a mesma base de dados
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSSDriver.Tests
{
    //A base de dados do BackOffice que o .ci/run prepara, e os dados de cada teste
    public static class cTestDb
    {
        /// <summary>
        /// Shared error output of the helpers. Tests run one at a time (see the assembly
        /// attribute).
        /// </summary>
        public static string sErro;

        static cTestDb()
        {
            // MSS_BO_CONNECTION overrides the local MariaDB database.
            cDatabase.sConnectionString = Environment.GetEnvironmentVariable("MSS_BO_CONNECTION") ?? "Driver={MariaDB Unicode};Server=localhost;Database=mss;User=mss;Password=mss";
        }

        public static void pRun(string sQry)
        {
            // The driver's error text becomes the assertion message.
            Assert.True(cDatabase.BO_RunQryNoResult(sQry, out sErro), sErro);
        }

        public static DataTable pQuery(string sQry)
        {
            DataTable dtResult = cDatabase.BO_RunQryWithResult(sQry, out sErro);
            Assert.Equal("", sErro);
            return dtResult;
        }

        //Esvazia a tabela e insere as linhas (cada uma "(v1, v2, ...)")
        public static void pSeed(string sTable, params string[] aRows)
        {
            // Each call empties the table first, so with no rows the table ends up empty. Rows are
            // inserted as raw SQL, so callers quote their own values.
            pRun("DELETE FROM " + sTable);
            foreach (string sRow in aRows)
                pRun("INSERT INTO " + sTable + " VALUES " + sRow);
        }

        //Parâmetros do BackOffice ("CFGPAR", "CFGVAL", ...); o ERP é o 3 quando não é dado
        public static void pPars(params string[] aPars)
        {
            pSeed("BOMSCFG");
            // ERP 3 is added only when no entry equals "CFGERPCode".
            if (Array.IndexOf(aPars, "CFGERPCode") < 0)
                pRun("INSERT INTO BOMSCFG VALUES ('ERP', 'CFGERPCode', '3')");
            // Entries are read in key/value pairs, so an odd count throws.
            for (int i = 0; i < aPars.Length; i += 2)
                pRun("INSERT INTO BOMSCFG VALUES ('ERP', '" + aPars[i] + "', '" + aPars[i + 1] + "')");
        }

        //O utilizador u1 com o vendedor V1, carregado pelo cDriver
        public static DataRow pSalesman(string sAssociados = "", string sOutros = "", int iAllRecords = 0, int iIncludeVend0 = 0)
        {
            pSeed("MSUSR", "('u1', 'V1', '|A|ARMG')");
            // The last four values are the sync date, the sync time, and the dashboard year and
            // month (2024 and 01) that the keyword tests rely on.
            pSeed("BOERPMSUSR", "('u1', 'user1', 'A1', 'S1', 'T1', '" + sAssociados + "', '" + sOutros + "', " + iAllRecords + ", 1, " + iIncludeVend0 + ", '20240301', '090000', '2024', '01')");
            cDatabase.sUser = "u1";
            cDatabase.sSalesMan = "V1";
            // The driver must reload before the lookup sees the new rows.
            cDriver.pLoadSalesman(out sErro);
            return cDriver.pGetCurrentSalesmanByTerm(out sErro);
        }

        //Linhas da BOERPUSRSync: "('V1', 'CLI', VTBLSync, VTBLKill, data, hora)"
        public static void pSync(params string[] aRows)
        {
            pSeed("BOERPUSRSync", aRows);
            // The seeded rows must be reloaded into the driver before the sync checks read them.
            cDriver.pLoadSalesmanSync(out sErro);
        }

        //A tabela sTableID da versão 1 e do ERP 3; sValues: "TDNSQL, TDFilter, ..., TDFilterValidate"
        public static DataRow pTableDef(string sTableID, string sValues)
        {
            pSeed("BOERPTableDefs", "('1', '" + sTableID + "', 3, " + sValues + ", 0)");
            // The load uses the flag that keeps every NSQL, and only one row is seeded, so row 0
            // is this table.
            cDriver.pLoadTableDefs("1", (cDatabase.ERPs)3, true);
            return cDriver.dtTableDefs.Rows[0];
        }

        //Campos do terminal, cada um "FDName,FDERPType,FDValidate,FDIsPrimaryKey", e os seus mapeamentos no ERP (FMNSQL 1)
        public static DataView pFields(string sTable, string[] aFields, params string[] aMaps)
        {
            pSeed("BOERPFieldDefs");
            pSeed("BOERPFieldMaps");
            for (int i = 0; i < aFields.Length; i++)
            {
                string[] aField = aFields[i].Split(',');
                // Each spec is split on commas, so a validation spec cannot contain one. Position
                // i+1 becomes FDIdx, and the key flag is inserted unquoted.
                pRun("INSERT INTO BOERPFieldDefs VALUES ('" + sTable + "', " + (i + 1) + ", '', '" + aField[0] + "', '', 0, '" + aField[1] + "', '" + aField[2] + "', " + aField[3] + ")");
                // Maps pair with fields by position. Fields past the end of aMaps get none.
                if (i < aMaps.Length)
                    pRun("INSERT INTO BOERPFieldMaps VALUES ('1', 3, '" + sTable + "', 1, " + (i + 1) + ", '" + aMaps[i] + "')");
            }
            cDriver.pLoadFieldMaps("1", (cDatabase.ERPs)3, true);
            // Sorted by FDIdx so the field order matches the value positions in the rows.
            return new DataView(pQuery("SELECT * FROM BOERPFieldDefs"), "", "FDIdx", DataViewRowState.CurrentRows);
        }
    }
}
