/*
 * Serves the map page's requests for map setup, order lists and route ordering. Each public method
 * first checks the caller's code with DBParameters.CheckCode, which also yields the department id.
 * It does its work only when that Result has status "OK" and appends results and messages to the
 * same Result's data list. Route requests pick one order as the start, pass the rest to
 * OrderTspPro.BestSolutionOrders and return the reordered orders as JSON strings. Exceptions
 * caught inside a try replace data with a single error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrimsLib.ords;
using System.Data.Odbc;
using System.Data;


namespace FrimsLib.geo
{
    internal class GeoProcess
    {
        public Result GetMapSrc(String code)
        {
            String depId;
            Result ret = FrimsLib.DBParameters.CheckCode(code, out depId);
            if (ret.status == "OK")
            {
                String url = "https://maps.googleapis.com/maps/api/js?key=" + FrimsLib.geo.GeoParameters.MAP_KEY;
                // The script URL goes into data first and GetUnitList then appends one entry per
                // unit, so on success the URL is data[0].
                ret.data.Add(url);
                GetUnitList(code, depId, ret);
            }

            return ret;
        }

        public Result GetBestPath(string code, string unit, string fname, int start)
        {
            String depId;
            Result ret = FrimsLib.DBParameters.CheckCode(code, out depId);
            if (ret.status == "OK")
            {
                try
                {
                    OrderLocPro olp = new OrderLocPro();
                    // GetOrders may set ret to an error itself, which the else branch below relies
                    // on to keep its message.
                    List<Order> orders = olp.GetOrders(unit, fname, ret);
                    // A negative start passes this test but makes orders[start] throw
                    // ArgumentOutOfRangeException, which the catch turns into an Error carrying
                    // the exception message.
                    if (start < orders.Count)
                    {
                        Order one = orders[start];
                        List<Order> tmp = new List<Order>(orders);
                        // The start order is removed from a copy, so the route is computed over
                        // the other orders only and orders itself is left unchanged.
                        tmp.RemoveAt(start);

                        OrderTspPro itsp = new OrderTspPro();
                        List<Order> ret_orders = itsp.BestSolutionOrders(one, tmp);

                        // Output order: the start order first, then the remaining orders in the
                        // sequence returned by BestSolutionOrders.
                        ret.data.Add(Json.Serialize(one));
                        foreach (var o in ret_orders)
                        {
                            String tmp_json = Json.Serialize(o);
                            ret.data.Add(tmp_json);
                        }
                    }
                    // A missing route file leaves GetOrders' error in ret as it is.
                    else if (ret.status == "OK")
                    {
                        ret.status = "Error";
                        ret.data.Clear();
                        ret.data.Add("Parameter Named Start is not correct.");
                    }
                }
                catch (Exception ex)
                {
                    ret.status = "Error";
                    ret.data.Clear();
                    ret.data.Add(ex.Message);
                }

            }

            return ret;
        }

        public Result GetOrderLocList(string code, string unit, int type)
        {
            String depId;
            Result ret = FrimsLib.DBParameters.CheckCode(code, out depId);
            if (ret.status == "OK")
            {
                OrderLocPro olp = new OrderLocPro();
                // GetOrderList writes its rows or its error straight into ret.
                olp.GetOrderList(unit, type, ret);
            }

            return ret;
        }

        public Result SetOrderSeqence(string code, string orders, string unit, int type)
        {
            String depId;
            Result ret = FrimsLib.DBParameters.CheckCode(code, out depId);
            if (ret.status == "OK")
            {
                try
                {
                    // Text that cannot be read as a list of Order throws and lands in the catch
                    // below.
                    List<Order> olist = Json.GetList<Order>(orders);
                    OrderLocPro olp = new OrderLocPro();
                    olp.SetSeqence(olist, unit, type, ret);
                }
                catch (Exception ex)
                {
                    ret.status = "Error";
                    ret.data.Clear();
                    ret.data.Add(ex.Message);
                }

            }

            return ret;
        }

        public Result SaveOrderRoute(string code, string start, string orders)
        {
            String depId;
            Result ret = FrimsLib.DBParameters.CheckCode(code, out depId);
            if (ret.status == "OK")
            {
                int st = 0;
                // Start arrives as text; a non-number such as "x" gives the same message as an
                // out-of-range index.
                Boolean bret = int.TryParse(start, out st);
                if (bret)
                {
                    try
                    {
                        List<Order> olist = Json.GetList<Order>(orders);
                        if (st < olist.Count)
                        {
                            Order one = olist[st];
                            List<Order> tmp = new List<Order>(olist);
                            tmp.RemoveAt(st);

                            OrderTspPro itsp = new OrderTspPro();
                            List<Order> ret_orders = itsp.BestSolutionOrders(one, tmp);

                            // Unlike GetBestPath, the start order itself is not added; data holds
                            // only the reordered remaining orders.
                            foreach (var o in ret_orders)
                            {
                                String tmp_json = Json.Serialize(o);
                                ret.data.Add(tmp_json);
                            }
                        }
                        else
                        {
                            ret.status = "Error";
                            ret.data.Clear();
                            ret.data.Add("Parameter Named Start is not correct.");
                        }
                    }
                    catch (Exception ex)
                    {
                        ret.status = "Error";
                        ret.data.Clear();
                        ret.data.Add(ex.Message);
                    }
                }
                else
                {
                    ret.status = "Error";
                    ret.data.Clear();
                    ret.data.Add("Parameter Named Start is not correct.");
                }

            }

            return ret;
        }

        public void GetUnitList(String code, String depId, Result ret)
        {
            // Quotes in depId are doubled and a null becomes an empty string, so the query matches
            // only units of that exact department.
            String unitSql = "SELECT Asset_ID FROM Brims.dbo.Asset WHERE Dept_ID='" + (depId ?? "").Replace("'", "''") + "'";
            DataTable dt;
            DbProcess db = new DbProcess();
            String err = db.GetData(Constant.Conn("brims"), unitSql, out dt);
            // Data is not cleared on failure, so after GetMapSrc it holds the script URL followed
            // by the error message.
            if (err != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting unit");
            }
            else
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        String unit = dr["Asset_ID"].ToString();
                        ret.data.Add(unit);
                    }
                }
                else
                {
                    // A department without units is also an error, with the same kind of appended
                    // message.
                    ret.status = "Error";
                    ret.data.Add("Database operation empty order data");
                }
            }

        }


    }
}
