/*
 * Builds and stores delivery routes for a unit from its open orders. GetOrderList loads the unit's
 * orders from the last day and adds each order whose stop is not already listed to the Result as a
 * JSON line. It then writes those lines to a file named by the current time and returns the name
 * in Result.para. GetOrders reads such a file back, one Order per line. SetSeqence records a
 * chosen order sequence as one RouteMng row followed by one RouteSqe row per order. Route files
 * sit under a base folder, then in year, month, day and unit folders.
 */
using FrimsLib.model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Text;

namespace FrimsLib.ords
{
    //Order Location Processing
    public class OrderLocPro
    {
        /// <summary>
        /// Base folder for route files; GetRouteFullPath uses a C: folder instead when drive E: is
        /// missing.
        /// </summary>
        private const string ROUTE_FILE_PATH = @"E:\brimswebservice\server\route";

        /** Get Order Info of a unit and add each distinct stop to the result.
         * 
         */
        public void GetOrderList(string unit, int type, Result ret)
        {
            // Selects the unit's orders with status 1 and sub-status 0 whose order time is within
            // 24 hours of the database's clock. The joined address is used when coordinates are
            // missing.
            string mSql = "SELECT OD_ID,OD_DepartId,OD_OrderNo,OD_DriverNo,OD_UnitId,OD_Type,OD_Status,OD_SubStatus,OD_Company,"
                + "CONCAT(OD_Address1, ', ',OD_City, ', ',OD_Prov, ', ',OD_Country, ' ',OD_Postal) AS OD_Address,"
                + "OD_OrderTime, OD_Appt, OD_Stop_Lat, OD_Stop_Lon "
                + "FROM Brims.dbo.OrderDetail WHERE OD_UnitId = '" + SqlText(unit) + "' "
                + "AND OD_Status = 1 AND OD_SubStatus = 0 "
                + "AND OD_OrderTime> DATEADD(day,-1, GETDATE())";
            // Type -1 means every type; any other value adds an OD_Type filter.
            if (type != -1)
            {
                mSql = "SELECT OD_ID,OD_DepartId,OD_OrderNo,OD_DriverNo,OD_UnitId,OD_Type,OD_Status,OD_SubStatus,OD_Company,"
                + "CONCAT(OD_Address1, ', ',OD_City, ', ',OD_Prov, ', ',OD_Country, ' ',OD_Postal) AS OD_Address,"
                + "OD_OrderTime, OD_Appt, OD_Stop_Lat, OD_Stop_Lon "
                + "FROM Brims.dbo.OrderDetail WHERE OD_UnitId = '" + SqlText(unit) + "' "
                + "AND OD_Type=" + type.ToString() + " "
                + "AND OD_Status = 1 AND OD_SubStatus = 0 "
                + "AND OD_OrderTime> DATEADD(day,-1, GETDATE())";
            }
            DataTable mDataTable = null;
            DbProcess mdb = new DbProcess();
            string mError = mdb.GetData(Utilities.FrimsConnectStr, mSql, out mDataTable);
            if (mError != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting order");
                return;
            }
            // No rows is reported as Error, not EMPTY, with its own message.
            if (mDataTable != null && mDataTable.Rows.Count > 0)
            {
                List<Order> orders = new List<Order>();
                foreach (DataRow dr in mDataTable.Rows)
                {
                    Order order = new Order();
                    order.ID = DataConvert.GetLong(dr["OD_ID"].ToString());
                    order.Ord = DataConvert.GetLong(dr["OD_OrderNo"].ToString());
                    order.Lat = DataConvert.GetDouble(dr["OD_Stop_Lat"].ToString());
                    order.Lon = DataConvert.GetDouble(dr["OD_Stop_Lon"].ToString());
                    // A latitude of 0 counts as no coordinates, so the address is kept for
                    // matching instead.
                    if (order.Lat == 0)
                    {
                        order.Adr = dr["OD_Address"].ToString().TrimEnd();
                    }
                    // Only the first order at each stop is added to ret, but every order joins the
                    // list that later orders are compared against. Example: three orders, two of
                    // them with the same coordinates, give two JSON lines.
                    if (ExistOrder(orders, order) == false)
                    {
                        String data = Json.Serialize(order);
                        ret.data.Add(data);
                    }
                    orders.Add(order);
                }
                // WriteRoute writes every entry now in ret.data, so anything the caller put there
                // before this call also lands in the file.
                WriteRoute(unit, ret);
            }
            else
            {
                ret.status = "Error";
                ret.data.Add("Database operation empty order data");
            }
        }

