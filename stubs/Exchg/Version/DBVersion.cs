// Stand-in for the maker's Exchg library: "version,url" of the newest AppVersion row of an app.
using System.Collections.Generic;
using Exchg.DB;
using Exchg.Utilties;

namespace Exchg.Version
{
    public class DBVersion
    {
        public string GetVersion(string str1, int num, string str2, out string strUrl)
        {
            string url = "";
            string sRet = DBUtil.Run(str1, num, id =>
            {
                List<Dictionary<string, object>> rows = DBUtil.Query("select AV_Version as \"AV_Version\", AV_Url as \"AV_Url\" from Brims.dbo.AppVersion where AV_AppName=? order by AV_Date desc", str2);
                if (rows.Count == 0)
                    return "The version is not existing.";
                url = rows[0]["AV_Version"] + Constant.COMMA + rows[0]["AV_Url"];
                return Constant.OK;
            });
            strUrl = url;
            return sRet;
        }
    }
}
