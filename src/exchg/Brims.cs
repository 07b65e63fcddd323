/*
 * Exposes the exchange operations as Result-returning methods. Each method builds a new handler
 * from the imported data-access namespaces and passes its arguments straight through. It converts
 * the returned status string with one of the two GetLastResult overloads, where "OK" means success
 * and any other text is the error. Methods whose handler also hands back a string through out or
 * ref use the two-argument overload so that string reaches the client. No state is kept between
 * calls, since every handler is created per call.
 */
using Exchg.DB;
using Encryption;
using FrimsLib.safe;
using FrimsLib.cube;
using Exchg.DocCapture;
using Exchg.Elog;
using Exchg.Location;
using Exchg.Version;
using Exchg.Upload;
using DBAsset = ValteVan.texchg.TDBAsset;

namespace FrimsLib.exchg
{
    public class Brims
    {
        // 1. Login(1): Login or change route
        public Result eLogin(string login, int num)
        {
            string data;
            DBAsset asLogin = new DBAsset();
            // On success the client receives only the data Login filled in; on failure it gets the
            // status text followed by that data.
            string strRet = asLogin.Login(login, num, out data);
            return GetLastResult(strRet, data);
        }

        // 2. Logout(2):
        public Result eLogout(string logout, int num, string pin, int flag)
        {
            DBAsset asLogout = new DBAsset();
            // Logout returns only a status, so a successful call yields the single entry "OK".
            string strRet = asLogout.Logout(logout, num, pin, flag);
            return GetLastResult(strRet);
        }

