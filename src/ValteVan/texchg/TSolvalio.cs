/*
 * Turns TDBAsset login and logout results into Result objects. A message other than Constant.OK
 * sets status to "Error" and puts the message in data. On success, data holds the encrypted login
 * payload, or the Constant.OK string for logout.
 */
using System.Data.Odbc;
using  Exchg.Utilties;
using Exchg.DB;
using Encryption.Keys;
using Result = FrimsLib.Result;

namespace ValteVan.texchg
{
    public class TSolvalio
    {        
        public Result eLogin(string login, int num)
        {
            string data;

            TDBAsset tAsset = new TDBAsset();
            string sRet = tAsset.Login(login, num, out data);

            return GetLastResult(sRet, data);
        }

        public Result eLogout(string logout, int num, string tel, int flag)
        {
            TDBAsset tAsset = new TDBAsset();
            string sRet = tAsset.Logout(logout, num, tel, flag);
            
            return GetLastResult(sRet);
        }

        /// <summary>
        /// Logout has no payload, so on success the Constant.OK string itself is what goes into
        /// data.
        /// </summary>
        private Result GetLastResult(string strRet)
        {
            Result result = new Result();
            if (strRet != Constant.OK)
            {
                result.status = "Error";
                result.data.Add(strRet);
            }
            else
            {
                result.data.Add(strRet);
            }
            return result;
        }

        private Result GetLastResult(string strRet, string data)
        {
            Result result = new Result();
            if (strRet != Constant.OK)
            {
                result.status = "Error";
                result.data.Add(strRet);
            }
            else
            {
                result.data.Add(data);
            }

            return result;
        }
    }
}
