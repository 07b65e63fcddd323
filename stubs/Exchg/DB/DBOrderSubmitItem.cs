// Stand-in for the maker's Exchg library: the order submit items of the driver's department.
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBOrderSubmitItem
    {
        public string GetSubmitItem(string str1, int num, out string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, asset =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select " + DBUtil.As("OSI_ID, OSI_Tag, OSI_DisplayName, OSI_OrderType") + " from Brims.dbo.OrderSubmitItem where Dept_ID=(select Dept_ID from Brims.dbo.Asset where Asset_ID=?) order by OSI_ID", asset));
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }
    }
}
