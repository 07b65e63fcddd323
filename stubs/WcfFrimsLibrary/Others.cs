// Stand-in for the maker's WcfFrimsLibrary: the classes of its sub-namespaces that
// exchg/WcfFrims.cs calls (orders, scans, submit items, parameters, device data, select items,
// SMS notices), on the Brims database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderProcess
    {
        // ADD, UPDATE or DELETE one order (data1, keyed by OrderDetail columns) of the app's
        // customer, with its ProdDtl lines (data2, an array, or empty); Detail the OD_ID.
        public Result UploadData(string app, string para, string method, string data1, string data2)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByApp(c, app, para);
                Dictionary<string, object> od = Db.One(data1);
                object id;
                if (method == "ADD")
                    id = Db.Insert(c, "Brims.dbo.OrderDetail", od, "OD_ID");
                else if (method == "UPDATE" || method == "DELETE")
                {
                    id = Convert.ToInt64(od["OD_ID"]);
                    if (Db.Select(c, "SELECT OD_ID FROM Brims.dbo.OrderDetail WHERE OD_ID=? AND OD_DepartId IN (SELECT Dept_ID FROM Brims.dbo.Department WHERE Cust_ID=?)", id, a.Cust_ID).Count == 0)
                        throw new Exception("Order not found.");
                }
                else
                    throw new Exception("Invalid method.");

                if (method == "UPDATE")
                {
                    List<KeyValuePair<string, object>> v = Db.Typed(c, "Brims.dbo.OrderDetail", od).Where(p => !p.Key.Equals("OD_ID", StringComparison.OrdinalIgnoreCase)).ToList();
                    Db.Execute(c, "UPDATE Brims.dbo.OrderDetail SET " + string.Join(",", v.Select(p => p.Key + "=?")) + " WHERE OD_ID=?",
                        v.Select(p => p.Value).Concat(new[] { id }).ToArray());
                }
                if (method == "DELETE" || (method == "UPDATE" && !string.IsNullOrEmpty(data2)))
                    Db.Execute(c, "DELETE FROM Brims.dbo.ProdDtl WHERE OD_ID=?", id);
                if (method == "DELETE")
                    Db.Execute(c, "DELETE FROM Brims.dbo.OrderDetail WHERE OD_ID=?", id);
                else if (!string.IsNullOrEmpty(data2))
                    Db.Save(c, "Brims.dbo.ProdDtl", null, Db.Many(data2), "OD_ID", id);

                Result r = new Result();
                r.Detail.Add(id.ToString());
                return r;
            });
        }
    }
}

namespace WcfFrimsLibrary.orderscan
{
    public class ScanDataPro
    {
        // Array of CubeObject-shaped scans into OrdScanProCube, written as DataProMs.SaveDataOnFrims
        // writes one: each field as text ("" when missing), OSPC_Status 0.
        public Result UploadData(string app, string para, string data)
        {
            return Db.Run(c =>
            {
                Db.ByApp(c, app, para);
                foreach (Dictionary<string, object> s in Db.Many(data))
                {
                    Dictionary<string, object> row = new Dictionary<string, object> { { "OSPC_Status", 0 } };
                    foreach (string k in new[] { "ProNo", "Guid", "Piece", "Length", "Width", "Height", "TrmNo", "Date", "Time" })
                        row["OSPC_" + k] = s.ContainsKey(k) ? Convert.ToString(s[k], CultureInfo.InvariantCulture) : "";
                    Db.Insert(c, "Brims.dbo.OrdScanProCube", row, null);
                }
                return new Result();
            });
        }
    }
}

namespace WcfFrimsLibrary.ordersubmit
{
    public class SubmitItemObjProcess
    {
        public Result GetOrdSubmitItem(string Pin)
        {
            return Db.Run(c => Db.Rows(c, "OSI_ID,Dept_ID,OSI_Tag,OSI_DisplayName,OSI_OrderType",
                "FROM Brims.dbo.OrderSubmitItem WHERE Dept_ID=? ORDER BY OSI_ID", Db.ByPin(c, Pin).Dept_ID));
        }
    }
}

namespace WcfFrimsLibrary.para
{
    public class ParaObjProcess
    {
        public Result GetParaData(string CellNo)
        {
            return Db.Run(c => Db.Rows(c, "Dept_ID,Para_Name,Para_Value", "FROM Brims.dbo.Parameter WHERE Dept_ID=?", Db.ByPhone(c, CellNo).Dept_ID));
        }
    }
}

