/*
 * Builds SQL text for Brims.dbo.Department. A department is identified by the pair of customer id
 * and department name, never by Id. Each value is placed between single quotes as given, so a null
 * property becomes ''.
 */
using System;
using System.Linq;
using System.Text;

namespace FrimsLib.model
{
    class DepartPro
    {
        public string Exist()
        {
            String ret = null;
            return ret;
        }

        public string AddNew()
        {
            String ret = null;
            return ret;
        }

        public string Update()
        {
            String ret = null;
            return ret;
        }

        public string Delete()
        {
            String ret = null;
            return ret;
        }

        /// <summary>
        /// Both conditions must hold, so the same name under a different customer does not count.
        /// </summary>
        private string GetExistSql(DepartObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("SELECT * FROM Brims.dbo.Department WHERE Cust_ID='");
            sb.Append(obj.CustId);
            sb.Append("' AND Dept_Name='");
            sb.Append(obj.DeptName);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// The column list and the value order must stay aligned. Id is not inserted, so the
        /// database supplies it.
        /// </summary>
        private string GetAddSql(DepartObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("INSERT INTO Brims.dbo.Department (Cust_ID, Dept_Name, Dept_TimeZone) values (");

            sb.Append("'");
            sb.Append(obj.CustId);
            sb.Append("',");

            sb.Append("'");
            sb.Append(obj.DeptName);
            sb.Append("',");

            sb.Append("'");
            sb.Append(obj.DeptTimeZone);
            sb.Append("')");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Only the time zone changes. If the customer and name pair matches no row, the update
        /// affects zero rows.
        /// </summary>
        private string GetUpdateSql(DepartObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("UPDATE Brims.dbo.Department SET Dept_TimeZone='");
            sb.Append(obj.DeptTimeZone);
            sb.Append("' WHERE Cust_ID='");
            sb.Append(obj.CustId);
            sb.Append("' AND Dept_Name='");
            sb.Append(obj.DeptName);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Uses the same customer-and-name key as the update, so every row with that pair is
        /// removed.
        /// </summary>
        private string GetDeleteSql(DepartObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("DELETE Brims.dbo.Department WHERE Cust_ID='");
            sb.Append(obj.CustId);
            sb.Append("' AND Dept_Name='");
            sb.Append(obj.DeptName);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

    }
}
