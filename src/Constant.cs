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

        public const string db1 = "Driver={SQL Server};Server=brims.example\\SQLEXPRESS;Database=Brims;UID=sa;PWD=<password>;";
        public const string db3 = "Driver={SQL Server};Server=brims-data.example;Database=Brims;UID=sa;PWD=<password>;";
        public const string db_frims = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>;";

        public const string db2_1 = "Driver={iSeries Access ODBC DRIVER};System=10.10.10.202;DSN=AS400;UID=<user-1>;PWD=<password>;Protocol=TCPIP";
        public const string db2_2 = "Driver={iSeries Access ODBC DRIVER};System=10.10.10.202;DSN=AS400;UID=<user-2>;PWD=<password>;Protocol=TCPIP";

        public static string msg = null;

        public static string db_con = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>;";
        public static string db2_con = "Driver={iSeries Access ODBC DRIVER};System=10.10.10.202;DSN=AS400;UID=<user-2>;PWD=<password>;Protocol=TCPIP";
    }
}
