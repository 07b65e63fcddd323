/*
 * Registers an API user. AddNew(string) parses a JSON RegistObject, validates it, creates the
 * Customer row through CustomerPro, then inserts the ApiRegister row and returns the generated
 * key. The ApiRegister row stores the CustId the customer insert produces, so the two inserts must
 * run in that order; if the second fails, the customer row is deleted again. GetAddSql also fills
 * obj.Key, Status and the time fields. Exist and GetKey look up registrations by user and
 * password, plus key or email.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using FrimsLib.safe;

namespace FrimsLib.safe
{
    // 创造一个用户
    class RegistProcess
    {
        // 增加一个用户
        public Result AddNew(string data)
        {   
            RegistObject obj = null;
            Result rslt = new Result();

            // Any exception from Json.Deserialize is reported as "Invalid Register Data"; a null
            // result takes the else branch with the same message.
            try
            {
                obj = Json.Deserialize<RegistObject>(data);
            }
            catch
            {
                rslt.status = "Error";
                rslt.data.Add("Invalid Register Data");

                return rslt;
            }

            if (obj != null)
            {
                // The null check runs first so the Length tests never touch a null. Minimums are
                // User 5, Pswd 8, PostCode 6, Company, City, State and Country 2, and Address,
                // Email, Phone and ProNoLen 1. E.g. PostCode "A1B2C" fails at 5 characters.
                if (new[] { obj.User, obj.Pswd, obj.Company, obj.Address, obj.City, obj.State, obj.Country, obj.PostCode, obj.Email, obj.Phone, obj.ProNoLen }.Contains(null) ||
                    !(obj.User.Length >= 5 && obj.Pswd.Length >= 8 && obj.Company.Length >= 2 && obj.Address.Length > 0 && obj.City.Length >= 2 && obj.State.Length >= 2 && obj.Country.Length >= 2 && obj.PostCode.Length >= 6 && obj.Email.Length > 0 && obj.Phone.Length > 0) || obj.ProNoLen.Length == 0)
                {
                    rslt.status = "Error";
                    rslt.data.Add("Invalid Register Data");

                    return rslt;
                }

                // The format checks run in order password, email, phone, each with its own
                // message, and the first failure returns.
                if (!DataConvert.IsValidPassword(obj.Pswd))
                {
                    rslt.status = "Error";
                    rslt.data.Add("Invalid Register Password Data");

                    return rslt;
                }

                if (!DataConvert.IsValidEmail(obj.Email))
                {
                    rslt.status = "Error";
                    rslt.data.Add("Invalid Register Email Data");

                    return rslt;
                }

                if (!DataConvert.IsValidPhone(obj.Phone))
                {
                    rslt.status = "Error";
                    rslt.data.Add("Invalid Register Phone Data");

                    return rslt;
                }
            }
            else
            {
                rslt.status = "Error";
                rslt.data.Add("Invalid Register Data");

                return rslt;
            }

            // Add customer 
            string ret = AddCustomer(obj);
            // AddCustomer also copies the new Cust_ID into obj.CustId, which the ApiRegister
            // insert below needs.
            if (ret != null)
            {
                rslt.status = "Error";
                rslt.data.Add(ret);

                return rslt;
            }

            ret = AddNew(obj);
            if (ret != null)
            {
                // Undoes the customer insert: a fresh CustomerObject gets the same fields plus the
                // stored CustId, since Delete matches Cust_ID and Cust_Name.
                CustomerObject cobj = GetCustomerObject(obj);
                cobj.CustId = obj.CustId;
                new CustomerPro().Delete(cobj);

                rslt.status = "Error";
                rslt.data.Add(ret);

                return rslt;
            }

            // obj.Key was set by GetAddSql during the insert, so it is the key stored in the row.
            rslt.data.Add(obj.Key);

            return rslt;
        }

        /// <summary>
        /// Returns CustomerPro.AddNew's error text; obj.CustId is copied either way and only holds
        /// a new id when the return is null.
        /// </summary>
        private string AddCustomer(RegistObject obj)
        {
            string err = null;

            CustomerObject cobj = GetCustomerObject(obj);
            CustomerPro pro = new CustomerPro();

            err = pro.AddNew(cobj);
            obj.CustId = cobj.CustId;

            return err;
        }

        private CustomerObject GetCustomerObject(RegistObject obj)
        {
            CustomerObject cobj = new CustomerObject();

            cobj.Company = obj.Company;
            cobj.Address = obj.Address;
            cobj.City = obj.City;
            cobj.State = obj.State;
            cobj.Country = obj.Country;
            cobj.PostCode = obj.PostCode;
            cobj.Email = obj.Email;
            cobj.Phone = obj.Phone;
            cobj.ProNoLen = obj.ProNoLen;

            return cobj;
        }

        // 增加一个用户
        public string AddNew(RegistObject obj)
        {
            string err = null;

            string sql = GetAddSql(obj);
            DbProcess proc = new DbProcess();

            // Any SetData error becomes one generic message; success returns null.
            err = proc.SetData(Utilities.DBConnection.Connection, sql);

            if (err != null)
                return "Database operation error";

            return err;
        }

        /// <summary>
        /// Same quote doubling as in the other classes; null passes through.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetAddSql(RegistObject obj)
        {
            // Fills the generated fields on obj before building the text, so the caller sees the
            // Key and times that were written. CreateTime and UpdateTime copy PublishTime, and
            // EffectiveTime is a fixed constant.
            obj.Status = "1";
            obj.Key = GetKey(obj);
            obj.PublishTime = DataConvert.ToUtcMiliSecondString(DateTime.Now);
            obj.CreateTime = obj.PublishTime;
            obj.UpdateTime = obj.PublishTime;
            obj.EffectiveTime = 63072000000L.ToString();

            StringBuilder sqlf = new StringBuilder(16);
            sqlf.Append("INSERT INTO ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.ApiRegister (CustId,ApiUser,ApiPswd,ApiCompany,ApiAddress,ApiCity,ApiState,ApiCountry,ApiPostCode,");
            sqlf.Append("ApiEmail,ApiPhone,ApiProNoLen,ApiKey,ApiStatus,PublishTime,EffectiveTime,CreateTime,UpdateTime,SysLocalDate) values ('");
            sqlf.Append(obj.CustId); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.User)); sqlf.Append("',");
            // The password is stored only as PswdHash's Base64 text, whose alphabet holds no
            // single quote.
            sqlf.Append("'"); sqlf.Append(PswdHash(obj.User, obj.Pswd)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Company)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Address)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.City)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.State)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Country)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.PostCode)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.Email)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.Phone)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.ProNoLen)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.Key); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.Status); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.PublishTime); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.EffectiveTime); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.CreateTime); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(obj.UpdateTime); sqlf.Append("',");
            // SysLocalDate is the server's local clock, unlike PublishTime, which comes from
            // DataConvert.ToUtcMiliSecondString.
            sqlf.Append("'"); sqlf.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); sqlf.Append("')");
            string sql = sqlf.ToString();

            return sql;
        }

        // ApiPswd keeps a hash of the password salted by the user name; rows stored before it keep
        // the plain password, so GetExistSql and GetKeySql accept either.
        private static string PswdHash(string user, string pswd)
        {
            // Uses PBKDF2 through Rfc2898DeriveBytes with 10000 iterations, salted with the UTF-8
            // bytes of "ApiRegister:" plus the user, giving 32 bytes or 44 Base64 characters. The
            // same user and password always give the same text, which lets the lookups compare it
            // in SQL. A null password yields null.
            if (pswd == null)
                return null;
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(pswd, Encoding.UTF8.GetBytes("ApiRegister:" + user), 10000))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        private string GetKey(RegistObject obj)
        {
            string pswd = obj.Pswd;
            if (pswd.Length > 10)
                pswd = obj.Pswd.Substring(0, 10);

            string data = obj.User + pswd;
            // E.g. user "driver1" and password "secretpass99" give "driver1secretpass", 17
            // characters. Because that is within 22, Encode's 5-character random string and its
            // sum are appended before encryption with Encode.KEY256.
            if (data.Length <= 22)
            {
                string random = Encode.GetLessTenNumsString(5);
                int sum = Encode.GetSum(random);
                data = data + random + sum.ToString();
            }

            string key = Encode.Encryption(Encode.KEY256, data);

            return key;
        }

        // KEY配布
        public string Exist(string user, string pswd, string key, out DataTable dt)
        {
            string err = null;
;
            string sql = GetExistSql(user, pswd, key);

            DbProcess proc = new DbProcess();

            err = proc.GetData(Utilities.DBConnection.Connection, sql, out dt);
            return err;
        }
         
        /// <summary>
        /// The hash is computed with the supplied user, so it can only equal a hash stored for that
        /// same ApiUser; TokenProcess.GetToken reads the Id, CustId and ApiStatus returned here.
        /// </summary>
        private string GetExistSql(string user, string pswd, string key)
        {
            StringBuilder sqlf = new StringBuilder(3);
            sqlf.Append("SELECT Id, CustId, ApiStatus FROM ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.ApiRegister WHERE ApiKey='");
            sqlf.Append(EscapeSql(key));
            sqlf.Append("' AND ApiUser='");
            sqlf.Append(EscapeSql(user));
            sqlf.Append("' AND (ApiPswd='");
            sqlf.Append(PswdHash(user, pswd));
            sqlf.Append("' OR ApiPswd='");
            sqlf.Append(EscapeSql(pswd));
            sqlf.Append("')");
            string sql = sqlf.ToString();

            return sql;
        }

        /// <summary>
        /// A database error and no match both return "Invalid Account Data"; only the first row's
        /// ApiKey is returned.
        /// </summary>
        public Result GetKey(string user, string pswd, string email)
        {
            Result rslt = new Result();
            string err = null;
            DataTable dt;

            string sql = GetKeySql(user, pswd, email);

            DbProcess proc = new DbProcess();

            err = proc.GetData(Utilities.DBConnection.Connection, sql, out dt);
  
            if (err != null)
            {
                rslt.status = "Error";
                rslt.data.Add("Invalid Account Data");

                return rslt;
            }
            else
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    string strKey = dt.Rows[0]["ApiKey"].ToString().TrimEnd();
                    rslt.data.Add(strKey);
                }
                else
                {
                    rslt.status = "Error";
                    rslt.data.Add("Invalid Account Data");

                    return rslt;
                }
            }

            return rslt;
        }

        private string GetKeySql(string user, string pswd, string email)
        {
            StringBuilder sqlf = new StringBuilder(3);
            sqlf.Append("SELECT ApiKey, ApiStatus FROM ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.ApiRegister WHERE ApiEmail='");
            sqlf.Append(EscapeSql(email));
            sqlf.Append("' AND ApiUser='");
            sqlf.Append(EscapeSql(user));
            sqlf.Append("' AND (ApiPswd='");
            sqlf.Append(PswdHash(user, pswd));
            sqlf.Append("' OR ApiPswd='");
            sqlf.Append(EscapeSql(pswd));
            sqlf.Append("')");
            string sql = sqlf.ToString();
 
            return sql;
        }
    }
}
