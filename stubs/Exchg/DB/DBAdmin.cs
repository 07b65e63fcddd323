// Stand-in for the maker's Exchg library: whether an asset (user, password, pin) is an admin
// (stand-in column Asset.Asset_Admin).
using System;
using System.Collections.Generic;
using Encryption.Keys;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBAdmin
    {
        public string CheckAdmin(string str, int num)
        {
            const string refused = "You don't have the authority to open this function!";
            string[] input = new Key().Decryption(512, str).Split(Constant.COMMA_CHAR);
            if (input.Length != Constant.FOUR || !DBUtil.CheckSum(input[Constant.THREE], num))
                return refused;
            try
            {
                List<Dictionary<string, object>> rows = DBUtil.Query("select " + DBUtil.As("Asset_Admin") + " from Brims.dbo.Asset where Asset_User=? and Asset_Pswd=? and Asset_Pin=?",
                    input[0], input[1], input[2]);
                return rows.Count > 0 && true.Equals(rows[0]["Asset_Admin"]) ? Constant.OK : refused;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
