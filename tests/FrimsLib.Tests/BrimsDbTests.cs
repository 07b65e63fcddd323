/*
 * Builds a Brims fixture for ids 9150-9199 and logs driver 9150 in through eLogin to get a session
 * token, then runs driver-side Brims calls with it. Results are read back either through
 * ServiceProcess, using the API token "T9150", or straight from the tables with Db.Run. The
 * constructor first deletes every row the tests could have left, then inserts customers,
 * departments, assets, a submit item, parameters, the API token and three orders. xUnit builds a
 * new instance for each test, so every test starts from this same state.
 */
using System;
using System.IO;
using Encryption.Keys;
using FrimsLib.exchg;
using Xunit;
using static FrimsLib.Tests.TSolvalioTests;

namespace FrimsLib.Tests
{
    /// <summary>Brims driver jobs on Exchg.DB (assets, messages, orders, submit data, pictures, parameters, admin); ids 9150-9199, phones 61355591xx.</summary>
    public class BrimsDbTests
    {
        /// <summary>
        /// One Key serves three jobs: it encrypts the login text at 512, builds the session token
        /// at 256 and decrypts the login reply.
        /// </summary>
        readonly Key key = new Key();
        readonly Brims brims = new Brims();
        readonly ServiceProcess service = new ServiceProcess();   // reads back with the API token "T9150"
        readonly string token;    // the driver 9150's token, its digits summing to 3
        readonly long o1, o2, o3; // orders "B9150a" (open) and "B9150b" (done) of 9150; o3 of asset 9151

