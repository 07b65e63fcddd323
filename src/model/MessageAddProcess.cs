/*
 * Adds and lists messages between assets for the customer that a session token resolves to.
 * NewMessage inserts one message after checking that its sender and receiver assets belong to that
 * customer. NewMessages checks the department and the sender, then inserts one copy for each asset
 * of the department with Asset_Pc_User 0 and Asset_Active 1. GetList returns a department's
 * messages within a time range as JSON strings. Each public method checks its input first, then
 * calls TokenProcess.CheckToken and continues only on status "OK". Inserts are built as SQL text
 * with quotes doubled by SqlText, while the department and sender checks use ODBC parameters.
 */
using FrimsLib.safe;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;

namespace FrimsLib.model
{
    public class MessageAddProcess
    {
        /// <summary>
        /// ODBC placeholders are positional, so GetCustomerCount must bind the department id first
        /// and the customer id second.
        /// </summary>
        private const string DeptSql = "SELECT Dept_ID FROM Brims.dbo.Department WHERE Dept_ID=? AND Cust_ID=?";

        /// <summary>
        /// The JSON is parsed before the token is checked, so bad message data is reported even
        /// when the token is also bad. On success the status stays as CheckToken set it.
        /// </summary>
        public Result NewMessage(string token, string message)
        {
            long mMsg_Id = 0;
            Result mRet = new Result();
            //Trans JSON data to class data
            MessageObject mMsgData = null;
            try
            {
                mMsgData = Json.Deserialize<MessageObject>(message);
            }
            catch (Exception)
            {
                mRet.status = "Error";
                mRet.data.Add("Invalid Message Data");
                return mRet;
            }

            string mCustID;
            TokenProcess mtp = new TokenProcess();
            mRet = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (mRet.status != "OK") return mRet;

            List<string> mErrs = new List<string>();
            // AddMessage reports problems through mErrs and leaves the id at 0 when nothing was
            // inserted.
            AddMessage(mCustID, mMsgData, mErrs, out mMsg_Id);

            if (mErrs.Count > 0)
            {
                mRet.status = "Error";
                foreach (string err in mErrs) mRet.data.Add(err);
            }
            // The id is appended even after errors, so the last data entry is always the new id or
            // "0".
            mRet.data.Add(mMsg_Id.ToString());
            return mRet;
        }

        /// <summary>
        /// Any exception from validation or insertion becomes one error entry, and id stays 0.
        /// </summary>
        private void AddMessage(string custId, MessageObject obj, List<string> errs, out long id)
        {
            id = 0;
            try
            {
                if (ValidUnitId(custId, obj, errs))
                {
                    string mSql = GetInsertSql(obj);
                    DbProcess mdb = new DbProcess();
                    string mError = mdb.SetData(Utilities.FrimsConnectStr, mSql, out id);
                    // A zero id also counts as failure, since the insert returns the new Msg_ID
                    // through OUTPUT INSERTED.
                    if (mError != null || id == 0)
                    {
                        errs.Add("Database operation error for adding messagefor message (Message: " + obj.Msg_Short + ")");
                    }
                }
            }
            catch
            {
                errs.Add("Invalid Appointment Datafor message (Message: " + obj.Msg_Short + ")");
            }
        }

        /// <summary>
        /// Counts Asset rows whose id is the sender or the receiver and whose department belongs to
        /// the customer. Both ids must be found, assuming each Asset_ID occurs once.
        /// </summary>
        private bool ValidUnitId(string custId, MessageObject obj, List<string> errs)
        {
            bool mret = false;
            string mSql = "SELECT Asset_ID FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON "
                + "A.Dept_ID=B.Dept_ID WHERE (Asset_ID='" + SqlText(obj.Msg_From) + "' OR Asset_ID='" + SqlText(obj.Msg_To) + "') AND Cust_ID='" + SqlText(custId) + "'";
            DbProcess mdb = new DbProcess();
            int count = 0;
            string mError = mdb.GetCount(Utilities.FrimsConnectStr, mSql, out count);
            if (mError != null)
            {
                errs.Add("There is error during check the device info (From: " + obj.Msg_From + "; To: " + obj.Msg_To + ")");
            }
            else
            {
                // One distinct id must match one row; two distinct ids must match two rows.
                // Example: sender 12 and receiver 15, with only 12 owned by the customer, give a
                // count of 1, so the message is refused.
                if (count == (obj.Msg_From == obj.Msg_To ? 1 : 2))
                    mret = true;
                else
                    errs.Add("The device info is not existing (From: " + obj.Msg_From + "; To: " + obj.Msg_To + ")");
            }
            return mret;
        }

