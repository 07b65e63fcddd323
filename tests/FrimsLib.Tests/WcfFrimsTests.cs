/*
 * Drives each WcfFrims call against the shared database and reads results back either with direct
 * SQL or through ServiceProcess. The constructor deletes every row tied to customer and department
 * 9300 and assets 9301 and 9302, then rebuilds the customer, department, both assets and an API
 * token, so each test starts from the same state. Driver calls identify the caller by phone or
 * pin, dispatcher calls by app name and pin, and ServiceProcess reads need the token and the
 * customer id. Order() gives tests a bare order to attach data to.
 */
using System;
using FrimsLib.exchg;
using Xunit;

namespace FrimsLib.Tests
{
    // WcfFrims on the SQL Server stand-in: customer and department 9300, a driver (asset 9301, phone
    // stored as 16135559301, pin W9301) and a dispatcher app (asset 9302, WcfDisp9302, pin W9302).
    public class WcfFrimsTests
    {
        /// <summary>
        /// Phone lacks the leading 1 of the stored driver phone, yet driver calls with it succeed,
        /// so the lookup matches across that prefix; Token is the ApiToken row the constructor
        /// writes.
        /// </summary>
        const string Phone = "6135559301", Pin = "W9301", App = "WcfDisp9302", AppPin = "W9302", Token = "wcf9300";
        readonly WcfFrims wcf = new WcfFrims();
        readonly ServiceProcess sp = new ServiceProcess();

