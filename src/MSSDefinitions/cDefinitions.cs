using System.Data;
using MSSDUtils;
using MSSDatabase;

namespace MSSDefinitions
{
    public class cDefinitions
    {
        //Definição do campo iFieldIdx (FDIdx) da tabela sTable no terminal, null se não existir
        public static DataRow pGetFieldDef(string sTable, int iFieldIdx)
        {
            string sErro;
            DataTable dtFieldDef = cDatabase.BO_RunQryWithResult("SELECT * FROM BOERPFieldDefs WHERE FDTableID = " + cStrings.sysQuotedStr(sTable) + " AND FDIdx = " + iFieldIdx.ToString(), out sErro);

            if (dtFieldDef.Rows.Count > 0)
                return dtFieldDef.Rows[0];

            return null;
        }
    }
}
