/*
 * Adds incoming orders to the OrderDetail table, or updates an order already sent within the last
 * two hours. NewOrders and NewOrder parse the JSON first, check the token with safe.TokenProcess
 * and then hand each order to AddOrder. AddOrder opens its own connection, checks the unit and
 * looks for a matching recent order. It then either updates that order and replaces its detail
 * lines, or inserts a new order with its lines. Errors are gathered as messages rather than
 * thrown, and only inserted orders report a new id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;


namespace FrimsLib.model
{
    internal class OrderAddProcess
    {
        /// <summary>
        /// The JSON is read before the token is checked, so unreadable order data is reported as
        /// "Invalid Order Data" without the token being looked at; a null list from GetList gets
        /// the same message.
        /// </summary>
        public Result NewOrders(string token, string orders)
        {
            Result ret = new Result();
            List<OrderObject> list = null;
            try
            {
                list = Json.GetList<OrderObject>(orders);
                if (list == null)
                    throw new FormatException();
            }
            catch (Exception)
            {
                ret.status = "Error";
                ret.data.Add("Invalid Order Data");
                return ret;
            }

            string user;
            safe.TokenProcess tp = new safe.TokenProcess();
            // ret is replaced by the token check's Result, so everything added afterwards goes
            // into that object.
            ret = tp.CheckToken(token, out user);
            if (ret.status != "OK")
            {
                return ret;
            }

            List<long> ids = new List<long>();
            List<string> errs = new List<string>();
            // Orders are processed one by one; a failing order adds a message and the rest still
            // run.
            AddOrderList(list, errs, ids);
            // Status becomes Error if any order failed, but the ids of inserted orders are still
            // returned. Example: three orders where the second names an unknown unit give data
            // with the "device info is not existing" message first, then the two new ids.
            if (errs.Count > 0)
            {
                ret.status = "Error";
                foreach (String msg in errs)
                    ret.data.Add(msg);
            }

            // Updated orders add no id, so a batch made only of updates keeps the token check's
            // status and adds no ids.
            if (ids.Count > 0)
            {
                foreach (long value in ids)
                {
                    ret.data.Add(value.ToString());
                }
            }
            return ret;
        }

        public Result NewOrder(string token, string order)
        {
            Result ret = new Result();
            OrderObject obj = null;
            try
            {
                // If Deserialize yields null, the order still goes to AddOrder, whose catch
                // reports it as invalid data.
                obj = Json.Deserialize<OrderObject>(order);
            }
            catch (Exception)
            {
                ret.status = "Error";
                ret.data.Add("Invalid Order Data");
                return ret;
            }

            string user;
            safe.TokenProcess tp = new safe.TokenProcess();
            ret = tp.CheckToken(token, out user);
            if (ret.status != "OK")
            {
                return ret;
            }

            List<string> errs = new List<string>();
            long id;
            AddOrder(obj, errs, out id);
            if (errs.Count > 0)
            {
                ret.status = "Error";
                foreach (String msg in errs)
                    ret.data.Add(msg);
            }

            // id stays 0 when the order was updated or failed, so only a newly inserted order adds
            // its id.
            if (id > 0)
                ret.data.Add(id.ToString());

            return ret;
        }

        private void AddOrderList(List<OrderObject> list, List<String> errs, List<long> ids)
        {
            // errs and ids are shared across the loop; ids keep the input order of the inserted
            // orders.
            foreach (OrderObject obj in list)
            {
                long id;
                AddOrder(obj, errs, out id);
                if (id > 0)
                    ids.Add(id);
            }
        }

        /// <summary>
        /// Opens its own connection for each order and closes it at the end. Steps: check that the
        /// unit exists, look for a matching order from the last two hours, then either update it and
        /// replace its lines, or insert it with its lines. id is set only on insert.
        /// </summary>
        private void AddOrder(OrderObject obj, List<String> errs, out long id)
        {
            // Set first so the out value is defined on every path, including when an exception is
            // caught.
            id = 0;
            OdbcConnection conn = null;
            try
            {
                DbProcess db = new DbProcess();
                string err = db.OpenConnection(Constant.Conn("brims"), out conn);
                if (err == null)
                {
                    bool unitValid;
                    // ValidUnitId adds its own message to errs when it returns false, so nothing
                    // more is added here.
                    unitValid = ValidUnitId(conn, obj, errs);
                    if (unitValid)
                    {
                        DataTable dt;
                        string existOrderIdSql = GetExistOrderIdSql(obj);
                        // The duplicate check runs on the same connection as the later update or
                        // insert.
                        err = db.GetData(conn, existOrderIdSql, out dt);
                        if (err != null)
                        {
                            errs.Add("Database operation error for adding order for check order existing (Order: " + obj.OD_OrderNo + ")");
                        }
                        else
                        {
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // If several orders match, only the first returned row is used.
                                long exId = db.GetLongFromDataRow(dt.Rows[0], "OD_ID");
                                if (exId > 0)
                                {
                                    // Setting OD_ID makes the update's WHERE clause target exactly
                                    // this row.
                                    obj.OD_ID = exId.ToString();
                                    // Without an order time from the client (empty or the unset
                                    // placeholder) the stored one is kept, so a later resend is
                                    // still found as the same order.
                                    if (String.IsNullOrEmpty(obj.OD_OrderTime) || obj.OD_OrderTime == DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"))
                                        obj.OD_OrderTime = dt.Rows[0]["OD_OrderTime"].ToString();
                                    // The update rewrites nearly every column of the found row
                                    // with the values sent by the client.
                                    string update = GetUpdateOrderSql(obj);
                                    err = db.SetData(conn, update);
                                    if (err != null)
                                    {
                                        errs.Add("Database operation error for adding order for update order (Order: " + obj.OD_OrderNo + ")");
                                    }
                                    else
                                    {
                                        // A null line list leaves the stored lines untouched; an
                                        // empty list deletes them all and inserts none.
                                        if (obj.ProdDtObjects != null)
                                        {
                                            OrderDtlProcess odp = new OrderDtlProcess();
                                            // The old lines are deleted before the new ones are
                                            // inserted. If the delete fails, no lines are inserted,
                                            // so the old lines are not duplicated.
                                            err = odp.DeletePro(conn, exId);
                                            if (err != null)
                                                errs.Add("Database operation error for adding order for update order (Order: " + obj.OD_OrderNo + "). DELETE Order Detail Error");
                                            else
                                            foreach (var p in obj.ProdDtObjects)
                                            {
                                                // A failing line adds a message, but the remaining
                                                // lines are still inserted.
                                                err = odp.InsertPro(conn, p, exId);
                                                if (err != null)
                                                    errs.Add("Database operation error for adding order for update order (Order: " + obj.OD_OrderNo + "). INSERT Order Detail Error");
                                            }

                                        }
                                    }
                                }
                            }
                            else
                            {
                                string insertSql = GetInsertSql(obj);
                                // The new key comes back through OUTPUT INSERTED.OD_ID in the
                                // insert SQL; an id of 0 is treated as a failed insert.
                                err = db.SetData(conn, insertSql, out id);
                                if (err != null || id == 0)
                                {
                                    errs.Add("Database operation error for adding order for add order (Order: " + obj.OD_OrderNo + ")");
                                }
                                else
                                {
                                    if (obj.ProdDtObjects != null)
                                    {
                                        OrderDtlProcess odp = new OrderDtlProcess();
                                        foreach (var p in obj.ProdDtObjects)
                                        {
                                            // Lines are tied to the id of the order just inserted.
                                            err = odp.InsertPro(conn, p, id);
                                            if (err != null)
                                                errs.Add("Database operation error for adding order for update order (Order: " + obj.OD_OrderNo + "). INSERT Order Detail Error");
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                else
                {
                    // The connection could not be opened, so the order is reported as not added.
                    errs.Add("Database operation error for adding order for add order (Order: " + obj.OD_OrderNo + ")");
                }
            }
            catch
            {
                // Any exception, including a null obj or a fault from the database layer, is
                // reported under this one message (without an order number for a null obj).
                errs.Add("Invalid Appointment Data for order (Order: " + (obj == null ? null : obj.OD_OrderNo) + ")");
            }
            finally
            {
                // The connection is disposed on every path, including after a caught exception.
                if (conn != null)
                    conn.Dispose();
            }
        }

        private Boolean ValidUnitId(OdbcConnection conn, OrderObject obj, List<String> errs)
        {
            bool ret = false;
            // A null unit id becomes '', which matches only a unit whose Asset_ID is empty.
            string unitsql = "SELECT Asset_ID FROM Brims.dbo.Asset WHERE Asset_ID='" + EscapeSql(obj.OD_UnitId) + "'";
            DbProcess db = new DbProcess();
            int count;
            string err = db.GetCount(conn, unitsql, out count);
            // A failed query and an unknown unit produce different messages; both return false.
            if (err != null)
            {
                errs.Add("There is error during check the device info (Order: " + obj.OD_OrderNo + ")");
            }
            else
            {
                if (count > 0)
                    ret = true;
                else
                    errs.Add("The device info is not existing (Order: " + obj.OD_OrderNo + "; UnitId: " + obj.OD_UnitId + ")");
            }
            return ret;
        }

        private string GetInsertSql(OrderObject obj)
        {
            // Mutates obj: a null Address2 becomes "", and status and sub-status are forced to "0"
            // whatever the client sent.
            if (obj.OD_Address2 == null)
                obj.OD_Address2 = "";

            obj.OD_Status = "0";
            obj.OD_SubStatus = "0";
            StringBuilder isb = new StringBuilder();

            // 43 columns are listed; the VALUES below must keep the same count and order, one
            // quoted value per column.
            isb.Append("INSERT INTO Brims.dbo.OrderDetail");
            isb.Append("(OD_DepartId");
            isb.Append(",OD_OrderNo");
            isb.Append(",OD_SeqId");
            isb.Append(",OD_DriverNo");
            isb.Append(",OD_UnitId");
            isb.Append(",OD_Trailer");
            isb.Append(",OD_Stop");
            isb.Append(",OD_Type");
            isb.Append(",OD_Status");
            isb.Append(",OD_SubStatus");
            isb.Append(",OD_Billto");
            isb.Append(",OD_Company");
            isb.Append(",OD_Address1");
            isb.Append(",OD_Address2");
            isb.Append(",OD_City");
            isb.Append(",OD_Prov");
            isb.Append(",OD_Country");
            isb.Append(",OD_Postal");
            isb.Append(",OD_Phone");
            isb.Append(",OD_Contact");
            isb.Append(",OD_OrderTime");
            isb.Append(",OD_Appt");
            isb.Append(",OD_UpdateTime");
            isb.Append(",OD_SendTime");
            isb.Append(",OD_Ready_At");
            isb.Append(",OD_Arrived");
            isb.Append(",OD_Comp_Date");
            isb.Append(",OD_Departed");
            isb.Append(",OD_Pic_Model");
            isb.Append(",OD_Pic_Dir1");
            isb.Append(",OD_Pic_Dir2");
            isb.Append(",OD_Pic_Id1");
            isb.Append(",OD_Pic_Id2");
            isb.Append(",OD_TPcs");
            isb.Append(",OD_TWgt");
            isb.Append(",OD_TPlt");
            isb.Append(",OD_TCube");
            isb.Append(",OD_Message1");
            isb.Append(",OD_Message2");
            isb.Append(",OD_Message3");
            isb.Append(",OD_Stop_Lat");
            isb.Append(",OD_Stop_Lon");
            isb.Append(",OD_Resource");
            isb.Append(")");
            // Placed between the column list and VALUES, OUTPUT returns the new OD_ID as the
            // statement's result, which AddOrder reads as id.
            isb.Append(" OUTPUT INSERTED.OD_ID ");
            isb.Append("VALUES(");

            // Every value, numbers included, is written inside single quotes: the list opens with
            // ' and each later value is preceded by ','.
            isb.Append("'");
            isb.Append(EscapeSql(obj.OD_DepartId));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_OrderNo));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_SeqId));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_DriverNo));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_UnitId));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_Trailer));

            isb.Append("','");
            // OD_Stop is always inserted empty.
            isb.Append("");

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_Type));

            isb.Append("','");
            isb.Append(obj.OD_Status);

            isb.Append("','");
            isb.Append(obj.OD_SubStatus);

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_Billto));

            isb.Append("','");
            // Free-text fields go through ChangeData, which also strips line breaks; codes and
            // quantities go through EscapeSql.
            isb.Append(ChangeData(obj.OD_Company));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Address1));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Address2));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_City));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Prov));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Country));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Postal));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_Phone));

            isb.Append("','");
            isb.Append(ChangeData(obj.OD_Contact));


            // Stored in UTC, e.g. "2014-03-05 17:20:00". The duplicate check in GetExistOrderIdSql
            // compares against UTC time minus two hours.
            obj.OD_OrderTime = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            // Update and send times equal the order time on insert, and all three are written back
            // into obj.
            obj.OD_UpdateTime = obj.OD_OrderTime;
            obj.OD_SendTime = obj.OD_OrderTime;
            isb.Append("','");
            isb.Append(obj.OD_OrderTime);

            isb.Append("','");
            // The appointment is normalized by GetDateString; an empty or unparsable value becomes
            // the 1900 default.
            isb.Append(GetDateString(obj.OD_Appt));

            isb.Append("','");
            isb.Append(obj.OD_UpdateTime);

            isb.Append("','");
            isb.Append(obj.OD_SendTime);

            isb.Append("','");
            // Ready, arrived, completed and departed times start at the same 1900 default that the
            // update uses for an empty date.
            isb.Append("1900-01-01 00:00:00");

            isb.Append("','");
            isb.Append("1900-01-01 00:00:00");

            isb.Append("','");
            isb.Append("1900-01-01 00:00:00");

            isb.Append("','");
            isb.Append("1900-01-01 00:00:00");

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_Pic_model));

            isb.Append("','");
            // The picture directories start empty and the picture ids start at 0.
            isb.Append("");

            isb.Append("','");
            isb.Append("");

            isb.Append("','");
            isb.Append(0);

            isb.Append("','");
            isb.Append(0);

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_TPcs));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_TWgt));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_TPlt));

            isb.Append("','");
            isb.Append(EscapeSql(obj.OD_TCube));

            isb.Append("','");
            isb.Append(Utilities.CheckDbData(obj.OD_Message1));

            isb.Append("','");
            isb.Append(Utilities.CheckDbData(obj.OD_Message2));

            isb.Append("','");
            isb.Append(Utilities.CheckDbData(obj.OD_Message3));

            isb.Append("','");
            // Coordinates start at zero; 0.0 is appended as the text "0".
            isb.Append(0.0);

            isb.Append("','");
            isb.Append(0.0);

            isb.Append("','");
            isb.Append("");

            // Closes the last quoted value and the VALUES list.
            isb.Append("')");

            return isb.ToString();
        }

        private string ChangeData(string strIn)
        {
            // Null or empty is returned as is; a null appended to a StringBuilder adds nothing, so
            // the column gets ''.
            if (String.IsNullOrEmpty(strIn))
                return strIn;
            else
            {
                string ret;
                if (strIn.IndexOf("'") > -1)
                {
                    ret = strIn.Replace("'", "''");
                }
                else
                {
                    ret = strIn;
                }

                // Example: O'Neil followed by a carriage return, a line feed and St becomes
                // O''NeilSt, with the quote doubled and both break characters removed.
                ret = ret.Replace("\n", "").Replace("\r", "");
                return ret;
            }
        }

        private string EscapeSql(object value)
        {
            // Any value is turned into text with ToString and its quotes are doubled, e.g.
            // "O'Brien" becomes "O''Brien"; null becomes "".
            if (value == null)
                return "";
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// An order counts as already present when order number, sequence, type, department and
        /// unit all match and it was placed within the last two hours (UTC, as stored).
        /// </summary>
        private string GetExistOrderIdSql(OrderObject obj)
        {
            // Example: at 12:30:00 UTC the limit is 10:30:00, so only orders with a later
            // OD_OrderTime match. OD_OrderTime is selected too, so AddOrder can keep the stored
            // value.
            DateTime validtime = DateTime.Now.ToUniversalTime().AddHours(-2);
            StringBuilder isb = new StringBuilder();
            isb.Append("select OD_ID,OD_OrderTime from Brims.dbo.OrderDetail where OD_OrderNo='" + EscapeSql(obj.OD_OrderNo) + "' and OD_SeqId='" + EscapeSql(obj.OD_SeqId) + "' and OD_Type='" + EscapeSql(obj.OD_Type) + "' and OD_DepartId='" + EscapeSql(obj.OD_DepartId) + "' and OD_UnitId='" + EscapeSql(obj.OD_UnitId) + "' and OD_OrderTime>'" + validtime.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            return isb.ToString();
        }

        /// <summary>
        /// Sets almost every column. Date fields that are empty or cannot be parsed become
        /// "1900-01-01 00:00:00". Update and send times use UTC, as the insert does.
        /// </summary>
        private string GetUpdateOrderSql(OrderObject obj)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("update Brims.dbo.OrderDetail set ");

            // OD_OrderNo, OD_SeqId and OD_Type are not in the SET list; department and unit are
            // rewritten with the same values that just matched.
            sb.Append("OD_DepartId='");
            sb.Append(EscapeSql(obj.OD_DepartId));

            sb.Append("', OD_DriverNo='");
            sb.Append(EscapeSql(obj.OD_DriverNo));

            sb.Append("', OD_UnitId='");
            sb.Append(EscapeSql(obj.OD_UnitId));

            sb.Append("', OD_Trailer='");
            sb.Append(EscapeSql(obj.OD_Trailer));

            sb.Append("', OD_Stop='");
            sb.Append(EscapeSql(obj.OD_Stop));

            // Unlike the insert, status and sub-status are taken from the client as sent.
            sb.Append("', OD_Status='");
            sb.Append(EscapeSql(obj.OD_Status));

            sb.Append("', OD_SubStatus='");
            sb.Append(EscapeSql(obj.OD_SubStatus));

            sb.Append("', OD_Billto='");
            sb.Append(ChangeData(obj.OD_Billto));

            sb.Append("', OD_Company='");
            sb.Append(ChangeData(obj.OD_Company));

            sb.Append("', OD_Address1='");
            sb.Append(ChangeData(obj.OD_Address1));

            sb.Append("', OD_Address2='");
            sb.Append(ChangeData(obj.OD_Address2));

            sb.Append("', OD_City='");
            sb.Append(ChangeData(obj.OD_City));

            sb.Append("', OD_Prov='");
            sb.Append(ChangeData(obj.OD_Prov));

            sb.Append("', OD_Country='");
            sb.Append(ChangeData(obj.OD_Country));

            sb.Append("', OD_Postal='");
            sb.Append(ChangeData(obj.OD_Postal));

            sb.Append("', OD_Phone='");
            sb.Append(EscapeSql(obj.OD_Phone));

            sb.Append("', OD_Contact='");
            sb.Append(ChangeData(obj.OD_Contact));

            // AddOrder has already filled an empty order time from the stored row, so the default
            // branch is taken only when that stored value was empty as well.
            if (!String.IsNullOrEmpty(obj.OD_OrderTime))
            {
                sb.Append("', OD_OrderTime='");
                sb.Append(GetDateString(obj.OD_OrderTime));
            }
            else
            {
                sb.Append("', OD_OrderTime='");
                sb.Append("1900-01-01 00:00:00");
            }

            if (!String.IsNullOrEmpty(obj.OD_Appt))
            {
                sb.Append("', OD_Appt='");
                sb.Append(GetDateString(obj.OD_Appt));
            }
            else
            {
                sb.Append("', OD_Appt='");
                sb.Append("1900-01-01 00:00:00");
            }

            // One timestamp serves both columns, so they are equal and use the same UTC format as
            // the insert.
            string now = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            sb.Append("', OD_UpdateTime='");
            sb.Append(now);
            sb.Append("', OD_SendTime='");
            sb.Append(now);

            sb.Append("', OD_Stop_Note='");
            sb.Append(EscapeSql(obj.OD_Stop_Note));

            if (!String.IsNullOrEmpty(obj.OD_Ready_At))
            {
                sb.Append("', OD_Ready_At='");
                sb.Append(GetDateString(obj.OD_Ready_At));
            }
            else
            {
                sb.Append("', OD_Ready_At='");
                sb.Append("1900-01-01 00:00:00");
            }

            if (!String.IsNullOrEmpty(obj.OD_Arrived))
            {
                sb.Append("', OD_Arrived='");
                sb.Append(GetDateString(obj.OD_Arrived));
            }
            else
            {
                sb.Append("', OD_Arrived='");
                sb.Append("1900-01-01 00:00:00");
            }

            if (!String.IsNullOrEmpty(obj.OD_Comp_Date))
            {
                sb.Append("', OD_Comp_Date='");
                sb.Append(GetDateString(obj.OD_Comp_Date));
            }
            else
            {
                sb.Append("', OD_Comp_Date='");
                sb.Append("1900-01-01 00:00:00");
            }

            if (!String.IsNullOrEmpty(obj.OD_Departed))
            {
                sb.Append("', OD_Departed='");
                sb.Append(GetDateString(obj.OD_Departed));
            }
            else
            {
                sb.Append("', OD_Departed='");
                sb.Append("1900-01-01 00:00:00");
            }

            sb.Append("', OD_Pic_Model='");
            sb.Append(EscapeSql(obj.OD_Pic_model));

            sb.Append("', OD_Pic_Dir1='");
            sb.Append(EscapeSql(obj.OD_Pic_dir1));

            sb.Append("', OD_Pic_Dir2='");
            sb.Append(EscapeSql(obj.OD_Pic_dir2));

            sb.Append("', OD_Pic_Id1='");
            sb.Append(EscapeSql(obj.OD_Pic_id1));

            sb.Append("', OD_Pic_Id2='");
            sb.Append(EscapeSql(obj.OD_Pic_id2));

            sb.Append("', OD_TPcs='");
            sb.Append(EscapeSql(obj.OD_TPcs));

            sb.Append("', OD_TWgt='");
            sb.Append(EscapeSql(obj.OD_TWgt));

            sb.Append("', OD_TPlt='");
            sb.Append(EscapeSql(obj.OD_TPlt));

            sb.Append("', OD_TCube='");
            sb.Append(EscapeSql(obj.OD_TCube));

            // The customer reference, the mileage columns and the stop note are written only by
            // the update; the insert leaves them out.
            sb.Append("', OD_CustRef='");
            sb.Append(ChangeData(obj.OD_CustRef));

            sb.Append("', OD_Totalmiles='");
            sb.Append(EscapeSql(obj.OD_Totalmiles));

            sb.Append("', OD_Emptymiles='");
            sb.Append(EscapeSql(obj.OD_Emptymiles));

            sb.Append("', OD_Message1='");
            // Messages pass through ChangeData here, while the insert passes them through
            // Utilities.CheckDbData.
            sb.Append(ChangeData(obj.OD_Message1));

            sb.Append("', OD_Message2='");
            sb.Append(ChangeData(obj.OD_Message2));

            sb.Append("', OD_Message3='");
            sb.Append(ChangeData(obj.OD_Message3));

            sb.Append("', OD_Stop_Lat='");
            sb.Append(EscapeSql(obj.OD_Stop_Lat));

            sb.Append("', OD_Stop_Lon='");
            sb.Append(EscapeSql(obj.OD_Stop_Lon));

            sb.Append("', OD_Resource='");
            sb.Append(ChangeData(obj.OD_Resource));

            // The WHERE takes the OD_ID of the order AddOrder found, so only that row is changed.
            sb.Append("' where OD_ID='");
            sb.Append(EscapeSql(obj.OD_ID));
            sb.Append("'");

            return sb.ToString();
        }

        private string GetDateString(string data)
        {
            string ret = "1900-01-01 00:00:00";
            try
            {
                // Parses with the current culture and rewrites the value as yyyy-MM-dd HH:mm:ss,
                // e.g. 5:20 PM becomes 17:20:00; null or unparsable text throws inside the try and
                // keeps the 1900 default.
                ret = DateTime.Parse(data).ToString("yyyy-MM-dd HH:mm:ss");

            }
            catch (Exception)
            {
            }
            return ret;
        }
    }


}