        public WcfFrimsTests()
        {
            // Dependent rows go first: ProdDtl and OrderSubmitData are found through their parent
            // tables before those parents are deleted, and the asset, department and customer rows
            // go last before the inserts.
            foreach (string sql in new[] {
                "DELETE FROM ProdDtl WHERE OD_ID IN (SELECT OD_ID FROM OrderDetail WHERE OD_DepartId=9300)",
                "DELETE FROM OrderSubmitData WHERE OSI_ID IN (SELECT OSI_ID FROM OrderSubmitItem WHERE Dept_ID=9300)",
                "DELETE FROM OrderDetail WHERE OD_DepartId=9300", "DELETE FROM OrderSubmitItem WHERE Dept_ID=9300",
                "DELETE FROM OrdExtraServicesData WHERE Cust_ID=9300", "DELETE FROM OrdExtraServicesItem WHERE Cust_ID=9300",
                "DELETE FROM Messages WHERE Msg_From IN (9301,9302)", "DELETE FROM OrdScanProCube WHERE OSPC_ProNo='W93P'",
                "DELETE FROM Parameter WHERE Dept_ID=9300", "DELETE FROM OrdPickupScan WHERE Asset_ID=9301",
                "DELETE FROM DailyLog WHERE Asset_ID=9301", "DELETE FROM DeviceData WHERE Asset_ID=9301",
                "DELETE FROM DailyLogType WHERE Cust_ID=9300", "DELETE FROM SelectItem WHERE Cust_ID=9300",
                "DELETE FROM SmsMng WHERE OD_ID=9300", "DELETE FROM ApiToken WHERE Token='wcf9300'",
                "DELETE FROM Asset WHERE Asset_ID IN (9301,9302)", "DELETE FROM Department WHERE Dept_ID=9300",
                "DELETE FROM Customer WHERE Cust_ID=9300",
                "INSERT INTO Customer (Cust_ID) VALUES (9300)", "INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9300, 9300)",
                "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_User, Asset_Phone, Asset_Pin, Asset_AppName, Asset_Version, Asset_Active, Asset_Pc_User) VALUES " +
                "(9301, 9300, 'drv9301', '16135559301', 'W9301', 'WcfDrv', '1.0', true, false), (9302, 9300, 'disp', '6135559302', 'W9302', 'WcfDisp9302', '2.0', true, true)" })
                Db.Run(Db.Brims, sql);
            // The token is stamped with the current time in Unix milliseconds.
            Db.Run(Db.Brims, "INSERT INTO ApiToken (CustId, Token, PublishTime) VALUES (9300, 'wcf9300', ?)", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        static long Order(string no)
        {
            // RETURNING hands back the generated OD_ID, which comes out as an object and is
            // converted to long.
            return Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO OrderDetail (OD_DepartId, OD_OrderNo, OD_OrderTime) VALUES (9300, ?, now()) RETURNING OD_ID", no));
        }

        [Fact]
        public void UploadOrdPickupScanData()
        {
            // The upload is keyed by phone, and the stored row belongs to asset 9301.
            Assert.Equal("OK", wcf.UploadOrdPickupScanData(Phone, "[{\"OD_OrderNo\":\"W93-1\",\"Scan_Code\":\"S1\",\"Scan_Time\":\"2024-05-03 14:07:00\"}]").status);
            Assert.Equal("S1", Db.Run(Db.Brims, "SELECT Scan_Code FROM OrdPickupScan WHERE Asset_ID=9301 AND Scan_Time='2024-05-03 14:07:00'"));
        }

        [Fact]
        public void UploadDailyLog()
        {
            Assert.Equal("OK", wcf.UploadDailyLog(Phone, "{\"DL_Type\":2,\"DL_Date\":\"2024-05-03 08:00:00\",\"DL_Note\":\"start\"}").status);
            Assert.Equal("start", Db.Run(Db.Brims, "SELECT DL_Note FROM DailyLog WHERE Asset_ID=9301 AND DL_Type=2"));
        }

        [Fact]
        public void FrimsApps()
        {
            // An empty OD_ID is accepted; data[0] is the new Msg_ID, and the message list from the
            // day's date to 23:59:59 then shows it.
            Result r = wcf.FrimsApps(App, AppPin, "{\"Msg_To\":9301,\"OD_ID\":\"\",\"Msg_Short\":\"W93 hi\",\"Msg_Info\":\"info\",\"Msg_Urgent\":\"1\"}");
            Assert.Equal("OK", r.status);
            Assert.Equal("W93 hi", Db.Run(Db.Brims, "SELECT Msg_Short FROM Messages WHERE Msg_ID=? AND Msg_From=9302", long.Parse(r.data[0])));
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("\"Msg_Short\":\"W93 hi\"", sp.GetMessageList(Token, "9300", day, day + " 23:59:59").data[0]);
        }

        [Fact]
        public void UploadOrderData()
        {
            // ADD returns the new OD_ID in data[0], and the product rows in the last argument are
            // saved under it.
            Result r = wcf.UploadOrderData(App, AppPin, "ADD", "{\"OD_DepartId\":9300,\"OD_OrderNo\":\"W93-2\",\"OD_UnitId\":9301,\"OD_Company\":\"Acme\",\"OD_Appt\":\"\"}", "[{\"OR_Pcs\":2,\"OR_Description\":\"box\"}]");
            Assert.Equal("OK", r.status);
            string id = r.data[0];
            Assert.Contains("\"OD_Company\":\"Acme\"", sp.GetOrderList(Token, "9300", "W93-2").data[0]);
            Assert.Contains("\"OR_Description\":\"box\"", sp.OrderDetailByOrderId(Token, "9300", id).data[0]);

            // UPDATE with only OD_ID and one field changes that field and returns the same id; the
            // order detail still reads OK afterwards.
            Assert.Equal(id, wcf.UploadOrderData(App, AppPin, "UPDATE", "{\"OD_ID\":" + id + ",\"OD_Company\":\"Beta\"}", "").data[0]);
            Assert.Contains("\"OD_Company\":\"Beta\"", sp.GetOrderList(Token, "9300", "W93-2").data[0]);
            Assert.Equal("OK", sp.OrderDetailByOrderId(Token, "9300", id).status);

            Assert.Equal("OK", wcf.UploadOrderData(App, AppPin, "DELETE", "{\"OD_ID\":" + id + "}", "").status);
            // After DELETE both lookups report the status EMPTY rather than an error.
            Assert.Equal("EMPTY", sp.GetOrderList(Token, "9300", "W93-2").status);
            Assert.Equal("EMPTY", sp.OrderDetailByOrderId(Token, "9300", id).status);
        }

        [Fact]
        public void UploadScanData()
        {
            // The same scan once through WcfFrims and once as DataProMs.SaveDataOnFrims writes it.
            string scan = "{\"ProNo\":\"W93P\",\"Guid\":\"g1\",\"Length\":\"10\",\"Width\":\"20\",\"Height\":\"30\",\"Piece\":\"1\",\"TrmNo\":\"T1\",\"Date\":\"20240503\",\"Time\":\"140700\"}";
            Assert.Equal("OK", wcf.UploadScanData(App, AppPin, "[" + scan + "]").status);
            Assert.Null(new cube.DataProMs().SaveDataOnFrims(Json.Deserialize<cube.CubeObject>(scan), scan));
            // Two rows with one distinct set of values show that both paths store the same scan
            // identically.
            Assert.Equal(2L, Convert.ToInt64(Db.Run(Db.Brims, "SELECT COUNT(*) FROM OrdScanProCube WHERE OSPC_ProNo='W93P'")));
            Assert.Equal(1L, Convert.ToInt64(Db.Run(Db.Brims, "SELECT COUNT(DISTINCT ROW(OSPC_Guid, OSPC_Piece, OSPC_Length, OSPC_Width, OSPC_Height, OSPC_TrmNo, OSPC_Status, OSPC_Date, OSPC_Time)) FROM OrdScanProCube WHERE OSPC_ProNo='W93P'")));
        }

        [Fact]
        public void GetDeviceInfo()
        {
            Result r = wcf.GetDeviceInfo(Pin);
            Assert.Equal("OK", r.status);
            // The reply is compared whole, so field order counts; Cust_ID comes through the
            // department and the phone in its stored 11-digit form.
            Assert.Equal("{\"Asset_ID\":9301,\"Dept_ID\":9300,\"Cust_ID\":9300,\"Asset_User\":\"drv9301\",\"Asset_Phone\":\"16135559301\",\"Asset_AppName\":\"WcfDrv\",\"Asset_Version\":\"1.0\"}", r.data[0]);
        }

        [Fact]
        public void GetOrdExtrSvcItem()
        {
            Db.Run(Db.Brims, "INSERT INTO OrdExtraServicesItem (Cust_ID, OESI_Name, OESI_Type) VALUES (9300, 'Liftgate', 1)");
            Result r = wcf.GetOrdExtrSvcItem(Pin);
            Assert.Equal("OK", r.status);
            // Only one item comes back, the one the test added.
            Assert.Contains("\"OESI_Name\":\"Liftgate\"", Assert.Single(r.data));
        }

        [Fact]
        public void GetDailyLogType()
        {
            Db.Run(Db.Brims, "INSERT INTO DailyLogType (Cust_ID, DLT_Name) VALUES (9300, 'Pre-trip')");
            Assert.Contains("\"DLT_Name\":\"Pre-trip\"", Assert.Single(wcf.GetDailyLogType(Pin).data));
        }

        [Fact]
        public void UploadOrdExtrSvcData()
        {
            long oesi = Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO OrdExtraServicesItem (Cust_ID, OESI_Name) VALUES (9300, 'Liftgate') RETURNING OESI_ID"));
            string od = Order("W93-3").ToString();
            Assert.Equal("OK", wcf.UploadOrdExtrSvcData(Phone, "[{\"OESI_ID\":" + oesi + ",\"OESD_Data\":\"2\"}]", od).status);
            // OESD_Update_As holds the uploading asset's id as text, and the row carries the item
            // name from OrdExtraServicesItem.
            string row = Assert.Single(sp.OrderExtraServicesByOrderId(Token, "9300", od).data);
            Assert.Contains("\"OESD_Data\":\"2\",", row);
            Assert.Contains("\"OESD_Update_As\":\"9301\"", row);
            Assert.Contains("\"OESI_Name\":\"Liftgate\"", row);
        }

        [Fact]
        public void GetOrdSubmitItem()
        {
            long osi = Convert.ToInt64(Db.Run(Db.Brims, "INSERT INTO OrderSubmitItem (Dept_ID, OSI_Tag, OSI_DisplayName) VALUES (9300, 'W93T', 'Seal') RETURNING OSI_ID"));
            long od = Order("W93-4");
            Db.Run(Db.Brims, "INSERT INTO OrderSubmitData (OSI_ID, OD_ID, OSD_Value) VALUES (?, ?, 'x')", osi, od);
            // The submit item comes back with its columns in table order; the order's submit data
            // is joined to the item's display name.
            Assert.Contains("\"OSI_ID\":" + osi + ",\"Dept_ID\":9300,\"OSI_Tag\":\"W93T\",\"OSI_DisplayName\":\"Seal\"", Assert.Single(wcf.GetOrdSubmitItem(Pin).data));
            Assert.Contains("\"OSI_DisplayName\":\"Seal\"", sp.OrderSubmitDataByOrderId(Token, "9300", od.ToString()).data[0]);
        }

        [Fact]
        public void GetParaItem()
        {
            Db.Run(Db.Brims, "INSERT INTO Parameter (Dept_ID, Para_Name, Para_Value) VALUES (9300, 'W93Speed', '90')");
            // The dispatcher's phone is stored with 10 digits and asked for with 11.
            Assert.Equal("{\"Dept_ID\":9300,\"Para_Name\":\"W93Speed\",\"Para_Value\":\"90\"}", Assert.Single(wcf.GetParaItem("16135559302").data));
        }

        [Fact]
        public void UploadGetOrderData()
        {
            long od = Order("W93-5");
            // The order is found by number alone and comes back with OD_ID, OD_DepartId and
            // OD_OrderNo leading.
            Assert.Contains("{\"OD_ID\":" + od + ",\"OD_DepartId\":9300,\"OD_OrderNo\":\"W93-5\"", Assert.Single(wcf.UploadGetOrderData(Phone, "{\"OD_OrderNo\":\"W93-5\"}").data));
        }

        [Fact]
        public void UploadDeleteOrder()
        {
            long od = Order("W93-6");
            Db.Run(Db.Brims, "INSERT INTO ProdDtl (OD_ID, OR_Pcs) VALUES (?, 1)", od);
            Assert.Equal("OK", wcf.UploadDeleteOrder(Phone, "{\"OD_ID\":" + od + "}").status);
            Assert.Equal("EMPTY", sp.GetOrderList(Token, "9300", "W93-6").status);
            // Deleting the order also removes its ProdDtl rows, and a second delete answers Order
            // not found.
            Assert.Equal(0L, Convert.ToInt64(Db.Run(Db.Brims, "SELECT COUNT(*) FROM ProdDtl WHERE OD_ID=?", od)));
            Assert.Equal("Order not found.", wcf.UploadDeleteOrder(Phone, "{\"OD_ID\":" + od + "}").data[0]);
        }

        [Fact]
        public void UploadDeviceData()
        {
            Assert.Equal("OK", wcf.UploadDeviceData(Phone, "{\"battery\":80}").status);
            // The device JSON is stored as sent.
            Assert.Equal("{\"battery\":80}", Db.Run(Db.Brims, "SELECT DD_Data FROM DeviceData WHERE Asset_ID=9301"));
        }

        [Fact]
        public void GetSelectItemData()
        {
            Db.Run(Db.Brims, "INSERT INTO SelectItem (Cust_ID, SI_Group, SI_Name, SI_Value) VALUES (9300, 'W93G', 'Red', 'R'), (9300, 'W93H', 'Blue', 'B')");
            // Two groups are inserted and only the W93G row returns, so the group argument
            // filters.
            Assert.Contains("\"SI_Name\":\"Red\",\"SI_Value\":\"R\"", Assert.Single(wcf.GetSelectItemData("9300", "W93G").data));
        }

        [Fact]
        public void GetNoticeSmsInfo()
        {
            // The first argument is stored as OD_ID; the first call leaves a row, so the second
            // returns both, the newer phone second.
            wcf.GetNoticeSmsInfo("9300", "6135559311");
            Result r = wcf.GetNoticeSmsInfo("9300", "6135559312");
            Assert.Equal(2, r.data.Count);
            Assert.Contains("\"OD_ID\":9300,\"SM_Phone\":\"6135559312\"", r.data[1]);
        }

        [Fact]
        public void UnknownCallerIsDenied()
        {
            // An unknown phone, an unknown pin and the app name paired with the driver's pin
            // rather than its own each get a single Permission Denied entry.
            foreach (Result r in new[] { wcf.UploadDailyLog("6135559399", "{}"), wcf.GetDeviceInfo("W9399"), wcf.FrimsApps(App, Pin, "{}") })
            {
                Assert.Equal("Error", r.status);
                Assert.Equal("Permission Denied.", Assert.Single(r.data));
            }
        }
    }
}
