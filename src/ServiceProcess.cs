/*
 * Exposes the service's operations as one flat set of methods. Each method builds a fresh handler
 * object, passes its arguments through unchanged and hands back that handler's Result.
 * Registration and token calls come first, then map and routing calls keyed by a code, then order,
 * message, asset and document calls keyed by a token and department. No state is kept on the
 * instance between calls. GetMapCode adds a user check before its map lookup, and SendFile is the
 * one method that catches exceptions and returns plain text instead of a Result.
 */
using FrimsLib.@file;
using FrimsLib.geo;
using FrimsLib.model;
using FrimsLib.ords;
using FrimsLib.safe;
using System;
using System.IO;
using System.ServiceModel.Web;

namespace FrimsLib
{
    public class ServiceProcess
    {
        /// <summary>
        /// Passes the raw registration data string to RegistProcess.AddNew without parsing it here.
        /// </summary>
        public Result Register(string data)
        {
            RegistProcess h = new RegistProcess();
            Result r = h.AddNew(data);
            return r;
        }

        /// <summary>
        /// Creates its own RegistProcess rather than sharing one with Register, so the two calls
        /// carry no state between them.
        /// </summary>
        public Result GetKey(String user, String pswd, String email)
        {
            RegistProcess h = new RegistProcess();
            Result r = h.GetKey(user, pswd, email);
            return r;
        }

        public Result GetToken(String user, String pswd, String key)
        {
            TokenProcess h = new TokenProcess();
            Result r = h.GetToken(user, pswd, key);
            return r;
        }

        public Result GetMapCode(String user, String pswd, String code)
        {
            // The user check runs first. Any status other than the exact string "OK" goes back to
            // the caller as is, and the map lookup is skipped.
            Result r = DBParameters.CheckUser(user, pswd, code);
            if (r.status != "OK")
                return r;
            GeoProcess h = new GeoProcess();
            // On success, the code passed to the lookup is the first element of the check's data,
            // not the caller's code argument.
            r = h.GetMapSrc(r.data[0]);
            return r;
        }

        /// <summary>
        /// This is the same lookup as GetMapCode, but the code comes straight from the caller and
        /// this method makes no user check.
        /// </summary>
        public Result GetMapSrc(string code)
        {
            GeoProcess h = new GeoProcess();
            Result r = h.GetMapSrc(code);
            return r;
        }

        /// <summary>
        /// start is passed through as an int, and GeoProcess.GetBestPath decides its meaning.
        /// </summary>
        public Result GetBestPath(string code, String unit, String fname, int start)
        {
            GeoProcess h = new GeoProcess();
            Result r = h.GetBestPath(code, unit, fname, start);
            return r;
        }

        public Result GetOrderLocList(string code, string unit, int type)
        {
            GeoProcess h = new GeoProcess();
            Result r = h.GetOrderLocList(code, unit, type);
            return r;
        }

        /// <summary>
        /// Exposed as SaveOrderRoute but forwards to GeoProcess.SetOrderSeqence with the arguments
        /// in the same order.
        /// </summary>
        public Result SaveOrderRoute(string code, String orders, string unit, int type)
        {
            GeoProcess h = new GeoProcess();
            Result r = h.SetOrderSeqence(code, orders, unit, type);
            return r;
        }

        public Result GetAssetInfo(String token)
        {
            AssetPro h = new AssetPro();
            Result r = h.GetAssetInfo(token);
            return r;
        }

        public Result NewOrders(String token, String orders)
        {
            OrderAddProcess h = new OrderAddProcess();
            Result r = h.NewOrders(token, orders);
            return r;
        }

        public Result NewOrder(String token, String order)
        {
            OrderAddProcess h = new OrderAddProcess();
            Result r = h.NewOrder(token, order);
            return r;
        }

        public Result NewMessage(String token, String message)
        {
            MessageAddProcess h = new MessageAddProcess();
            Result r = h.NewMessage(token, message);
            return r;

        }

        /// <summary>
        /// The four GetOrderList overloads narrow the listing step by step: by order, by a start
        /// and end pair, then adding status, then substatus. Each maps to the GetList overload with
        /// the same arguments.
        /// </summary>
        public Result GetOrderList(String token, String deptId, String order)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.GetList(token, deptId, order);
            return r;
        }