namespace WcfFrimsLibrary.podinfo
{
    public class ProInfoProcess
    {
        const string Cols = "OD_ID,OD_DepartId,OD_OrderNo,OD_SeqId,OD_DriverNo,OD_UnitId,OD_Trailer,OD_Stop,OD_Type,OD_Status,OD_SubStatus,"
            + "OD_Billto,OD_Company,OD_Address1,OD_Address2,OD_City,OD_Prov,OD_Country,OD_Postal,OD_Phone,OD_Contact,OD_OrderTime,OD_Appt,"
            + "OD_UpdateTime,OD_SendTime,OD_Stop_Note,OD_Ready_At,OD_Arrived,OD_Comp_Date,OD_Departed,OD_Pic_Model,OD_Pic_Dir1,OD_Pic_Dir2,"
            + "OD_Pic_Id1,OD_Pic_Id2,OD_TPcs,OD_TWgt,OD_TPlt,OD_TCube,OD_CustRef,OD_Totalmiles,OD_Emptymiles,OD_Message1,OD_Message2,"
            + "OD_Message3,OD_Stop_Lat,OD_Stop_Lon,OD_Resource";

        // {OD_OrderNo}: that order's rows in the caller's department.
        public Result UploadGetOrderData(string CellNo, string data)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByPhone(c, CellNo);
                return Db.Rows(c, Cols, "FROM Brims.dbo.OrderDetail WHERE OD_OrderNo=? AND OD_DepartId=? ORDER BY OD_ID",
                    Convert.ToString(Db.One(data)["OD_OrderNo"], CultureInfo.InvariantCulture), a.Dept_ID);
            });
        }

        // {OD_ID}: deletes that order of the caller's department and its ProdDtl lines; Detail the OD_ID.
        public Result UploadDeleteOrder(string CellNo, string data)
        {
            return Db.Run(c =>
            {
                Caller a = Db.ByPhone(c, CellNo);
                long id = Convert.ToInt64(Db.One(data)["OD_ID"]);
                if (Db.Execute(c, "DELETE FROM Brims.dbo.OrderDetail WHERE OD_ID=? AND OD_DepartId=?", id, a.Dept_ID) == 0)
                    throw new Exception("Order not found.");
                Db.Execute(c, "DELETE FROM Brims.dbo.ProdDtl WHERE OD_ID=?", id);
                Result r = new Result();
                r.Detail.Add(id.ToString());
                return r;
            });
        }
    }
}

namespace WcfFrimsLibrary.devicedata
{
    public class DataProcess
    {
        // The JSON text as a DeviceData row of the caller.
        public Result UploadData(string CellNo, string data)
        {
            return Db.Run(c => Db.Save(c, "Brims.dbo.DeviceData", null, new[] { new Dictionary<string, object>() },
                "Asset_ID", Db.ByPhone(c, CellNo).Asset_ID, "DD_Data", data, "DD_Date", DateTime.Now));
        }
    }
}

namespace WcfFrimsLibrary.selectitem
{
    public class SelectItemPro
    {
        // data the Cust_ID, para the group.
        public Result GetSelectItemData(string data, string para)
        {
            return Db.Run(c => Db.Rows(c, "SI_ID,Cust_ID,SI_Group,SI_Name,SI_Value",
                "FROM Brims.dbo.SelectItem WHERE Cust_ID=? AND SI_Group=? ORDER BY SI_ID", long.Parse(data), para));
        }
    }
}

namespace WcfFrimsLibrary.shortmsg
{
    public class SmsMngPro
    {
        // Records the notice sent to phone para for order data; returns that order's notices.
        public Result GetSmsMng(string data, string para)
        {
            return Db.Run(c =>
            {
                long id = long.Parse(data);
                Db.Execute(c, "INSERT INTO Brims.dbo.SmsMng (OD_ID, SM_Phone, SM_Date) VALUES (?, ?, ?)", id, para, DateTime.Now);
                return Db.Rows(c, "SM_ID,OD_ID,SM_Phone,SM_Date", "FROM Brims.dbo.SmsMng WHERE OD_ID=? ORDER BY SM_ID", id);
            });
        }
    }
}
