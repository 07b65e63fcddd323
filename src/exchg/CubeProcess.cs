/*
 * Handles submitting and deleting cube records, singly or in lists, for a checked CellNo. Each
 * public entry point taking a data string rejects empty data and runs BasicUserProcess.CheckUser,
 * returning its Result if non-null. It then deserializes the JSON with JavaScriptSerializer and
 * calls the same-named overload, which picks a processor class by the user's Cust_ID. The
 * single-record overloads normalize Guid and TrmNo, reserialize the object and try the upload or
 * delete. They then store the raw JSON through one of two save methods chosen by that outcome.
 * Errors surface as status "Error" with messages in data.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using FrimsLib.safe;
using FrimsLib.cube;

namespace FrimsLib.exchg
{
    #region Exchange Connection WebAPI
    /// <summary>
    /// # 15 SubmitCubeInfo
    /// # 16 DeleteCubeInfo
    /// </summary>
    public class CubeProcess
    {
        #region 15 SubmitCubeInfo
        public Result SubmitCubeInfo(string CellNo, string data)
        {
            string strRet = null;
            Result result;

            // Only null or empty is rejected here; whitespace or malformed JSON fails later in
            // Deserialize and is reported through the catch.
            if (string.IsNullOrEmpty(data))
            {
                result = new Result();
                result.status = "Error";
                result.data.Add("Input Data is null or empty.");
                return result;
            }

            BasicUserInfo userObj;
            //1.Check CellNo right first.
            BasicUserProcess userPro = new BasicUserProcess();
            // userObj is only used when CheckUser returns null; its Cust_ID drives all routing
            // below.
            result = userPro.CheckUser(CellNo, out userObj);
            if (result != null)
                return result;
            result = new Result();
            try
            {
                // Malformed JSON throws here and its message becomes the only data entry.
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                CubeObject cubeObj = jsSerializer.Deserialize<CubeObject>(data);
                strRet = SubmitCubeInfo(cubeObj, CellNo, data, userObj);
                // The overload signals success with null or an empty string; any other text is the
                // error message.
                if (string.IsNullOrEmpty(strRet))
                {
                    result.status = "OK";
                }
                else 
                {
                    result.status = "Error";
                    result.data.Add(strRet);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the processor classes land here as well.
                result.status = "Error";
                result.data.Add(ex.Message);
            }
            return result;
        }
        #endregion
        #region 16 DeleteCubeInfo
        public Result DeleteCubeInfo(string CellNo, string data)
        {
            string strRet = null;
            Result result;

            if (string.IsNullOrEmpty(data))
            {
                result = new Result();
                result.status = "Error";
                result.data.Add("Input Data is null or empty.");
                return result;
            }

            BasicUserInfo userObj;
            //1.Check CellNo right first.
            BasicUserProcess userPro = new BasicUserProcess();
            result = userPro.CheckUser(CellNo, out userObj);
            if (result != null)
                return result;
            result = new Result();
            try
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                CubeObject cubeObj = jsSerializer.Deserialize<CubeObject>(data);
                // Same flow as SubmitCubeInfo, ending in the delete overload instead.
                strRet = DeleteCubeInfo(cubeObj, CellNo, data, userObj);
                if (string.IsNullOrEmpty(strRet))
                {
                    result.status = "OK";
                }
                else
                {
                    result.status = "Error";
                    result.data.Add(strRet);
                }
            }
            catch (Exception ex)
            {
                result.status = "Error";
                result.data.Add(ex.Message);
            }
            return result;
        }
        #endregion

        #region SubmitCubeInfoList
        public Result SubmitCubeInfoList(string CellNo, string data)
        {
            Result result;

            // List entry points repeat the same empty-data guard and user check before parsing.
            if (string.IsNullOrEmpty(data))
            {
                result = new Result();
                result.status = "Error";
                result.data.Add("Input Data is null or empty.");
                return result;
            }

            BasicUserInfo userObj;
            //1.Check CellNo right first.
            BasicUserProcess userPro = new BasicUserProcess();
            result = userPro.CheckUser(CellNo, out userObj);
            if (result != null)
                return result;
            result = new Result();
            try
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // A JSON array is expected; "[]" yields an empty list that is still handed to the
                // processor.
                List<CubeObject> cubeObjList = jsSerializer.Deserialize<List<CubeObject>>(data);
                List<string> listRet = SubmitCubeInfoList(cubeObjList, CellNo, userObj);
                // A null or empty list from the overload is reported as OK; otherwise each entry
                // becomes one data line.
                if(listRet != null && listRet.Count > 0)
                {
                    result.status = "Error";
                    foreach(string tmpData in listRet)
                        result.data.Add(tmpData);                    
                }
                else
                {
                    result.status = "OK";
                }
            }
            catch (Exception ex)
            {
                // An exception replaces the per-item list with its single message.
                result.status = "Error";
                result.data.Add(ex.Message);
            }
            return result;
        }
        #endregion

        #region DeleteCubeInfoList
        public Result DeleteCubeInfoList(string CellNo, string data)
        {
            Result result;

            if (string.IsNullOrEmpty(data))
            {
                result = new Result();
                result.status = "Error";
                result.data.Add("Input Data is null or empty.");
                return result;
            }

            BasicUserInfo userObj;
            //1.Check CellNo right first.
            BasicUserProcess userPro = new BasicUserProcess();
            result = userPro.CheckUser(CellNo, out userObj);
            if (result != null)
                return result;
            result = new Result();
            try
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                List<CubeObject> cubeObjList = jsSerializer.Deserialize<List<CubeObject>>(data);
                // Deletes follow the same rule: any returned entries are errors.
                List<string> listRet = DeleteCubeInfoList(cubeObjList, CellNo, userObj);
                if (listRet != null && listRet.Count > 0)
                {
                    result.status = "Error";
                    foreach (string tmpData in listRet)
                        result.data.Add(tmpData);
                }
                else
                {
                    result.status = "OK";
                }
            }
            catch (Exception ex)
            {
                result.status = "Error";
                result.data.Add(ex.Message);
            }
            return result;
        }
        #endregion
        #endregion

        //By cube operation
        public string SubmitCubeInfo(CubeObject cubeObj, string phone, string data, BasicUserInfo userObj)
        {
            string ret = null;
            // Hyphens are stripped before the record is stored, e.g. a Guid "ab-cd-ef" becomes
            // "abcdef"; a null Guid throws and ends up in the caller's catch.
            if (cubeObj.Guid.Contains("-"))
                cubeObj.Guid = cubeObj.Guid.Replace("-", "");

            // Null, empty or the text "null" in any case (e.g. "Null") is replaced with "0".
            if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                cubeObj.TrmNo = "0";

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // jsonStr is the normalized object passed to the database call, while the save methods
            // get the original raw data string.
            string jsonStr = jsSerializer.Serialize(cubeObj);

            // Only Cust_ID "20" uses CubeProVt here; every other customer, including "3" and "9",
            // goes to CubePro, whereas the list methods send unknown customers to CubeProOthers.
            if (userObj.Cust_ID == "20")
            {
                CubeProVt cubeObj_Pro = new CubeProVt();
                ret = cubeObj_Pro.DbUploadAs400Pro(cubeObj, phone, userObj, jsonStr);
                // A non-null result from the upload picks SaveCubeJsonData, null picks
                // SaveCubeJsonUpdated; either way the method returns the save call's result, not
                // the upload's message.
                if (ret != null)
                    ret = cubeObj_Pro.SaveCubeJsonData(phone, data);
                else
                    ret = cubeObj_Pro.SaveCubeJsonUpdated(phone, data);
            }
            else
            {
                CubePro cubeObj_Pro = new CubePro();
                ret = cubeObj_Pro.DbUploadAs400Pro(cubeObj, phone, userObj, jsonStr);
                // Same upload-then-save sequence for the CubePro branch.
                if (ret != null)
                    ret = cubeObj_Pro.SaveCubeJsonData(phone, data);
                else
                    ret = cubeObj_Pro.SaveCubeJsonUpdated(phone, data);
            }

            // The value is whatever the chosen save method returned.
            return ret;

        }

        public string DeleteCubeInfo(CubeObject cubeObj, string phone, string data, BasicUserInfo userObj)
        {
            string ret = null;
            if (cubeObj.Guid.Contains("-"))
                cubeObj.Guid = cubeObj.Guid.Replace("-", "");

            if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                cubeObj.TrmNo = "0";

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            string jsonStr = jsSerializer.Serialize(cubeObj);

            // Delete routing: Cust_ID "3" or "9" uses CubePro and "20" uses CubeProVt.
            if (userObj.Cust_ID == "3" ||
                userObj.Cust_ID == "9")
            {
                CubePro cubeObj_Pro = new CubePro();
                ret = cubeObj_Pro.DbDeleteAs400Pro(cubeObj, phone, userObj, jsonStr);
                // As with submit, the delete result only chooses which save method runs, and that
                // method's result is returned.
                if (ret != null)
                    ret = cubeObj_Pro.SaveCubeJsonDeleteData(phone, data);
                else
                    ret = cubeObj_Pro.SaveCubeJsonDeleteUpdated(phone, data);
            }
            else if (userObj.Cust_ID == "20")
            {
                CubeProVt cubeObj_Pro = new CubeProVt();
                ret = cubeObj_Pro.DbDeleteAs400Pro(cubeObj, phone, userObj, jsonStr);
                if (ret != null)
                    ret = cubeObj_Pro.SaveCubeJsonDeleteData(phone, data);
                else
                    ret = cubeObj_Pro.SaveCubeJsonDeleteUpdated(phone, data);
            }
            else
            {
            }

            return ret;

        }


        public List<string> SubmitCubeInfoList(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> ret;

            // Three-way routing: "3" or "9" to CubePro, "20" to CubeProVt, anything else to
            // CubeProOthers; each returns its own list of messages.
            if (userObj.Cust_ID == "3" ||
                userObj.Cust_ID == "9")
            {
                CubePro cubeObj_Pro = new CubePro();
                ret = cubeObj_Pro.UploadAs400Pro(cubeObjList, phone, userObj);
            }
            else if (userObj.Cust_ID == "20")
            {
                CubeProVt cubeObj_Pro = new CubeProVt();
                ret = cubeObj_Pro.UploadAs400Pro(cubeObjList, phone, userObj);
            }
            else
            {
                CubeProOthers cubeObj_Pro = new CubeProOthers();
                ret = cubeObj_Pro.UploadAs400Pro(cubeObjList, phone, userObj);
            }

            return ret;

        }

        public List<string> DeleteCubeInfoList(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> ret;

            // Deletion lists use the same routing as SubmitCubeInfoList, calling DeleteAs400Pro on
            // the chosen class.
            if (userObj.Cust_ID == "3" ||
                userObj.Cust_ID == "9")
            {
                CubePro cubeObj_Pro = new CubePro();
                ret = cubeObj_Pro.DeleteAs400Pro(cubeObjList, phone, userObj);
            }
            else if (userObj.Cust_ID == "20")
            {
                CubeProVt cubeObj_Pro = new CubeProVt();
                ret = cubeObj_Pro.DeleteAs400Pro(cubeObjList, phone, userObj);
            }
            else
            {
                CubeProOthers cubeObj_Pro = new CubeProOthers();
                ret = cubeObj_Pro.DeleteAs400Pro(cubeObjList, phone, userObj);
            }

            return ret;

        }
    }
}
