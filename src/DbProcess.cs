/*
 * Runs raw SQL text over ODBC and reports each outcome as a string: null means success, and
 * anything else is a short error message. Query results come back through out parameters.
 * Overloads that take a connection string open and dispose their own connection on each call.
 * Overloads that take an OdbcConnection run on a connection the caller opened with OpenConnection
 * and later passes to CloseConnection. InsertList runs several statements on one shared
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace FrimsLib
{
    internal class DbProcess
    {
        /// <summary>
        /// Read from configuration when the class is first used; null if the entry is absent.
        /// </summary>
        public static readonly string DB_FRIMS = Constant.Conn("db_frims");

        /// <summary>
        /// cnt is the number of rows the query returns, counted after they are all loaded into a
        /// DataTable. A SELECT COUNT(*) query therefore gives 1, not the counted value. On error
        /// cnt stays 0.
        /// </summary>
        public string GetCount(string connString, string sql, out int cnt)
        {
            cnt = 0;

            DataTable dt;
            string errRet = GetData(connString, sql, out dt);
            if (errRet == null)
            {
                if (null != dt && null != dt.Rows)
                    cnt = dt.Rows.Count;
            }
            return errRet;
        }

        /// <summary>
        /// The SQL runs exactly as given, with no parameters. If ExecuteReader throws, dt stays
        /// null; if Load throws, dt is the table created just before it.
        /// </summary>
        public string GetData(string connString, string sql, out DataTable dt)
        {
            string errRet = null;
            dt = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    errRet = e.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                OdbcDataReader dr = null;

                try
                {
                    command = new OdbcCommand(sql, conn);
                    dr = command.ExecuteReader();
                    dt = new DataTable();
                    dt.Load(dr);
                }
                catch (Exception ex)
                {
                    errRet = "Get Data Operation Error.";
                }
                finally
                {
                    // The reader is closed before the command is disposed, and both happen before
                    // the using block closes the connection.
                    if (dr != null)
                        dr.Close();
                    if (command != null)
                        command.Dispose();
                }
            }
            return errRet;
        }

        public string SetData(string connString, string sql)
        {
            string errRet = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    errRet = e.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;

                try
                {
                    command = new OdbcCommand(sql, conn);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errRet = "Database Set Data Operation Error.";
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errRet;
        }

        /// <summary>
        /// id is the first column of the first row the SQL returns. GetLong turns a missing row
        /// (null) or a non-numeric value into 0.
        /// </summary>
        public string SetData(string connString, string sql, out long id)
        {
            string errRet = null;
            id = 0;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    errRet = e.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;

                try
                {
                    command = new OdbcCommand(sql, conn);
                    object obj = command.ExecuteScalar();
                    id = DataConvert.GetLong(obj);
                }
                catch (Exception ex)
                {
                    errRet = "Database Set Data Operation Error.";
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errRet;
        }

        /// <summary>
        /// Every statement is attempted even after one fails, and errRet keeps only the first
        /// error. If the second and third of three statements fail, the result is the second's
        /// "Insert Data Error.". No transaction is used, so earlier successful statements stay
        /// applied.
        /// </summary>
        public string InsertList(string connString, List<string> list)
        {
            string errRet = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    errRet = e.Message;
                    return "Database Connection Error.";
                }

                foreach (string sql in list)
                {
                    string err = InsertData(conn, sql);
                    if (errRet == null)
                        errRet = err;
                }
            }
            return errRet;
        }

        /// <summary>
        /// Reads the same way as the connection-string GetData, but with a different error text,
        /// and it leaves the connection open for the caller.
        /// </summary>
        public string GetData(OdbcConnection conn, string sql, out DataTable dt)
        {
            string errRet = null;
            dt = null;

            OdbcCommand command = null;
            OdbcDataReader dr = null;

            try
            {
                command = new OdbcCommand(sql, conn);
                dr = command.ExecuteReader();
                dt = new DataTable();
                dt.Load(dr);
            }
            catch (Exception ex)
            {
                errRet = "Error for AS400 Database Get Data Operation.";
            }
            finally
            {
                if (dr != null)
                    dr.Close();
                if (command != null)
                    command.Dispose();
            }

            return errRet;
        }

        /// <summary>
        /// Does the same as SetData(OdbcConnection, string) apart from its error message.
        /// </summary>
        public string InsertData(OdbcConnection conn, string sql)
        {
            string errRet = null;
            OdbcCommand command = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                errRet = "Insert Data Error.";
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return errRet;
        }

        /// <summary>
        /// A missing column, DBNull (whose text is empty) or text that is not a whole number all
        /// give 0. Trailing spaces are trimmed before parsing.
        /// </summary>
        public long GetLongFromDataRow(DataRow dr, string name)
        {
            long lng = 0;
            string str = dr.Table.Columns.Contains(name) ? dr[name].ToString().TrimEnd() : "";
            if (str.Length > 0)
            {
                try
                {
                    lng = Int64.Parse(str);
                }
                catch
                {
                }
            }
            return lng;
        }

        public string SetData(OdbcConnection conn, string sql)
        {
            string errRet = null;
            OdbcCommand command = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                errRet = "Database Set Data Operation Error.";
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return errRet;
        }

        public string SetData(OdbcConnection conn, string sql, out long id)
        {
            string errRet = null;
            id = 0;
            OdbcCommand command = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                object obj = command.ExecuteScalar();
                id = DataConvert.GetLong(obj);
            }
            catch (Exception ex)
            {
                errRet = "Database Set Data Operation Error.";
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return errRet;
        }

        /// <summary>
        /// conn is assigned even when Open fails, so the caller owns the object either way; it is
        /// not disposed here.
        /// </summary>
        public string OpenConnection(string connString, out OdbcConnection conn)
        {
            string errRet = null;
            conn = new OdbcConnection(connString);
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errRet = e.Message;
                return "Database Connection Open Error.";
            }
            return errRet;
        }

        /// <summary>
        /// A null conn throws inside the try and is reported as the close error message.
        /// </summary>
        public string CloseConnection(OdbcConnection conn)
        {
            string errRet = null;
            try
            {
                conn.Close();
            }
            catch (Exception e)
            {
                errRet = e.Message;
                return "Database Connection Cloase Error.";
            }
            return errRet;
        }

        /// <summary>
        /// Counts rows the same way as the connection-string GetCount, but on the caller's open
        /// connection.
        /// </summary>
        public string GetCount(OdbcConnection conn, string sql, out int cnt)
        {
            cnt = 0;

            DataTable dt;
            string errRet = GetData(conn, sql, out dt);
            if (errRet == null)
            {
                if (null != dt && null != dt.Rows)
                    cnt = dt.Rows.Count;
            }
            return errRet;
        }
    }
}
