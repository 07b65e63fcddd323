// Stand-in for the maker's Exchg library: driver messages in Brims.dbo.Messages.
using System;
using System.Collections.Generic;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBMessages
    {
        public string SendMessages(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset => Insert(asset, DBUtil.One(str2)));
        }

        public string BatchInsertMessages(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                foreach (Dictionary<string, object> m in DBUtil.Many(str2))
                    Insert(asset, m);
                return Constant.OK;
            });
        }

        static string Insert(long asset, Dictionary<string, object> m)
        {
            DateTime now = DateTime.Now;
            DBUtil.Execute("insert into Brims.dbo.Messages (Msg_From, Msg_To, OD_ID, Msg_Short, Msg_Info, orig_msg_id, Msg_Urgent, Msg_Status, Msg_TimeStamp, Msg_SendTime) values (?,?,?,?,?,?,?,'0',?,?)",
                asset, Convert.ToInt64(DBUtil.Text(m, "Msg_To")), DBUtil.Text(m, "OD_ID"), DBUtil.Text(m, "Msg_Short"), DBUtil.Text(m, "Msg_Info"),
                DBUtil.Text(m, "orig_msg_id"), DBUtil.Text(m, "Msg_Urgent"), now, now);
            return Constant.OK;
        }

        // The asset's unread messages.
        public string GetMessages(string str1, int num, out string data)
        {
            string rows = "";
            string sRet = DBUtil.Run(str1, num, asset =>
            {
                rows = DBUtil.Zip(DBUtil.Query("select " + DBUtil.As("Msg_ID, Msg_From, OD_ID, Msg_Short, Msg_Info, Msg_TimeStamp, Msg_Urgent") + " from Brims.dbo.Messages where Msg_To=? and Read_time is null order by Msg_ID", asset));
                return Constant.OK;
            });
            data = rows;
            return sRet;
        }
    }
}
