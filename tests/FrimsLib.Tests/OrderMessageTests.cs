/*
 * Exercises the order and message calls of ServiceProcess against the Brims database, with every
 * row kept in the id range 9500-9599. xUnit runs the constructor before each test. It deletes what
 * earlier runs left, seeds two customers, three departments and five assets, registers an API user
 * and obtains a token. Every call then passes that token, and the tests check both the Result
 * status and data and the rows actually written. Customer 9500 owns departments 9500 and 9501,
 * while department 9502 and its asset 9504 belong to customer 9501; that split is how
 * cross-customer refusals are tested.
 */
using System;
using System.Linq;
using FrimsLib.model;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>Order and message jobs; customer, department and asset ids 95xx, phones 61355595xx.</summary>
    public class OrderMessageTests
    {
        readonly ServiceProcess sp = new ServiceProcess();
        readonly string token;

        public OrderMessageTests()
        {
            // OrderDetail rows are deleted after these child tables because the subquery finds the
            // child rows through OrderDetail's department; deleting OrderDetail first would leave
            // them unreachable by this filter.
            foreach (string t in new[] { "ProdDtl", "OrderOthers", "OrderGetTime", "OrderSubmitData", "OrdExtraServicesData" })
                Db.Run(Db.Brims, "DELETE FROM " + t + " WHERE OD_ID IN (SELECT OD_ID FROM OrderDetail WHERE OD_DepartId BETWEEN 9500 AND 9599)");
            Db.Run(Db.Brims, "DELETE FROM OrderDetail WHERE OD_DepartId BETWEEN 9500 AND 9599");
            Db.Run(Db.Brims, "DELETE FROM Messages WHERE Msg_From BETWEEN 9500 AND 9599 OR Msg_To BETWEEN 9500 AND 9599");
            Db.Run(Db.Brims, "DELETE FROM OrderSubmitItem WHERE Dept_ID BETWEEN 9500 AND 9599");
            Db.Run(Db.Brims, "DELETE FROM OrdExtraServicesItem WHERE Cust_ID BETWEEN 9500 AND 9599");
            // Each string ends in an id column, so the shared suffix ' BETWEEN 9500 AND 9599'
            // completes its WHERE clause.
            foreach (string t in new[] { "ApiToken WHERE CustId", "ApiRegister WHERE CustId", "Customer WHERE Cust_ID", "Department WHERE Dept_ID", "Asset WHERE Asset_ID" })
                Db.Run(Db.Brims, "DELETE FROM " + t + " BETWEEN 9500 AND 9599");
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID, Cust_Name) VALUES (9500, 'OrdMsgTests Co'), (9501, 'OrdMsgTests Other Co')");
            Db.Run(Db.Brims, "INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9500, 9500), (9501, 9500), (9502, 9501)");
            // Assets 9500 and 9501 are active devices of department 9500, 9502 is inactive, 9503
            // is a PC user, and 9504 sits under the other customer's department.
            Db.Run(Db.Brims, "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_Phone, Asset_Pc_User, Asset_Active) VALUES "
                + "(9500, 9500, '6135559500', false, true), (9501, 9500, '6135559501', false, true), (9502, 9500, '6135559502', false, false), "
                + "(9503, 9500, '6135559503', true, true), (9504, 9502, '6135559504', false, true)");
            Db.Run(Db.Brims, "INSERT INTO ApiRegister (Id, CustId, ApiUser, ApiPswd, ApiKey, ApiStatus) VALUES (9500, 9500, 'omt9500', 'Secret9500', 'KEY9500KEY', 1)");
            // Single throws unless GetToken returns exactly one data item, so a failed login fails
            // every test at setup.
            token = sp.GetToken("omt9500", "Secret9500", "KEY9500KEY").data.Single();
        }

        /// <summary>
        /// Flattens a Result to 'status: item|item' so status and data are compared in one
        /// assertion; empty data gives 'OK: '.
        /// </summary>
        static string Text(Result r)
        {
            return r.status + ": " + string.Join("|", r.data);
        }

        /// <summary>
        /// Unit 9504 is paired with department 9502 so that the order's department matches the
        /// asset's. Each pcs value becomes one product line with weight 1.5, so pcs 3 and 4 give
        /// the lines 'box3' and 'box4'.
        /// </summary>
        static string Order(string no, string unit, string company, params int[] pcs)
        {
            string dept = unit == "9504" ? "9502" : "9500";
            return Json.Serialize(new { OD_DepartId = dept, OD_OrderNo = no, OD_SeqId = "1", OD_Type = "2", OD_UnitId = unit, OD_Company = company,
                OD_Appt = "2026-05-06 07:08:09", ProdDtObjects = pcs.Select(p => new { OR_Pcs = p.ToString(), OR_Wgt = "1.5", OR_Description = "box" + p }) });
        }

        long NewOrder(string no, string unit, params int[] pcs)
        {
            // A successful NewOrder returns the new OD_ID as its only data item.
            return long.Parse(sp.NewOrder(token, Order(no, unit, "OrdMsg " + no, pcs)).data.Single());
        }

        [Fact]
        public void NewOrderAddsThenUpdatesTheSameOrderAndReplacesItsLines()
        {
            long id = NewOrder("OMT9500A", "9500", 3, 4);
            Assert.Equal(2L, Db.Run(Db.Brims, "SELECT count(*) FROM ProdDtl WHERE OD_ID = ?", id));

            // Resending the same order number returns OK with no data and updates the existing row
            // instead of adding one.
            Assert.Equal("OK: ", Text(sp.NewOrder(token, Order("OMT9500A", "9500", "Resent Co", 6))));
            Assert.Equal("OK: ", Text(sp.NewOrder(token, Order("OMT9500A", "9500", "Changed Co", 5))));
            // After two resends there is still one OrderDetail row under the first id, and it
            // carries the company from the last send.
            Assert.Equal(id, Db.Run(Db.Brims, "SELECT OD_ID FROM OrderDetail WHERE OD_OrderNo = 'OMT9500A' AND OD_Company = 'Changed Co'"));
            Assert.Equal(1L, Db.Run(Db.Brims, "SELECT count(*) FROM OrderDetail WHERE OD_OrderNo = 'OMT9500A'"));
            // Lines are replaced rather than merged, so of the 3, 4, 6 and 5 lines only '5 box5'
            // remains.
            Assert.Equal("5 box5", Db.Run(Db.Brims, "SELECT string_agg(OR_Pcs || ' ' || OR_Description, ',') FROM ProdDtl WHERE OD_ID = ?", id));
        }

        [Fact]
        public void NewOrdersAddsEachOrderAndReportsAnUnknownUnit()
        {
            // Unit 9599 has no asset, so the first order fails while the second is still stored
            // with status 0. The overall status is Error, and data holds the error text followed
            // by the new id, two items in all.
            Result r = sp.NewOrders(token, "[" + Order("OMT9500B", "9599", "B") + "," + Order("OMT9500C", "9501", "C", 1) + "]");
            Assert.Equal("Error", r.status);
            Assert.Equal("The device info is not existing (Order: OMT9500B; UnitId: 9599)", r.data[0]);
            Assert.Equal(long.Parse(r.data[1]), Db.Run(Db.Brims, "SELECT OD_ID FROM OrderDetail WHERE OD_OrderNo = 'OMT9500C' AND OD_UnitId = 9501 AND OD_Status = 0"));
            Assert.Equal(2, r.data.Count);

            // Unparseable JSON is rejected with the same message by both the single and the batch
            // call.
            Assert.Equal("Error: Invalid Order Data", Text(sp.NewOrder(token, "{bad")));
            Assert.Equal("Error: Invalid Order Data", Text(sp.NewOrders(token, "{bad")));
        }

        [Fact]
        public void GetOrderListFindsTheOrderInEachFormWithItsTimes()
        {
            long id = NewOrder("OMT9500L", "9500", 2);
            // The OrderOthers and OrderGetTime rows give the listed order its extra tables. The
            // get and read times come back as DateTime.ToString() text, so the expected values
            // depend on the current culture.
            Db.Run(Db.Brims, "INSERT INTO OrderOthers (OD_ID) VALUES (?)", id);
            Db.Run(Db.Brims, "INSERT INTO OrderGetTime (OD_ID, OD_Get_Time, OD_Read_Time) VALUES (?, '2026-01-02 03:04:05', '2026-01-02 03:05:06')", id);
            // This window is an hour either side of now in UTC, in the sortable 's' format.
            string from = DateTime.UtcNow.AddHours(-1).ToString("s"), to = DateTime.UtcNow.AddHours(1).ToString("s");

            Result byNo = sp.GetOrderList(token, "9500", "OMT9500L");
            OrderObject o = Json.Deserialize<OrderObject>(byNo.data.Single());
            Assert.Equal(id + ",OrdMsg OMT9500L,2", string.Join(",", o.OD_ID, o.OD_Company, o.OD_Type));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5).ToString(), o.OD_Get_Time);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 5, 6).ToString(), o.OD_Read_Time);
            // The same single order is expected whether it is looked up by number or by time
            // window, and with the optional filters at '0' or left out.
            Assert.Equal(byNo.data, sp.GetOrderList(token, "9500", from, to).data);
            Assert.Equal(byNo.data, sp.GetOrderList(token, "9500", from, to, "0").data);
            Assert.Equal(byNo.data, sp.GetOrderList(token, "9500", from, to, "0", "0").data);

            // Setting the last filter to '1' excludes the order, which gives EMPTY with the
            // no-match message. A bad date is reported by which argument it was, Start or End.
            Assert.Equal("EMPTY: No data matching the selected condition", Text(sp.GetOrderList(token, "9500", from, to, "0", "1")));
            Assert.Equal("Error: The Start is not correct date format data.", Text(sp.GetOrderList(token, "9500", "someday", to, "0")));
            Assert.Equal("Error: The End is not correct date format data.", Text(sp.GetOrderList(token, "9500", from, "later")));
        }

        [Fact]
        public void OrderDetailCallsAnswerOnlyForTheTokensCustomerAndTheDepartment()
        {
            long id = NewOrder("OMT9500D", "9500", 7);
            // Unit 9504 places this order under the other customer's department 9502, so the
            // lookups below have foreign rows that must not be returned.
            long other = NewOrder("OMT9500E", "9504", 8);
            Db.Run(Db.Brims, "INSERT INTO OrderSubmitItem (OSI_ID, Dept_ID, OSI_Tag, OSI_DisplayName, OSI_OrderType) VALUES (9500, 9500, 'SIG', 'Signed by', 2)");
            // Both orders get submit data, and both get extra-service rows from their own
            // customer's item.
            Db.Run(Db.Brims, "INSERT INTO OrderSubmitData (OSI_ID, OD_ID, OSD_Value, OSD_UpateTime) VALUES (9500, ?, 'Ann Lee', now()), (9500, ?, 'Bo', now())", id, other);
            Db.Run(Db.Brims, "INSERT INTO OrdExtraServicesItem (OESI_ID, Cust_ID, OESI_Name, OESI_Type, OESI_AddDay) VALUES (9500, 9500, 'Tailgate', 1, 0), (9501, 9501, 'Wait', 1, 0)");
            Db.Run(Db.Brims, "INSERT INTO OrdExtraServicesData (OD_ID, OESI_ID, Cust_ID, OESD_Data, OESD_Date) VALUES (?, 9500, 9500, '2', now()), (?, 9501, 9501, '3', now())", id, other);

            // OR_Plt and OR_Cube were not sent yet come back as "0", and every value is serialized
            // as a string.
            Assert.Contains("\"OR_Pcs\":\"7\",\"OR_Wgt\":\"1.5\",\"OR_Plt\":\"0\",\"OR_Cube\":\"0\",\"OR_Description\":\"box7\"", sp.OrderDetailByOrderId(token, "9500", id.ToString()).data.Single());
            string sd = sp.OrderSubmitDataByOrderId(token, "9500", id.ToString()).data.Single();
            Assert.Contains("\"OSD_Value\":\"Ann Lee\"", sd);
            Assert.Contains("\"OSI_Tag\":\"SIG\",\"OSI_DisplayName\":\"Signed by\"", sd);
            string es = sp.OrderExtraServicesByOrderId(token, "9500", id.ToString()).data.Single();
            Assert.Contains("\"OESD_Data\":\"2\"", es);
            Assert.Contains("\"OESI_Name\":\"Tailgate\"", es);

            // Each lookup takes a token, a department and an order id. Asking under department
            // 9501 for an order of 9500 gives EMPTY, and so does asking under the other customer's
            // department 9502, even with its own order id.
            foreach (Func<string, string, string, Result> call in new Func<string, string, string, Result>[] { sp.OrderDetailByOrderId, sp.OrderSubmitDataByOrderId, sp.OrderExtraServicesByOrderId })
            {
                Assert.Equal("EMPTY", call(token, "9501", id.ToString()).status);
                Assert.Equal("EMPTY", call(token, "9502", other.ToString()).status);
            }
        }

        [Fact]
        public void MessagesGoToDevicesOfTheCustomerAndListByTime()
        {
            Result r = sp.NewMessage(token, "{\"Msg_From\":\"9500\",\"Msg_To\":\"9501\",\"Msg_Short\":\"OMT one\",\"Msg_Info\":\"to 9501\"}");
            Assert.Equal("OK", r.status);
            // The only data item is the new Msg_ID, which is used to find the row and confirm its
            // recipient.
            Assert.Equal(9501L, Db.Run(Db.Brims, "SELECT Msg_To FROM Messages WHERE Msg_ID = ? AND Msg_From = 9500 AND Msg_Short = 'OMT one'", long.Parse(r.data.Single())));
            // A recipient owned by another customer is refused, and the data ends in '0'.
            Assert.Equal("Error: The device info is not existing (From: 9500; To: 9504)|0", Text(sp.NewMessage(token, "{\"Msg_From\":\"9500\",\"Msg_To\":\"9504\"}")));

            // With department 9500, one message is sent to that department's devices.
            Assert.Equal("OK", sp.NewMessages(token, "9500", "{\"Msg_From\":\"9500\",\"Msg_Short\":\"OMT all\"}").status);
            // Only 9500 and 9501 receive the broadcast, so the inactive 9502 and the PC user 9503
            // are skipped.
            Assert.Equal("9500,9501", Db.Run(Db.Brims, "SELECT string_agg(Msg_To::text, ',' ORDER BY Msg_To) FROM Messages WHERE Msg_Short = 'OMT all' AND Msg_From = 9500"));

            // Message windows use local time, while the order-list window above uses UTC.
            string from = DateTime.Now.AddHours(-1).ToString("s"), to = DateTime.Now.AddHours(1).ToString("s");
            Result list = sp.GetMessageList(token, "9500", from, to);
            Assert.Equal("OK", list.status);
            // Single checks the direct message is listed exactly once, with an empty OD_ID; the
            // broadcast only has to appear somewhere in the list.
            Assert.Single(list.data, m => m.Contains("\"Msg_To\":\"9501\",\"OD_ID\":\"\",\"Msg_Short\":\"OMT one\",\"Msg_Info\":\"to 9501\""));
            Assert.Contains(list.data, m => m.Contains("\"Msg_To\":\"9500\",\"OD_ID\":\"\",\"Msg_Short\":\"OMT all\""));
            Assert.Equal("Error: The Start is not correct date format data.", Text(sp.GetMessageList(token, "9500", "someday", to)));
        }

        [Fact]
        public void MessagesOfAnotherCustomersDepartmentOrSenderAreRefused()
        {
            // The other customer's message is inserted straight into the table, so only the read
            // path is tested for it.
            Db.Run(Db.Brims, "INSERT INTO Messages (Msg_From, Msg_To, Msg_Short, Msg_TimeStamp) VALUES (9504, 9504, 'OMT other', now())");
            string from = DateTime.Now.AddHours(-1).ToString("s"), to = DateTime.Now.AddHours(1).ToString("s");
            // The token's customer cannot list department 9502, even though a message exists there
            // in the window.
            Assert.Equal("EMPTY: No data matching the selected condition", Text(sp.GetMessageList(token, "9502", from, to)));

            // A broadcast is refused when either the department or the sender belongs to the other
            // customer.
            Assert.Equal("Error: The device info is not existing (From: 9500; Dept: 9502)|0", Text(sp.NewMessages(token, "9502", "{\"Msg_From\":\"9500\"}")));
            Assert.Equal("Error: The device info is not existing (From: 9504; Dept: 9500)|0", Text(sp.NewMessages(token, "9500", "{\"Msg_From\":\"9504\"}")));
            // Only the seeded row exists, so neither refused broadcast wrote anything.
            Assert.Equal(1L, Db.Run(Db.Brims, "SELECT count(*) FROM Messages WHERE Msg_From = 9504 OR Msg_To = 9504"));
        }
    }
}
