/*
 * Sets up customer, department and assets 92xx plus one order for unit 9201 that has a stop
 * position and arrive and depart times. It then logs driver 9201 in through TDBAsset.Login to
 * build a session token. Each test sends device data with that token and reads it back through
 * ServiceProcess, UserProcess, the file system or Db.Run. Packed replies are base64 gzip, which
 * Unzip turns back into text.
 */
using System;
using System.IO;
using System.IO.Compression;
using Encryption.Keys;
using FrimsLib.exchg;
using FrimsLib.safe;
using ValteVan.texchg;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>Brims device jobs (locations, documents, logs, version, elog, drivers, app info); ids 92xx, phones 61355592xx.</summary>
    public class BrimsDeviceTests
    {
        readonly Brims brims = new Brims();
        readonly string token;   // the driver's token for Brims calls, its digits summing to 6
        readonly long order;     // order "9201" of asset 9201 at a stop, visited 10:00 to 11:00

        public BrimsDeviceTests()
        {
            // AppVersion rows are matched by an app name ending in 9201, because they carry no
            // asset id.
            Db.Run(Db.Brims, "DELETE FROM Location WHERE Asset_ID BETWEEN 9200 AND 9299; DELETE FROM DocCapture WHERE Asset_ID BETWEEN 9200 AND 9299; "
                + "DELETE FROM ELog WHERE Asset_ID BETWEEN 9200 AND 9299; DELETE FROM DevHist WHERE Asset_ID BETWEEN 9200 AND 9299; DELETE FROM Asset WHERE Asset_ID BETWEEN 9200 AND 9299; "
                + "DELETE FROM Department WHERE Dept_ID BETWEEN 9200 AND 9299; DELETE FROM Customer WHERE Cust_ID BETWEEN 9200 AND 9299; "
                + "DELETE FROM OrderDetail WHERE OD_DepartId BETWEEN 9200 AND 9299; DELETE FROM ApiToken WHERE CustId BETWEEN 9200 AND 9299; "
                + "DELETE FROM AppVersion WHERE AV_AppName LIKE '%9201'");
            // Asset 9201 alone has entity id E9201, which GetNearStopInfo needs. Asset 9203 is a
            // PC user, while 9201 and 9202 are drivers.
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID) VALUES (9201); INSERT INTO Department (Dept_ID, Cust_ID, Dept_TimeZone) VALUES (9201, 9201, 0); "
                + "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_User, Asset_Pswd, Asset_Phone, Asset_EntityID, Asset_Pc_User) VALUES "
                + "(9201, 9201, 'drv9201', 'pw', '6135559201', 'E9201', false), (9202, 9201, 'drv9202', 'pw', '6135559202', null, false), (9203, 9201, 'pc9203', 'pw', '6135559203', null, true)");
            // The order's stop is close to the positions Loc sends. Its visit runs 10:00 to 11:00,
            // and OD_ID comes back from RETURNING.
            order = Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO OrderDetail (OD_DepartId, OD_UnitId, OD_OrderNo, OD_Status, OD_Stop_Lat, OD_Stop_Lon, OD_Arrived, OD_Departed) "
                + "VALUES (9201, 9201, '9201', 2, 45.42, -75.69, '2024-05-03 10:00', '2024-05-03 11:00') RETURNING OD_ID"));
            Key key = new Key();
            string data;
            // The second argument again matches the digit sum of the last field: 1+2+3 = 6.
            Assert.Equal("OK", new TDBAsset().Login(key.Encryption(512, "drv9201,pw,6135559201,123"), 6, out data));
            string[] login = key.Decryption(512, data).Split(',');
            // The first two decrypted fields plus "123" make the token, which is why every call
            // passes 6.
            token = key.Encryption(256, login[0] + "," + login[1] + ",123");
        }

        /// <summary>
        /// Gives a fix near the stop at 10:&lt;minute&gt; on the visit day. The minute is not
        /// padded, and callers pass 11 to 16, which keeps each time inside the visit.
        /// </summary>
        static string Loc(int minute)
        {
            return "{\"Loc_Lat\":45.421,\"Loc_Long\":-75.691,\"Loc_DateTime\":\"2024-05-03 10:" + minute + ":00\",\"Loc_TimeZone\":0}";
        }

        static string Unzip(string data)
        {
            // Base64 gives gzip bytes, which decompress to the text.
            using (StreamReader r = new StreamReader(new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress)))
                return r.ReadToEnd();
        }

        [Fact]
        public void LocationJobsStoreWhatNearStopInfoReads()
        {
            // Each call stores one fix: minutes 11 to 13 through the location calls and 14 to 16
            // through the GPS forms, six in all.
            Assert.Equal("OK", brims.eLocationData(token, 6, Loc(11)).status);
            Assert.Equal("OK", brims.eBatchLocationData(token, 6, "[" + Loc(12) + "," + Loc(13) + "]").status);
            Assert.Equal("OK", brims.eUpdateGps(token, 6, Loc(14)).status);
            Assert.Equal("OK", brims.eUpdateGpsA(token, 6, "[" + Loc(15) + "]").status);
            Assert.Equal("OK", brims.eUpdateGpsAs(token, 6, "[" + Loc(16) + "]").status);

            // Looks the order up by entity id, department and order number.
            Result r = new ServiceProcess().GetNearStopInfo("E9201", "9201", "9201");
            Assert.Equal("OK", r.status);
            // All six fixes fall inside the visit window, and each is counted.
            Assert.Equal(6, r.data.Count);
            Assert.StartsWith("{\"Loc_Lat\":45.421,\"Loc_Long\":-75.691,", r.data[0]);
        }

        [Fact]
        public void PutDocImageIsTheOrdersBol()
        {
            Assert.Equal("OK", brims.PutDocImage(token, 6, "AQID", 0, order.ToString()).status);
            // The API token is added only here because the BOL read-back is the only
            // ServiceProcess call in this class that needs it.
            Db.Run(Db.Brims, "INSERT INTO ApiToken (CustId, Token, PublishTime) VALUES (9201, 'T9201', ?)", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
            Assert.Equal("AQID", new ServiceProcess().OrderBOLByOrderId("T9201", "9201", order.ToString()).data[0]);
        }

        [Fact]
        public void UploadLogsAppendsToTheDaysFile()
        {
            // The log file is named by asset id and the date as yyyyMMdd. It is deleted first so
            // the check sees only this test's text.
            string file = "C:\\brimswebservice\\server\\uploadlogs\\9201_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            File.Delete(file);
            Assert.Equal("OK", brims.UploadLogs(token, 6, "a\n").status);
            // The second upload appends to the file rather than replacing it, giving "a\nb\n".
            brims.UploadLogs(token, 6, "b\n");
            Assert.Equal("a\nb\n", File.ReadAllText(file));
        }

        [Fact]
        public void UploadAppInfoSetsTheAssetsAppAndVersion()
        {
            Assert.Equal("OK", brims.UploadAppInfo(token, 6, "{\"Asset_AppName\":\"FRIMS\",\"Asset_Version\":\"3.2\"}").status);
            BasicUserInfo info;
            // Reads the app name through the user lookup by phone; the version is read straight
            // from the table.
            new UserProcess().GetUserInfo("6135559201", out info);
            Assert.Equal("FRIMS", info.Asset_AppName);
            Assert.Equal("3.2", Db.Run(Db.Brims, "SELECT Asset_Version FROM Asset WHERE Asset_ID = 9201"));
        }

        [Fact]
        public void GetVersionGivesTheNewestOfTheApp()
        {
            // Version 1.1 carries the later date, and its row is inserted first.
            Db.Run(Db.Brims, "INSERT INTO AppVersion VALUES ('App9201', '1.1', 'u11', '2024-02-01'), ('App9201', '1.0', 'u10', '2024-01-01')");
            // The reply is "version,url" for the newest row.
            Assert.Equal("1.1,u11", brims.eGetVersion(token, 6, "App9201").data[0]);
            Result r = brims.eGetVersion(token, 6, "None9201");
            // The trailing "|" means data holds the message plus an empty second entry.
            Assert.Equal("Error: The version is not existing.|", r.status + ": " + string.Join("|", r.data));
        }

        [Fact]
        public void ElogCommittedIsReloadedByStartTime()
        {
            // The two entries fall on consecutive days.
            Assert.Equal("OK", brims.eCommitElogData(token, 6, "[{\"EL_Status\":1,\"EL_Start\":\"2024-05-03 08:00:00\",\"EL_End\":\"2024-05-03 09:00:00\",\"EL_Note\":\"a\"},"
                + "{\"EL_Status\":2,\"EL_Start\":\"2024-05-04 08:00:00\",\"EL_End\":\"2024-05-04 09:00:00\",\"EL_Note\":\"b\"}]").status);
            // The window covers only the first day, so only entry "a" comes back. It is prefixed
            // by its generated EL_ID.
            Result r = brims.eReloadELogData(token, 6, "2024-05-03 00:00:00", "2024-05-03 23:59:59");
            Assert.EndsWith(",\"EL_Status\":1,\"EL_Start\":\"2024-05-03 08:00:00\",\"EL_End\":\"2024-05-03 09:00:00\",\"EL_Note\":\"a\"}]", Unzip(r.data[0]));
            Assert.StartsWith("[{\"EL_ID\":", Unzip(r.data[0]));
        }

        [Fact]
        public void GetDriversInfoListsTheDepartmentsDrivers()
        {
            // Only drivers 9201 and 9202 are listed; PC user 9203 is left out.
            Assert.Equal("[{\"Asset_ID\":9201,\"Asset_User\":\"drv9201\",\"Asset_Phone\":\"6135559201\"},{\"Asset_ID\":9202,\"Asset_User\":\"drv9202\",\"Asset_Phone\":\"6135559202\"}]",
                Unzip(brims.eGetDriversInfo(token, 6).data[0]));
        }

        [Fact]
        public void BadTokenIsRefusedOnEachJob()
        {
            string data = "";
            // Twelve calls with token "x", each adding "status: message|" in order.
            foreach (Result r in new[] { brims.eLocationData("x", 6, Loc(11)), brims.eBatchLocationData("x", 6, "[]"), brims.eUpdateGps("x", 6, Loc(11)),
                brims.eUpdateGpsA("x", 6, "[]"), brims.eUpdateGpsAs("x", 6, "[]"), brims.PutDocImage("x", 6, "AQID", 0, ""), brims.UploadLogs("x", 6, "a"),
                brims.eGetVersion("x", 6, "App9201"), brims.eCommitElogData("x", 6, "[]"), brims.eReloadELogData("x", 6, "", ""), brims.eGetDriversInfo("x", 6),
                brims.UploadAppInfo("x", 6, "{}") })
                data += r.status + ": " + r.data[0] + "|";
            // Twelve copies of the refusal means no call accepted the bad token.
            Assert.Equal(string.Concat(System.Linq.Enumerable.Repeat("Error: The token is not correct!|", 12)), data);
        }
    }
}
