/*
 * Builds and prints the export SELECT statements for the current salesman, then logs how many were
 * built. Setup runs in a fixed order: connection string and user, then back-office configs and
 * salesmen, then the current salesman row. That row's code becomes cDatabase.sSalesMan before the
 * sync and table settings load. Last come the table definitions and field maps for the given
 * version and ERP. Each table definition that passes the sync check expands into one or more
 * statements.
 */
using System;
using System.Data;
using MSSDUtils;
using MSSDatabase;
using MSSDriver;

namespace MSSDriverExample
{
    //Exemplo: constrói os SELECTs de exportação de um vendedor, como o programa de sincronização antes de exportar
    //Uso: MSSDriverExample <utilizador MSS> <versão MSS>
    class Program
    {
        static int Main(string[] args)
        {
            string sErro;
            string sMsg;

            // The MSS_BO_CONNECTION environment variable wins; the literal is used only when it is
            // unset.
            cDatabase.sConnectionString = Environment.GetEnvironmentVariable("MSS_BO_CONNECTION") ?? "Driver={MariaDB Unicode};Server=localhost;Database=mss;User=mss;Password=mss";
            cDatabase.sUser = args[0];
            string sMSSVersion = args[1];

            cDriver.pLoadBOConfigs(out sErro);
            cDriver.pLoadSalesman(out sErro);
            // Nothing can be built without a current salesman, so the lookup's message is printed
            // and the process exits with code 1.
            DataRow drSalesman = cDriver.pGetCurrentSalesmanByTerm(out sMsg);
            if (drSalesman == null)
            {
                Console.WriteLine(sMsg);
                return 1;
            }
            cDatabase.sSalesMan = cDriver.pGetCodeCurrentSalesmanBY(out sMsg);
            cDriver.pLoadSalesmanSync(out sErro);
            cDriver.pLoadSalesmanTables(out sErro);

            // A missing or non-numeric CFGERPCode becomes ERP value 0 through sysStringToInt.
            cDatabase.ERPs eERP = (cDatabase.ERPs)cConversions.sysStringToInt(cDatabase.pGetParValue("CFGERPCode"));
            cDriver.pLoadTableDefs(sMSSVersion, eERP);
            cDriver.pLoadFieldMaps(sMSSVersion, eERP);

            int iSelects = 0;
            foreach (DataRow drTable in cDriver.dtTableDefs.Rows)
            {
                string sTableID = drTable["TDTableID"].ToString();
                if (!cDriver.pCheckTableToSync(sTableID, (int)drTable["TDNSQL"]))
                    continue;

                DataTable dtFields = cDatabase.BO_RunQryWithResult("SELECT * FROM BOERPFieldDefs WHERE FDTableID = " + cStrings.sysQuotedStr(sTableID), out sErro);
                // Keeps all current rows, unfiltered, sorted by FDIdx.
                DataView dvFields = new DataView(dtFields, "", "FDIdx", DataViewRowState.CurrentRows);

                int iStart;
                int iEnd;
                // pCheckSQLLoop returns the SQL and fills the range iStart..iEnd. Each pass passes
                // both the absolute iLoop and its 1-based position, so range 3..5 gives positions
                // 1, 2 and 3.
                string sSQL = cDriver.pCheckSQLLoop(cDriver.pConstruct_SELECT_SQL(drTable, drSalesman, dvFields, "E"), out iStart, out iEnd);
                for (int iLoop = iStart; iLoop <= iEnd; iLoop++)
                {
                    Console.WriteLine(sTableID + ": " + cDriver.pCheckKeywords(drSalesman, sSQL, sTableID, iLoop, iLoop - iStart + 1));
                    iSelects++;
                }
            }

            cDriver.pAddLog(cDatabase.iSyncTerminal, cConversions.sysDateToStringStamp(DateTime.Now, false), "Foram construídos " + iSelects + " SELECTs de exportação", "", "", cDatabase.LogStatus.Information, 0, cDatabase.iLogType, out sMsg);
            return 0;
        }
    }
}
