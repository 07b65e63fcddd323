/*
 * Validates client tokens and PIN codes for the frims system. Each encrypted input is decrypted by
 * Encryption.Keys.Key with KEY256 and split on commas. Its last field must be a digit string whose
 * digit sum equals the code_sum the caller supplies, and only then are the other fields checked
 * against the MngToken or Asset tables. Each check returns Constant.MSG_OK on success, a Constant
 * message on a format or match failure, or the exception text when the database step throws, and
 * passes found ids back through out parameters. GetLessTenNumsString and GetSum produce random
 * digit strings and digit sums of the kind CheckSum compares.
 */
using System;
using System.Data.Odbc;
using System.Security.Cryptography;
using System.Text;

namespace FrimsLib
{
    internal class Encode
    {
        /// <summary>
        /// Key length values passed through to Encryption.Keys.Key; every check in this class uses
        /// KEY256.
        /// </summary>
        public const int KEY64 = 64;
        public const int KEY128 = 128;
        public const int KEY256 = 256;
        public const int KEY512 = 512;
        public const int KEY1024 = 1024;

        public const string publickey128 = "<public-key-128>";

        private int[] KEY_LIST = { KEY64, KEY128, KEY256, KEY512, KEY1024 };

        /// <summary>
        /// Creates a new Key on each call and returns whatever its Encryption gives for the key
        /// length.
        /// </summary>
        public static string Encryption(int keyLen, string input)
        {
            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string ret = key.Encryption(keyLen, input);
            return ret;
        }

        public static string Decryption(int keyLen, string input)
        {
            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string ret = key.Decryption(keyLen, input);
            return ret;
        }

        /// <summary>
        /// Each digit is a random 32-bit value taken modulo 10. Because 2^32 leaves a remainder of
        /// 6 when divided by 10, the digits 0–5 come up very slightly more often than 6–9. A count
        /// of 0 gives an empty string, and a negative count makes the StringBuilder constructor
        /// throw.
        /// </summary>
        public static string GetLessTenNumsString(int count)
        {
            StringBuilder sbCode = new StringBuilder(count);
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[4];
                int tmp = 0;
                for (int i = 0; i < count; i++)
                {
                    random.GetBytes(buf);
                    tmp = (int)(BitConverter.ToUInt32(buf, 0) % 10);
                    sbCode.Append(tmp);
                }
            }
            return sbCode.ToString();
        }

        /// <summary>
        /// Adds the digits one character at a time, so "4071" gives 12. Any non-digit character,
        /// such as a sign or a space, makes the result -1, an empty string gives 0, and a null code
        /// throws.
        /// </summary>
        public static int GetSum(string code)
        {
            int len = code.Length;

            int sum = 0;
            for (int i = 0; i < len; i++)
            {
                string tmp = code.Substring(i, 1);
                try
                {
                    sum += Int32.Parse(tmp);
                }
                catch
                {
                    return -1;
                }
            }
            return sum;
        }

        /// <summary>
        /// Sums digits the same way as GetSum, but a non-digit returns false. "305" matches 8, and
        /// an empty code matches only 0.
        /// </summary>
        public static bool CheckSum(string code, int in_sum)
        {
            int len = code.Length;

            int code_sum = 0;
            for (int i = 0; i < len; i++)
            {
                string tmp = code.Substring(i, 1);
                try
                {
                    code_sum += Int32.Parse(tmp);
                }
                catch
                {
                    return false;
                }
            }
            if (in_sum != code_sum)
                return false;
            return true;
        }

        /// <summary>
        /// A strSum that is not an integer yields false instead of throwing.
        /// </summary>
        public static bool CheckSum(string code, string strSum)
        {
            try
            {
                int in_sum = Int32.Parse(strSum);
                return CheckSum(code, in_sum);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The decrypted text must split into exactly three comma-separated fields: asset id,
        /// token, and a digit string whose sum equals code_sum. For example, "42,abc,123" with
        /// code_sum 6 goes on to the database check with assetId "42" and token "abc". Both out
        /// values are set only after every format check passes, so on failure they stay empty.
        /// </summary>
        public static string CheckToken(string strToken, int code_sum, out string assetId, out string token)
        {
            assetId = "";
            token = "";

            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string strCode = key.Decryption(Encode.KEY256, strToken);
            if (-1 == strCode.IndexOf(","))
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }
            string[] strRet = strCode.Split(',');
            if (strRet.Length != 3)
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }
            if (!Encode.CheckSum(strRet[2], code_sum))
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }

