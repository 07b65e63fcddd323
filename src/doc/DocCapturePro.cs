/*
 * Stores a Base64 image as a JPEG on local disk and records its path in a database row.
 * UploadDocCapture checks that type, unit and data are present and that CheckUser accepts cellno.
 * That check fills the userInfo field, which SaveImage and GetInsertImgAsFileSql read afterwards,
 * so they depend on it running first. UploadDataToDB then saves the file under a year\month\day
 * folder tree and inserts the row only when the save reported "OK". Errors come back as a Result
 * with status "Error" and one message.
 */
using System;
using System.Text;
using FrimsLib.safe;
using System.Drawing;
using System.IO;

namespace FrimsLib.doc
{
    public class DocCapturePro
    {
        /// <summary>
        /// Filled by CheckUser through its out parameter; null until then.
        /// </summary>
        private BasicUserInfo userInfo;

        public Result UploadDocCapture(string cellno, string type, string unit, string note, string data)
        {
            Result result;
            if (string.IsNullOrEmpty(type) ||
                string.IsNullOrEmpty(unit) ||
                string.IsNullOrEmpty(data))
            {
                result = new Result();
                result.status = "Error";
                result.data.Add("Input Data contain null or empty.");
                return result;
            }
            BasicUserProcess userPro = new BasicUserProcess();
            result = userPro.CheckUser(cellno, out userInfo);
            // A non-null Result from CheckUser is its rejection and is returned unchanged.
            if (result != null)
                return result;

            string strRet = null;

            try
            {
                strRet = UploadDataToDB(type, unit, note, data);
            }
            catch (Exception ex)
            {
                // Exceptions from the file or database steps become the message text instead of
                // leaving the method.
                strRet = "Upload Device Data Error: " + ex.Message;
            }
            result = new Result();
            // Any text other than "OK" is an error message; success returns a new Result with no
            // data added.
            if (strRet != "OK")
            {
                result.status = "Error";
                result.data.Add(strRet);
            }
            return result;            
        }

        private string UploadDataToDB(string type, string unit, string note, string data)
        {
            string strRet = "OK";
            string fileName;
            strRet = SaveImage(data, out fileName);
            if (strRet == "OK")
            {
                string sqlstr = GetInsertImgAsFileSql(type, unit, note, fileName);
                DbProcess proObj = new DbProcess();                
                string ret = proObj.SetData(Constant.Conn("doc_brims"), sqlstr);
                // SetData returning anything but null counts as failure, and its text is replaced
                // by a fixed message.
                if (ret != null)
                    return "Database operation error";
            }
            return strRet;            
        }

        private string SaveImage(string data, out string fileName)
        {
            string strRet = "OK";
            // ToFileTimeUtc gives 100-nanosecond ticks as a decimal string, which separates
            // uploads made at different instants.
            string time = DateTime.Now.ToFileTimeUtc().ToString();

            int nYear = DateTime.Now.Year;
            int nMonth = DateTime.Now.Month;
            int nDay = DateTime.Now.Day;
            // Folder parts are not zero-padded: 5 March gives ...\dc\<year>\3\5, and each level is
            // created if missing.
            string pPath = GetDocumentCapturePath() + "\\" + nYear.ToString();
            CheckPath(pPath);
            pPath = pPath + "\\" + nMonth.ToString();
            CheckPath(pPath);
            pPath = pPath + "\\" + nDay.ToString();
            CheckPath(pPath);

            fileName = pPath + "\\" + userInfo.Asset_ID + "_" + time + ".jpg";
            try
            {                
                // Invalid Base64 or bytes that are not an image throw here and are reported as
                // "Error: "; any image format is re-encoded as JPEG.
                byte[] sourceByte = Convert.FromBase64String(data);                
                using (MemoryStream ms = new MemoryStream(sourceByte))
                using (Bitmap bitmap = (Bitmap)Image.FromStream(ms))
                    bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch
            {
                strRet = "Error: ";
            }
            return strRet;
        }

        public string GetDocumentCapturePath()
        {
            string strRet = "OK";
            string drive = "E:";
            string webservicePath = null;
            string brimsPath = null;
            string dcPath = null;
            try
            {
                // Falls back to the C: drive when E: does not exist; the folder chain below is
                // then created level by level.
                if (!Directory.Exists(drive))
                    drive = "C:";
                if (webservicePath == null)
                {
                    webservicePath = drive + "\\brimswebservice";                    
                    CheckPath(webservicePath);
                }
                if (brimsPath == null)
                {
                    brimsPath = webservicePath + "\\server";
                    CheckPath(brimsPath);
                }
                if (dcPath == null)
                {
                    dcPath = brimsPath + "\\dc";
                    CheckPath(dcPath);
                }
                strRet = dcPath;
            }
            catch
            {
                strRet = "Error: ";
            }
            return strRet;
        }

        private void CheckPath(string mPath)
        {
            if (!Directory.Exists(mPath))
            {
                try
                {
                    // Creation failures are swallowed, so a missing folder only shows up when the
                    // image save fails.
                    Directory.CreateDirectory(mPath);
                }
                catch { }
            }
        }

        private string GetInsertImgAsFileSql(string type, string unit, string note, string strFn)
        {
            string strNote = note ?? "";
            string strUnit = unit;
            // Note and unit are cut to 99 characters before quotes are doubled, so the escaped
            // text can be longer, e.g. 99 apostrophes become 198 characters; type is not cut.
            if (strNote.Length > 99)
                strNote = strNote.Substring(0, 99);
            if (strUnit.Length > 99)
                strUnit = strUnit.Substring(0, 99);
            // Doubling single quotes keeps the values inside the SQL string literals.
            strNote = strNote.Replace("'", "''");
            strUnit = strUnit.Replace("'", "''");
            string strType = type.Replace("'", "''");

            StringBuilder sqlstr = new StringBuilder(13);
            sqlstr.Append("insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values ('");
            sqlstr.Append(userInfo.Asset_ID);
            sqlstr.Append("', '");
            // DC_Date is written in UTC, while the folder names above use local time.
            sqlstr.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            sqlstr.Append("', '");
            sqlstr.Append(strType);
            sqlstr.Append("', '");

            // DC_Url receives the full local file path built by SaveImage.
            sqlstr.Append(strFn);
            sqlstr.Append("', '");

            sqlstr.Append(strNote);
            sqlstr.Append("', '");
            sqlstr.Append(strUnit);
            sqlstr.Append("')");

            return sqlstr.ToString();
        }
    }
}
