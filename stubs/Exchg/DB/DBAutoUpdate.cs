// Stand-in for the maker's Exchg library: orders and messages the driver has read.
using System;
using System.Collections.Generic;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBAutoUpdate
    {
        // str2: JSON array of OD_IDs; OD_Read_Time now in OrderGetTime.
        public string eOrdRead(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                foreach (object id in DBUtil.Json.Deserialize<List<object>>(str2))
                    DBOrders.Stamp("OD_Read_Time", Convert.ToInt64(id));
                return Constant.OK;
            });
        }

        // str2: JSON array of Msg_IDs; Read_time now and Msg_Status 1.
        public string eMsgRead(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                foreach (object id in DBUtil.Json.Deserialize<List<object>>(str2))
                    DBUtil.Execute("update Brims.dbo.Messages set Read_time=?, Msg_Status='1' where Msg_ID=?", DateTime.Now, Convert.ToInt64(id));
                return Constant.OK;
            });
        }
    }
}
