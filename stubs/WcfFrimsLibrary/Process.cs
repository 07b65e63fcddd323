// Stand-in for the maker's WcfFrimsLibrary: class Process (a driver's uploads, the device's and
// customer's lists, a dispatcher app's message), on the Brims database.
using System;

namespace WcfFrimsLibrary
{
    public class Process
    {
        // Array of {OD_OrderNo, Scan_Code, Scan_Time} into OrdPickupScan.
        public Result UploadOrdData(string CellNo, string data)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByPhone(c, CellNo);
                return Db.Save(c, "Brims.dbo.OrdPickupScan", null, Db.Many(data), "Asset_ID", a.Asset_ID);
            });
        }

        // {DL_Type, DL_Date, DL_Note} into DailyLog.
        public Result UploadDailyLog(string CellNo, string data)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByPhone(c, CellNo);
                return Db.Save(c, "Brims.dbo.DailyLog", null, new[] { Db.One(data) }, "Asset_ID", a.Asset_ID);
            });
        }

        public Result GetDailyLogType(string Pin)
        {
            return Db.Run(c => Db.Rows(c, "DLT_ID,Cust_ID,DLT_Name", "FROM Brims.dbo.DailyLogType WHERE Cust_ID=? ORDER BY DLT_ID", Db.ByPin(c, Pin).Cust_ID));
        }

        public Result GetDeviceInfo(string Pin)
        {
            return Db.Run(c => Db.Rows(c, "A.Asset_ID,A.Dept_ID,B.Cust_ID,A.Asset_User,A.Asset_Phone,A.Asset_AppName,A.Asset_Version",
                "FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID WHERE A.Asset_ID=?", Db.ByPin(c, Pin).Asset_ID));
        }

        public Result GetOrdExtrSvcItem(string Pin)
        {
            return Db.Run(c => Db.Rows(c, "OESI_ID,Cust_ID,OESI_Name,OESI_Type,OESI_AddDay,OESI_Note",
                "FROM Brims.dbo.OrdExtraServicesItem WHERE Cust_ID=? ORDER BY OESI_ID", Db.ByPin(c, Pin).Cust_ID));
        }

        // Array of {OESI_ID, OESD_Data} for order para; Detail the new OESD_IDs.
        public Result UploadOrdExtrSvcData(string CellNo, string data, string para)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByPhone(c, CellNo);
                return Db.Save(c, "Brims.dbo.OrdExtraServicesData", "OESD_ID", Db.Many(data),
                    "OD_ID", para, "OESD_Date", DateTime.Now, "OESD_Update_As", a.Asset_ID, "Cust_ID", a.Cust_ID);
            });
        }

        // A dispatcher's message {Msg_To, OD_ID, Msg_Short, Msg_Info, Msg_Urgent}; Detail the new Msg_ID.
        public Result FrimsApps(string app, string para, string data)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByApp(c, app, para);
                DateTime now = DateTime.Now;
                return Db.Save(c, "Brims.dbo.Messages", "Msg_ID", new[] { Db.One(data) },
                    "Msg_From", a.Asset_ID, "Msg_Status", "0", "Msg_TimeStamp", now, "Msg_SendTime", now);
            });
        }
    }
}
