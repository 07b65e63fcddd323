/*
 * Creates and removes Customer rows through SQL built from a CustomerObject. AddNew first counts
 * rows with the same company, address and city through Exist, and refuses to insert when any
 * exist. The insert returns the new Cust_ID through OUTPUT INSERTED, and that value is written
 * back into obj.CustId. Delete and the UPDATE builders match on both Cust_ID and Cust_Name. AddNew
 * returns null on success and an error text otherwise.
 */
using System;
using System.Linq;
using System.Text;

namespace FrimsLib.safe
{
    // 创造一个用户
    class CustomerPro
    {
        /// <summary>
        /// Puts the count of matching rows in cnt and returns GetCount's error text, so cnt is
        /// meaningful only when the return is null.
        /// </summary>
        public string Exist(CustomerObject obj, out int cnt)
        {
            string err = null;
            string sql = GetExistSql(obj);

            DbProcess proc = new DbProcess();

            err = proc.GetCount(Utilities.DBConnection.Connection, sql, out cnt);

            return err;
        }

        // 增加一个用户
        public string AddNew(CustomerObject obj)
        {
            string err = null;
            int cnt = 0;

            // A lookup error and an existing match both stop before the insert; e.g. a second
            // registration with the same company, address and city gets "Costomer Data is
            // existing".
            err = Exist(obj, out cnt);
            if (err != null)
                return "Database operation error for customer";
            else if (cnt > 0)
                return "Costomer Data is existing";

            string sql = GetAddSql(obj);
            DbProcess proc = new DbProcess();
            long id = 0;

            err = proc.SetData(Utilities.DBConnection.Connection, sql, out id);

            // An id of 0 is treated as failure too, so a caller only sees null once a nonzero
            // Cust_ID has been stored in obj.CustId.
            if (err != null || id == 0)
                return "Database operation error for customer";
            else
                obj.CustId = id.ToString();

            return err;
        }

        // 修改一个用户
        public string Update(CustomerObject obj)
        {
            string err = null;

            return err;
        }

        // 删除一个用户
        public string Delete(CustomerObject obj)
        {
            string err = null;
            DbProcess proc = new DbProcess();

            // The row must match both CustId and Company, so a mismatched company name deletes
            // nothing.
            err = proc.SetData(Utilities.DBConnection.Connection, GetDeleteSql(obj));

            return err;
        }

        /// <summary>
        /// Doubles each single quote, the T-SQL form of a quote inside a literal; null is returned
        /// as null, for which StringBuilder.Append adds nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetExistSql(CustomerObject obj)
        {
            // The StringBuilder argument is only a starting capacity, not a part count; the
            // builder grows as text is appended.
            StringBuilder sqlf = new StringBuilder(7);
            sqlf.Append("SELECT * FROM ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer WHERE Cust_Name='");
            sqlf.Append(EscapeSql(obj.Company));
            sqlf.Append("' AND Cust_Address='");
            sqlf.Append(EscapeSql(obj.Address));
            sqlf.Append("' AND Cust_City='");
            sqlf.Append(EscapeSql(obj.City));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }

        private string GetAddSql(CustomerObject obj)
        {
            StringBuilder sqlf = new StringBuilder(16);
            sqlf.Append("INSERT INTO ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer (Cust_Name, Cust_Address, Cust_City, Cust_Prov, Cust_Country, ");
            // OUTPUT INSERTED.Cust_ID makes the insert return the new Cust_ID, which SetData hands
            // back through its out id.
            sqlf.Append("Cust_Postal, Cust_Phone, Cust_Email1, Cust_Pro_Len) OUTPUT INSERTED.Cust_ID VALUES(");
            // Name and location fields pass through Utilities.CheckDbData, while postal code,
            // phone, email and ProNoLen go through EscapeSql.
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Company)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Address)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.City)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.State)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(Utilities.CheckDbData(obj.Country)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.PostCode)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.Phone)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.Email)); sqlf.Append("',");
            sqlf.Append("'"); sqlf.Append(EscapeSql(obj.ProNoLen)); sqlf.Append("')");
            string sql = sqlf.ToString();

            return sql;
        }

        /// <summary>
        /// Builds an update of the address alone for the row matching both CustId and Company; the
        /// phone and email builders below follow the same pattern.
        /// </summary>
        private string GetUpdateAddressSql(CustomerObject obj)
        {
            StringBuilder sqlf = new StringBuilder(7);
            sqlf.Append("UPDATE ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer SET Cust_Address='");
            sqlf.Append(EscapeSql(obj.Address));
            sqlf.Append("' WHERE Cust_ID='");
            sqlf.Append(EscapeSql(obj.CustId));
            sqlf.Append("' AND Cust_Name='");
            sqlf.Append(EscapeSql(obj.Company));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }

        private string GetUpdatePhoneSql(CustomerObject obj)
        {
            StringBuilder sqlf = new StringBuilder(7);
            sqlf.Append("UPDATE ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer SET Cust_Phone='");
            sqlf.Append(EscapeSql(obj.Phone));
            sqlf.Append("' WHERE Cust_ID='");
            sqlf.Append(EscapeSql(obj.CustId));
            sqlf.Append("' AND Cust_Name='");
            sqlf.Append(EscapeSql(obj.Company));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }

        private string GetUpdateEmailSql(CustomerObject obj)
        {
            StringBuilder sqlf = new StringBuilder(7);
            sqlf.Append("UPDATE ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer SET Cust_Email1='");
            sqlf.Append(EscapeSql(obj.Email));
            sqlf.Append("' WHERE Cust_ID='");
            sqlf.Append(EscapeSql(obj.CustId));
            sqlf.Append("' AND Cust_Name='");
            sqlf.Append(EscapeSql(obj.Company));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }

        private string GetDeleteSql(CustomerObject obj)
        {
            StringBuilder sqlf = new StringBuilder(5);
            sqlf.Append("DELETE ");
            sqlf.Append(Utilities.DBConnection.DBName);
            sqlf.Append(".dbo.Customer WHERE Cust_ID='");
            sqlf.Append(EscapeSql(obj.CustId));
            sqlf.Append("' AND Cust_Name='");
            sqlf.Append(EscapeSql(obj.Company));
            sqlf.Append("'");
            string sql = sqlf.ToString();

            return sql;
        }
    }
}