        public Result GetOrderList(String token, String deptId, String start, String end)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.GetList(token, deptId, start, end);
            return r;
        }

        public Result GetOrderList(String token, String deptId, String start, String end, String status)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.GetList(token, deptId, start, end, status);
            return r;
        }

        public Result GetOrderList(String token, String deptId, String start, String end, String status, String substatus)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.GetList(token, deptId, start, end, status, substatus);
            return r;
        }

        /** Find the Nearest Stop point and more details
         * 
         * @param code
         * @param order  = date+":"+seq
         * @param unit
         * @return 
         */
        public Result GetNearStopInfo(String code, String order, String unit)
        {
            NearStopPro h = new NearStopPro();
            Result r = h.GetNearStopInfo(code, order, unit);
            return r;
        }
        //order datails

        public Result OrderDetailByOrderId(String token, String dept, String ordid)
        {
            // The order, picture, submit-data and extra-services lookups by order id all go to
            // OrderListProcess. The signature, screenshot and BOL lookups below go to
            // DocPictureProcess instead.
            OrderListProcess h = new OrderListProcess();
            Result r = h.OrderDetailByOrderId(token, dept, ordid);
            return r;
        }

        public Result OrderPictureByOrderId(String token, String dept, String ordid)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.OrderPictureByOrderId(token, dept, ordid);
            return r;
        }

        public Result OrderSubmitDataByOrderId(String token, String dept, String ordid)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.OrderSubmitDataByOrderId(token, dept, ordid);
            return r;
        }

        public Result OrderExtraServicesByOrderId(String token, String dept, String ordid)
        {
            OrderListProcess h = new OrderListProcess();
            Result r = h.OrderExtraServicesByOrderId(token, dept, ordid);
            return r;
        }

        public Result OrderSignatureByOrderId(String token, String dept, String ordid)
        {
            DocPictureProcess h = new DocPictureProcess();
            Result r = h.OrderSignatureByOrderId(token, dept, ordid);
            return r;
        }

        public Result OrderScreenShotByOrderId(String token, String dept, String ordid)
        {
            DocPictureProcess h = new DocPictureProcess();
            Result r = h.OrderScreenShotByOrderId(token, dept, ordid);

            return r;
        }

        public Result OrderBOLByOrderId(String token, String dept, String ordid)
        {
            DocPictureProcess h = new DocPictureProcess();
            Result r = h.OrderBOLByOrderId(token, dept, ordid);
            return r;
        }

        public Result GetAssetInfoByDeptId(String token, String dept)
        {
            AssetPro h = new AssetPro();
            Result r = h.GetAssetInfoByDeptId(token, dept);
            return r;
        }

        public Result NewMessages(String token, String deptId, String message)
        {
            // Unlike NewMessage, which takes only a token and the message, this plural form also
            // takes a department id.
            MessageAddProcess h = new MessageAddProcess();
            Result r = h.NewMessages(token, deptId, message);
            return r;
        }

        public Result GetMessageList(String token, String deptId, String start, String end)
        {
            // Message listing reuses MessageAddProcess, the same handler that adds messages.
            MessageAddProcess h = new MessageAddProcess();
            Result r = h.GetList(token, deptId, start, end);
            return r;
        }

        /** Reads the file upload headers. Receiving variables are
         * "frims-para0" ~ "frims-para9", "file-name", and "send-time"
         * 
         * @param data
         * @return 
         */
        public String SendFile(IncomingWebRequestContext webRequestContext, Stream data)
        {
            // Result starts as "Received" and is replaced by the error text SendFileProcess.Process
            // returns, or by the exception text when reading the headers or saving throws.
            Parameters pm = new Parameters();
            pm.Result = "Received";
            System.Net.WebHeaderCollection header = webRequestContext.Headers;
            try
            {
                // A header missing from the request reads as null, so the matching Parameters
                // field is passed on as null. The ten numbered headers map in order onto Code,
                // Sum, Mode, Index, Type, Index2, Type2, Note, Data and Data2, so renaming a
                // header here changes which field receives it.
                pm.Code = header["frims-para0"];
                pm.Sum = header["frims-para1"];
                pm.Mode = header["frims-para2"];
                pm.Index = header["frims-para3"];
                pm.Type = header["frims-para4"];
                pm.Index2 = header["frims-para5"];
                pm.Type2 = header["frims-para6"];
                pm.Note = header["frims-para7"];
                pm.Data = header["frims-para8"];
                pm.Data2 = header["frims-para9"];
                pm.Name = header["file-name"];
                pm.Mscd = header["send-time"];

                //for testing
                String dir = "C:\\work\\2023\\debugs\\frims";
                if (!Directory.Exists(dir))
                {
                    dir = "E:\\brimswebservice\\local\\test";
                }
                // The body stream is handed over unread. A null return means success and leaves
                // Result at "Received".
                string strErr = new SendFileProcess().Process(pm, data);
                if (strErr != null) pm.Result = strErr;
            }
            catch (Exception e)
            {
                // Any exception raised inside the try, including one from reading headers, becomes
                // an "ERROR: "-prefixed string, so the caller gets text back rather than a fault.
                pm.Result = "ERROR: " + e.Message;
            }
            return pm.Result;
        }

        public Result UploadFile(Stream data)
        {
            // The whole body stream goes to FileUploadProcess with no header values, unlike
            // SendFile.
            FileUploadProcess h = new FileUploadProcess();
            Result r = h.UploadFile(data);
            return r;
        }
    }
}
