// Stand-in for the maker's Exchg library: values submitted for an order, in Brims.dbo.OrderSubmitData.
using System;
using System.Collections.Generic;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBOrderSubmitData
    {
        public string SubmitData(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset => Insert(DBUtil.One(str2)));
        }

        public string BatchSubmitData(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                foreach (Dictionary<string, object> m in DBUtil.Many(str2))
                    Insert(m);
                return Constant.OK;
            });
        }

        static string Insert(Dictionary<string, object> m)
        {
            DBUtil.Execute("insert into Brims.dbo.OrderSubmitData (OSI_ID, OD_ID, OSD_Value, OSD_UpateTime) values (?,?,?,?)",
                Convert.ToInt64(m["OSI_ID"]), Convert.ToInt64(m["OD_ID"]), DBUtil.Text(m, "OSD_Value"), DateTime.Now);
            return Constant.OK;
        }
    }
}
