// Stand-in for the maker's Exchg library: the constants and settings its callers use.
namespace Exchg.Utilties
{
    public class Constant
    {
        public const string OK = "OK";
        public const string COMMA = ",";
        public const char COMMA_CHAR = ',';
        public const string SEMI = ";";
        public const string SINGLE_QUOTE = "'";
        public const int ZERO = 0, ONE = 1, TWO = 2, THREE = 3, FOUR = 4, FIVE = 5, SEVEN = 7, TEN = 10, SIXTEEN = 16;

        public static string msg = OK;
        public static string db_con = "Driver={SQL Server};Server=db-server.example;Database=Brims;UID=sa;PWD=<password>;";
    }
}
