// Stand-in for the maker's Exchg library: status changes of the driver's own orders.
using System;
using System.Collections;
using System.Collections.Generic;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBOrderUpdateStatus
    {
        public string UpdateStatus(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                Dictionary<string, object> m = DBUtil.One(str2);
                return Update(asset, m, m["OD_ID"]);
            });
        }

        public string BatchUpdateStatus(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                string sRet = Constant.OK;
                foreach (Dictionary<string, object> m in DBUtil.Many(str2))
                    if (sRet == Constant.OK)
                        sRet = Update(asset, m, m["OD_ID"]);
                return sRet;
            });
        }

        // {OD_IDs: [...], OD_Status, OD_SubStatus, Time}: the same change to each order.
        public string UpdateStatusTogether(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                Dictionary<string, object> m = DBUtil.One(str2);
                string sRet = Constant.OK;
                foreach (object id in (IEnumerable)m["OD_IDs"])
                    if (sRet == Constant.OK)
                        sRet = Update(asset, m, id);
                return sRet;
            });
        }

        // By substatus (1 Arrived, 2 Completed, 3 Departed) Time goes to OD_Arrived, OD_Comp_Date or OD_Departed.
        static string Update(long asset, Dictionary<string, object> m, object odId)
        {
            int sub = Convert.ToInt32(m["OD_SubStatus"]);
            string[] cols = { null, "OD_Arrived", "OD_Comp_Date", "OD_Departed" };
            string col = sub >= 1 && sub <= 3 ? ", " + cols[sub] + "=?" : "";
            List<object> args = new List<object> { Convert.ToInt32(m["OD_Status"]), sub, DateTime.Now };
            if (col != "")
                args.Add(DBUtil.Time(m, "Time"));
            args.Add(Convert.ToInt64(odId));
            args.Add(asset);
            int n = DBUtil.Execute("update Brims.dbo.OrderDetail set OD_Status=?, OD_SubStatus=?, OD_UpdateTime=?" + col + " where OD_ID=? and OD_UnitId=?", args.ToArray());
            return n == 0 ? "The order is not existing: " + odId : Constant.OK;
        }
    }
}
