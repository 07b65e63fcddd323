/*
 * Sets up customers 3, 9, 20 and 9800 with a connection string column, plus one department and
 * asset 98xx for each. It clears earlier scans in the Brims, As400 and Minovio databases by GUID
 * prefix 'ct98' or phone prefix. Tests send scans through CubeProcess single and list forms. They
 * then count rows in CUBE01 in the customer's library, the OrdScanProCube copy in Brims, and the
 * SaveCubeJson and SaveCubeJsonDelete staging rows in Minovio. Staged rows show Updated '1' where
 * the scan reached CUBE01 and null where it did not.
 */
using System;
using FrimsLib.cube;
using FrimsLib.exchg;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>Cube jobs: customers 3 (CubePro), 9 (CubePro, AS400 unreachable), 20 (CubeProVt), 9800 (CubeProOthers);
    /// departments and assets 98xx, phones 61355598xx, GUIDs ct98...</summary>
    public class CubeTests
    {
        /// <summary>
        /// Customers 3, 20 and 9800 get this connection string. Customer 9 gets one whose source
        /// the unreachable test expects to fail.
        /// </summary>
        const string As400 = "Driver={iSeries Access ODBC DRIVER};System=10.10.10.202;DSN=AS400;UID=u;PWD=p;Protocol=TCPIP";
        readonly CubeProcess cp = new CubeProcess();

        public CubeTests()
        {
            Db.Run(Db.Brims, "DELETE FROM Customer WHERE Cust_ID IN (3, 9, 20, 9800); DELETE FROM Department WHERE Dept_ID BETWEEN 9800 AND 9899; "
                + "DELETE FROM Asset WHERE Asset_ID BETWEEN 9800 AND 9899; DELETE FROM OrdScanProCube WHERE OSPC_Guid LIKE 'ct98%'");
            // The three ? parameters fill customers 3, 20 and 9800 in that order.
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID, Cust_As_Cstr) VALUES (3, ?), (9, 'Driver={iSeries Access ODBC DRIVER};DSN=NOAS400;'), (20, ?), (9800, ?)", As400, As400, As400);
            Db.Run(Db.Brims, "INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9803, 3), (9809, 9), (9820, 20), (9800, 9800); "
                + "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_Phone, Asset_AppName) VALUES (9803, 9803, '6135559803', 'FRIMS'), (9809, 9809, '6135559809', 'FRIMS'), "
                + "(9820, 9820, '6135559820', 'FRIMS'), (9800, 9800, '6135559800', 'FRIMS')");
            Db.Run(Db.As400, "DELETE FROM prodctlibr.CUBE01 WHERE GUID01 LIKE 'ct98%'; DELETE FROM frims.CUBE01 WHERE GUID01 LIKE 'ct98%'");
            Db.Run(Db.Minovio, "DELETE FROM SaveCubeJson WHERE Phone LIKE '61355598%'; DELETE FROM SaveCubeJsonDelete WHERE Phone LIKE '61355598%'");
        }

        /// <summary>
        /// Pro number, width, height, pieces and user are fixed. Only the GUID and length vary, and
        /// TrmNo is the text "null".
        /// </summary>
        static string Scan(string guid, string len = "10")
        {
            return Json.Serialize(new CubeObject { ProNo = "P98", Guid = guid, Length = len, Width = "20", Height = "30", TrmNo = "null", Piece = "2", Operator = "op", Date = "20240105", Time = "1435", User = "u98" });
        }

        static string Text(Result r)
        {
            // Joins status and data, so an empty data list gives "OK: ".
            return r.status + ": " + string.Join("|", r.data);
        }

        static long N(string conn, string sql, params object[] args)
        {
            return Convert.ToInt64(Db.Run(conn, sql, args));
        }

        [Theory]
        [InlineData("6135559803", "prodctlibr")]
        [InlineData("6135559820", "frims")]
        public void SubmitInsertsThenUpdatesByGuidAndDeleteRemovesIt(string phone, string lib)
        {
            // The stored key is the GUID without dashes: "ct98-s-frims" becomes "ct98sfrims".
            string guid = "ct98-s-" + lib, key = guid.Replace("-", "");
            Assert.Equal("OK: ", Text(cp.SubmitCubeInfo(phone, Scan(guid))));
            // The second submit carries length 11 for the same GUID.
            Assert.Equal("OK: ", Text(cp.SubmitCubeInfo(phone, Scan(guid, "11"))));
            // string_agg yields a single entry, so one CUBE01 row remains and holds the new
            // length. The TrmNo "null" is stored as 0, and the phone comes from the call.
            Assert.Equal("P98|11|0|2|" + phone + "|u98", Db.Run(Db.As400, "SELECT string_agg(PROBILL01 || '|' || LENGTH01 || '|' || TERMINAL01 || '|' || PIECES01 || '|' || PHONE01 || '|' || USER01, ',') FROM " + lib + ".CUBE01 WHERE GUID01 = ?", key));
            // Brims keeps one copy per submit, two in all, while CUBE01 was updated in place.
            Assert.Equal(2L, N(Db.Brims, "SELECT COUNT(*) FROM OrdScanProCube WHERE OSPC_Guid = ?", key));
            Assert.Equal(2L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJson WHERE Phone = ? AND Updated = '1'", phone));

            Assert.Equal("OK: ", Text(cp.DeleteCubeInfo(phone, Scan(guid))));
            Assert.Equal(0L, N(Db.As400, "SELECT COUNT(*) FROM " + lib + ".CUBE01 WHERE GUID01 = ?", key));
            // The delete is staged once and marked as forwarded.
            Assert.Equal(1L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJsonDelete WHERE Phone = ? AND Updated = '1'", phone));
        }

        [Theory]
        [InlineData("6135559803", "prodctlibr", 1)]
        [InlineData("6135559820", "frims", 1)]
        [InlineData("6135559800", "frims", 0)]
        public void ListFormsTakeTheCustomersPath(string phone, string lib, int toAs400)
        {
            // GUIDs "ct98-a<phone>" and "ct98-b<phone>" are stored as "ct98a<phone>" and
            // "ct98b<phone>". The LIKE pattern "ct98_<phone>" matches both because "_" stands for
            // one character. Staged rows should be '1' when the scan goes on to CUBE01, and null
            // otherwise.
            string list = "[" + Scan("ct98-a" + phone) + "," + Scan("ct98-b" + phone) + "]", staged = toAs400 == 1 ? "= '1'" : "IS NULL";
            Assert.Equal("OK: ", Text(cp.SubmitCubeInfoList(phone, list)));
            // Customer 9800 has toAs400 0, so nothing reaches CUBE01 or the Brims copy. The scans
            // are still staged.
            Assert.Equal(2L * toAs400, N(Db.As400, "SELECT COUNT(*) FROM " + lib + ".CUBE01 WHERE GUID01 LIKE ? AND PHONE01 = ?", "ct98_" + phone, phone));
            Assert.Equal(2L * toAs400, N(Db.Brims, "SELECT COUNT(*) FROM OrdScanProCube WHERE OSPC_Guid LIKE ?", "ct98_" + phone));
            Assert.Equal(2L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJson WHERE Phone = ? AND Updated " + staged, phone));

            Assert.Equal("OK: ", Text(cp.DeleteCubeInfoList(phone, list)));
            Assert.Equal(0L, N(Db.As400, "SELECT COUNT(*) FROM " + lib + ".CUBE01 WHERE GUID01 LIKE ?", "ct98_" + phone));
            Assert.Equal(2L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJsonDelete WHERE Phone = ? AND Updated " + staged, phone));
        }

        [Fact]
        public void UnreachableAs400StagesTheScanAsPending()
        {
            string phone = "6135559809", list = "[" + Scan("ct98-u") + "]";
            // The list forms report the failed connection.
            Assert.Equal("Error: Database Connection Error.", Text(cp.SubmitCubeInfoList(phone, list)));
            Assert.Equal("Error: Database Connection Error.", Text(cp.DeleteCubeInfoList(phone, list)));
            // The single submit still answers OK.
            Assert.Equal("OK: ", Text(cp.SubmitCubeInfo(phone, Scan("ct98-u"))));
            // Two pending rows, one from the list submit and one from the single submit. The list
            // delete adds one pending delete.
            Assert.Equal(2L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJson WHERE Phone = ? AND Updated IS NULL", phone));
            Assert.Equal(1L, N(Db.Minovio, "SELECT COUNT(*) FROM SaveCubeJsonDelete WHERE Phone = ? AND Updated IS NULL", phone));
            // No Brims copy is made when the connection fails.
            Assert.Equal(0L, N(Db.Brims, "SELECT COUNT(*) FROM OrdScanProCube WHERE OSPC_Guid = 'ct98u'"));
        }

        [Fact]
        public void EmptyDataBadJsonAndUnknownPhoneGiveTheirMessage()
        {
            // All four jobs take phone and data, so one loop checks each of them against the same
            // three bad inputs.
            foreach (Func<string, string, Result> job in new Func<string, string, Result>[] { cp.SubmitCubeInfo, cp.DeleteCubeInfo, cp.SubmitCubeInfoList, cp.DeleteCubeInfoList })
            {
                Assert.Equal("Error: Input Data is null or empty.", Text(job("6135559803", "")));
                // No asset has this phone.
                Assert.Equal("Error: Permission Denied.", Text(job("6135559899", "[]")));
                Assert.StartsWith("Error: Invalid JSON", Text(job("6135559803", "bad")));
            }
        }

        [Fact]
        public void SaveDataOnFrimsCopiesTheScanToBrims()
        {
            CubeObject c = new CubeObject { ProNo = "P98", Guid = "ct98own", Piece = "3", Length = "4", Width = "5", Height = "6", TrmNo = "7", Date = "20240105", Time = "0900" };
            // A null result means the save succeeded.
            Assert.Null(new DataProMs().SaveDataOnFrims(c, Json.Serialize(c)));
            // The fields come back in order, with OSPC_Status set to 0.
            Assert.Equal("P98|3|4|5|6|7|0|20240105|0900", Db.Run(Db.Brims, "SELECT OSPC_ProNo || '|' || OSPC_Piece || '|' || OSPC_Length || '|' || OSPC_Width || '|' || OSPC_Height || '|' || OSPC_TrmNo || '|' || OSPC_Status || '|' || OSPC_Date || '|' || OSPC_Time FROM OrdScanProCube WHERE OSPC_Guid = 'ct98own'"));
        }
    }
}
