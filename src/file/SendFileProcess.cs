/*
 * Saves a streamed file described by Parameters and, for three modes, records it in the database.
 * Process runs ValidCheck, which decrypts Code into Tel plus a checksum and looks up the user into
 * userInfo. GetTargetPath then picks a root folder by Mode, and the file is written under
 * Parameters.Name once IsInsideFolder accepts the combined path. For OIMG, DOC or SGN,
 * GetTargetSql builds a statement whose values SaveIntoDb binds by position. Each step returns an
 * error string, and null from Process means success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrimsLib.safe;

namespace FrimsLib.file
{
    /// <summary>
    /// Tel and Path are overwritten during processing: ValidCheck sets Tel, and Process sets Path.
    /// </summary>
    class Parameters
    {
        public string Code { get; set; }  
        public string Sum { get; set; }       

        public string Mode { get; set; }                                                             
        public string Index { get; set; }    
        public string Type { get; set; }      
        public string Index2 { get; set; }   
        public string Type2 { get; set; }     
        public string Note { get; set; }     
        public string Data { get; set; }      
        public string Data2 { get; set; }    
        public string Name { get; set; }      
        public string Mscd { get; set; }      

        public string Tel { get; set; }       
        public string Path { get; set; }      

        public string Result { get; set; }   

    }



    class SendFileProcess
    {
        public const string ORD = "ORD"; // Order file
        public const string OIMG = "OIMG"; // Order image
        public const string DOC = "DOC"; // Doc files
        public const string ULOG = "ULOG"; // Upload Log files
        public const string SGN = "SGN"; // Signature files
        public const string OTHS = "OTHS"; // Other files
        public const string TEMP = "TEMP"; // Temporary files

        /// <summary>
        /// Set by ValidCheck and read by GetTargetSql for Asset_ID, so the database step relies on
        /// validation having run on this instance.
        /// </summary>
        BasicUserInfo userInfo;

        public string Process(Parameters parameters, System.IO.Stream stream)
        {
            
            string strErr = null;

            strErr = ValidCheck(parameters);

            // Null here means the checksum matched and the user lookup gave no message.
            if (strErr != null) return strErr;

            string strPath = GetTargetPath(parameters);

            DateTime fpNow = DateTime.Now;

            strPath = Utilities.QuickCheckSubPath(strPath, fpNow);

            if (!System.IO.Directory.Exists(strPath))
            {
                strErr = "Cannot create sub-folder for saving file.";
                return strErr;
            }

            // The SQL builders read Path, so this assignment must precede GetTargetSql.
            parameters.Path = strPath;


            // Path.Combine returns Name alone when Name is rooted, such as "C:\other\x.png"; a
            // null Name throws out of Process. The check below rejects rooted names and ..\
            // segments.
            string strFn = System.IO.Path.Combine(strPath, parameters.Name);

            if (!IsInsideFolder(strPath, strFn))
            {
                strErr = "Invalid file name.";
                return strErr;
            }


            // Save file
            strErr = SaveFile(strFn, stream);
            // SaveFile closes the input stream on success and on failure alike.
            if (strErr != null) return strErr;


            // Save into database
            List<string> values = new List<string>();
            string strSql = GetTargetSql(parameters, values);
            // Other modes (ORD, ULOG, TEMP, OTHS and unknown values) leave strSql empty, so no
            // database step runs.
            if (!String.IsNullOrEmpty(strSql)) strErr = SaveIntoDb(strSql, values);

            if (strErr != null) return strErr;

            

            return strErr;
        }

        /// <summary>
        /// Splits the decrypted text as Decode does: 12 characters give Tel the first 7 and the
        /// checksum the last 5, and five or fewer characters serve as both. A CheckUser Result
        /// counts as failure only when it holds a message; its first message becomes the error.
        /// </summary>
        private string ValidCheck(Parameters parameters)
        {
            string strErr = null;

            string decValues = Encode.Decryption(Encode.KEY256, parameters.Code);
            parameters.Tel = decValues;

            string strSum = decValues;

            if (decValues.Length > 5)
            {
                parameters.Tel = decValues.Substring(0,decValues.Length - 5);
                strSum = decValues.Substring(decValues.Length - 5);
            }
            
            bool bolCheck = Utilities.CheckSum(strSum, Utilities.getInteger(parameters.Sum));
            if (bolCheck)
            {
                // Check user validation
                BasicUserProcess up = new BasicUserProcess();
                Result res = up.CheckUser(parameters.Tel, out userInfo);

                if (res != null && res.data.Count > 0) // Find user or check password has problem
                {
                    strErr = res.data[0];
                }

            }
            else
            {
                strErr = "Wrong Format";
            }

            return strErr;
        }

        /// <summary>
        /// Starts from the others root, so a Mode matched by none of the tests, including OTHS,
        /// null or a different case, stays there.
        /// </summary>
        private string GetTargetPath(Parameters parameters)
        {
            string strPath = SysInfo.instance.GetServerOthersPath();

            if (parameters.Mode == ORD) strPath = SysInfo.instance.GetServerOrderPath();
            else if (parameters.Mode == OIMG) strPath = SysInfo.instance.GetServerOrderImgPath();
            else if (parameters.Mode == DOC) strPath = SysInfo.instance.GetDocumentCapturePath();
            else if (parameters.Mode == ULOG) strPath = SysInfo.instance.GetServerUploadLogPath();
            else if (parameters.Mode == SGN) strPath = SysInfo.instance.GetSignaturePath();
            else if (parameters.Mode == TEMP) strPath = SysInfo.instance.GetServerTemporaryPath();

            return strPath;
        }

        /// <summary>
        /// GetFullPath resolves ..\ segments before the prefix test. The trailing separator stops
        /// C:\files2 from matching the folder C:\files, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fullname)
        {
            string basePath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(fullname);
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the stream in 1,024-byte chunks, and FileMode.Create replaces any file of the
        /// same name. Any failure yields the fixed text "Save File Error." without the exception's
        /// detail.
        /// </summary>
        private string SaveFile(string fullname, System.IO.Stream stream)
        {
            string strErr = null;
            System.IO.FileStream fs = null;
            try
            {

                fs = new System.IO.FileStream(fullname, System.IO.FileMode.Create);
                byte[] btBytes = new byte[1024];
                int bytesRead;
                while ((bytesRead = stream.Read(btBytes, 0, 1024)) > 0)
                {
                    fs.Write(btBytes, 0, bytesRead);

                }
               
            }
            catch
            {
                strErr = "Save File Error.";
            }
            finally
            {
                if (fs != null) fs.Close();
                stream.Close();
            }

            return strErr;
        }

        private string SaveIntoDb(string strSql, List<string> values)
        {
            string strErr = null;

            System.Data.Odbc.OdbcConnection con = null;
            System.Data.Odbc.OdbcCommand com = null;

            try
            {
                con = new System.Data.Odbc.OdbcConnection(Constant.db_con);
                con.Open();
                
                com = new System.Data.Odbc.OdbcCommand(strSql, con);
                for (int idx = 0; idx < values.Count; idx++)
                {
                    com.Parameters.AddWithValue("@p" + idx, values[idx] ?? "");
                }
                com.ExecuteNonQuery();

                com.Dispose();
            
            }
            catch (Exception e)
            {
                strErr = e.Message;
            }
            finally
            {
                if (con != null) con.Close();
                if(com != null) com.Dispose();
            }

            return strErr;
        }

        /// <summary>
        /// Uses userInfo.Asset_ID, which needs ValidCheck to have run; any other mode returns "".
        /// </summary>
        private string GetTargetSql(Parameters parameters, List<string> values)
        {
            string strSql = "";
            if (parameters.Mode == OIMG) strSql = GetOrderImageSql(parameters, values);
            else if (parameters.Mode == DOC) strSql = GetDocCaptureSql(userInfo.Asset_ID, parameters, values);
            else if (parameters.Mode == SGN) strSql = GetSignatureSql(userInfo.Asset_ID, parameters, values);

            return strSql;
        }

        /// <summary>
        /// The full path fills OD_Pic_Dir1, and Index supplies the OD_ID of the row to update.
        /// </summary>
        private string GetOrderImageSql(Parameters parameters, List<string> values)
        {
            string strName = System.IO.Path.Combine( parameters.Path, parameters.Name);

            values.Add(strName);
            values.Add(parameters.Index);

            return "update OrderDetail set OD_Pic_Dir1=? where OD_ID=?";
        }

        /// <summary>
        /// Six values in column order: Type fills DC_Type and Index fills DC_Unit, both as sent.
        /// </summary>
        private string GetDocCaptureSql(string assetId, Parameters parameters, List<string> values)
        {
            string strName = System.IO.Path.Combine(parameters.Path, parameters.Name);

            values.Add(assetId);
            values.Add(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            values.Add(parameters.Type);
            values.Add(strName);
            values.Add(parameters.Note);
            values.Add(parameters.Index);

            return "insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values (?, ?, ?, ?, ?, ?)";
        }

        /// <summary>
        /// Uses the same DocCapture insert and value order as GetDocCaptureSql.
        /// </summary>
        private string GetSignatureSql(string assetId, Parameters parameters, List<string> values)
        {
            string strName = System.IO.Path.Combine(parameters.Path, parameters.Name);

            values.Add(assetId);
            values.Add(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            values.Add(parameters.Type);
            values.Add(strName);
            values.Add(parameters.Note);
            values.Add(parameters.Index);

            return "insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values (?, ?, ?, ?, ?, ?)";
        }


    }
}
