// Stand-in for the maker's Exchg library: the driver's electronic log (ELog rows of the asset,
// times as yyyy-MM-dd HH:mm:ss) and the drivers of the asset's department.
using System;
using System.Collections.Generic;
using Exchg.DB;
using Exchg.Utilties;

namespace Exchg.Elog
{
    public class DBElogCommit
    {
        // str2: an array of {EL_Status, EL_Start, EL_End, EL_Note}
        public string CommitElogWs(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, id =>
            {
                foreach (Dictionary<string, object> log in DBUtil.Many(str2))
                    DBUtil.Execute("insert into Brims.dbo.ELog (Asset_ID, EL_Status, EL_Start, EL_End, EL_Note) values (?, ?, ?, ?, ?)",
                        id, Convert.ToInt32(log["EL_Status"]), Convert.ToDateTime(log["EL_Start"]), Convert.ToDateTime(log["EL_End"]), log["EL_Note"]);
                return Constant.OK;
            });
        }
    }

    public class DBElogReload
    {
        // the rows with EL_Start from str2 to str3
        public string ReloadELogWs(string str1, int num, string str2, string str3, out string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, id =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select EL_ID as \"EL_ID\", EL_Status as \"EL_Status\", EL_Start as \"EL_Start\", EL_End as \"EL_End\", EL_Note as \"EL_Note\" from Brims.dbo.ELog where Asset_ID=? and EL_Start>=? and EL_Start<=? order by EL_Start",
                    id, Convert.ToDateTime(str2), Convert.ToDateTime(str3)));
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }
    }

    public class DBDriver
    {
        public string GetDrivers(string str, int num, out string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str, num, id =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select Asset_ID as \"Asset_ID\", Asset_User as \"Asset_User\", Asset_Phone as \"Asset_Phone\" from Brims.dbo.Asset where Dept_ID=(select Dept_ID from Brims.dbo.Asset where Asset_ID=?) and Asset_Pc_User='false' order by Asset_ID", id));
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }
    }
}
