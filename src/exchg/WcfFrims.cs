/*
 * Wraps calls into WcfFrimsLibrary and converts their results to this project's Result. Each
 * public method creates a fresh processor object from that library or one of its sub-namespaces
 * and forwards its arguments in the same order. It then passes the returned WcfFrimsLibrary.Result
 * to GetLastResult. Nothing is stored between calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using WcfFrimsLibrary;
using WcfFrimsLibrary.orderupdate;
using WcfFrimsLibrary.orderscan;

namespace FrimsLib.exchg
{
    public class WcfFrims
    {
        // 16. Upload Order Info 
        public Result UploadOrdPickupScanData(string CellNo, string data)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            // Order pickup scan data goes to UploadOrdData on the general Process class.
            WcfFrimsLibrary.Result fret = ObjBasi.UploadOrdData(CellNo, data);
            return GetLastResult(fret);
        }

        // 17. Upload Driver Daily Log Info 
        public Result UploadDailyLog(string CellNo, string data)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            WcfFrimsLibrary.Result fret = ObjBasi.UploadDailyLog(CellNo, data);
            return GetLastResult(fret);
        }

        // 18. FRIMS Apps Internal Upload Interface ( Dispatcher Use )
        public Result FrimsApps(string app, string para, string data)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            // FrimsApps takes app and para instead of a CellNo, and passes all three strings
            // through unchanged.
            WcfFrimsLibrary.Result fret = ObjBasi.FrimsApps(app, para, data);
            return GetLastResult(fret);
        }

        // 19. FRIMS Apps Internal Upload Interface ( Order Update Use )
        public Result UploadOrderData(string app, string para, string method, string data1, string data2)
        {
            OrderProcess ObjOgr = new OrderProcess();
            // Order updates use OrderProcess from the orderupdate namespace and carry a method
            // string plus two data strings.
            WcfFrimsLibrary.Result fret = ObjOgr.UploadData(app, para, method, data1, data2);
            return GetLastResult(fret);
        }

        // 20. FRIMS Apps Internal Upload Interface ( Scan Desk Order Use ) 
        public Result UploadScanData(string app, string para, string data)
        {
            ScanDataPro ObjOsc = new ScanDataPro();
            // Scan desk uploads use ScanDataPro from the orderscan namespace.
            WcfFrimsLibrary.Result fret = ObjOsc.UploadData(app, para, data);
            return GetLastResult(fret);
        }

        // 21. Get Order Delivery Device Info 
        public Result GetDeviceInfo(string Pin)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            // This and the next lookups take only a Pin, and each result's Detail lines become the
            // data list.
            WcfFrimsLibrary.Result fret = ObjBasi.GetDeviceInfo(Pin);
            return GetLastResult(fret);
        }

        // 22. Get Standard Extra Service Item List 
        public Result GetOrdExtrSvcItem(string Pin)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            WcfFrimsLibrary.Result fret = ObjBasi.GetOrdExtrSvcItem(Pin);
            return GetLastResult(fret);
        }

        // 23. Get Standard Daily Log Type List 
        public Result GetDailyLogType(string Pin)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            WcfFrimsLibrary.Result fret = ObjBasi.GetDailyLogType(Pin);
            return GetLastResult(fret);
        }

        // 24. Update Standard Extra Service Item List 
        public Result UploadOrdExtrSvcData(string CellNo, string data, string para)
        {
            WcfFrimsLibrary.Process ObjBasi = new WcfFrimsLibrary.Process();
            // The para argument comes last here, matching the library call.
            WcfFrimsLibrary.Result fret = ObjBasi.UploadOrdExtrSvcData(CellNo, data, para);
            return GetLastResult(fret);
        }

        // 25. Get Order Submit Item List 
        public Result GetOrdSubmitItem(string Pin)
        {
            // Processors outside the imported namespaces are named in full, such as ordersubmit,
            // para, podinfo and devicedata.
            WcfFrimsLibrary.ordersubmit.SubmitItemObjProcess ObjBasi = new WcfFrimsLibrary.ordersubmit.SubmitItemObjProcess();
            WcfFrimsLibrary.Result fret = ObjBasi.GetOrdSubmitItem(Pin);
            return GetLastResult(fret);
        }

        // 26. Get Threshold Parameter 
        public Result GetParaItem(string CellNo)
        {
            WcfFrimsLibrary.para.ParaObjProcess ObjPro = new WcfFrimsLibrary.para.ParaObjProcess();
            // The threshold parameters are requested by CellNo rather than Pin.
            WcfFrimsLibrary.Result fret = ObjPro.GetParaData(CellNo);
            return GetLastResult(fret);
        }

        //27.GetOrder
        public Result UploadGetOrderData(string CellNo, string data)
        {
            WcfFrimsLibrary.podinfo.ProInfoProcess ObjBasi = new WcfFrimsLibrary.podinfo.ProInfoProcess();
            // GetOrder and DeleteOrder share ProInfoProcess and differ only in the method called.
            WcfFrimsLibrary.Result fret = ObjBasi.UploadGetOrderData(CellNo, data);
            return GetLastResult(fret);
        }


        //28.DeleteOrder
        public Result UploadDeleteOrder(string CellNo, string data)
        {
            WcfFrimsLibrary.podinfo.ProInfoProcess ObjBasi = new WcfFrimsLibrary.podinfo.ProInfoProcess();
            WcfFrimsLibrary.Result fret = ObjBasi.UploadDeleteOrder(CellNo, data);
            return GetLastResult(fret);
        }

        // 29. Upload Driver Device Data
        public Result UploadDeviceData(string CellNo, string data)
        {
            WcfFrimsLibrary.devicedata.DataProcess ObjBasi = new WcfFrimsLibrary.devicedata.DataProcess();
            // Device data upload uses DataProcess.UploadData with the CellNo and raw data string.
            WcfFrimsLibrary.Result fret = ObjBasi.UploadData(CellNo, data);
            return GetLastResult(fret);
        }

        // 30. Get PAS auto select items Parameter 
        public Result GetSelectItemData(string data, string para)
        {
            WcfFrimsLibrary.selectitem.SelectItemPro ObjBasi = new WcfFrimsLibrary.selectitem.SelectItemPro();
            // These two take data first and para second, with no CellNo or Pin.
            WcfFrimsLibrary.Result fret = ObjBasi.GetSelectItemData(data, para);
            return GetLastResult(fret);
        }

        // 31. Notice Sms Commit Info 
        public Result GetNoticeSmsInfo(string data, string para)
        {
            WcfFrimsLibrary.shortmsg.SmsMngPro ObjBasi = new WcfFrimsLibrary.shortmsg.SmsMngPro();
            // The library method is GetSmsMng, not a name matching this wrapper.
            WcfFrimsLibrary.Result fret = ObjBasi.GetSmsMng(data, para);
            return GetLastResult(fret);
        }

        // Get last result and return to API.
        private Result GetLastResult(WcfFrimsLibrary.Result fret)
        {
            Result result = new Result();
            // Only the Title decides the status: anything but "OK" sets "Error". Both branches
            // copy every Detail line in order, so a successful call can still return messages; on
            // success status keeps the Result default.
            if (fret.Title != "OK")
            {
                result.status = "Error";
                foreach (string strDetail in fret.Detail)
                    result.data.Add(strDetail);
            }
            else
            {
                foreach (string strDetail in fret.Detail)
                    result.data.Add(strDetail);
            }
            return result;
        }
    }
}
