// Stand-in for the maker's Exchg library: the driver's open orders, each sent one stamped in
// Brims.dbo.OrderGetTime.
using System;
using System.Collections.Generic;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBOrders
    {
        public string GetOrders(string str1, int num, out string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, asset =>
            {
                List<Dictionary<string, object>> orders = DBUtil.Query("select " + DBUtil.As("OD_ID, OD_OrderNo, OD_SeqId, OD_Type, OD_Status, OD_SubStatus, OD_Company, OD_Address1, OD_City, OD_Prov, OD_Postal, OD_Phone, OD_Contact, OD_Appt, OD_Stop_Lat, OD_Stop_Lon") + " from Brims.dbo.OrderDetail where OD_UnitId=? and OD_Status<3 order by OD_ID", asset);
                foreach (Dictionary<string, object> o in orders)
                    Stamp("OD_Get_Time", Convert.ToInt64(o["OD_ID"]));
                rows = DBUtil.Zip(orders);
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }

        // Sets col (OD_Get_Time or OD_Read_Time) of the order's OrderGetTime row to now.
        internal static void Stamp(string col, long odId)
        {
            DateTime now = DateTime.Now;
            if (DBUtil.Execute("update Brims.dbo.OrderGetTime set " + col + "=? where OD_ID=?", now, odId) == 0)
                DBUtil.Execute("insert into Brims.dbo.OrderGetTime (OD_ID, " + col + ") values (?,?)", odId, now);
        }
    }
}