        // 3. SetLocationData(3):
        public Result eLocationData(string str1, int num, string str2)
        {
            DBLocation objLocData = new DBLocation();
            // Single and batch location calls share one DBLocation class and differ only in the
            // method used.
            string strRet = objLocData.LocationData(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 4. SetBatchLocationData(4):
        public Result eBatchLocationData(string str1, int num, string str2)
        {
            DBLocation objLocData = new DBLocation();
            string strRet = objLocData.BatchLocationData(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 5. SendMessages(5):
        public Result eSendMessages(string str1, int num, string str2)
        {
            DBMessages msgObj = new DBMessages();
            // Only the status string is returned; message content is not echoed back.
            string strRet = msgObj.SendMessages(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 6. BatchInsertMessages(6):
        public Result eBatchInsertMessages(string str1, int num, string str2)
        {
            DBMessages msgObj = new DBMessages();
            string strRet = msgObj.BatchInsertMessages(str1, num, str2);
            return GetLastResult(strRet);
        }

        //7.
        public Result eGetAssetList(string str1, int num)
        {
            DBAsset asList = new DBAsset();
            string data;
            // GetList's out data is the payload sent to the client.
            string strRet = asList.GetList(str1, num, out data);
            return GetLastResult(strRet, data);
        }
        //8.
        public Result eGetMessages(string str1, int num)
        {
            string data;
            DBMessages msgObj = new DBMessages();
            // Same pattern as the asset list: status plus out data through the two-argument
            // overload.
            string strRet = msgObj.GetMessages(str1, num, out data);
            return GetLastResult(strRet, data);
        }
        //9.
        public Result eGetOrders(string str1, int num)
        {
            string data;
            DBOrders ordersObj = new DBOrders();
            string strRet = ordersObj.GetOrders(str1, num, out data);
            return GetLastResult(strRet, data);
        }

        // 10. UpdateOrderStatus(10)
        public Result eUpdateOrderStatus(string str1, int num, string str2)
        {
            DBOrderUpdateStatus orderObj = new DBOrderUpdateStatus();
            // UpdateStatus, BatchUpdateStatus and UpdateStatusTogether further down all live on
            // DBOrderUpdateStatus.
            string strRet = orderObj.UpdateStatus(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 11. BatchUpdateOrderStatus(11)
        public Result eBatchUpdateOrderStatus(string str1, int num, string str2)
        {
            DBOrderUpdateStatus orderObj = new DBOrderUpdateStatus();
            string strRet = orderObj.BatchUpdateStatus(str1, num, str2);
            return GetLastResult(strRet);
        }

        //12.
        public Result eOrderSubmitItem(string str1, int num)
        {
            DBOrderSubmitItem myObj = new DBOrderSubmitItem();
            string data;
            // GetSubmitItem returns its data through out, so this is one of the calls whose
            // payload reaches the client.
            string strRet = myObj.GetSubmitItem(str1, num, out data);
            return GetLastResult(strRet, data);
        }
        // 13. SubmitData(13):
        public Result eOrderSubmitData(string str1, int num, string str2)
        {
            DBOrderSubmitData orderObj = new DBOrderSubmitData();
            string strRet = orderObj.SubmitData(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 14. BatchSubmitData(14):
        public Result eBatchOrderSubmitData(string str1, int num, string str2)
        {
            DBOrderSubmitData orderObj = new DBOrderSubmitData();
            // Batch submit shares DBOrderSubmitData with the single submit above.
            string strRet = orderObj.BatchSubmitData(str1, num, str2);
            return GetLastResult(strRet);
        }
        #region image

        public Result PutImage(string str1, int num, string str2, string ImgIn)
        {
            DBOrderImage orderObj = new DBOrderImage();
            // PutImage and PutImage2 use separate handler classes; the second takes an extra int
            // between str2 and the image.
            string strRet = orderObj.PutImage(str1, num, str2, ImgIn);
            return GetLastResult(strRet);
        }

        public Result PutImage2(string str1, int num, string str2, int num2, string ImgIn)
        {
            DBOrderImage2 orderObj = new DBOrderImage2();
            string strRet = orderObj.PutImage(str1, num, str2, num2, ImgIn);
            return GetLastResult(strRet);
        }

        // 17. PutDocImage(17):
        public Result PutDocImage(string str1, int num, string ImgIn, int type, string note)
        {
            DBDocCapture objIC = new DBDocCapture();
            // Argument order here is image, then type, then note, unlike the order-image calls.
            string strRet = objIC.PutImage(str1, num, ImgIn, type, note);
            return GetLastResult(strRet);
        }
        #endregion
        // GetLastResult
        private Result GetLastResult(string strRet)
        {
            // Success leaves status as the Result default and stores the literal "OK" as the only
            // data entry; failure sets status "Error" and stores the text.
            Result objRet = new Result();
            if (strRet != "OK")
            {
                objRet.status = "Error";
                objRet.data.Add(strRet);
            }
            else
            {
                objRet.data.Add(strRet);
            }
            return objRet;
        }
        /// <summary>
        /// Unlike the one-argument overload, success returns only the data and not "OK", while
        /// failure returns the status text first and the data second.
        /// </summary>
        private Result GetLastResult(string strRet, string data)
        {
            Result objRet = new Result();
            if (strRet != "OK")
            {
                objRet.status = "Error";
                objRet.data.Add(strRet);
                objRet.data.Add(data);
            }
            else
            {
                objRet.data.Add(data);
            }
            return objRet;
        }

        // UploadLogs(29):
        public Result UploadLogs(string str1, int num, string str2)
        {
            Logs ObjLogs = new Logs();
            // Logs here and AppInfo below both expose Upload with the same arguments and result
            // handling.
            string strRet = ObjLogs.Upload(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 15.eGetParameter
        public Result eGetParameter(string str1, int num)
        {
            DBParameter objPara = new DBParameter();
            string pData;
            // The parameter data comes back as the payload on success.
            string strRet = objPara.GetParameter(str1, num, out pData);
            return GetLastResult(strRet, pData);
        }

        //16.CheckAdmin(8):
        public Result eCheckAdmin(string str, int num)
        {
            DBAdmin objAdmin = new DBAdmin();
            // CheckAdmin and CheckAuthority give their verdict through the status string alone, so
            // anything but "OK" is returned as an error.
            string strRet = objAdmin.CheckAdmin(str, num);
            return GetLastResult(strRet);
        }

        // 18. CheckAuthority(18):
        public Result eCheckAuthority(string str, int num)
        {
            DBAsset objRealLogin = new DBAsset();
            string strRet = objRealLogin.CheckAuthority(str, num);
            return GetLastResult(strRet);
        }
        #region GPS
        // 19. SetGpsLocData(19):
        public Result eUpdateGps(string str1, int num, string str2)
        {
            DBGps objGps = new DBGps();
            string strRet = objGps.LocationData(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 20. SetGpsLocDataA(20):
        public Result eUpdateGpsA(string str1, int num, string str2)
        {
            DBGps objGps = new DBGps();
            // Three GPS entry points: the first two call different methods of DBGps, the third
            // goes through LocGpsAs.
            string strRet = objGps.LocationDataA(str1, num, str2);
            return GetLastResult(strRet);
        }

        // 21. SetGpsLocDataAs(21):
        public Result eUpdateGpsAs(string str1, int num, string str2)
        {
            LocGpsAs objGpsAs = new LocGpsAs();
            string strRet = objGpsAs.UpLocData(str1, num, str2);
            return GetLastResult(strRet);
        }

        #endregion

        // 22. GetVersion(22)
        public Result eGetVersion(string str1, int num, string str2)
        {
            DBVersion objGetVer = new DBVersion();
            string strUrl;
            // The out string here is strUrl, which is what the client receives on success.
            string strRet = objGetVer.GetVersion(str1, num, str2, out strUrl);
            return GetLastResult(strRet, strUrl);
        }

        #region Elog
        public Result eCommitElogData(string str1, int num, string str2)
        {
            DBElogCommit objElogComm = new DBElogCommit();
            string strRet = objElogComm.CommitElogWs(str1, num, str2);
            return GetLastResult(strRet);
        }

        public Result eReloadELogData(string str1, int num, string str2, string str3)
        {
            string data;
            DBElogReload objReload = new DBElogReload();
            // ReloadELogWs takes one more string than the commit call and returns data through
            // out.
            string strRet = objReload.ReloadELogWs(str1, num, str2, str3, out data);
            return GetLastResult(strRet, data);
        }

        public Result eGetDriversInfo(string str, int num)
        {
            string data;
            DBDriver objDriver = new DBDriver();
            // Driver data returns through out like the other read calls.
            string strRet = objDriver.GetDrivers(str, num, out data);
            return GetLastResult(strRet, data);
        }

        #endregion
        public Result eGetPermitPhoneList(string str1, int num)
        {
            // Initialized because GetPermitPhoneList takes it by ref, which needs a definitely
            // assigned variable; if the call leaves it untouched, an empty string is returned.
            string data = "";
            DBPermitPhoneList objPhone = new DBPermitPhoneList();
            string strRet = objPhone.GetPermitPhoneList(str1, num, ref data);
            return GetLastResult(strRet, data);
        }

        public Result eInfoRead(string str1, int num, string str2, int type)
        {
            DBAutoUpdate upd = new DBAutoUpdate();
            string strRet;
            // Example: type 1 reads through eOrdRead; 0, 2 or any other value falls to eMsgRead.
            if (type == 1)
                strRet = upd.eOrdRead(str1, num, str2);
            else
                strRet = upd.eMsgRead(str1, num, str2);
            return GetLastResult(strRet);
        }

        public Result eUpdateOrderStatusTogether(string str1, int num, string str2)
        {
            DBOrderUpdateStatus obj = new DBOrderUpdateStatus();
            // Third update variant on DBOrderUpdateStatus, reported by status only.
            string strRet = obj.UpdateStatusTogether(str1, num, str2);
            return GetLastResult(strRet);
        }

        // UploadAppInfo(30):
        public Result UploadAppInfo(string str1, int num, string str2)
        {
            AppInfo objAppInfo = new AppInfo();
            string strRet = objAppInfo.Upload(str1, num, str2);
            return GetLastResult(strRet);
        }
    }
}
