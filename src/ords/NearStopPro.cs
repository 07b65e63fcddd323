/*
 * Looks up an order by number and unit, then that unit's position reports taken near the order's
 * stop while it was there, and returns both as JSON in one Result. GetNearStopInfo calls
 * GetNearStopData only when DBParameters.CheckCode reports "OK". The first order row goes to
 * ret.para and each location row to ret.data. A failed or empty query sets status "Error" and adds
 * a message to ret.data without stopping, so the location query runs even after an order failure.
 */
using System;
using System.Data;

namespace FrimsLib.ords
{
    class NearStopPro
    {
        public Result GetNearStopInfo(string code, string order, string unit)
        {
            string depId = null;
            
            Result rslt = DBParameters.CheckCode(code, out depId);

            if (rslt.status == "OK")
            {
                GetNearStopData(order, unit, rslt);
            }

            return rslt;
        }
 
        // 取得订单位置
        public void GetNearStopData(string order, string unit, Result ret)
        {
            DbProcess proc = new DbProcess();
            
            
            string sql = GetOrderInfoSql(order, unit);

            DataTable dt;
            string err = proc.GetData(Utilities.DBConnection.Connection, sql, out dt);

            if (err != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting order");
            }
            else
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The query sorts by OD_Status then OD_ID, both descending, and the break
                    // keeps only that first row in ret.para.
                    foreach (DataRow dtRow in dt.Rows)
                    {
                        NearStopOrd ord = new NearStopOrd();

                        ord.OD_ID = dtRow["OD_ID"].ToString();
                        ord.OD_OrderNo = dtRow["OD_OrderNo"].ToString();
                        ord.OD_Status = dtRow["OD_Status"].ToString();

                        ord.OD_Company = dtRow["OD_Company"].ToString().TrimEnd();

                        ord.OD_Stop_Lat = dtRow["OD_Stop_Lat"].ToString();
                        ord.OD_Stop_Lon = dtRow["OD_Stop_Lon"].ToString();

                        // CONVERT style 120 writes 19 characters into a char(20), so TrimEnd
                        // strips the pad space; a NULL time gives an empty string.
                        ord.OD_Ready_At = dtRow["OD_Ready_At"].ToString().TrimEnd();
                        ord.OD_Arrived = dtRow["OD_Arrived"].ToString().TrimEnd();
                        ord.OD_Departed = dtRow["OD_Departed"].ToString().TrimEnd();

                        // Times that sort before "1900-01-01 00:00:00" are blanked, e.g.
                        // "1899-12-31 23:00:00" becomes ""; that exact value compares equal and
                        // stays.
                        if (String.Compare("1900-01-01 00:00:00", ord.OD_Ready_At) > 0)
                            ord.OD_Ready_At = "";
                        if (String.Compare("1900-01-01 00:00:00", ord.OD_Arrived) > 0)
                            ord.OD_Arrived = "";
                        if (String.Compare("1900-01-01 00:00:00", ord.OD_Departed) > 0)
                            ord.OD_Departed = "";

                        string jstr = Json.Serialize(ord);
                        ret.para=(jstr);
                        break;
                    }
                }
                else
                {
                    ret.status = "Error";
                    ret.data.Add("Database operation empty order data");
                }
            }

            string sql1 = GetNearStopLocationSql(order, unit);

            err = proc.GetData(Utilities.DBConnection.Connection, sql1, out dt);

            if (err != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting location info");
            }
            else
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dtRow in dt.Rows)
                    {
                        NearStopLoc loc = new NearStopLoc();

                        loc.Loc_Lat = DataConvert.GetDouble(dtRow["Loc_Lat"].ToString());
                        loc.Loc_Long = DataConvert.GetDouble(dtRow["Loc_Long"].ToString());
                        loc.Local_TimeStamp= dtRow["Local_TimeStamp"].ToString();

                        string jstr = Json.Serialize(loc);
                        ret.data.Add(jstr);
                    }
                }
                else
                {
                    ret.status = "Error";
                    ret.data.Add("Database operation empty location data");
                }
            }
        }

        /// <summary>
        /// Doubles each single quote, as T-SQL writes a quote inside a literal; null stays null and
        /// adds nothing when concatenated.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string GetOrderInfoSql(string order, string unit)
        {
            // Each time is shifted by Dept_TimeZone, plus the server's local-minus-UTC gap, plus a
            // fixed 18000000 ms, then formatted as yyyy-mm-dd hh:mi:ss. An order with no
            // department row gets a NULL Dept_TimeZone, so its times come back NULL.
            string sql = "SELECT A.OD_ID,A.OD_OrderNo,A.OD_Status,A.OD_Company,A.OD_Stop_Lat,A.OD_Stop_Lon,CONVERT(char(20), DATEADD(MILLISECOND, B.Dept_TimeZone + (DateDiff(MILLISECOND, GetUTCDate(), GetDate()) + 18000000), A.OD_Ready_At), 120) AS OD_Ready_At," +
                         "CONVERT(char(20), DATEADD(MILLISECOND, B.Dept_TimeZone + (DateDiff(MILLISECOND, GetUTCDate(), GetDate()) + 18000000), A.OD_Arrived), 120) AS OD_Arrived," +
                         "CONVERT(char(20), DATEADD(MILLISECOND, B.Dept_TimeZone + (DateDiff(MILLISECOND, GetUTCDate(), GetDate()) + 18000000), A.OD_Departed), 120) AS OD_Departed " +
                         "FROM Brims.dbo.OrderDetail AS A  " +
                         "LEFT JOIN Brims.dbo.Department AS B ON B.Dept_ID = A.OD_DepartId  " +
                         "WHERE A.OD_OrderNo='" + EscapeSql(order) + "' AND A.OD_UnitId='" + EscapeSql(unit) +"' ORDER BY A.OD_Status DESC, A.OD_ID DESC";

            return sql;
        }

        public string GetNearStopLocationSql(string order, string unit)
        {
            // Keeps reports whose Asset_ID is the unit read as bigint and that lie within 0.03 of
            // the stop in both latitude and longitude. They must fall between 10 minutes before
            // OD_Arrived and 10 minutes after OD_Departed, oldest first. This window uses the
            // stored times, not the shifted ones, and a NULL arrival or departure matches nothing.
            string sql = "SELECT A.Loc_Lat,A.Loc_Long,CONVERT(char(20), DATEADD(MILLISECOND, Loc_TimeZone + (DateDiff(MILLISECOND, GetUTCDate(), GetDate()) + 18000000), A.Loc_DateTime), 120) AS Local_TimeStamp FROM " +
                         "Brims.dbo.Location AS A, Brims.dbo.OrderDetail AS B WHERE " +
                         "B.OD_OrderNo='" + EscapeSql(order) + "' AND B.OD_UnitId='" + EscapeSql(unit) + "' AND A.Asset_ID=CAST(B.OD_UnitId AS bigint) AND ABS(A.Loc_Lat - B.OD_Stop_Lat)<0.03 AND ABS(A.Loc_Long - B.OD_Stop_Lon)<0.03 " +
                         "AND A.Loc_DateTime>DATEADD(MINUTE,-10, B.OD_Arrived) AND A.Loc_DateTime<DATEADD(MINUTE,10, B.OD_Departed) ORDER BY A.Loc_DateTime";

            return sql;
        }
    }
}