        /// <summary>
        /// Also changes obj: both time fields are set to the current server time, overwriting what
        /// the caller sent. The time text is not escaped because its fixed format contains no
        /// quote.
        /// </summary>
        private string GetInsertSql(MessageObject obj)
        {
            obj.Msg_TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            obj.Msg_SendTime = obj.Msg_TimeStamp;
            StringBuilder str = new StringBuilder();
            str.Append("INSERT INTO Brims.dbo.Messages");
            str.Append("(Msg_From");
            str.Append(",Msg_To");
            str.Append(",OD_ID");
            str.Append(",Msg_Short");
            str.Append(",Msg_Info");
            str.Append(",Msg_Status");
            str.Append(",Msg_TimeStamp");
            str.Append(",Msg_SendTime");
            str.Append(",orig_msg_id");
            str.Append(",Msg_Urgent");
            str.Append(")");
            // OUTPUT INSERTED.Msg_ID sits between the column list and VALUES and returns the new
            // key as a row, which SetData hands back as the id.
            str.Append(" OUTPUT INSERTED.Msg_ID ");
            str.Append("VALUES(");
            // Every value, numeric or not, is written as a quoted literal, and a null field
            // becomes an empty literal.
            str.Append("'");
            str.Append(SqlText(obj.Msg_From));
            str.Append("','");
            str.Append(SqlText(obj.Msg_To));
            str.Append("','");
            str.Append(SqlText(obj.OD_ID));
            str.Append("','");
            str.Append(SqlText(obj.Msg_Short));
            str.Append("','");
            str.Append(SqlText(obj.Msg_Info));
            str.Append("','");
            str.Append(SqlText(obj.Msg_Status));
            str.Append("','");
            str.Append(obj.Msg_TimeStamp);
            str.Append("','");
            str.Append(obj.Msg_SendTime);
            str.Append("','");
            str.Append(SqlText(obj.orig_msg_id));
            str.Append("','");
            str.Append(SqlText(obj.Msg_Urgent));
            str.Append("')");

            return str.ToString();
        }

        /// <summary>
        /// Data lists any errors, then each inserted id, or "0" if none was inserted. Partial
        /// success is possible: the status is Error, yet the ids of the inserts that worked still
        /// follow.
        /// </summary>
        public Result NewMessages(string token, string deptId, string message)
        {
            Result mRet = new Result();
            //Trans JSON data to class data
            MessageObject mMsgData = null;
            try
            {
                mMsgData = Json.Deserialize<MessageObject>(message);
            }
            catch (Exception)
            {
                mRet.status = "Error";
                mRet.data.Add("Invalid Message Data");
                return mRet;
            }

            string mCustID;
            TokenProcess mtp = new TokenProcess();
            mRet = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (mRet.status != "OK") return mRet;

            List<string> mErrs = new List<string>();
            List<long> mMsg_Ids = new List<long>();
            AddMessages(mCustID, deptId, mMsgData, mErrs, mMsg_Ids);

            if (mErrs.Count > 0)
            {
                mRet.status = "Error";
                foreach (string err in mErrs) mRet.data.Add(err);
            }
            foreach (long mMsg_Id in mMsg_Ids) mRet.data.Add(mMsg_Id.ToString());
            if (mMsg_Ids.Count == 0) mRet.data.Add("0");
            return mRet;
        }

        /// <summary>
        /// Stops before any insert if the department or sender check fails. A failed insert for one
        /// recipient does not stop the others.
        /// </summary>
        private void AddMessages(string custId, string deptId, MessageObject obj, List<string> errs, List<long> ids)
        {
            try
            {
                if (!ValidDeptId(custId, deptId, obj, errs)) return;
                //Get assetid by deptid
                List<string> mmsgToList = new List<string>();
                // An empty recipient list comes back as an error string, so it is reported through
                // the error branch below.
                string mError = GetAssetIdList(deptId, obj, mmsgToList);
                if (mError == null)
                {
                    for (int i = 0; i < mmsgToList.Count; i++)
                    {
                        // obj is reused for every recipient: Msg_To is overwritten and
                        // GetInsertSql restamps the times, so copies can differ by a second. After
                        // the loop, obj holds the last recipient. The sender is not removed from
                        // the list, so it also gets a copy if it is listed.
                        obj.Msg_To = mmsgToList[i];
                        string mSql = GetInsertSql(obj);
                        DbProcess mdb = new DbProcess();
                        long id = 0;
                        mError = mdb.SetData(Utilities.FrimsConnectStr, mSql, out id);
                        if (mError != null || id == 0)
                        {
                            errs.Add("Database operation error for adding messagefor message (Message: " + obj.Msg_Short + ") and to "+ obj.Msg_To + ".");
                        }
                        else
                        {
                            ids.Add(id);
                        }
                    }
                }
                else            
                { 
                    errs.Add("Database operation error for adding messagefor message (Message: " + obj.Msg_Short + ") and from " + obj.Msg_From + ".");
                }
            }
            catch
            {
                errs.Add("Invalid Appointment Datafor message (Message: " + obj.Msg_Short + ") and from " + obj.Msg_From + ".");
            }
        }

