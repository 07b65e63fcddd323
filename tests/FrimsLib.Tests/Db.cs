using System;
using System.Data.Odbc;

namespace FrimsLib.Tests
{
    /// <summary>
    /// Puts rows in and reads them back through the SQL Server stand-in, with ? parameters.
    /// </summary>
    static class Db
    {
        public const string Brims = "Driver={SQL Server};Database=Brims;";
        public const string Minovio = "Driver={SQL Server};Database=MinovioMobile;";
        public const string As400 = "Driver={iSeries Access ODBC DRIVER};DSN=AS400;";

        /// <summary>Runs sql and returns the first column of the first row, or null.</summary>
        public static object Run(string conn, string sql, params object[] args)
        {
            using (OdbcConnection c = new OdbcConnection(conn))
            {
                c.Open();
                OdbcCommand cmd = new OdbcCommand(sql, c);
                foreach (object a in args)
                    cmd.Parameters.AddWithValue("p", a ?? DBNull.Value);
                object r = cmd.ExecuteScalar();
                return r == DBNull.Value ? null : r;
            }
        }
    }
}
