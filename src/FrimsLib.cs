/*
 * Writes timestamped log lines, builds and caches working folders on a local fixed disk, cleans
 * input strings and holds shared status and message constants. A log write goes through
 * GetLogFileName, which resolves the log root via Utilities.GetWorkPath and then lets CheckPath
 * create each missing year, month and day level through CreateDir. CreateDir adds an access rule
 * for the process account to every folder it makes. SysInfo works on its own: each getter resolves
 * the drive once through a WMI query, then creates and caches each folder level in instance
 * fields. Errors come back as strings rather than exceptions. In Log and Utilities, null means
 * success, while SysInfo getters return text starting with "Error: " in place of a path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;         // Stream
using System.Management;
using System.Security.AccessControl;
using System.Web;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace FrimsLib
{
    /// <summary>
    /// Static helpers that write one timestamped line per call into a per-minute text file under
    /// year\month\day folders below the log root. Each public write returns null when the folder
    /// step succeeds, otherwise that step's error text.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Separator text, about ninety equals signs, written as one log line by WriteDashedLine to
        /// mark the start or end of a block.
        /// </summary>
        public const string DOUBLE_DASHED_LINE = "=========================================================================================";
        /// <summary>
        /// Uses the current local time, so two calls made either side of midnight resolve to
        /// different day folders.
        /// </summary>
        public static string GetLogFullPath()
        {
            return GetLogFullPath(DateTime.Now);
        }

        private static string GetLogFullPath(DateTime dt_now)
        {
            string mMainPath = Utilities.GetLogPath();
            // Month and day are not zero-padded, so May 3 gives "...\log\2024\5\3", while the file
            // name pads them ("20240503").
            string fullpath = mMainPath + "\\" + dt_now.Year.ToString() + "\\" + dt_now.Month.ToString() + "\\" + dt_now.Day.ToString();
            return fullpath;
        }
        /// <summary>
        /// The returned name is built even when mError is set, so callers must test mError before
        /// using it. WriteLog and its siblings do this.
        /// </summary>
        public static string GetLogFileName(ref string mError)
        {
            DateTime dt_now = DateTime.Now;

            mError = null;
            string fullpath = GetLogFullPath(dt_now);
            // CheckPath returns null when the day folder already exists or every missing level was
            // created. Otherwise it returns the first creation error.
            mError = Utilities.CheckPath(fullpath);
            // One file per minute, named for example "20240503_1407_log.txt". The folder and the
            // file name take their date from the same reading of DateTime.Now.
            string fileName = fullpath + "\\" + dt_now.ToString("yyyyMMdd_HHmm") + "_log.txt";

            return fileName;
        }

        /// <summary>
        /// A folder error stops the call before any file is opened. Otherwise the message goes to
        /// this minute's file with a time prefix added by Write.
        /// </summary>
        public static string WriteLog(string message)
        {
            string mError = null;
            string fileName = GetLogFileName(ref mError);
            if (mError != null)
                return mError;
            Write(fileName, message);

            return mError;
        }

        /// <summary>
        /// Produces a line carrying only the time prefix, because Write always prepends the
        /// timestamp and " - ".
        /// </summary>
        public static string WriteEmptyLine()
        {
            string mError = null;
            string fileName = GetLogFileName(ref mError);
            if (mError != null)
                return mError;
            Write(fileName, string.Empty);

            return mError;
        }

        /// <summary>
        /// Same path as WriteLog with the fixed separator as the message.
        /// </summary>
        public static string WriteDashedLine()
        {
            string mError = null;
            string fileName = GetLogFileName(ref mError);
            if (mError != null)
                return mError;
            Write(fileName, DOUBLE_DASHED_LINE);

            return mError;
        }

        /// <summary>
        /// Appends to an existing file or creates a new one. Any exception while opening or writing
        /// is caught and returned as its message, and null is returned on success.
        /// </summary>
        static string Write(string filename, string message)
        {
            string mError = null;
            StreamWriter writer = null;

            try
            {
                if (File.Exists(filename))
                {
                    writer = File.AppendText(filename);
                }
                else
                {
                    writer = new StreamWriter(filename);
                }
                // The time prefix is read again here, to the second, for example "2024-05-03
                // 14:07:09 - text". It can fall in a later minute than the file name was built
                // from.
                string time_msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + message;
                writer.Flush();
                writer.WriteLine(time_msg);
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }
            finally
            {
                // writer stays null when opening the file threw, so only an opened writer is
                // closed. Close also flushes the written line to disk.
                if (writer != null)
                    writer.Close();
            }

            return mError;
        }

        /// <summary>
        /// Despite the name, this only makes sure the log root exists and has the service account's rule.
        /// Nothing is deleted here.
        /// </summary>
        public static void ClearOldLogs()
        {
            // CreateDir runs whether or not the folder exists. Directory.CreateDirectory leaves an
            // existing folder as is, the allow rule is then applied again, and the returned error
            // string is dropped.
            string mMainPath = Utilities.GetLogPath();
            Utilities.CreateDir(mMainPath);
        }
    }


    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. Each value equals the Info
    /// constant of the same name.
    /// </summary>
    class ApiMsg
    {
        public const string REGISTER_SUCCESSFUL = "Register Successful";
        public const string REGISTER_FAILED = "Register Failed";
        public const string LOGIN_SUCCESSFUL = "Log in Successful";
        public const string LOGIN_FAILED = "Log in Failed";

        public const string SAME_USER_EXIST = "Same User is existing";
        public const string KEY_DATA_EXPIRED = "Expired Key Data";
        public const string KEY_DATA_INVALID = "Invalid Key Data";
        public const string TOKEN_DATA_EXPIRED = "Expired Token Data";
        public const string TOKEN_DATA_INVALID = "Invalid Token Data";
        public const string ORDER_DATA_INVALID = "Invalid Order Data";
    }     // End of ApiMsg

    /// <summary>
    /// Builds folder paths of the form "&lt;drive&gt;\brimswebservice\server\&lt;leaf&gt;" or
    /// "...\local\&lt;leaf&gt;" on demand. It creates each missing level on first use and keeps the
    /// resulting string in an instance field. Every getter checks the drive, then the root, then
    /// the branch, then its own leaf, so whichever getter runs first fills the shared parent fields
    /// for the rest.
    /// </summary>
    public sealed class SysInfo
    {
        /// <summary>
        /// Shared instance created when the type is first used. The constructor is also public, and
        /// each separately constructed instance keeps its own cache and repeats the drive lookup.
        /// </summary>
        public static readonly SysInfo instance = new SysInfo();

        public SysInfo() { }

        private string PROJECT_PATH = null;
        /// <summary>
        /// Drive id such as "D:", filled only by GetHardDisk and kept for the life of the instance.
        /// </summary>
        private string HARD_DISK = null;

        /// <summary>
        /// These fields stay null until their getter first runs. After that the stored path is
        /// returned without checking the disk again, so a folder removed later is not recreated by
        /// its getter.
        /// </summary>
        private string BWS = null;           // brimswebservice
        private string BWS_SERVR = null;         // brimswebservice/server
        private string BWS_LOCAL = null;         // brimswebservice/local

        private string BWS_SERVR_LOG = null;                   // brimswebservice/server/logs
        private string BWS_SERVR_ULOG = null;                  // brimswebservice/server/uploadlogs

        private string BWS_SERVR_ORDER = null;                 // brimswebservice/server/orders
        private string BWS_SERVR_ORDER_IMG = null;             // brimswebservice/server/orderimgs
        private string BWS_SERVR_DOC_C = null;         // Document Capture - brimswebservice/server/dc
        private string BWS_SERVR_SIGNATURE = null;             // brimswebservice/server/signature
        private string BWS_SERVR_OTHERS = null;                // brimswebservice/server/others

        private string BWS_SERVR_TEMP = null;                  // brimswebservice/server/temp
        private string BWS_SERVR_HISTORY = null;               // brimswebservice/server/history

        private string BWS_LOCAL_ORDER = null;                  // brimswebservice/local/orders
        private string BWS_LOCAL_SUBMIT = null;                  // brimswebservice/local/Submit
        private string BWS_LOCAL_MESAG = null;                  // brimswebservice/local/messages
        private string BWS_LOCAL_LOCAT = null;                  // brimswebservice/local/locations

        // -- Server -----------------------

        public string GetServerOrderPath()
        {
            // orders
            string fullpath;
            // Levels are filled top-down because each one is built by appending to its parent
            // field. A failure at any step, such as no fixed disk or a denied create, lands in the
            // catch below.
            try
            {
                // GetHardDisk stores the drive in HARD_DISK itself, so its return value is not
                // needed here.
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    // With drive "D:" this gives "D:\brimswebservice".
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_ORDER == null)
                {
                    BWS_SERVR_ORDER = BWS_SERVR + "\\orders";
                    if (!Directory.Exists(BWS_SERVR_ORDER))
                        Directory.CreateDirectory(BWS_SERVR_ORDER);
                }

                fullpath = BWS_SERVR_ORDER;
            }
            catch (Exception ex)
            {
                // Concatenating the exception uses its ToString, so the result holds the type,
                // message and stack trace. Callers must test for the "Error: " prefix before
                // treating the result as a folder.
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }


        /// <summary>
        /// Same sequence as GetServerOrderPath with leaf "orderimgs". Parents already cached by
        /// another getter are skipped straight to the leaf check.
        /// </summary>
        public string GetServerOrderImgPath()
        {
            // order images
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_ORDER_IMG == null)
                {
                    BWS_SERVR_ORDER_IMG = BWS_SERVR + "\\orderimgs";
                    if (!Directory.Exists(BWS_SERVR_ORDER_IMG))
                        Directory.CreateDirectory(BWS_SERVR_ORDER_IMG);
                }

                fullpath = BWS_SERVR_ORDER_IMG;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }
        
        /// <summary>
        /// Same sequence under the server branch with leaf "dc".
        /// </summary>
        public string GetDocumentCapturePath()
        {
            // Document Capture
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_DOC_C == null)
                {
                    BWS_SERVR_DOC_C = BWS_SERVR + "\\dc";
                    if (!Directory.Exists(BWS_SERVR_DOC_C))
                        Directory.CreateDirectory(BWS_SERVR_DOC_C);
                }

                fullpath = BWS_SERVR_DOC_C;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Same sequence under the server branch with leaf "signature", for example
        /// "D:\brimswebservice\server\signature".
        /// </summary>
        public string GetSignaturePath()
        {
            // signature
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_SIGNATURE == null)
                {
                    BWS_SERVR_SIGNATURE = BWS_SERVR + "\\signature";
                    if (!Directory.Exists(BWS_SERVR_SIGNATURE))
                        Directory.CreateDirectory(BWS_SERVR_SIGNATURE);
                }

                fullpath = BWS_SERVR_SIGNATURE;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }


        /// <summary>
        /// Same sequence with leaf "logs". This tree is separate from the one Log writes to, which
        /// comes from Utilities.GetLogPath.
        /// </summary>
        public string GetServerLogPath()
        {
            // log
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_LOG == null)
                {
                    BWS_SERVR_LOG = BWS_SERVR + "\\logs";
                    if (!Directory.Exists(BWS_SERVR_LOG))
                        Directory.CreateDirectory(BWS_SERVR_LOG);
                }

                fullpath = BWS_SERVR_LOG;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Same sequence with leaf "uploadlogs".
        /// </summary>
        public string GetServerUploadLogPath()
        {
            // Upload Log
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_ULOG == null)
                {
                    BWS_SERVR_ULOG = BWS_SERVR + "\\uploadlogs";
                    if (!Directory.Exists(BWS_SERVR_ULOG))
                        Directory.CreateDirectory(BWS_SERVR_ULOG);
                }

                fullpath = BWS_SERVR_ULOG;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Same sequence with leaf "others".
        /// </summary>
        public string GetServerOthersPath()
        {
            // others
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_OTHERS == null)
                {
                    BWS_SERVR_OTHERS = BWS_SERVR + "\\others";
                    if (!Directory.Exists(BWS_SERVR_OTHERS))
                        Directory.CreateDirectory(BWS_SERVR_OTHERS);
                }
                fullpath = BWS_SERVR_OTHERS;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        // -- Local -----------------------

        public string GetLocalOrderPath()
        {
            // Local branch: the second level is "local" instead of "server", cached in BWS_LOCAL
            // and shared by the four local getters. The leaf here is "orders", the same leaf name
            // as on the server side but in a different folder.
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL))
                        Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_ORDER == null)
                {
                    BWS_LOCAL_ORDER = BWS_LOCAL + "\\orders";
                    if (!Directory.Exists(BWS_LOCAL_ORDER))
                        Directory.CreateDirectory(BWS_LOCAL_ORDER);
                }

                fullpath = BWS_LOCAL_ORDER;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Same local sequence with leaf "Submit". Windows folder names ignore case, so an existing
        /// "submit" folder is reused.
        /// </summary>
        public string GetLocalSubmitPath()
        {
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL))
                        Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_SUBMIT == null)
                {
                    BWS_LOCAL_SUBMIT = BWS_LOCAL + "\\Submit";
                    if (!Directory.Exists(BWS_LOCAL_SUBMIT))
                        Directory.CreateDirectory(BWS_LOCAL_SUBMIT);
                }

                fullpath = BWS_LOCAL_SUBMIT;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Same local sequence with leaf "messages".
        /// </summary>
        public string GetLocalMessagePath()
        {
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL))
                        Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_MESAG == null)
                {
                    BWS_LOCAL_MESAG = BWS_LOCAL + "\\messages";
                    if (!Directory.Exists(BWS_LOCAL_MESAG))
                        Directory.CreateDirectory(BWS_LOCAL_MESAG);
                }

                fullpath = BWS_LOCAL_MESAG;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }
        
        /// <summary>
        /// Same local sequence with leaf "locations".
        /// </summary>
        public string GetLocalLocationPath()
        {
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL))
                        Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_LOCAT == null)
                {
                    BWS_LOCAL_LOCAT = BWS_LOCAL + "\\locations";
                    if (!Directory.Exists(BWS_LOCAL_LOCAT))
                        Directory.CreateDirectory(BWS_LOCAL_LOCAT);
                }

                fullpath = BWS_LOCAL_LOCAT;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Server branch with leaf "temp". This is a different folder from Utilities.GetTmpPath,
        /// which sits under the work path.
        /// </summary>
        public string GetServerTemporaryPath()
        {
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_TEMP == null)
                {
                    BWS_SERVR_TEMP = BWS_SERVR + "\\temp";
                    if (!Directory.Exists(BWS_SERVR_TEMP))
                        Directory.CreateDirectory(BWS_SERVR_TEMP);
                }

                fullpath = BWS_SERVR_TEMP;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Server branch with leaf "history".
        /// </summary>
        public string GetServerHistoryPath()
        {
            string fullpath;
            try
            {
                if (HARD_DISK == null)
                    GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_HISTORY == null)
                {
                    BWS_SERVR_HISTORY = BWS_SERVR + "\\history";
                    if (!Directory.Exists(BWS_SERVR_HISTORY))
                        Directory.CreateDirectory(BWS_SERVR_HISTORY);
                }

                fullpath = BWS_SERVR_HISTORY;
            }
            catch (Exception ex)
            {
                fullpath = "Error: " + ex;
            }

            return fullpath;
        }

        /// <summary>
        /// Chooses the last drive in the order WMI lists them. With C: and D: present the result is
        /// "D:". An empty list makes driveLetters[len - 1] throw ArgumentOutOfRangeException, which
        /// the path getters turn into their "Error: " string.
        /// </summary>
        public string GetHardDisk()
        {
            if (HARD_DISK == null)
            {
                List<string> driveLetters = GetHardDisks();
                int len = driveLetters.Count;
                string hard_disk = driveLetters[len - 1];
                HARD_DISK = hard_disk;
            }
            return HARD_DISK;
        }

        private List<string> GetHardDisks()
        {
            // In Win32_LogicalDisk, DriveType 3 is a local disk, so removable, network and optical
            // drives are left out.
            SelectQuery sq = new SelectQuery("select * from win32_logicaldisk where DriveType=3");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(sq);
            List<string> driveLetters = new List<string>();

            // searcher.Get runs the query. DeviceID holds the drive letter with its colon, such as
            // "C:".
            foreach (ManagementObject mo in searcher.Get())
            {
                driveLetters.Add(mo["DeviceID"].ToString());
            }

            return driveLetters;
        }
    }     //End of SysInfo

    /// <summary>
    /// Path, folder, string and number helpers used across the library. Every member is static.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Preferred drive for the work path. It is used only when a folder check on "E:" succeeds,
        /// and C: is used otherwise.
        /// </summary>
        public const string PARENT_PATH = "E:";
        public const string CLK_IT_PATH = @"cytanix\service";
        public const string DATA_PATH = @"\FrimsApi";
        public const string LOG_PATH = @"\log";
        public const string TMP_PATH = @"\tmp";
        /// <summary>
        /// Empty until GetWorkPath first fills it, then reused by every later call.
        /// </summary>
        private static string WORK_PATH = "";

        /// <summary>
        /// Returns Constant.db_frims each time it is read.
        /// </summary>
        public static string FrimsConnectStr
        {
            get { return Constant.db_frims; }
        }

        public static class DBConnection
        {
            /// <summary>
            /// Fixed name constant kept beside the connection string. Connection itself returns
            /// Constant.db_con.
            /// </summary>
            public const string DBName = "Brims";

            public static string Connection
            {
                get { return Constant.db_con; }
            }
        }

        public static string GetWorkPath()
        {
            if (string.IsNullOrEmpty(WORK_PATH))
            {
                // The work root is E: when that drive exists, otherwise C:, giving for example
                // "E:\cytanix\service\FrimsApi". It is cached after the first call, so a drive
                // that appears later is not picked up.
                string drive = "C:";
                if (Directory.Exists(PARENT_PATH))
                    drive = PARENT_PATH;
                string parentPath = drive + "\\" + CLK_IT_PATH;
                WORK_PATH = parentPath + DATA_PATH;
            }
            return WORK_PATH;
        }

        /// <summary>
        /// Example: "E:\cytanix\service\FrimsApi\log". Log adds the date levels below this.
        /// </summary>
        public static string GetLogPath()
        {
            string workPath = GetWorkPath();
            string logPath = workPath + LOG_PATH;

            return logPath;
        }

        /// <summary>
        /// Example: "C:\cytanix\service\FrimsApi\tmp" when no E: drive exists. The folder is not
        /// created here.
        /// </summary>
        public static string GetTmpPath()
        {
            string workPath = GetWorkPath();
            string tmpPath = workPath + TMP_PATH;

            return tmpPath;
        }

        /// <summary>
        /// Creates every missing level of mPath from the top down. It returns null when the path
        /// already exists or all levels were made, otherwise the first CreateDir error. Existing
        /// levels are passed over without touching their access rules.
        /// </summary>
        public static string CheckPath(string mPath)
        {
            string mError = null;
            if (!Directory.Exists(mPath))
            {
                string[] parts = mPath.Split(new char[] { '\\' });
                // For a drive path like "E:\cytanix\service\FrimsApi\log\2024\5\3", parts[0] is
                // "E:" and each later part is appended and created in turn. It stops at the first
                // level that cannot be created, and that error is returned.
                string pp = parts[0];
                int start = 1;
                // A UNC path like "\\host\share\dir" splits into "", "", "host", "share", "dir".
                // Here parts[1] is empty, so the walk starts from "\\host" and appends "share" and
                // then "dir".
                if (String.IsNullOrEmpty(parts[1]))
                {
                    pp = @"\\" + parts[2];
                    start = 3;
                }
                for (int i = start; i < parts.Length; i++)
                {
                    pp += @"\" + parts[i];
                    if (!Directory.Exists(pp))
                    {
                        mError = Utilities.CreateDir(pp);
                        if (mError != null)
                        {
                            break;
                        }
                    }
                }
            }
            return mError;
        }

        /// <summary>
        /// Returns null on success or "CheckPath - Error: " plus the exception message. CheckPath
        /// stops at the first non-null result.
        /// </summary>
        public static string CreateDir(string mPath)
        {
            string mError = null;
            try
            {
                // Each folder is created and then given a FullControl allow rule for the account the
                // service runs as, so no other account gains rights to it. A
                // failure in either the create or the ACL step is reported as an error string. The
                // "CheckPath" prefix appears even when CreateDir is called directly.
                Directory.CreateDirectory(mPath);
                DirectorySecurity d_sec = Directory.GetAccessControl(mPath);
                // WindowsIdentity.GetCurrent().User is the SID of the account the process runs as.
                // The rule is added to the folder's existing ACL, not set in place of it.
                d_sec.AddAccessRule(new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                Directory.SetAccessControl(mPath, d_sec);

            }
            catch (Exception ex)
            {
                mError = "CheckPath - Error: " + ex.Message;
            }

            return mError;
        }

        /// <summary>
        /// Recursively deletes files created 7 or more whole days ago, then removes any folder left
        /// with no files and no subfolders, including FolderName itself. Exceptions from a locked
        /// file or a denied delete are not caught and reach the caller.
        /// </summary>
        public static void ClearFolder(string FolderName)
        {
            DateTime now = DateTime.Now;

            DirectoryInfo dir_info = new DirectoryInfo(FolderName);

            foreach (FileInfo fi in dir_info.GetFiles())
            {
                DateTime file_t = fi.CreationTime;
                // TimeSpan.Days counts whole days, so a file created 6 days 23 hours ago gives 6
                // and is kept. Creation time is used, not last write time.
                if ((now - file_t).Days < 7)
                {
                    continue;
                }
                fi.Delete();
            }
            foreach (DirectoryInfo di in dir_info.GetDirectories())
            {
                // A subfolder emptied by its own call is deleted inside that call, so the empty
                // check below can then also remove this folder.
                ClearFolder(di.FullName);
            }
            if (Directory.GetFiles(FolderName).Length == 0 && Directory.GetDirectories(FolderName).Length == 0)
                Directory.Delete(FolderName);
        }
        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise single quotes are doubled,
        /// backslashes and angle brackets become spaces, and CR and LF are removed. Example:
        /// "O'Neil &lt;a&gt;\r\n" becomes "O''Neil  a ".
        /// </summary>
        public static string CheckDbData(string strIn)
        {
            if(string.IsNullOrEmpty(strIn))
                return strIn;
            string strOut;
            if (strIn.IndexOf("'") > -1)
            {
                strOut = strIn.Replace("'", "''");
            }
            else
            {
                strOut = strIn;
            }

            if (strOut.Contains(@"\"))
            {
                strOut = strOut.Replace(@"\", " ");
            }
            if (strOut.Contains("<"))
            {
                strOut = strOut.Replace("<", " ");
            }
            if (strOut.Contains(">"))
            {
                strOut = strOut.Replace(">", " ");
            }
            strOut = strOut.Replace("\n", "").Replace("\r", "");
            return strOut;
        }

        /// <summary>
        /// An empty code sums to 0, so it passes only when in_sum is 0. A space, sign or any
        /// non-digit makes Int32.Parse throw, which returns false at once.
        /// </summary>
        public static bool CheckSum(string code, int in_sum)
        {
            int len = code.Length;
            int my_sum = 0;

            for (int i = 0; i < len; i++)
            {
                // Sums the code's characters as decimal digits, so "1234" sums to 10. A letter or
                // other non-digit fails the check.
                string c = code.Substring(i, 1);
                try
                {
                    my_sum += Int32.Parse(c);
                }
                catch
                {
                    return false;
                }
            }

            if (in_sum != my_sum)
                return false;
            return true;
        }

        /// <summary>
        /// Returns 0 for null, non-numeric or out-of-range input. A result of 0 therefore cannot
        /// tell "0" apart from a failed conversion.
        /// </summary>
        public static int getInteger(string str)
        {
            int iRes = 0;
            try
            {
                iRes = Convert.ToInt32(str);
            }
            catch { }

            return iRes;
        }

        /// <summary>
        /// Replaces any existing file of that name. The folder must already exist, and a failure
        /// comes back as the exception message, otherwise null.
        /// </summary>
        public static string WriteFile(string filename, byte[] f_bytes)
        {
            string mError = null;

            try
            {
                File.WriteAllBytes(filename, f_bytes);
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }

            return mError;
        }

        /// <summary>
        /// Unlike CheckPath and CreateDir, this adds no access rule and discards any error. The
        /// folder may still be missing after the call.
        /// </summary>
        public static void QuickCheckPath(string mPath)
        {
            if (!Directory.Exists(mPath))
            {
                try
                {
                    Directory.CreateDirectory(mPath);
                }
                catch { }
            }
        }
        
        /// <summary>
        /// Builds the same unpadded year\month\day layout as Log, for example "root\2024\5\3". It
        /// creates each level in turn and returns the path even if a level could not be made.
        /// </summary>
        public static string QuickCheckSubPath(string mMainPath, DateTime dt_now)
        {
            string mMPath = mMainPath;

            int yy = dt_now.Year;
            int mm = dt_now.Month;
            int dd = dt_now.Day;

            // A char added to a string is string concatenation, so this appends "\2024".
            mMPath += '\\' + yy.ToString();
            QuickCheckPath(mMPath);

            mMPath += '\\' + mm.ToString();
            QuickCheckPath(mMPath);

            mMPath += '\\' + dd.ToString();
            QuickCheckPath(mMPath);

            return mMPath;
        }
    }

    /// <summary>
    /// Status words, error texts and user-facing messages shared by callers, with two enums whose
    /// numbers are set explicitly.
    /// </summary>
    public class Info
    {
        public const string OK = "OK";
        public const string ERR = "Error";
        public const string EMPTY = "EMPTY";
        public const string FINISH = "FINISH";

        public const string REGISTER_DATA_INVALID = "Invalid Register Data";
        public const string REGISTER_PSWD_INVALID = "Invalid Register Password Data";
        public const string REGISTER_EMAIL_INVALID = "Invalid Register Email Data";
        public const string REGISTER_PHONE_INVALID = "Invalid Register Phone Data";
        public const string REGISTER_SUCCESSFUL = "Register Successful";
        public const string REGISTER_FAILED = "Register Failed";
        public const string LOGIN_SUCCESSFUL = "Log in Successful";
        public const string LOGIN_FAILED = "Log in Failed";

        public const string SAME_USER_EXIST = "Same User is existing";
        public const string ACCOUNT_DATA_INVALID = "Invalid Account Data";
        public const string KEY_DATA_EXPIRED = "Expired Key Data";
        public const string KEY_DATA_INVALID = "Invalid Key Data";
        public const string TOKEN_DATA_EXPIRED = "Expired Token Data";
        public const string TOKEN_DATA_INVALID = "Invalid Token Data";
        public const string ORDER_DATA_INVALID = "Invalid Order Data";
        public const string ORDER_DEVICE_INVALID = "Invalid Device Info";
        public const string ORDER_APPT_INVALID = "Invalid Appointment Data";
        public const string MESSAGE_DATA_INVALID = "Invalid Message Data";
        public const string DB_OPERATION_ERR = "Database operation error";
        public const string CUSTOMER_EXIST = "Costomer Data is existing";
        public const string USER_DATA_INVALID = "User data is invalid";
        public const string USER_NOT_EXIST = "User is not existing";

        public const string DB_KEY_PRO_ERR = "Database operation error for key";
        public const string DB_TOKEN_PRO_ERR = "Database operation error for token";
        public const string DB_GEO_CODE_ERR = "Database operation error for geo code";
        public const string DB_CUSTOMER_ERR = "Database operation error for customer";
        public const string DB_ADD_ORD_ERR = "Database operation error for adding order";
        public const string DB_ADD_MSG_ERR = "Database operation error for adding message";
        public const string DB_GET_UNIT_ERR = "Database operation error for getting unit";
        public const string DB_GET_ORD_ERR = "Database operation error for getting order";
        public const string DB_GET_MSG_ERR = "Database operation error for getting message";
        public const string DB_GET_LOC_ERR = "Database operation error for getting location info";

        public const string DB_NO_ORD_DATA = "Database operation empty order data";
        public const string DB_NO_LOC_DATA = "Database operation empty location data";
        public const string NO_DATA_IN_CONDITION = "No data matching the selected condition";
        public const string ROUTE_PATH_FILE_MISS = "Miss route data file";
        public const string CANNOT_USE_APPS = "Cannot use our apps";
        public const string IMG_FILE_ERROR = "Image File Error";

        /// <summary>
        /// Values are fixed, so an int cast keeps them. Refused is 9, and 5 to 8 have no named
        /// member.
        /// </summary>
        public enum Order_Status { Assigned = 1, InTransit = 2, Completed = 3, Cancel = 4, Refused = 9 }
        public enum Order_SubStatus { Arrived = 1, Completed = 2, Departed = 3 }

        // Message info
        public const string MSG_OK = "OK";
        /// <summary>
        /// Ends in ": " so detail text can be appended directly.
        /// </summary>
        public const string MSG_ERR = "Error: ";

        public const string MSG_ADMIN_DATA_NO_CORRECT = "You don't have the authority to open this function!";      // for admin app
        public const string MSG_LOGIN_DATA_NO_CORRECT = "The login data is not correct!";                           // for login page
        public const string MSG_DATA_FORMAT_NO_CORRECT = "The data format is not correct!";                         // for login page
        public const string MSG_INVALID_PIN = "Invalid PIN for the frims system!";                                  // for set data
        public const string MSG_INVALID_DATA = "Invalid Updated Data for the frims system!";                        // for set data
        public const string MSG_TOEKN_NO_CORRECT = "The Token is not correct!";

        public const string MSG_USER_PSWD_NO_EXIST = "The user is not existing.";
        public const string MSG_TOKEN_NO_EXIST = "The token is not existing.";
        public const string MSG_LOCATION_NO_CORRECT = "The location data is not correct!";
        public const string MSG_MSG_NO_CORRECT = "The message data structure is not correct!";
        public const string MSG_ORDER_NO_CORRECT = "The order update data structure is not correct!";
    }     // End of Info

    /// <summary>
    /// Reply holder with a status, one string parameter and a list of strings. A new instance
    /// starts as OK with an empty para and an empty list, so it reads as success unless status is
    /// changed.
    /// </summary>
    public class Result
    {
        public string status { get; set; }
        public string para { get; set; }
        public List<string> data { get; set; }

        public Result()
        {
            status = Info.OK;
            para = "";
            data = new List<string>();
        }
        /// <summary>
        /// The finalizer only clears managed references. data may already be null if a caller set
        /// it to null, and then there is nothing to clear.
        /// </summary>
        ~Result()
        {
            status = null;
            if (data != null)
                data.Clear();
            data = null;
        }
    }
}