        /// <summary>
        /// Returns null on success with the ids appended to msgToList. Otherwise it returns the
        /// GetData error unchanged, or its own message when no asset qualifies. The department's
        /// owner is checked earlier by ValidDeptId, not here.
        /// </summary>
        private string GetAssetIdList(string deptId, MessageObject obj, List<string> msgToList)
        {
            string mError = null;
            string mSql = "SELECT Asset_ID FROM Brims.dbo.Asset WHERE Asset_Pc_User=0 AND Asset_Active=1 "
                + "AND Dept_ID='" + SqlText(deptId) + "'";
            DbProcess mdb = new DbProcess();
            DataTable mdt = null;
            mError = mdb.GetData(Utilities.FrimsConnectStr, mSql, out mdt);
            if (mError == null)
            {
                if (mdt == null || mdt.Rows.Count == 0)
                {
                    mError = "There is error to get Asset ID list (From: " + obj.Msg_From + ")";
                }
                else
                {
                    foreach (DataRow dr in mdt.Rows)
                    {
                        string mAsset_id = dr["Asset_ID"].ToString();
                        msgToList.Add(mAsset_id);
                    }
                }
            }
            return mError;
        }

        /// <summary>
        /// Returns true only when both queries ran and each found a row. That means the department
        /// belongs to the customer, and the sender is an asset in any of that customer's
        /// departments, not necessarily this one.
        /// </summary>
        private bool ValidDeptId(string custId, string deptId, MessageObject obj, List<string> errs)
        {
            // mFromCount needs a starting value because the second query runs only when the first
            // one succeeded.
            int mDeptCount, mFromCount = 0;
            string mError = GetCustomerCount(DeptSql, deptId, custId, out mDeptCount);
            if (mError == null)
                mError = GetCustomerCount("SELECT Asset_ID FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID WHERE Asset_ID=? AND Cust_ID=?", obj.Msg_From, custId, out mFromCount);
            if (mError != null)
                errs.Add("There is error during check the device info (From: " + obj.Msg_From + "; Dept: " + deptId + ")");
            else if (mDeptCount == 0 || mFromCount == 0)
                errs.Add("The device info is not existing (From: " + obj.Msg_From + "; Dept: " + deptId + ")");
            return mError == null && mDeptCount > 0 && mFromCount > 0;
        }

        /// <summary>
        /// Runs a query with two ? placeholders and counts the rows it returns, rather than reading
        /// a COUNT. ODBC ignores the parameter names; only their order matters. Any exception gives
        /// a fixed message with a count of 0.
        /// </summary>
        private string GetCustomerCount(string sql, string id, string custId, out int count)
        {
            count = 0;
            try
            {
                using (OdbcConnection conn = new OdbcConnection(Utilities.FrimsConnectStr))
                using (OdbcCommand command = new OdbcCommand(sql, conn))
                {
                    // A null id or customer id is sent as an empty string.
                    command.Parameters.AddWithValue("@Id", id ?? "");
                    command.Parameters.AddWithValue("@Cust_ID", custId ?? "");
                    conn.Open();
                    DataTable dt = new DataTable();
                    using (OdbcDataReader dr = command.ExecuteReader()) dt.Load(dr);
                    count = dt.Rows.Count;
                }
            }
            catch (Exception)
            {
                return "Database operation error";
            }
            return null;
        }