        /// <summary>
        /// Returns true when an earlier order has the same latitude and longitude with latitude
        /// above zero, or the same non-empty address. The first order, checked against an empty
        /// list, is never a duplicate.
        /// </summary>
        private bool ExistOrder(List<Order> orders, Order order)
        {
            bool mret = false;
            foreach (Order mOrder in orders)
            {
                if (order.Lat > 0 && order.Lat == mOrder.Lat && order.Lon == mOrder.Lon)
                {
                    mret = true;
                    return mret;
                }
                if (order.Adr.Length > 0 && order.Adr == mOrder.Adr)
                {
                    mret = true;
                    return mret;
                }
            }
            return mret;
        }

        /** Get Order Info from the route data file.
         * 
         */
        public List<Order> GetOrders(string unit, string fname, Result ret)
        {
            List<Order> orders = new List<Order>();
            string mError = null;
            // On a path error, ret.data is cleared and holds only that error, and the list comes
            // back empty.
            string mFileName = GetRouteFileName(unit, fname, ref mError);
            if (mError != null)
            {
                ret.status = "Error";
                ret.data.Clear();
                ret.data.Add(mError);
                return orders;
            }

            if (File.Exists(mFileName))
            {
                // Each line must hold one JSON Order, the format WriteRoute produces; the file
                // ends without a trailing newline.
                string[] mStrLines = File.ReadAllLines(mFileName);
                foreach (string mLine in mStrLines)
                {
                    Order order = Json.Deserialize<Order>(mLine);
                    orders.Add(order);
                }
            }
            else
            {
                ret.status = "Error";
                ret.data.Clear();
                ret.data.Add("Miss route data file");
                return orders;
            }
            return orders;
        }

