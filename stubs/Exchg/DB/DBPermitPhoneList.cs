// Stand-in for the maker's Exchg library: the phones of the active assets of the driver's customer.
using System.Linq;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBPermitPhoneList
    {
        public string GetPermitPhoneList(string str1, int num, ref string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, asset =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select A.Asset_Phone from Brims.dbo.Asset as A, Brims.dbo.Department as B where A.Dept_ID=B.Dept_ID and A.Asset_Active='true' and B.Cust_ID=(select D.Cust_ID from Brims.dbo.Asset as S, Brims.dbo.Department as D where S.Dept_ID=D.Dept_ID and S.Asset_ID=?) order by A.Asset_Phone", asset)
                    .Select(r => r.Values.First()).ToList());
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }
    }
}
