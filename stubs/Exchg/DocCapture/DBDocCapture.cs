// Stand-in for the maker's Exchg library: a captured document image (base64) as a file in the
// server's document-capture folder and its Brims.dbo.DocCapture row, DC_Unit the asset id.
using System;
using System.IO;
using Exchg.DB;
using Exchg.Elog;
using Exchg.Utilties;

namespace Exchg.DocCapture
{
    public class DBDocCapture
    {
        public string PutImage(string str1, int num, string ImgIn, int type, string note)
        {
            return DBUtil.Run(str1, num, id =>
            {
                string fileName = Folders.Server("dc") + id + "_" + DateTime.Now.ToFileTimeUtc() + ".jpg";
                File.WriteAllBytes(fileName, Convert.FromBase64String(ImgIn));
                DBUtil.Execute("insert into Brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values (?, ?, ?, ?, ?, ?)",
                    id, DateTime.UtcNow, type, fileName, note, id.ToString());
                return Constant.OK;
            });
        }
    }
}