        /** Save the route and the sequence of its orders.
         * 
         */
        public void SetSeqence(List<Order> path_orders, string unit, int type, Result ret)
        {
            // One timestamp is shared by the RouteMng row and all of its RouteSqe rows.
            string mDt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // path_orders must hold at least one order; the route is keyed by the first order's
            // id.
            Order startOrder = path_orders[0];
            //insert info to route mng table  
            RouteMngObject rmObject = new RouteMngObject();
            rmObject.OD_ID = startOrder.ID;
            rmObject.OD_UnitId = DataConvert.GetLong(unit);
            rmObject.OD_Type = type;
            rmObject.RM_UpdateTime = mDt;
            // AddRouteMng stores the new key in rmObject.RM_ID, which every RouteSqe row needs, so
            // it must run first.
            string mError = AddRouteMng(rmObject);
            if(mError != null)
            {
                ret.status = "Error";
                ret.data.Add(mError);
                return;
            }

            //insert Sqe
            int sequence = 1;
            // Positions count from 1, starting with the first order. On the first failed insert
            // the method returns, and rows already inserted remain.
            foreach (Order order in path_orders)
            {
                RouteSqeObject rsObject = new RouteSqeObject();
                rsObject.RM_ID = rmObject.RM_ID;
                rsObject.OD_ID = order.ID;
                rsObject.RS_Sqe = sequence;
                rsObject.RS_UpdateTime = mDt;
                mError = AddRouteSqe(rsObject);
                sequence++;
                if (mError != null)
                {
                    ret.status = "Error";
                    ret.data.Add(mError);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null on success and writes the new key to obj.RM_ID. A zero key also counts as
        /// failure and yields a fixed message.
        /// </summary>
        public string AddRouteMng(RouteMngObject obj)
        {
            string mError = null;
            string mSql = GetAddRouteMngSql(obj);
            DbProcess mdb = new DbProcess();
            long mID = 0;
            mError = mdb.SetData(Utilities.FrimsConnectStr, mSql, out mID);
            if (mError != null || mID == 0)
                return "Database operation error for customer";
            obj.RM_ID = mID;
            return mError;
        }

        private string GetAddRouteMngSql(RouteMngObject obj)
        {
            StringBuilder str = new StringBuilder(16);
            // Numbers are written as quoted literals and converted by the database; only the
            // timestamp goes through SqlText. OUTPUT INSERTED.RM_ID returns the new key.
            str.Append("INSERT INTO Brims.dbo.RouteMng (OD_ID, OD_UnitId, OD_Type, RM_UpdateTime) OUTPUT INSERTED.RM_ID VALUES(");
            str.Append("'");
            str.Append(obj.OD_ID);
            str.Append("',");
            str.Append("'");
            str.Append(obj.OD_UnitId);
            str.Append("',");
            str.Append("'");
            str.Append(obj.OD_Type);
            str.Append("',");
            str.Append("'");
            str.Append(SqlText(obj.RM_UpdateTime));
            str.Append("')");
            string ret = str.ToString();
            return ret;
        }

        /// <summary>
        /// Same contract as AddRouteMng, but it writes the new key to obj.RS_ID.
        /// </summary>
        public string AddRouteSqe(RouteSqeObject obj)
        {
            string mError = null;
            string mSql = GetAddRouteSqeSql(obj);
            DbProcess mdb = new DbProcess();
            long mID = 0;
            mError = mdb.SetData(Utilities.FrimsConnectStr, mSql, out mID);
            if (mError != null || mID == 0)
                return "Database operation error for customer";
            obj.RS_ID = mID;
            return mError;
        }

        private string GetAddRouteSqeSql(RouteSqeObject obj)
        {
            StringBuilder str = new StringBuilder(16);
            str.Append("INSERT INTO Brims.dbo.RouteSqe (RM_ID, OD_ID, RS_Sqe, RS_UpdateTime) OUTPUT INSERTED.RS_ID VALUES(");
            str.Append("'");
            str.Append(obj.RM_ID);
            str.Append("',");
            str.Append("'");
            str.Append(obj.OD_ID);
            str.Append("',");
            str.Append("'");
            str.Append(obj.RS_Sqe);
            str.Append("',");
            str.Append("'");
            str.Append(SqlText(obj.RS_UpdateTime));
            str.Append("')");
            string ret = str.ToString();
            return ret;
        }

        /** Write Order Dispatch Info to File and return File Name
         * 
         */
        private void WriteRoute(string unit, Result ret)
        {
            string mError = null;
            DateTime dt = DateTime.Now;
            // The name is precise to the second, e.g. 14:05:09 gives ..._140509.txt. A second call
            // for the same unit within that second reuses the name and replaces the file.
            string fname = dt.ToString("yyyyMMdd_HHmmss") + ".txt";
            // ret.data has at least one entry here, since GetOrderList calls this only after
            // adding the first row's line.
            string data = ret.data[0];
            //write to file
            for (int i = 1; i < ret.data.Count; i++)
            {
                // Lines are joined with no trailing newline.
                data = data + Environment.NewLine + ret.data[i];
            }
            string mFileName = GetRouteFileName(unit,fname, ref mError);
            if (mError != null)
            {
                ret.status = "Error";
                // On a path error, the order lines are replaced by the error.
                ret.data.Clear();
                ret.data.Add(mError);
                return;
            }
            if (File.Exists(mFileName))
            {
                try
                {
                   // A failed delete is ignored; File.WriteAllText overwrites an existing file
                   // anyway.
                   File.Delete(mFileName);
                }
                catch
                {

                }               
            }
            File.WriteAllText(mFileName,data);
            // Only the file name is returned; GetOrders rebuilds the folder from the unit and this
            // name.
            ret.para = fname;
        }

        /// <summary>
        /// The error from Utilities.CheckPath comes back through mError, while the full file name
        /// is still returned.
        /// </summary>
        private string GetRouteFileName(string unit, string fname, ref string mError)
        {
            mError = null;
            string mPath = GetRouteFullPath(unit, fname);
            mError = Utilities.CheckPath(mPath);
            string mFileName = Path.Combine(mPath, fname);
            return mFileName;
        }

        private string GetRouteFullPath(string unit, string fname)
        {
            // The folder is the day the file name carries (yyyyMMdd_HHmmss.txt), else today.
            DateTime dt;
            if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fname), "yyyyMMdd_HHmmss", null, System.Globalization.DateTimeStyles.None, out dt))
                dt = DateTime.Now;
            string mBasePath = ROUTE_FILE_PATH;
            if (Directory.Exists("E:") == false)
            {
                mBasePath = @"C:\brimswebservice\server\route";
            }
            // Month and day have no leading zeros: month 3 and day 5 give folders 3 and 5.
            string mPath = mBasePath + "\\" + dt.Year.ToString() + "\\" + dt.Month.ToString() + "\\" + dt.Day.ToString() + "\\" + unit;
            return mPath;
        }

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
