/*
 * Tests login, logout, the department asset list, push flags and the authority check against the
 * shared database. The constructor clears ids 9100 to 9119 from each table the tests touch and
 * reinserts one customer, one department and three assets. Login data goes through Key at 512,
 * tokens at 256, and replies are decrypted and split on commas. Token() performs a real login, so
 * it also writes a MngToken row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Encryption.Keys;
using ValteVan.texchg;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>TSolvalio and TDBAsset (login, logout, asset list, push flags, authority); ids 91xx below 9120, phones 61355591xx.</summary>
    public class TSolvalioTests
    {
        readonly Key key = new Key();
        readonly TDBAsset asset = new TDBAsset();
        readonly string login;   // the driver's login data, its digits summing to 9

        public TSolvalioTests()
        {
            // Rows that name an asset are cleared before the assets, and departments before
            // customers, so no leftover row refers to one being removed.
            Db.Run(Db.Brims, "DELETE FROM MngToken WHERE Asset_ID BETWEEN 9100 AND 9119; DELETE FROM DevHist WHERE Asset_ID BETWEEN 9100 AND 9119; "
                + "DELETE FROM PushRecord WHERE Asset_ID BETWEEN 9100 AND 9119; DELETE FROM Asset WHERE Asset_ID BETWEEN 9100 AND 9119; "
                + "DELETE FROM Department WHERE Dept_ID BETWEEN 9100 AND 9119; DELETE FROM Customer WHERE Cust_ID BETWEEN 9100 AND 9119");
            // Asset 9101 is the caller, 9102 the only PC user and 9103 a second driver; the flag
            // columns of 9101 are what the login reply echoes.
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID) VALUES (9101); INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9101, 9101); "
                + "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_User, Asset_Pswd, Asset_Pin, Asset_Phone, Asset_Pc_User, Asset_BPAS_Reg, Asset_Order_Update, "
                + "Asset_Msg_Update, Asset_SubmitItem_Update, Asset_Member_Update, Asset_Type, Asset_TroubleShot) VALUES "
                + "(9101, 9101, 'drv9101', 'pw', '5501', '6135559101', false, true, true, false, true, true, 3, true), "
                + "(9102, 9101, 'pc9102', 'pw', null, '6135559102', true, false, false, false, false, false, 1, false), "
                + "(9103, 9101, 'drv9103', 'pw', null, '6135559103', false, false, false, false, false, false, 2, false)");
            login = key.Encryption(512, "drv9101,pw,6135559101,45");
        }

        /// <summary>
        /// Reverses the packing of list data: Base64 text to bytes, gunzipped, then read back as
        /// text.
        /// </summary>
        internal static string Unzip(string data)
        {
            using (StreamReader r = new StreamReader(new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress)))
                return r.ReadToEnd();
        }

        string Token()
        {
            // The decrypted reply holds the asset id first and the new token second; those two
            // plus a fixed 12 form the 256-bit token.
            string[] d = key.Decryption(512, new TSolvalio().eLogin(login, 9).data[0]).Split(',');
            return key.Encryption(256, d[0] + "," + d[1] + ",12");
        }

        [Fact]
        public void LoginGivesTheFlagsAndATokenThatLogoutEnds()
        {
            string[] d = key.Decryption(512, new TSolvalio().eLogin(login, 9).data[0]).Split(',');
            // After id and token come the BPAS_Reg, Order, Msg, SubmitItem and Member update flags
            // as 1 or 0, then Asset_Type: for 9101 that gives 1,1,0,1,1,3.
            Assert.Equal(new[] { "9101", d[1], "1", "1", "0", "1", "1", "3" }, d);
            Assert.Equal(d[1], Db.Run(Db.Brims, "SELECT Token FROM MngToken WHERE Asset_ID=9101"));
            Assert.Equal(1L, Db.Run(Db.Brims, "SELECT count(*) FROM DevHist WHERE Asset_ID=9101 AND Pin='6135559101' AND Token=? AND Status=1", d[1]));

            string token = key.Encryption(256, "9101," + d[1] + ",12");
            Assert.Equal("OK", new TSolvalio().eLogout(token, 3, "6135559101", 5).data[0]);
            Assert.Null(Db.Run(Db.Brims, "SELECT Token FROM MngToken WHERE Asset_ID=9101"));
            // The last logout argument becomes the DevHist status, here 5; the token is emptied,
            // so a second logout with it is refused.
            Assert.Equal(1L, Db.Run(Db.Brims, "SELECT count(*) FROM DevHist WHERE Asset_ID=9101 AND Status=5"));
            Result again = new TSolvalio().eLogout(token, 3, "6135559101", 5);
            Assert.Equal(new[] { "Error", "Error: The token is not correct!" }, new[] { again.status, again.data[0] });
        }

        [Fact]
        public void LoginRefusesAWrongPasswordOrCheckSum()
        {
            // A wrong password and a wrong check number give the same error, so the reply does not
            // say which part failed.
            foreach (Result r in new[] { new TSolvalio().eLogin(key.Encryption(512, "drv9101,px,6135559101,45"), 9), new TSolvalio().eLogin(login, 8) })
                Assert.Equal(new[] { "Error", "Error: The login data is not correct!" }, new[] { r.status, r.data[0] });
        }

        [Fact]
        public void GetListGivesTheOtherPcUsersOfTheDepartment()
        {
            string data;
            Assert.Equal("OK", asset.GetList(Token(), 3, out data));
            // Only 9102 comes back: the caller is left out and 9103, not a PC user, is filtered
            // away.
            Assert.Equal("9102,pc9102", Unzip(data));
        }

        [Fact]
        public void BpasRegAndPushRecordSetTheAssetsFlags()
        {
            Db.Run(Db.Brims, "INSERT INTO PushRecord (Asset_ID, Push_Status, Push_Cause) VALUES (9101, 1, 3), (9101, 1, 2)");
            Assert.Equal("OK", asset.UpdateBpasReg(Token(), 3, "0"));
            Assert.Equal(false, Db.Run(Db.Brims, "SELECT Asset_BPAS_Reg FROM Asset WHERE Asset_ID=9101"));
            Assert.Equal("OK", asset.UpdatePushRecord("9101"));
            // Both rows start at status 1; the ordered aggregate reading 1,2 shows exactly one of
            // them moved to 2.
            Assert.Equal("1,2", Db.Run(Db.Brims, "SELECT string_agg(Push_Status::text, ',' ORDER BY Push_Status) FROM PushRecord WHERE Asset_ID=9101"));

            List<bool> flags;
            Assert.Equal("OK", asset.GetPushFlgDB("9101", out flags));
            Assert.Equal(new[] { true, false, true, false }, flags);
        }

        [Fact]
        public void PushFlagsOfAnAssetAddedWithoutThemAreFalse()
        {
            Db.Run(Db.Brims, "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_User, Asset_Pswd, Asset_Pin, Asset_Phone) VALUES (9104, 9101, 'drv9104', 'pw', '5504', '6135559104')");
            List<bool> flags;
            Assert.Equal("OK", asset.GetPushFlgDB("9104", out flags));
            Assert.Equal(new[] { false, false, false, false }, flags);
        }

        [Fact]
        public void CheckAuthorityLetsTroubleShootingThroughOnce()
        {
            // This input carries the pin 5501 where login carries the phone; 9101 has
            // Asset_TroubleShot set, and the refused second call shows a passing check uses it up.
            string input = key.Encryption(512, "drv9101,pw,5501,45");
            Assert.Equal("OK", asset.CheckAuthority(input, 9));
            Assert.Equal("You don't have the authority to open this function!", asset.CheckAuthority(input, 9));
        }
    }
}