            assetId = strRet[0];
            token = strRet[1];
            return Encode.CheckToken(assetId, token);
        }

        public static string CheckToken(string strAssetId, string strToken)
        {
            string ret = Constant.MSG_OK;

            //database
            OdbcConnection connection = null;
            OdbcCommand command = null;

            try
            {
                // An asset id that is not a 64-bit integer makes Convert throw, and its exception
                // message becomes the result.
                long lngAssetId = Convert.ToInt64(strAssetId);

                connection = new OdbcConnection(Constant.db_frims);
                connection.Open();

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("select Token from MngToken where Asset_ID=");
                sbSql.Append("'");
                sbSql.Append(lngAssetId);
                sbSql.Append("'");
                string strSql = sbSql.ToString();
                command = new OdbcCommand(strSql, connection);
                int ret1 = command.ExecuteNonQuery();

                OdbcDataReader reader = command.ExecuteReader();
                // No row gives MSG_TOEKN_NO_CORRECT. Every returned row is compared, and any
                // mismatching row sets the same message even if another row matched.
                if (!reader.HasRows)
                {
                    reader.Close();
                    ret = Constant.MSG_TOEKN_NO_CORRECT;
                }
                else
                {
                    while (reader.Read())
                    {
                        int cnt = reader.FieldCount;
                        if (0 == cnt)
                        {
                            ret = Constant.MSG_TOEKN_NO_CORRECT;
                        }
                        else
                        {
                            // The comparison is exact and case-sensitive, with no trimming. A NULL
                            // Token makes GetString throw, and the catch returns that exception's
                            // message.
                            string token = reader.GetString(0);
                            if (token != strToken)
                            {
                                ret = Constant.MSG_TOEKN_NO_CORRECT;
                            }
                        }
                    }
                    reader.Close();
                }

                // Setting connection to null after a successful close stops finally from closing
                // it again; after an exception, finally closes it instead.
                connection.Close();
                connection = null;
            }
            catch (Exception e)
            {
                ret = e.Message;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
                if (command != null)
                    command.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// The decrypted text must be exactly two fields: the PIN and a digit string that sums to
        /// code_sum. For example, "987654,96" passes with code_sum 15 and then looks up PIN
        /// "987654".
        /// </summary>
        public static string CheckPin(string strCode, int code_sum, out string strAssetId, out string strBBYID)
        {
            string strPin = "";
            strAssetId = "";
            strBBYID = "";
            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string strCode2 = key.Decryption(Encode.KEY256, strCode);
            if (-1 == strCode2.IndexOf(","))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            string[] strRet = strCode2.Split(',');
            if (strRet.Length != 2)
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            if (!Encode.CheckSum(strRet[1], code_sum))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            strPin = strRet[0];
            return Encode.CheckPin(strPin, out strAssetId, out strBBYID);
        }

        /// <summary>
        /// Parses the input the same way as the overload above, but returns the PIN itself and
        /// drops the asset and BBID values the lookup finds. strPin is set before the lookup runs,
        /// so it is filled even when the lookup fails.
        /// </summary>
        public static string CheckPin(string strCode, int code_sum, out string strPin)
        {
            strPin = "";
            string strAssetId = "";
            string strBBYID = "";
            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string strCode2 = key.Decryption(Encode.KEY256, strCode);
            if (-1 == strCode2.IndexOf(","))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            string[] strRet = strCode2.Split(',');
            if (strRet.Length != 2)
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            if (!Encode.CheckSum(strRet[1], code_sum))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            strPin = strRet[0];
            return Encode.CheckPin(strPin, out strAssetId, out strBBYID);
        }

        /// <summary>
        /// The PIN is bound as a positional parameter, and a null PIN is sent as an empty string.
        /// When several rows match, the out values come from the last row read.
        /// </summary>
        public static string CheckPin(string strPin, out string strAssetId, out string strBBYID)
        {
            string ret = Constant.MSG_OK;

            //database
            OdbcConnection connection = null;
            OdbcCommand command = null;
            strAssetId = "";
            strBBYID = "";
            try
            {
                connection = new OdbcConnection(Constant.db_frims);
                connection.Open();

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("select Asset_ID, Asset_BBID from Asset where Asset_Pin=");
                sbSql.Append("?");
                string strSql = sbSql.ToString();
                command = new OdbcCommand(strSql, connection);
                command.Parameters.AddWithValue("@pin", strPin ?? "");
                int ret1 = command.ExecuteNonQuery();

                OdbcDataReader reader = command.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    ret = Constant.MSG_INVALID_PIN;
                }
                else
                {
                    while (reader.Read())
                    {
                        int cnt = reader.FieldCount;
                        if (0 == cnt)
                        {
                            ret = Constant.MSG_INVALID_PIN;
                        }
                        else
                        {
                            // Asset_ID must be non-null for GetInt64; a NULL Asset_BBID just
                            // leaves strBBYID empty.
                            long id = reader.GetInt64(0);
                            if (!reader.IsDBNull(1))
                                strBBYID = reader.GetString(1).Trim();
                            strAssetId = Convert.ToString(id);
                        }
                    }
                    reader.Close();
                }

                connection.Close();
                connection = null;
            }
            catch (Exception e)
            {
                ret = e.Message;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
                if (command != null)
                    command.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Parses the input into three fields like CheckToken, but the lookup also returns the
        /// asset's customer id and BBID.
        /// </summary>
        public static string CheckTokenWithCustomId(string strToken, int code_sum, out string assetId, out string token, out string customId, out string bbId)
        {
            assetId = "";
            token = "";
            customId = "";
            bbId = "";

            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string strCode = key.Decryption(Encode.KEY256, strToken);
            if (-1 == strCode.IndexOf(","))
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }
            string[] strRet = strCode.Split(',');
            if (strRet.Length != 3)
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }
            if (!Encode.CheckSum(strRet[2], code_sum))
            {
                return Constant.MSG_TOEKN_NO_CORRECT;
            }

            assetId = strRet[0];
            token = strRet[1];
            return Encode.CheckTokenWithCustomId(assetId, token, out customId, out bbId);
        }

        /// <summary>
        /// The join links Asset to Department by Dept_ID, Department to Customer by Cust_ID, and
        /// MngToken to Asset by Asset_ID. An asset with no department, customer or token row
        /// therefore returns no rows and gets MSG_TOEKN_NO_CORRECT. The asset id is bound as a
        /// parameter rather than converted to a number first.
        /// </summary>
        public static string CheckTokenWithCustomId(string strAssetId, string strToken, out string customId, out string bbId)
        {
            string ret = Constant.MSG_OK;

            //database
            OdbcConnection connection = null;
            OdbcCommand command = null;
            customId = "";
            bbId = "";
            try
            {
                connection = new OdbcConnection(Constant.db_frims);
                connection.Open();

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("select C.Cust_ID, A.Asset_BBID, D.Token from ");
                sbSql.Append("Brims.dbo.Asset as A, ");
                sbSql.Append("Brims.dbo.Department as B, ");
                sbSql.Append("Brims.dbo.Customer as C, ");
                sbSql.Append("Brims.dbo.MngToken as D ");
                sbSql.Append("where A.Dept_ID = B.Dept_ID and ");
                sbSql.Append("B.Cust_ID = C.Cust_ID and ");
                sbSql.Append("D.Asset_ID = A.Asset_ID and ");
                sbSql.Append("A.Asset_ID=?");
                string strSql = sbSql.ToString();
                command = new OdbcCommand(strSql, connection);
                command.Parameters.AddWithValue("@assetId", strAssetId ?? "");
                int ret1 = command.ExecuteNonQuery();

                OdbcDataReader reader = command.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    ret = Constant.MSG_TOEKN_NO_CORRECT;
                }
                else
                {
                    while (reader.Read())
                    {
                        int cnt = reader.FieldCount;
                        if (0 == cnt)
                        {
                            ret = Constant.MSG_TOEKN_NO_CORRECT;
                        }
                        else
                        {
                            // customId and bbId are overwritten for each row, so they end with the
                            // last row's values, and they are filled even when the token
                            // comparison fails. A NULL Cust_ID or Token makes the read throw, and
                            // the result is that exception's message.
                            customId = Convert.ToString(reader.GetInt64(0));
                            if (!reader.IsDBNull(1))
                            {
                                bbId = reader.GetString(1).Trim();
                            }
                            string token = reader.GetString(2);
                            if (token != strToken)
                            {
                                ret = Constant.MSG_TOEKN_NO_CORRECT;
                            }
                        }
                    }
                    reader.Close();
                }

                connection.Close();
                connection = null;
            }
            catch (Exception e)
            {
                ret = e.Message;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
                if (command != null)
                    command.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Parses the input into two fields like CheckPin, then runs a lookup that also returns the
        /// customer id.
        /// </summary>
        public static string CheckPinWithCustomId(string strCode, int code_sum, out string strAssetId, out string strBBYID, out string customId)
        {
            string strPin = "";
            strAssetId = "";
            strBBYID = "";
            customId = "";
            Encryption.Keys.Key key = new Encryption.Keys.Key();
            string strCode2 = key.Decryption(Encode.KEY256, strCode);
            if (-1 == strCode2.IndexOf(","))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            string[] strRet = strCode2.Split(',');
            if (strRet.Length != 2)
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            if (!Encode.CheckSum(strRet[1], code_sum))
            {
                return Constant.MSG_DATA_FORMAT_NO_CORRECT;
            }
            strPin = strRet[0];
            return Encode.CheckPinWithCustomId(strPin, out strAssetId, out strBBYID, out customId);
        }

        /// <summary>
        /// An asset whose department or customer row is missing drops out of the join and gets
        /// MSG_INVALID_PIN, the same as an unknown PIN. When several rows match, the out values
        /// come from the last row read.
        /// </summary>
        public static string CheckPinWithCustomId(string strPin, out string strAssetId, out string strBBYID, out string customId)
        {
            string ret = Constant.MSG_OK;

            //database
            OdbcConnection connection = null;
            OdbcCommand command = null;
            strAssetId = "";
            strBBYID = "";
            customId = "";
            try
            {
                connection = new OdbcConnection(Constant.db_frims);
                connection.Open();

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("select A.Asset_ID, C.Cust_ID, A.Asset_BBID from ");
                sbSql.Append("Brims.dbo.Asset as A, ");
                sbSql.Append("Brims.dbo.Department as B, ");
                sbSql.Append("Brims.dbo.Customer as C ");
                sbSql.Append("where A.Dept_ID = B.Dept_ID and ");
                sbSql.Append("B.Cust_ID = C.Cust_ID and ");
                sbSql.Append("A.Asset_Pin=?");
                string strSql = sbSql.ToString();
                command = new OdbcCommand(strSql, connection);
                command.Parameters.AddWithValue("@pin", strPin ?? "");
                int ret1 = command.ExecuteNonQuery();

                OdbcDataReader reader = command.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    ret = Constant.MSG_INVALID_PIN;
                }
                else
                {
                    while (reader.Read())
                    {
                        int cnt = reader.FieldCount;
                        if(cnt == 0)
                        {
                            ret = Constant.MSG_INVALID_PIN;
                        }
                        else
                        {
                            // The column order here is Asset_ID, Cust_ID, Asset_BBID, so BBID is
                            // read from index 2, unlike in CheckTokenWithCustomId.
                            long id = reader.GetInt64(0);
                            long custId = reader.GetInt64(1);
                            if (!reader.IsDBNull(2))
                                strBBYID = reader.GetString(2).Trim();
                            strAssetId = Convert.ToString(id);
                            customId = Convert.ToString(custId);
                        }
                    }
                    reader.Close();
                }

                connection.Close();
                connection = null;
            }
            catch (Exception e)
            {
                ret = e.Message;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
                if (command != null)
                    command.Dispose();
            }

            return ret;
        }
    }
}
