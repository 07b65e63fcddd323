/*
 * Handles device login and logout, peer listing, a registration flag, push flags and a one-shot
 * troubleshooting permission, all against ODBC tables. Login decrypts a comma-separated credential
 * string, checks it with DBUtil.CheckSum and looks up the asset row. It then issues a fresh token,
 * records it in the device history, replaces the asset's MngToken row and returns an encrypted
 * comma-joined status string. Logout, GetList and UpdateBpasReg first validate a token through
 * DBUtil.CheckToken and then act on the asset id it yields. Each database method opens its own
 * connection and builds SQL text by putting values, quoted and passed through EscapeSql, into the
 * string. Most of these methods catch exceptions and return a message string, where Constant.OK
 * means success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using Exchg.Utilties;
using Exchg.DB;
using Encryption.Keys;
using System.Data;

namespace ValteVan.texchg
{
    public class TDBAsset
    {
        /// <summary>
        /// Length argument handed to RandomNumber.GetLessTenNumsString each time CheckUser issues a
        /// login token.
        /// </summary>
        private int TOKEN_LEN = 6;
        private int PSEUDOCODE_LEN = 5;

        /// <summary>
        /// On success returns Constant.OK and sets data to the encrypted payload. On failure
        /// returns the CheckUser message prefixed with "Error: " and leaves data as the empty
        /// string. The payload holds the asset id, the token, five 0/1 flags (BPAS registration,
        /// new order, new message, submit-item update, member update) and the type, joined by
        /// commas. For example, asset 42 with token 123456, only the new-message flag set and type
        /// 2, gives "42,123456,0,0,1,0,0,2" before encryption.
        /// </summary>
        public string Login(string strLogIn, int int1, out string data)
        {
            data = "";
            string sRet;
            long ulAssetId;
            string token;
            bool BPAS_reg;
            bool hasNewOrder;
            bool hasNewMsg;
            bool SubmitItemUpdate;
            bool MemberUpdate;
            int type;

            // CheckUser assigns every out value before its first check, so the values are defined
            // even on an early return; they are only used when sRet is Constant.OK.
            sRet = CheckUser(strLogIn, int1, out ulAssetId, out token, out BPAS_reg, out hasNewOrder, out hasNewMsg, out SubmitItemUpdate, out MemberUpdate, out type);
            if (sRet != Constant.OK)
            {
                sRet = "Error: " + sRet;
                return sRet;
            }

            string asset_id = Convert.ToString(ulAssetId);
            // Constant.FIVE only sets the builder's starting capacity; the builder grows as the
            // fields are appended.
            StringBuilder sbData = new StringBuilder(Constant.FIVE);
            sbData.Append(asset_id);
            sbData.Append(Constant.COMMA);
            sbData.Append(token);

            sbData.Append(Constant.COMMA);
            // Each flag is written as the digit 1 or 0, not as the bool's "True"/"False" text, so
            // every flag takes one character in the payload.
            if (BPAS_reg)
                sbData.Append(1);
            else
                sbData.Append(0);

            sbData.Append(Constant.COMMA);
            if (hasNewOrder)
                sbData.Append(1);
            else
                sbData.Append(0);

            sbData.Append(Constant.COMMA);
            if (hasNewMsg)
                sbData.Append(1);
            else
                sbData.Append(0);

            sbData.Append(Constant.COMMA);
            if (SubmitItemUpdate)
                sbData.Append(1);
            else
                sbData.Append(0);

            sbData.Append(Constant.COMMA);
            if (MemberUpdate)
                sbData.Append(1);
            else
                sbData.Append(0);

            sbData.Append(Constant.COMMA);
            sbData.Append(type);

            string sData = sbData.ToString();

            Key tKey = new Key();
            // Encrypts with the same 512 argument that CheckUser passes to Decryption for the
            // incoming login string.
            data = tKey.Encryption(512, sData);

            return sRet;
        }

        /// <summary>
        /// Decrypts strLogIn and expects exactly four comma-separated fields: user, password,
        /// phone, and a fourth field that DBUtil.CheckSum checks against int1. Every format failure
        /// returns the same generic message, so the caller cannot tell which check failed.
        /// Constant.OK is returned only when the asset lookup and the customer lookup both find
        /// rows and no database call throws.
        /// </summary>
        private String CheckUser(string strLogIn, int int1, out long asset_id, out string token,
            out bool BPAS_reg, out bool hasNewOrder, out bool hasNewMsg, out bool SubmitItemUpdate, out bool MemberUpdate, out int type)
        {
            asset_id = 0;
            token = "";
            BPAS_reg = false;
            hasNewOrder = false;
            hasNewMsg = false;
            SubmitItemUpdate = false;
            MemberUpdate = false;
            // type starts at 2 and keeps that value when the row's Asset_Type column is NULL.
            type = 2;
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            Key tKey = new Key();
            string userdata = tKey.Decryption(512, strLogIn);
            // A decrypted string with no comma at all is rejected before splitting.
            if(userdata.IndexOf(Constant.COMMA) == -1)
            {
                return "The login data is not correct!";
            }

            string[] arraData = userdata.Split(Constant.COMMA_CHAR);
            // Exactly four fields are required; three fields fail here, and so do five, for
            // example when a password contains a comma.
            if (arraData.Length != Constant.FOUR)
            {
                return "The login data is not correct!";
            }

            if(!DBUtil.CheckSum(arraData[Constant.THREE], int1))
            {
                return "The login data is not correct!";
            }

            // The phone field is kept for the customer lookup that runs after the token writes.
            string tel = arraData[Constant.TWO];
            
            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                // User, password and phone must all match one Asset row; if any one of them
                // differs, the query returns no rows and the login is refused.
                string sql_select_asset_id = GetSelectAssetIdSql(arraData[Constant.ZERO], arraData[Constant.ONE], arraData[Constant.TWO]);
                cmd = new OdbcCommand(sql_select_asset_id, conn);
                int nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader = cmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    msg = "The login data is not correct!";
                    return msg;
                }
                else
                {
                    // If several rows match, each one overwrites the out values, so the last row
                    // read wins.
                    while (reader.Read())
                    {
                        int numCols = reader.FieldCount;
                        if (numCols == Constant.ZERO)
                        {
                            // The message set here is what the method returns at the end unless a
                            // later step throws.
                            msg = "The user is not existing.";
                            continue;
                        }

                        // Column 0 is Asset_ID and columns 2 to 7 follow the SELECT order in
                        // GetSelectAssetIdSql; Dept_ID at column 1 is not read. Reordering that
                        // SELECT list would shift every index here.
                        asset_id = reader.GetInt64(Constant.ZERO);
                        // A NULL flag column leaves the false default in place.
                        if(!reader.IsDBNull(2))
                            BPAS_reg = reader.GetBoolean(2);
                        if(!reader.IsDBNull(3))
                            hasNewOrder = reader.GetBoolean(3);
                        if(!reader.IsDBNull(4))
                            hasNewMsg = reader.GetBoolean(4);
                        if(!reader.IsDBNull(5))
                            SubmitItemUpdate = reader.GetBoolean(5);
                        if(!reader.IsDBNull(6))
                            MemberUpdate = reader.GetBoolean(6);
                        if(!reader.IsDBNull(7))
                        {
                            type = reader.GetInt32(7);
                        }
                    }
                }
                reader.Close();
                cmd.Dispose();

                RandomNumber tNum = new RandomNumber();
                // A new token is generated on every login that reaches this point, so each login
                // replaces the previous token.
                token = tNum.GetLessTenNumsString(TOKEN_LEN);

                // The DevHist row stores the asset id, the phone as Pin, the token, the current
                // UTC time and status 1.
                string sql_insert_dev_hist = GetInsertDevHistSql(asset_id, arraData[Constant.TWO], token);
                cmd = new OdbcCommand(sql_insert_dev_hist, conn);
                nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                // The asset's existing MngToken rows are deleted before the new token is inserted.
                // A token issued by an earlier login therefore no longer appears in MngToken.
                string delete_mng_token_sql = GetDeleteMngTokenSql(asset_id);
                cmd = new OdbcCommand(delete_mng_token_sql, conn);
                nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                string sql_insert_mng_token = GetInsertMngTokenSql(asset_id, token);
                cmd = new OdbcCommand(sql_insert_mng_token, conn);
                nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                // The customer lookup joins Asset, Department and Customer by phone. If no row
                // joins, the login is refused with the generic message, even though the DevHist
                // and MngToken writes above have already been made.
                string sql_cust_id_agent_bbid = GetCustIdAndBBId(tel);

                cmd = new OdbcCommand(sql_cust_id_agent_bbid, conn);
                nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader1 = cmd.ExecuteReader();
                if (!reader1.HasRows)
                {
                    reader1.Close();
                    msg = "The login data is not correct!";
                    return msg;
                }

                reader1.Read();
                string agent_bbid = "";

                long cust_id = reader1.GetInt64(Constant.ZERO);
                if(!reader1.IsDBNull(Constant.ONE))
                    agent_bbid = reader1.GetString(Constant.ONE).TrimEnd();
            }
            catch (Exception ex)
            {
                // Any exception from the connection, the commands or the reader becomes the
                // returned message as raw exception text.
                msg = ex.Message;
            }
            finally
            {
                // The early returns inside the try also pass through this finally block, so the
                // connection is closed on every path.
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        /// <summary>
        /// Doubles each single quote so that the value stays inside the quoted SQL literal it is
        /// appended to; for example, O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        /// <summary>
        /// The column order in this SELECT fixes the reader indexes that CheckUser uses.
        /// </summary>
        private string GetSelectAssetIdSql(string user, string pswd, string tel)
        {
            StringBuilder buffer = new StringBuilder(Constant.TEN);
            buffer.Append("select Asset_ID, Dept_ID, Asset_BPAS_Reg, Asset_Order_Update, Asset_Msg_Update, Asset_SubmitItem_Update, Asset_Member_Update, Asset_Type from Brims.dbo.Asset where Asset_User=");
            buffer.Append("'");
            buffer.Append(EscapeSql(user));
            buffer.Append("' and Asset_Pswd=");
            buffer.Append("'");
            buffer.Append(EscapeSql(pswd));
            buffer.Append("' and Asset_Phone=");
            buffer.Append("'");
            buffer.Append(EscapeSql(tel));
            buffer.Append("'");

            return buffer.ToString();
        }

        /// <summary>
        /// Every value, including the numeric asset id, is wrapped in single quotes. The login path
        /// always writes status 1.
        /// </summary>
        private string GetInsertDevHistSql(long asset_id, string pin, string token)
        {
            StringBuilder buffer = new StringBuilder(Constant.SIXTEEN);
            buffer.Append("insert into Brims.dbo.DevHist (Asset_ID, Pin, Token, LastUpdate, Status) values (");
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(asset_id);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(pin));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(token));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            // The timestamp is UTC in the 24-hour "yyyy-MM-dd HH:mm:ss" form, the same format used
            // by the logout and push updates.
            DateTime now = DateTime.Now.ToUniversalTime();
            buffer.Append(now.ToString("yyyy-MM-dd HH:mm:ss"));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(1);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(")");

            string sql_insert_dev_hist = buffer.ToString();
            return sql_insert_dev_hist;
        }

        /// <summary>
        /// The long overload serves CheckUser, whose asset id comes from the reader as a number and
        /// so cannot contain a quote.
        /// </summary>
        private string GetDeleteMngTokenSql(long asset_id)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append("delete from Brims.dbo.MngToken where Asset_ID=");
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(asset_id);
            buffer.Append(Constant.SINGLE_QUOTE);

            string sql_delete_mng_token = buffer.ToString();
            return sql_delete_mng_token;
        }

        /// <summary>
        /// The string overload serves LogoutRecord, whose asset id arrives as text from
        /// DBUtil.CheckToken, so it goes through EscapeSql.
        /// </summary>
        private string GetDeleteMngTokenSql(string asset_id)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append("delete from Brims.dbo.MngToken where Asset_ID=");
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(asset_id));
            buffer.Append(Constant.SINGLE_QUOTE);

            string sql_delete_mng_token = buffer.ToString();
            return sql_delete_mng_token;
        }

        /// <summary>
        /// Pairs the asset with its newly issued token; CheckUser runs this only after the delete
        /// above.
        /// </summary>
        private string GetInsertMngTokenSql(long asset_id, string token)
        {
            StringBuilder buffer = new StringBuilder(Constant.SIXTEEN);
            buffer.Append("insert into Brims.dbo.MngToken (Asset_ID, Token) values (");
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(asset_id);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(token));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(")");

            string sql_insert_mng_token = buffer.ToString();
            return sql_insert_mng_token;
        }
        
        /// <summary>
        /// First validates strLogOut with DBUtil.CheckToken, using len, to obtain the asset id and
        /// token. It then writes a history row and removes the token. A failure from either step is
        /// returned with an "Error: " prefix; otherwise the result is Constant.OK.
        /// </summary>
        public string Logout(string strLogOut, int len, string tel, int flg)
        {
            string assetId;
            string token;
            string sRet = DBUtil.CheckToken(strLogOut, len, out assetId, out token);
            if (sRet == Constant.OK)
            {
                sRet = LogoutRecord(assetId, token, tel, flg);
                if (sRet != Constant.OK)
                {
                    sRet = "Error: " + sRet;
                }
            }
            else
            {
                sRet = "Error: " + sRet;
            }

            return sRet;
        }

        /// <summary>
        /// The steps run in this order: insert the logout history row, delete the asset's tokens,
        /// then look up the customer by tel. If the lookup finds nothing, the message reports
        /// failure, but the rows already written stay written.
        /// </summary>
        private string LogoutRecord(string assetId, string token, string tel, int flg)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                // flg is stored as the DevHist Status, where the login path always writes 1.
                string sql_insert = GetLogoutInsertSql(assetId, token, tel, flg);
                cmd = new OdbcCommand(sql_insert, conn);
                int nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                string sql_delete = GetDeleteMngTokenSql(assetId);
                cmd = new OdbcCommand(sql_delete, conn);
                nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                string sql_cust_id_agent_bbid = GetCustIdAndBBId(tel);
                cmd = new OdbcCommand(sql_cust_id_agent_bbid, conn);
                nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader1 = cmd.ExecuteReader();
                if (!reader1.HasRows)
                {
                    reader1.Close();
                    msg = "The login data is not correct!";
                    return msg;
                }

                reader1.Read();
                string agent_bbid = "";

                long cust_id = reader1.GetInt64(Constant.ZERO);
                if (!reader1.IsDBNull(Constant.ONE))
                    agent_bbid = reader1.GetString(Constant.ONE).TrimEnd();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        /// <summary>
        /// Same column layout as GetInsertDevHistSql, but the caller supplies the phone and the
        /// status value.
        /// </summary>
        private string GetLogoutInsertSql(string assetId, string token, string tel, int flg)
        {
            StringBuilder buffer = new StringBuilder(Constant.SIXTEEN);
            buffer.Append("insert into Brims.dbo.DevHist (Asset_ID, Pin, Token, LastUpdate, Status) values (");
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(assetId));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(tel));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(EscapeSql(token));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            DateTime now = DateTime.Now.ToUniversalTime();
            buffer.Append(now.ToString("yyyy-MM-dd HH:mm:ss"));
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(Constant.COMMA);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(flg);
            buffer.Append(Constant.SINGLE_QUOTE);
            buffer.Append(")");

            return buffer.ToString();
        }

        /// <summary>
        /// On success, data holds the ZipUtil-compressed peer list, or stays empty when there are
        /// no peers. A token failure is returned without the "Error: " prefix that Login and Logout
        /// add; GetListFromDB adds its own prefix when it catches an exception.
        /// </summary>
        public string GetList(string str1, int int1, out string data)
        {
            data = "";
            string assetId = "";
            string token = "";
            string strPMList = "";

            string sRet = DBUtil.CheckToken(str1, int1, out assetId, out token);

            if (sRet != Constant.OK)
                return sRet;

            sRet = GetListFromDB(assetId, out strPMList);
            if (sRet != Constant.OK)
                return sRet;

            // Compresses only when the list is non-empty, so an empty result is passed on as the
            // empty string rather than as compressed output.
            if (strPMList.Length > Constant.ZERO)
            {
                data = ZipUtil.compress(strPMList);
            }

            return sRet;
        }

        /// <summary>
        /// Builds one "id,user" entry per row and joins the entries with Constant.SEMI. For
        /// example, rows (7, "ann") and (9, "bob") give "7,ann", then SEMI, then "9,bob". When
        /// there are no rows it returns Constant.OK with an empty string.
        /// </summary>
        public string GetListFromDB(string assetId, out string strPMList)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;
            strPMList = "";

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_select_assets = GetSelectListSql(assetId);
                cmd = new OdbcCommand(sql_select_assets, conn);
                int nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader = cmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    return msg;
                }

                List<string> list = new List<string>();
                while (reader.Read())
                {
                    int numCols = reader.FieldCount;
                    if (numCols > Constant.ZERO)
                    {
                        long pin = reader.GetInt64(Constant.ZERO);
                        string user = reader.GetString(Constant.ONE);
                        StringBuilder sbrow = new StringBuilder(Constant.THREE);
                        sbrow.Append(pin);
                        sbrow.Append(Constant.COMMA);
                        sbrow.Append(user);
                        list.Add(sbrow.ToString());
                    }
                }
                reader.Close();
                cmd.Dispose();

                int counter = list.Count;

                if (counter > Constant.ZERO)
                {
                    // The first entry seeds the builder and a separator is added only before each
                    // later entry, so the text has no leading or trailing separator.
                    StringBuilder sb = new StringBuilder(list[Constant.ZERO]);
                    for (int index = Constant.ONE; index < counter; index++)
                    {
                        sb.Append(Constant.SEMI);
                        sb.Append(list[index]);
                    }

                    strPMList = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                msg = "Error: " + ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        /// <summary>
        /// Selects the other assets in the caller's department whose Asset_Pc_User is 'true'. The
        /// subquery finds that department from assetId, and the &lt;&gt; condition leaves out the
        /// caller itself.
        /// </summary>
        private string GetSelectListSql(string assetId)
        {
            StringBuilder buffer = new StringBuilder(Constant.FIVE);
            buffer.Append("select Asset_ID, Asset_User from Brims.dbo.Asset where Dept_ID = (select Dept_ID from Brims.dbo.Asset where Asset_ID ='");
            buffer.Append(EscapeSql(assetId));
            buffer.Append("') and Asset_ID <>'");
            buffer.Append(EscapeSql(assetId));
            buffer.Append("' and Asset_Pc_User = 'true'");

            return buffer.ToString();
        }

        #region "BPAS Registration"
        /// <summary>
        /// Checks the token first and returns its failure with an "Error: " prefix; otherwise it
        /// returns UpdateBpasRegDB's result unchanged.
        /// </summary>
        public string UpdateBpasReg(string str1, int int1, string strReg)
        {
            string assetId = "";
            string token = "";

            string sRet = DBUtil.CheckToken(str1, int1, out assetId, out token);

            if (sRet != Constant.OK)
            {
                sRet = "Error: " + sRet;
                return sRet;
            }

            sRet = UpdateBpasRegDB(assetId, strReg);
            
            return sRet;
        }

        /// <summary>
        /// nrow is not checked, so an asset id that matches no row still returns Constant.OK.
        /// </summary>
        private string UpdateBpasRegDB(string assetId, string strReg)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_update = GetUpdateBpasRegSql(assetId, strReg);
                cmd = new OdbcCommand(sql_update, conn);
                int nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

            }
            catch (Exception ex)
            {
                msg = "Error: " + ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        private string GetUpdateBpasRegSql(string assetId, string strReg)
        {
            StringBuilder buffer = new StringBuilder(Constant.FIVE);
            buffer.Append("update Brims.dbo.Asset set Asset_BPAS_Reg='");
            // Only the exact string "0" clears the flag; any other value, including an empty
            // string, sets it to True.
            if (strReg == "0")
            {
                buffer.Append("False");
            }
            else
            {
                buffer.Append("True");
            }
            buffer.Append("' where Asset_ID='");
            buffer.Append(EscapeSql(assetId));
            buffer.Append("'");

            return buffer.ToString();
        }
        #endregion

        #region "PUSH"
        /// <summary>
        /// Runs two updates on one connection: it marks this asset's push records with cause 3 as
        /// status '2', then clears Asset_Member_Update. If the first update throws, the second is
        /// skipped and the raw exception text is returned without a prefix.
        /// </summary>
        public string UpdatePushRecord(string assetId)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_update_record = GetUpdatePushRecordSql(assetId);
                cmd = new OdbcCommand(sql_update_record, conn);
                int nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();

                sql_update_record = GetUpdateAssetSql(assetId);
                cmd = new OdbcCommand(sql_update_record, conn);
                nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        private string GetUpdatePushRecordSql(string assetId)
        {
            StringBuilder buffer = new StringBuilder(Constant.FIVE);
            buffer.Append("update Brims.dbo.PushRecord set Push_Status='2', Push_Update_Date='");
            DateTime now = DateTime.Now.ToUniversalTime();
            buffer.Append(now.ToString("yyyy-MM-dd HH:mm:ss"));
            buffer.Append("' where Asset_ID='");
            buffer.Append(EscapeSql(assetId));
            // Only rows with Push_Cause 3 that are not already at status '2' are touched, so
            // repeating the call leaves the dates of rows marked earlier unchanged.
            buffer.Append("' and Push_Cause=3 and Push_Status<>'2'");

            return buffer.ToString();
        }

        private string GetUpdateAssetSql(string assetId)
        {
            StringBuilder buffer = new StringBuilder(Constant.THREE);
            buffer.Append("update Brims.dbo.Asset set Asset_Member_Update='false' where Asset_ID='");            
            buffer.Append(EscapeSql(assetId));
            buffer.Append("'");

            return buffer.ToString();
        }

        /// <summary>
        /// list stays null when no asset row matches. Otherwise it gets four bools per row, in this
        /// order: order, message, submit-item, member. Unlike CheckUser, this method reads the
        /// columns without DBNull checks.
        /// </summary>
        public string GetPushFlgDB(string assetId, out List<bool> list)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;
            list = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_select = GetPushFlgSql(assetId);
                cmd = new OdbcCommand(sql_select, conn);
                int nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader = cmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    return msg;
                }

                list = new List<bool>();

                while (reader.Read())
                {
                    int numCols = reader.FieldCount;
                    if (numCols > Constant.ZERO)
                    {
                        bool flg_order = reader.GetBoolean(0);
                        bool flg_msg = reader.GetBoolean(1);
                        bool flg_submit = reader.GetBoolean(2);
                        bool flg_member = reader.GetBoolean(3);
                        list.Add(flg_order);
                        list.Add(flg_msg);
                        list.Add(flg_submit);
                        list.Add(flg_member);
                    }
                }
                reader.Close();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                msg = "Error: " + ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        private string GetPushFlgSql(string assetId)
        {
            StringBuilder buffer = new StringBuilder(Constant.THREE);
            // The column order here must match the four GetBoolean indexes in GetPushFlgDB.
            buffer.Append("select Asset_Order_Update, Asset_Msg_Update, Asset_SubmitItem_Update, Asset_Member_Update from Brims.dbo.Asset where Asset_ID ='");
            buffer.Append(EscapeSql(assetId));
            buffer.Append("'");

            return buffer.ToString();
        }
        #endregion

        #region "Trouble Shooting"
        /// <summary>
        /// Uses the same decrypt, four-field and checksum checks as CheckUser, but the third field
        /// is matched against Asset_Pin instead of Asset_Phone. When authority is granted, the
        /// TroubleShot flag is cleared at once, so a second call with the same credentials is
        /// refused until something sets the flag again.
        /// </summary>
        public string CheckAuthority(string strCheckIn, int int1)
        {
            Key tKey = new Key();
            string inputdata = tKey.Decryption(512, strCheckIn);
            if (inputdata.IndexOf(Constant.COMMA) == -1)
            {
                return "You don't have the authority to open this function!";
            }

            string[] straInput = inputdata.Split(Constant.COMMA_CHAR);
            if (straInput.Length != Constant.FOUR)
            {
                return "You don't have the authority to open this function!";
            }

            if (!DBUtil.CheckSum(straInput[Constant.THREE], int1))
            {
                return "You don't have the authority to open this function!";
            }

            string sRet = CheckDbAuthority(straInput);
            if (sRet == Constant.OK)
            {
                // The result of clearing the flag goes to the static Constant.msg and is not
                // returned, so sRet stays Constant.OK even if the update fails.
                this.UpdateTroubleShotFlag(straInput);
            }

            return sRet;
        }

        /// <summary>
        /// Grants access only if every matching row has a non-NULL, true Asset_TroubleShot. The
        /// first false or NULL row returns the refusal, and so does finding no rows. If an
        /// exception is caught, its text is returned; that text differs from Constant.OK, so
        /// CheckAuthority does not clear the flag.
        /// </summary>
        private string CheckDbAuthority(string[] straIn)
        {
            string msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_select = GetAuthoritySql(straIn[Constant.ZERO], straIn[Constant.ONE], straIn[Constant.TWO]);
                cmd = new OdbcCommand(sql_select, conn);
                int nrow = cmd.ExecuteNonQuery();
                OdbcDataReader reader = cmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    msg = "You don't have the authority to open this function!";
                    return msg;
                }

                while (reader.Read())
                {
                    int numCols = reader.FieldCount;
                    if (numCols == Constant.ZERO)
                    {
                        msg = "You don't have the authority to open this function!";
                        return msg;
                    }

                    bool TroubleShot = false;
                    if (!reader.IsDBNull(Constant.ZERO))
                        TroubleShot = reader.GetBoolean(Constant.ZERO);

                    if (!TroubleShot)
                    {
                        msg = "You don't have the authority to open this function!";
                        return msg;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }

            return msg;
        }

        private string GetAuthoritySql(string user, string pswd, string pin)
        {
            StringBuilder buffer = new StringBuilder(Constant.SEVEN);
            buffer.Append("select Asset_TroubleShot from Brims.dbo.Asset where Asset_User='");
            buffer.Append(EscapeSql(user));
            buffer.Append("' and Asset_Pswd='");
            buffer.Append(EscapeSql(pswd));
            buffer.Append("' and Asset_Pin='");
            buffer.Append(EscapeSql(pin));
            buffer.Append("'");

            return buffer.ToString();
        }

        /// <summary>
        /// Reports its outcome through the static Constant.msg instead of a return value; every
        /// caller shares that field.
        /// </summary>
        private void UpdateTroubleShotFlag(string[] straIn)
        {
            Constant.msg = Constant.OK;
            OdbcConnection conn = null;
            OdbcCommand cmd = null;

            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                string sql_update = UpdateTroubleShotFlagSql(straIn[Constant.ZERO], straIn[Constant.ONE], straIn[Constant.TWO]);
                cmd = new OdbcCommand(sql_update, conn);
                int nrow = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Constant.msg = ex.Message;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (cmd != null)
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Uses the same user, password and pin filter as GetAuthoritySql, so it clears the flag on
        /// the same rows that the check read.
        /// </summary>
        private string UpdateTroubleShotFlagSql(string user, string pswd, string pin)
        {
            StringBuilder buffer = new StringBuilder(Constant.SEVEN);
            buffer.Append("update Brims.dbo.Asset set Asset_TroubleShot='False' where Asset_User='");
            buffer.Append(EscapeSql(user));
            buffer.Append("' and Asset_Pswd='");
            buffer.Append(EscapeSql(pswd));
            buffer.Append("' and Asset_Pin='");
            buffer.Append(EscapeSql(pin));
            buffer.Append("'");

            return buffer.ToString();
        }
        #endregion

        /// <summary>
        /// Column 0 is Cust_ID and column 1 is Asset_BBID; CheckUser and LogoutRecord read them in
        /// that order.
        /// </summary>
        private string GetCustIdAndBBId(string tel)
        {
            StringBuilder buffer = new StringBuilder(Constant.FOUR);
            buffer.Append("select C.Cust_ID, A.Asset_BBID from Brims.dbo.Asset as A, Brims.dbo.Department as B, Brims.dbo.Customer as C ");
            buffer .Append("where A.Dept_ID = B.Dept_ID and B.Cust_ID = C.Cust_ID and A.Asset_Phone='");
            buffer.Append(EscapeSql(tel));
            buffer.Append("'");

            return buffer.ToString();
        }
    }
}
