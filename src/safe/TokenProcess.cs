/*
 * Issues and checks API tokens. GetToken confirms user, password and key through
 * RegistProcess.Exist and requires ApiStatus "1". It then encrypts the key's first 8 characters
 * plus a random part and its sum with Encode.KEY128, and stores the result as a new ApiToken row
 * before returning it. CheckToken finds a token by exact text and rejects it once it is more than
 * 3600000 past its PublishTime, both times coming from DataConvert. Each GetToken call adds a row,
 * and earlier tokens keep passing CheckToken until they expire.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using FrimsLib.safe;

namespace FrimsLib.safe
{
    // 创造一个密钥
    class TokenProcess
    {
        // 取得密钥
        public Result GetToken(string user, string pswd, string key)
        {
            Result result = new Result();

            // 检测输入信息是否合法 
            RegistProcess regPro = new RegistProcess();
            DataTable dt = null;
            string err = regPro.Exist(user, pswd, key, out dt);

            if (err != null)
            {
                result.status = "Error";
                result.data.Add("Database operation error for key");

                return result;
            }
            else
            {
                // Only the first matching registration row is used.
                if (dt != null && dt.Rows.Count > 0)
                {
                    string id = dt.Rows[0]["Id"].ToString().TrimEnd();
                    string custId = dt.Rows[0]["CustId"].ToString().TrimEnd();
                    string status = dt.Rows[0]["ApiStatus"].ToString().TrimEnd();
                    // Any status text other than "1" after trimming, including an empty one, is
                    // refused.
                    if (status != "1")
                    {
                        result.status = "Error";
                        result.data.Add("Invalid Key Data");

                        return result;
                    }

                    // Substring throws if key is shorter than 8 characters; here key has just
                    // matched a stored ApiKey.
                    string pwd = key.Substring(0, 8);

                    TokenObject tobj = GetToken(pwd);
                    tobj.RegisterKey = key;
                    tobj.RegisterId = id;
                    tobj.CustId = custId;
                    // CheckToken later measures the token's age from this PublishTime.
                    tobj.PublishTime = DataConvert.ToUtcMiliSecondString(DateTime.Now);

                    err = AddNew(tobj);
                    if (err != null)
                    {
                        result.status = "Error";
                        result.data.Add("Database operation error for token");

                        return result;
                    }

                    result.data.Add(tobj.Token);
                }
                else
                {
                    result.status = "Error";
                    result.data.Add("User is not existing");

                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// custId is assigned as soon as the token is found, before the age check, so on "Expired
        /// Token Data" it still holds the customer; callers must go by result.status.
        /// </summary>
        public Result CheckToken(string token, out string custId)
        {
            custId = null;

            Result result = new Result();

            // 检测输入信息是否合法 
            DataTable dt = null;
            string err = Exist(token, out dt);

            if (err != null)
            {
                result.status = "Error";
                result.data.Add("Database operation error for token");

                return result;
            }
            else
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    custId = dt.Rows[0]["CustId"].ToString().TrimEnd();
                    // offsetTime is current minus published, so a token is rejected only when the
                    // gap exceeds 3600000. A gap of exactly 3600000 passes, and a PublishTime
                    // later than now gives a negative offset that also passes.
                    long publishTime = DataConvert.GetLong(dt.Rows[0]["PublishTime"].ToString().TrimEnd());
                    long currentTime = DataConvert.ToUtcMiliSecondLong(DateTime.Now);
                    long offsetTime = currentTime - publishTime;
                    if (offsetTime > 3600000L)
                    {
                        result.status = "Error";
                        result.data.Add("Expired Token Data");

                        return result;
                    }

                }
                else
                {
                    result.status = "Error";
                    result.data.Add("Invalid Token Data");

                    return result;
                }
            }

            return result;
        }

        private TokenObject GetToken(string data)
        {
            TokenObject obj = new TokenObject();

            // rawData is the 8-character seed, the Encode random string and its sum as text;
            // Random and Sum are stored alongside the encrypted token.
            string random = Encode.GetLessTenNumsString(5);
            int sum = Encode.GetSum(random);

            string rawData = data + random + sum.ToString();

            string enToken = Encode.Encryption(Encode.KEY128, rawData);

            obj.Random = random; 
            obj.Sum = sum.ToString();
            obj.Token = enToken;

            return obj;
        }

        private string AddTokenInDB()
        {
            string ret = null;
            return ret;
        }

        private bool TokenInDb(string sql, Result result)
        {
            bool ret = false;

            DataTable dt;

            DbProcess proc = new DbProcess();

            string err = proc.GetData(Utilities.DBConnection.Connection, sql, out dt);
            if (err == null)
            {
                if (dt != null && dt.Rows != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        string time = dr["PublishTime"].ToString();
                       
                    }

                    ret = true;
                }
            }
            return ret;
        }
        

        /// <summary>
        /// Returns null when the insert succeeds and one generic message for any SetData error.
        /// </summary>
        public string AddNew(TokenObject obj)
        {
            string err = null;

            string sql = GetAddSql(obj);
            DbProcess proc = new DbProcess();

            err = proc.SetData(Utilities.DBConnection.Connection, sql);

            if (err != null)
                return "Database operation error";

            return err;
        }

        /// <summary>
        /// Doubles single quotes as the other classes do; null passes through.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetAddSql(TokenObject obj)
        {
            StringBuilder sqlf = new StringBuilder(16);
            sqlf.Append("INSERT INTO ");
            sqlf.Append(Utilities.DBConnection.DBName);
            // PublishTime is stored as DataConvert's text and SysLocalDate as the server's local
            // clock.
            sqlf.Append(".dbo.ApiToken (CustId, RegisterId, RegisterKey, Token, Random, Sum, PublishTime, SysLocalDate) values ('");
            sqlf.Append(obj.CustId); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.RegisterId); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.RegisterKey)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.Token); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.Random); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.Sum); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.PublishTime); sqlf.Append("','"); 
            sqlf.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); sqlf.Append("')");
            string sql = sqlf.ToString();

            return sql;
        }

        public string Exist(string token, out DataTable dt)
        {
            string err = null;

            string sql = GetExistSql(token);

            DbProcess proc = new DbProcess();

            err = proc.GetData(Utilities.DBConnection.Connection, sql, out dt);
            return err;
        }

        /// <summary>
        /// Looks up by exact token text; if the same token text was stored more than once,
        /// CheckToken reads only the first row returned.
        /// </summary>
        private string GetExistSql(string token)
        {
            StringBuilder sqlf = new StringBuilder(3);
            sqlf.Append("SELECT CustId, PublishTime FROM ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.ApiToken WHERE Token='"); 
            sqlf.Append(EscapeSql(token));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }
    }
}