        public BrimsDbTests()
        {
            // Order get times and submit data are found through a subquery on OrderDetail. They
            // must therefore be deleted while the OrderDetail rows still exist, which is why the
            // OrderDetail delete comes after them.
            Db.Run(Db.Brims, "DELETE FROM MngToken WHERE Asset_ID BETWEEN 9150 AND 9199; DELETE FROM DevHist WHERE Asset_ID BETWEEN 9150 AND 9199; "
                + "DELETE FROM Messages WHERE Msg_From BETWEEN 9150 AND 9199; DELETE FROM OrderGetTime WHERE OD_ID IN (SELECT OD_ID FROM OrderDetail WHERE OD_DepartId BETWEEN 9150 AND 9199); "
                + "DELETE FROM OrderSubmitData WHERE OD_ID IN (SELECT OD_ID FROM OrderDetail WHERE OD_DepartId BETWEEN 9150 AND 9199); DELETE FROM OrderDetail WHERE OD_DepartId BETWEEN 9150 AND 9199; "
                + "DELETE FROM OrderSubmitItem WHERE Dept_ID BETWEEN 9150 AND 9199; DELETE FROM Parameter WHERE Dept_ID BETWEEN 9150 AND 9199; DELETE FROM Asset WHERE Asset_ID BETWEEN 9150 AND 9199; "
                + "DELETE FROM Department WHERE Dept_ID BETWEEN 9150 AND 9199; DELETE FROM Customer WHERE Cust_ID BETWEEN 9150 AND 9199; DELETE FROM ApiToken WHERE CustId BETWEEN 9150 AND 9199");
            // Customer 9150 owns departments 9150 and 9151, and customer 9151 owns department
            // 9152. Asset 9150 is the admin driver with pin 5550. Asset 9151 is a PC user with pin
            // 5551 and no admin flag. Asset 9152 sits in the sister department. Asset 9153 is
            // inactive, and asset 9154 belongs to the other customer.
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID) VALUES (9150), (9151); INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9150, 9150), (9151, 9150), (9152, 9151); "
                + "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_User, Asset_Pswd, Asset_Pin, Asset_Phone, Asset_Pc_User, Asset_Active, Asset_Admin, Asset_TroubleShot) VALUES "
                + "(9150, 9150, 'drv9150', 'pw', '5550', '6135559150', false, true, true, true), (9151, 9150, 'pc9151', 'pw', '5551', '6135559151', true, true, false, false), "
                + "(9152, 9151, 'drv9152', 'pw', null, '6135559152', false, true, false, false), (9153, 9150, 'drv9153', 'pw', null, '6135559153', false, false, false, false), "
                + "(9154, 9152, 'drv9154', 'pw', null, '6135559154', false, true, false, false); "
                + "INSERT INTO OrderSubmitItem (Dept_ID, OSI_Tag, OSI_DisplayName, OSI_OrderType) VALUES (9150, 'sig', 'Signed by', 1); "
                + "INSERT INTO Parameter (Dept_ID, Para_Name, Para_Value) VALUES (9150, 'p1', 'v1'), (9152, 'p2', 'v2')");
            // PublishTime is the current time in milliseconds since 1970.
            Db.Run(Db.Brims, "INSERT INTO ApiToken (CustId, Token, PublishTime) VALUES (9150, 'T9150', ?)", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
            // o1 is open on unit 9150 and o2 is at status 3 on the same unit. o3 is open but on
            // unit 9151, so driver 9150 should not see or change it.
            o1 = Order("'B9150a', 9150, 1");
            o2 = Order("'B9150b', 9150, 3");
            o3 = Order("'B9150c', 9151, 1");
            // The second argument matches the digit sum of the last field: 4+5 = 9. The decrypted
            // reply is a comma list. Its first two fields plus "12" make the token, and 1+2 = 3 is
            // the number every token call below passes.
            Result login = brims.eLogin(key.Encryption(512, "drv9150,pw,6135559150,45"), 9);
            string[] d = key.Decryption(512, login.data[0]).Split(',');
            token = key.Encryption(256, d[0] + "," + d[1] + ",12");
        }

        /// <summary>
        /// Splices order number, unit and status into the SQL text after the fixed department 9150,
        /// and returns the new OD_ID from RETURNING.
        /// </summary>
        static long Order(string values)
        {
            return Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO OrderDetail (OD_DepartId, OD_OrderNo, OD_UnitId, OD_Status) VALUES (9150, " + values + ") RETURNING OD_ID"));
        }

        /// <summary>
        /// The window runs from one minute before now to one minute after, in the sortable "s"
        /// format, so it covers messages written during the test.
        /// </summary>
        Result Messages()
        {
            return service.GetMessageList("T9150", "9150", DateTime.Now.AddMinutes(-1).ToString("s"), DateTime.Now.AddMinutes(1).ToString("s"));
        }

        [Fact]
        public void AssetListAuthorityAndLogoutGoToTheAsset()
        {
            // Only the PC user 9151 is listed. Drivers 9150, 9152 and 9153 are absent. The reply
            // is packed, so Unzip turns it back into text.
            Assert.Equal("9151,pc9151", Unzip(brims.eGetAssetList(token, 3).data[0]));
            // The authority check takes the pin 5550 in the third field where login took the
            // phone.
            Assert.Equal("OK", brims.eCheckAuthority(key.Encryption(512, "drv9150,pw,5550,45"), 9).status);
            // After logout, asset 9150 has no MngToken row, so Db.Run returns null.
            Assert.Equal("OK", brims.eLogout(token, 3, "6135559150", 0).status);
            Assert.Null(Db.Run(Db.Brims, "SELECT Token FROM MngToken WHERE Asset_ID=9150"));
        }

        [Fact]
        public void ABadTokenIsRefused()
        {
            // Two ways to fail. The first token keeps the right digit sum but has a middle part
            // that does not match the login. The second uses the real token with 4 instead of 3.
            foreach (Result r in new[] { brims.eGetOrders(key.Encryption(256, "9150,000000,12"), 3), brims.eSendMessages(token, 4, "{}") })
                Assert.Equal(new[] { "Error", "The token is not correct!" }, new[] { r.status, r.data[0] });
        }

        [Fact]
        public void SentMessagesAreWhatGetMessageListReads()
        {
            // Msg_To is a number here while OD_ID and Msg_Urgent are strings. The batch call below
            // mixes a numeric and a string Msg_To.
            Assert.Equal("OK", brims.eSendMessages(token, 3, "{\"Msg_To\":9152,\"OD_ID\":\"" + o1 + "\",\"Msg_Short\":\"s1\",\"Msg_Info\":\"i1\",\"Msg_Urgent\":\"1\"}").status);
            Assert.Equal("OK", brims.eBatchInsertMessages(token, 3, "[{\"Msg_To\":9152,\"Msg_Short\":\"s2\"},{\"Msg_To\":\"9152\",\"Msg_Short\":\"s3\"}]").status);
            Result r = Messages();
            // One single send plus two batch entries makes three messages. The single one with
            // order and info comes back last, with Msg_Status "0", and every value is read back as
            // a string.
            Assert.Equal(3, r.data.Count);
            Assert.Contains("\"Msg_From\":\"9150\",\"Msg_To\":\"9152\",\"OD_ID\":\"" + o1 + "\",\"Msg_Short\":\"s1\",\"Msg_Info\":\"i1\",\"Msg_Status\":\"0\"", r.data[2]);
        }

        [Fact]
        public void GetMessagesGivesTheUnreadOnesAndInfoReadMarksThemRead()
        {
            // Writes a message from asset 9152 to the driver directly, so it exists before any
            // Brims call.
            long id = Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO Messages (Msg_From, Msg_To, Msg_Short, Msg_TimeStamp) VALUES (9152, 9150, 'hello', now()) RETURNING Msg_ID"));
            // Unread messages come back with a numeric Msg_ID and a null OD_ID.
            Assert.Contains("{\"Msg_ID\":" + id + ",\"Msg_From\":9152,\"OD_ID\":null,\"Msg_Short\":\"hello\"", Unzip(brims.eGetMessages(token, 3).data[0]));
            // Kind 2 marks messages as read; the order test uses kind 1.
            Assert.Equal("OK", brims.eInfoRead(token, 3, "[" + id + "]", 2).status);
            // Once the message is marked read, eGetMessages has nothing left and returns an empty
            // string.
            Assert.Equal("", brims.eGetMessages(token, 3).data[0]);
            Assert.Contains("\"Msg_Status\":\"1\"", Messages().data[0]);
        }

        [Fact]
        public void GetOrdersSendsTheOpenOnesAndStampsGetAndReadTimes()
        {
            // eGetOrders stamps the get time of what it sends. eInfoRead below stamps the read
            // time.
            string orders = Unzip(brims.eGetOrders(token, 3).data[0]);
            Assert.StartsWith("[{\"OD_ID\":" + o1 + ",\"OD_OrderNo\":\"B9150a\"", orders);
            // o2 is left out for its status 3, and o3 because it is on unit 9151.
            Assert.DoesNotContain("B9150b", orders);
            Assert.DoesNotContain("B9150c", orders);
            Assert.Equal("OK", brims.eInfoRead(token, 3, "[" + o1 + "]", 1).status);
            // GetOrderList finds the order by its number, so both stamped times show up non-empty.
            string read = service.GetOrderList("T9150", "9150", "B9150a").data[0];
            Assert.DoesNotContain("\"OD_Get_Time\":\"\"", read);
            Assert.DoesNotContain("\"OD_Read_Time\":\"\"", read);
        }

        [Fact]
        public void StatusUpdatesSetTheTimeOfTheSubStatusOnOwnOrdersOnly()
        {
            // Three forms run in turn, each with a different sub-status (1, then 3, then 2) and
            // its own hour. The last call also covers o2.
            Assert.Equal("OK", brims.eUpdateOrderStatus(token, 3, "{\"OD_ID\":" + o1 + ",\"OD_Status\":2,\"OD_SubStatus\":1,\"Time\":\"2024-05-03 10:00:00\"}").status);
            Assert.Equal("OK", brims.eBatchUpdateOrderStatus(token, 3, "[{\"OD_ID\":\"" + o1 + "\",\"OD_Status\":2,\"OD_SubStatus\":3,\"Time\":\"2024-05-03 11:00:00\"}]").status);
            Assert.Equal("OK", brims.eUpdateOrderStatusTogether(token, 3, "{\"OD_IDs\":[" + o1 + "," + o2 + "],\"OD_Status\":3,\"OD_SubStatus\":2,\"Time\":\"2024-05-03 12:00:00\"}").status);
            // o3 is on unit 9151, so the driver gets the "not existing" message instead of a
            // change.
            Assert.Equal("The order is not existing: " + o3, brims.eUpdateOrderStatus(token, 3, "{\"OD_ID\":" + o3 + ",\"OD_Status\":2,\"OD_SubStatus\":1,\"Time\":\"2024-05-03 10:00:00\"}").data[0]);

            string read = service.GetOrderList("T9150", "9150", "B9150a").data[0];
            // The last call wins the status fields: 3 and 2.
            Assert.Contains("\"OD_Status\":\"3\",\"OD_SubStatus\":\"2\"", read);
            // All three hours survive, so each sub-status keeps its own time rather than
            // overwriting one shared field.
            foreach (string time in new[] { "10:00:00", "11:00:00", "12:00:00" })
                Assert.Contains(time, read);
            // o2 was already at status 3, and the combined update left it at 3.
            Assert.Equal(3, Db.Run(Db.Brims, "SELECT OD_Status FROM OrderDetail WHERE OD_ID=?", o2));
        }

        [Fact]
        public void SubmitItemsAndDataAreWhatOrderSubmitDataReads()
        {
            string items = Unzip(brims.eOrderSubmitItem(token, 3).data[0]);
            // The reply starts with `[{"OSI_ID":`, which is 11 characters, so the id runs from
            // index 11 to the first comma. For example, in `[{"OSI_ID":42,…` the comma is at 13,
            // giving "42".
            string osi = items.Substring(11, items.IndexOf(',') - 11);
            Assert.Equal("[{\"OSI_ID\":" + osi + ",\"OSI_Tag\":\"sig\",\"OSI_DisplayName\":\"Signed by\",\"OSI_OrderType\":1}]", items);
            Assert.Equal("OK", brims.eOrderSubmitData(token, 3, "{\"OSI_ID\":" + osi + ",\"OD_ID\":" + o1 + ",\"OSD_Value\":\"v1\"}").status);
            Assert.Equal("OK", brims.eBatchOrderSubmitData(token, 3, "[{\"OSI_ID\":" + osi + ",\"OD_ID\":" + o1 + ",\"OSD_Value\":\"v2\"}]").status);
            Result r = service.OrderSubmitDataByOrderId("T9150", "9150", o1.ToString());
            // The single and batch submits each add a row rather than replacing one, so the order
            // holds two values.
            Assert.Equal(2, r.data.Count);
            Assert.Contains("\"OSD_Value\":\"v2\"", string.Join("", r.data));
        }

        [Fact]
        public void PicturesAreTheOrdersFilesOne()
        {
            Assert.Equal("OK", brims.PutImage(token, 3, o1.ToString(), "AQID").status);
            // PutImage2 with slot 2 writes "BAUG" to a file whose path lands in OD_Pic_Dir2. The
            // file holds the decoded bytes 4, 5 and 6.
            Assert.Equal("OK", brims.PutImage2(token, 3, o1.ToString(), 2, "BAUG").status);
            // The order picture returns the first image as the base64 sent by PutImage.
            Assert.Equal("AQID", service.OrderPictureByOrderId("T9150", "9150", o1.ToString()).data[0]);
            Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes((string)Db.Run(Db.Brims, "SELECT OD_Pic_Dir2 FROM OrderDetail WHERE OD_ID=?", o1)));
        }

        [Fact]
        public void ParametersAndPermittedPhonesComeFromTheDepartmentAndCustomer()
        {
            // Only department 9150's parameter is listed. p2 belongs to department 9152.
            Assert.Equal("[{\"Para_Name\":\"p1\",\"Para_Value\":\"v1\"}]", Unzip(brims.eGetParameter(token, 3).data[0]));
            // The expected phones are those of active assets 9150-9152. Inactive 9153 and
            // other-customer 9154 are left out.
            Assert.Equal("[\"6135559150\",\"6135559151\",\"6135559152\"]", Unzip(brims.eGetPermitPhoneList(token, 3).data[0]));
        }

        [Fact]
        public void CheckAdminNeedsTheAdminFlag()
        {
            Assert.Equal("OK", brims.eCheckAdmin(key.Encryption(512, "drv9150,pw,5550,45"), 9).status);
            // Asset 9151 has Asset_Admin false, so the same login form is refused.
            Assert.Equal("You don't have the authority to open this function!", brims.eCheckAdmin(key.Encryption(512, "pc9151,pw,5551,45"), 9).data[0]);
        }
    }
}
