/*
 * Holds the fixed user-facing message strings the library returns, and reads named connection
 * strings from the host's configuration when the class is first used. Other classes return these
 * messages directly, treat MSG_OK as success, and open ODBC connections with db_frims.
 */
using System.Configuration;

namespace FrimsLib
{
    public class Constant
    {
        public const string MSG_OK = "OK";
        public const string MSG_ERR = "Error: ";

        public const string MSG_IMG_SAVE_ERR = "Image File cannot uploaded.";

        public const string MSG_ADMIN_DATA_NO_CORRECT = "You don't have the authority to open this function!";
        public const string MSG_LOGIN_DATA_NO_CORRECT = "The login data is not correct!";
        public const string MSG_DATA_FORMAT_NO_CORRECT = "The data format is not correct!";
        public const string MSG_INVALID_PIN = "Invalid PIN for the frims system!";
        public const string MSG_INVALID_DATA = "Invalid Updated Data for the frims system!";
        public const string MSG_TOEKN_NO_CORRECT = "The Token is not correct!";

        public const string MSG_USER_PSWD_NO_EXIST = "The user is not existing.";
        public const string MSG_TOKEN_NO_EXIST = "The token is not existing.";

        public const string MSG_LOCATION_NO_CORRECT = "The location data is not correct!";
        public const string MSG_MSG_NO_CORRECT = "The message data structure is not correct!";
        public const string MSG_ORDER_NO_CORRECT = "The order update data structure is not correct!";

        /// <summary>
        /// Conn fills each static field when the type is initialised, so an entry missing from the
        /// configuration leaves its field null rather than throwing.
        /// </summary>
        public static readonly string db1 = Conn("db1");
        public static readonly string db3 = Conn("db3");
        public static readonly string db_frims = Conn("db_frims");

        public static readonly string db2_1 = Conn("db2_1");
        public static readonly string db2_2 = Conn("db2_2");

        public static string msg = null;

        /// <summary>
        /// Unlike the readonly fields above, db_con and db2_con can be reassigned at run time; they
        /// start with the same values as db_frims and db2_2.
        /// </summary>
        public static string db_con = Conn("db_frims");
        public static string db2_con = Conn("db2_2");

        /// <summary>
        /// The named entry of the host's connectionStrings settings (src/App.config holds them), or null.
        /// </summary>
        public static string Conn(string name)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[name];
            return setting == null ? null : setting.ConnectionString;
        }
    }
}
