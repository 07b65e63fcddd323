// Stand-in for the maker's Exchg library: the driver app's log text, appended to the asset's file
// of the day (assetId_yyyyMMdd.log) in the server's upload-log folder.
using System;
using System.IO;
using Exchg.DB;
using Exchg.Elog;
using Exchg.Utilties;

namespace Exchg.Upload
{
    public class Logs
    {
        public string Upload(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, id =>
            {
                File.AppendAllText(Folders.Server("uploadlogs") + id + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log", str2);
                return Constant.OK;
            });
        }
    }
}
