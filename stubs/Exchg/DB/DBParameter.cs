// Stand-in for the maker's Exchg library: the parameters (stand-in table Parameter) of the
// driver's department.
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBParameter
    {
        public string GetParameter(string str1, int num, out string pData)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, asset =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select " + DBUtil.As("Para_Name, Para_Value") + " from Brims.dbo.Parameter where Dept_ID=(select Dept_ID from Brims.dbo.Asset where Asset_ID=?) order by Para_Name", asset));
                return Constant.OK;
            });
            pData = rows;
            return sRet;
        }
    }
}
