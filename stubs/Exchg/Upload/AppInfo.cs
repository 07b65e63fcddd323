// Stand-in for the maker's Exchg library: the driver app's name and version {Asset_AppName,
// Asset_Version}, written to the asset's row.
using System.Collections.Generic;
using Exchg.DB;
using Exchg.Utilties;

namespace Exchg.Upload
{
    public class AppInfo
    {
        public string Upload(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, id =>
            {
                Dictionary<string, object> info = DBUtil.One(str2);
                DBUtil.Execute("update Brims.dbo.Asset set Asset_AppName=?, Asset_Version=? where Asset_ID=?", info["Asset_AppName"], info["Asset_Version"], id);
                return Constant.OK;
            });
        }
    }
}
