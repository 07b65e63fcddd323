/*
 * Exercises the library's account jobs against the Brims database: registration and API keys,
 * tokens and their age, asset lookups by token and by department, and finding a device's user by
 * phone. xUnit builds a new instance for each test, so the constructor runs before every test. It
 * deletes the rows in the 94xx id ranges and those tied to the test company, then seeds customer
 * 9401 with departments 9401 and 9402 and three assets, so each test starts from the same rows.
 * Tests that need keys or tokens insert them directly, and most results are compared as "status:
 * data" text.
 */
using System;
using System.Linq;
using FrimsLib.cube;
using FrimsLib.safe;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>Account, token, asset and user jobs; customer, department and asset ids 94xx, phones 61355594xx.</summary>
    public class AccountTests
    {
        const string Company = "AcctTests Register Co";
        readonly ServiceProcess sp = new ServiceProcess();

        public AccountTests()
        {
            // Tokens are deleted before registrations because this statement finds tokens through
            // the Id of the test company's ApiRegister rows; once those rows are gone, such tokens
            // would no longer match.
            Db.Run(Db.Brims, "DELETE FROM ApiToken WHERE CustId BETWEEN 9400 AND 9499 OR RegisterId IN (SELECT Id FROM ApiRegister WHERE ApiCompany = ?)", Company);
            Db.Run(Db.Brims, "DELETE FROM ApiRegister WHERE CustId BETWEEN 9400 AND 9499 OR ApiCompany = ?", Company);
            Db.Run(Db.Brims, "DELETE FROM Customer WHERE Cust_ID BETWEEN 9400 AND 9499 OR Cust_Name = ?", Company);
            Db.Run(Db.Brims, "DELETE FROM Department WHERE Dept_ID BETWEEN 9400 AND 9499");
            Db.Run(Db.Brims, "DELETE FROM Asset WHERE Asset_ID BETWEEN 9400 AND 9499");
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID, Cust_Name, Cust_As_Cstr) VALUES (9401, 'AcctTests Co', 'DSN=AS400;')");
            Db.Run(Db.Brims, "INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9401, 9401), (9402, 9401)");
            // Asset 9402 is inactive and stores its phone with a leading 1 (11 digits), and 9403
            // is a PC user. The GetAssetInfo test below expects 9401 and 9402 only, so the PC user
            // is left out while the inactive asset is kept.
            Db.Run(Db.Brims, "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_Pc_User, Asset_AppName, Asset_User, Asset_Pswd, Asset_Pin, Asset_Phone, Asset_Active, Asset_BBID, Asset_Version) VALUES "
                + "(9401, 9401, false, 'FRIMS', 'u9401', 'p9401', '1401', '6135559401', true, 'bb9401', '2.1'), "
                + "(9402, 9402, false, 'FRIMS', 'u9402', 'p9402', '1402', '16135559402', false, 'bb9402', '2.2'), "
                + "(9403, 9402, true, 'FRIMS', 'u9403', 'p9403', '1403', '6135559403', true, 'bb9403', '2.3')");
        }

        /// <summary>
        /// Folds a Result into one string so a single assertion checks both status and data; for
        /// example, an error with one message gives "Error: Invalid Key Data".
        /// </summary>
        static string Text(Result r)
        {
            return r.status + ": " + string.Join("|", r.data);
        }

        /// <summary>
        /// The defaults form a valid registration, so each call below overrides one field to reach
        /// one validation check.
        /// </summary>
        static string Registration(string user = "acct9401", string pswd = "Secret9401", string email = "acct9401@example.com", string phone = "613-555-9401")
        {
            return Json.Serialize(new { User = user, Pswd = pswd, Company = Company, Address = "1 Main St", City = "Ottawa", State = "ON", Country = "CA", PostCode = "K1A 0B1", Email = email, Phone = phone, ProNoLen = "7" });
        }

        [Fact]
        public void RegisterAddsCustomerAndKeyOnceAndChecksItsData()
        {
            Result r = sp.Register(Registration());
            Assert.Equal("OK", r.status);
            // Register is checked through the rows it wrote: the customer carries the phone and
            // ProNoLen sent, and the single key returned is the active ApiRegister key for that
            // customer.
            object custId = Db.Run(Db.Brims, "SELECT Cust_ID FROM Customer WHERE Cust_Name = ? AND Cust_Phone = '613-555-9401' AND Cust_Pro_Len = '7'", Company);
            Assert.Equal(r.data.Single(), Db.Run(Db.Brims, "SELECT ApiKey FROM ApiRegister WHERE CustId = ? AND ApiUser = 'acct9401' AND ApiStatus = 1", custId));
            // The stored password must differ from the plain one that was sent.
            Assert.NotEqual("Secret9401", Db.Run(Db.Brims, "SELECT ApiPswd FROM ApiRegister WHERE CustId = ?", custId));
            Assert.Equal("OK: " + r.data[0], Text(sp.GetKey("acct9401", "Secret9401", "acct9401@example.com")));
            Assert.Equal("OK", sp.GetToken("acct9401", "Secret9401", r.data[0]).status);

            // Sending the same registration a second time is refused, so only the first call adds
            // rows.
            Assert.Equal("Error: Costomer Data is existing", Text(sp.Register(Registration())));
            // A three-letter user, malformed JSON, empty text and a missing phone all give the
            // generic error, while the password, email and phone format failures below each have
            // their own message.
            Assert.Equal("Error: Invalid Register Data", Text(sp.Register(Registration(user: "abc"))));
            Assert.Equal("Error: Invalid Register Data", Text(sp.Register("{bad")));
            Assert.Equal("Error: Invalid Register Data", Text(sp.Register("")));
            Assert.Equal("Error: Invalid Register Data", Text(sp.Register(Registration(phone: null))));
            // secret9401 differs from the accepted Secret9401 only by its capital letter, so the
            // password check needs that capital. The bad email lacks an @, and 555-94 is too short
            // for a phone.
            Assert.Equal("Error: Invalid Register Password Data", Text(sp.Register(Registration(pswd: "secret9401"))));
            Assert.Equal("Error: Invalid Register Email Data", Text(sp.Register(Registration(email: "acct9401.example.com"))));
            Assert.Equal("Error: Invalid Register Phone Data", Text(sp.Register(Registration(phone: "555-94"))));
        }

        [Fact]
        public void KeyAndTokenNeedTheRegisteredAccount()
        {
            // The account is inserted directly with a fixed key, so the key and token checks here
            // do not depend on Register.
            Db.Run(Db.Brims, "INSERT INTO ApiRegister (Id, CustId, ApiUser, ApiPswd, ApiEmail, ApiKey, ApiStatus) VALUES (9401, 9401, 'acct9401', 'Secret9401', 'acct9401@example.com', 'KEY9401KEY', 1)");
            Assert.Equal("OK: KEY9401KEY", Text(sp.GetKey("acct9401", "Secret9401", "acct9401@example.com")));
            Assert.Equal("Error: Invalid Account Data", Text(sp.GetKey("acct9401", "Wrong9401", "acct9401@example.com")));

            Result t = sp.GetToken("acct9401", "Secret9401", "KEY9401KEY");
            Assert.Equal("OK", t.status);
            Assert.Equal(9401L, Db.Run(Db.Brims, "SELECT CustId FROM ApiToken WHERE Token = ? AND RegisterId = 9401 AND RegisterKey = 'KEY9401KEY'", t.data.Single()));
            Assert.Equal("OK", sp.GetAssetInfo(t.data[0]).status);

            // An unknown user and a known user whose ApiStatus is 0 get different errors, so the
            // key check rejects an inactive registration.
            Assert.Equal("Error: User is not existing", Text(sp.GetToken("acct9499", "Secret9401", "KEY9401KEY")));
            Db.Run(Db.Brims, "UPDATE ApiRegister SET ApiStatus = 0 WHERE Id = 9401");
            Assert.Equal("Error: Invalid Key Data", Text(sp.GetToken("acct9401", "Secret9401", "KEY9401KEY")));
        }

        [Fact]
        public void AssetInfoNeedsAFreshToken()
        {
            // PublishTime is in Unix milliseconds. The new token is 60000 ms (1 minute) old and
            // the old one 3700000 ms (about 61.7 minutes), so the age limit lies between the two.
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Db.Run(Db.Brims, "INSERT INTO ApiToken (CustId, Token, PublishTime) VALUES (9401, 'TOK9401NEW', ?), (9401, 'TOK9401OLD', ?)", now - 60000, now - 3700000);

            Result all = sp.GetAssetInfo("TOK9401NEW");
            Assert.Equal("OK", all.status);
            // Values come back as strings, with Asset_Active as "True", and the password, pin and
            // app name are not included.
            Assert.Equal("{\"Asset_ID\":\"9401\",\"Dept_ID\":\"9401\",\"Asset_User\":\"u9401\",\"Asset_Phone\":\"6135559401\",\"Asset_Active\":\"True\",\"Asset_BBID\":\"bb9401\",\"Asset_Version\":\"2.1\"}", all.data[0]);
            Assert.Equal(2, all.data.Count);
            Assert.Contains("\"Asset_ID\":\"9402\"", all.data[1]);
            Assert.Contains("\"Asset_ID\":\"9402\"", sp.GetAssetInfoByDeptId("TOK9401NEW", "9402").data.Single());
            // Department 9499 is not seeded, so no asset is found for it.
            Assert.Equal("Error: Cannot find the Asset Info.", Text(sp.GetAssetInfoByDeptId("TOK9401NEW", "9499")));

            // Both token-checked calls must fail the same way for an expired token and for a token
            // that was never issued.
            foreach (Func<string, Result> call in new Func<string, Result>[] { sp.GetAssetInfo, tok => sp.GetAssetInfoByDeptId(tok, "9401") })
            {
                Assert.Equal("Error: Expired Token Data", Text(call("TOK9401OLD")));
                Assert.Equal("Error: Invalid Token Data", Text(call("TOK9499")));
            }
        }

        [Fact]
        public void UserInfoFindsTheDeviceByEitherPhoneForm()
        {
            BasicUserInfo u;
            UserProcess users = new UserProcess();
            // The 11-digit form 16135559401 still finds asset 9401, whose phone is stored with 10
            // digits. A null return means success, and the user comes out through u.
            Assert.Null(users.GetUserInfo("16135559401", out u));
            Assert.Equal("9401,9401,9401,FRIMS,6135559401,1401,DSN=AS400;", string.Join(",", u.Asset_ID, u.Dept_ID, u.Cust_ID, u.Asset_AppName, u.Asset_Phone, u.Asset_Pin, u.Conn_String));
            // In the user, password and phone form, 9402 is found by its 10-digit phone although
            // it is stored with 11. A wrong password also returns null but leaves u null.
            Assert.Null(users.GetUserInfo("u9402", "p9402", "6135559402", out u));
            Assert.Equal("9402,16135559402", u.Asset_ID + "," + u.Asset_Phone);
            Assert.Null(users.GetUserInfo("u9402", "wrong", "6135559402", out u));
            Assert.Null(u);

            // CheckUser gives null on success and an error Result on failure. Cust_ID 9401 is
            // reached through department 9402.
            Assert.Null(new BasicUserProcess().CheckUser("6135559402", out u));
            Assert.Equal("9402,9402,9401,DSN=AS400;", string.Join(",", u.Asset_ID, u.Dept_ID, u.Cust_ID, u.Conn_String));
            Assert.Equal("Error: Permission Denied.", Text(new BasicUserProcess().CheckUser("6135559499", out u)));

            // DataProMs finds the same user as UserProcess; Asset_Pin is not among the fields
            // compared.
            Assert.Null(new DataProMs().GetUserInfo("16135559401", out u));
            Assert.Equal("9401,9401,9401,FRIMS,6135559401,DSN=AS400;", string.Join(",", u.Asset_ID, u.Dept_ID, u.Cust_ID, u.Asset_AppName, u.Asset_Phone, u.Conn_String));
        }
    }
}