        /// <summary>
        /// Dates are checked before the token. A department not owned by the customer returns
        /// EMPTY, the same result as a range with no messages.
        /// </summary>
        public Result GetList(string token, string deptId, string start, string end)
        {
            Result ret = new Result();

            DateTime mst;
            bool areValid = DateTime.TryParse(start, out mst);
            if (areValid == false)
            {
                ret.status = "Error";
                ret.data.Add("The Start is not correct date format data.");
                return ret;
            }
            DateTime med;
            areValid = DateTime.TryParse(end, out med);
            if (areValid == false)
            {
                ret.status = "Error";
                ret.data.Add("The End is not correct date format data.");
                return ret;
            }
            // Only the reformatted text reaches the SQL. A bare day parses to midnight, so an end
            // given as a day excludes the rest of that day.
            string mstime = mst.ToString("yyyy-MM-dd HH:mm:ss");
            string metime = med.ToString("yyyy-MM-dd HH:mm:ss");

            string mCustID;
            TokenProcess mtp = new TokenProcess();
            ret = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (ret.status != "OK") return ret;

            int mDeptCount;
            if (GetCustomerCount(DeptSql, deptId, mCustID, out mDeptCount) != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting message");
                return ret;
            }
            if (mDeptCount == 0)
            {
                ret.status = "EMPTY";
                ret.data.Add("No data matching the selected condition");
                return ret;
            }

            string mSql = GetMessageSql(deptId, mstime, metime);
            ret = GetMessage(mSql);

            //empty's or error's message is already set in Ret parameter
            return ret;
        }

        /// <summary>
        /// Any query may be passed in, but each row must carry every column GetObject reads, or the
        /// DataRow indexer throws. Rows are returned as JSON strings in query order.
        /// </summary>
        public Result GetMessage(string sql)
        {
            Result ret = new Result();
            string mError = null;
            DataTable mDataTable = null;

            DbProcess mdb = new DbProcess();
            mError = mdb.GetData(Utilities.FrimsConnectStr, sql, out mDataTable);
            if (mError != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting message");
                return ret;
            }

            if (mDataTable != null && mDataTable.Rows.Count > 0)
            {
                foreach (DataRow dr in mDataTable.Rows)
                {
                    MessageObject mo = GetObject(dr);
                    string mdata = Json.Serialize(mo);
                    ret.data.Add(mdata);
                }
            }
            else
            {
                ret.status = "EMPTY";
                ret.data.Add("No data matching the selected condition");
            }
            return ret;
        }

        private string GetMessageSql(string deptId, string start, string end)
        {
            StringBuilder str = new StringBuilder(6);
            str.Append("SELECT Msg_From,Msg_To,OD_ID,Msg_Short,Msg_Info,Msg_Status,Msg_TimeStamp,Msg_SendTime,Read_time,orig_msg_id,Msg_Urgent ");
            str.Append("FROM Brims.dbo.Messages AS A ");
            // A message belongs to the department when either its sender or its receiver is one of
            // the department's assets. Both time bounds are inclusive, and the newest Msg_ID comes
            // first.
            str.Append("WHERE EXISTS (SELECT Asset_ID FROM Brims.dbo.Asset AS B WHERE (B.Asset_ID=A.Msg_From OR B.Asset_ID=A.Msg_To) ");
            str.Append("AND B.Dept_ID='");
            str.Append(SqlText(deptId));
            str.Append("') AND A.Msg_TimeStamp>='");
            str.Append(start);
            str.Append("' AND A.Msg_TimeStamp<='");
            str.Append(end);
            str.Append("' ORDER BY Msg_ID DESC");

            string ret = str.ToString();
            return ret;
        }

        /// <summary>
        /// Null columns come out as empty strings, since DBNull.ToString returns an empty string.
        /// Only Msg_Short and Msg_Info lose trailing spaces.
        /// </summary>
        private MessageObject GetObject(DataRow dr)
        {
            MessageObject mo = new MessageObject();
            mo.Msg_From = dr["Msg_From"].ToString();
            mo.Msg_To = dr["Msg_To"].ToString();
            mo.OD_ID = dr["OD_ID"].ToString();
            mo.Msg_Short = dr["Msg_Short"].ToString().TrimEnd();
            mo.Msg_Info = dr["Msg_Info"].ToString().TrimEnd();
            mo.Msg_Status = dr["Msg_Status"].ToString();
            mo.Msg_TimeStamp = dr["Msg_TimeStamp"].ToString();
            mo.Msg_SendTime = dr["Msg_SendTime"].ToString();
            mo.Read_time = dr["Read_time"].ToString();
            mo.orig_msg_id = dr["orig_msg_id"].ToString();
            mo.Msg_Urgent  = dr["Msg_Urgent"].ToString();
            return mo;
        }

        /// <summary>
        /// Doubles single quotes so values stay inside their SQL literals; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
