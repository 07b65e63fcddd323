/*
 * Tests the file jobs of ServiceProcess and DocCapturePro for customer, department and asset 9701.
 * Upload builds the body UploadFile reads: a 4-byte big-endian head length, the JSON head, then
 * the file bytes. SendFile needs a live web request, so it runs behind a loopback WebServiceHost
 * through ISendFileHost and SendFileHost. Its parameters go in the headers frims-para0 to
 * frims-para7 and file-name. Each stored file is checked either on disk through DayFiles or by
 * reading it back as base64 through the order picture, signature, BOL and screenshot calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using FrimsLib.doc;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>
    /// A WCF contract so WebServiceHost can expose Send as POST to "send".
    /// </summary>
    [ServiceContract]
    public interface ISendFileHost
    {
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "send")]
        string Send(Stream body);
    }

    /// <summary>The web host's side of SendFile: hands the request context and body on.</summary>
    public class SendFileHost : ISendFileHost
    {
        public string Send(Stream body)
        {
            // WebOperationContext.Current exists only while a request is being served, so this
            // must run inside Send.
            return new ServiceProcess().SendFile(WebOperationContext.Current.IncomingRequest, body);
        }
    }

    /// <summary>File upload, send and document jobs; customer, department and asset 9701, phone 6135559701, token TOK9701.</summary>
    public class FileJobTests
    {
        const string Phone = "6135559701";
        readonly ServiceProcess sp = new ServiceProcess();

        public FileJobTests()
        {
            // Document rows are removed first, then tokens, orders, assets, departments and
            // customers, so dependent rows go before the rows they name.
            Db.Run(Db.Brims, "DELETE FROM DocCapture WHERE Asset_ID BETWEEN 9700 AND 9799");
            foreach (string sql in new[] { "ApiToken WHERE CustId", "OrderDetail WHERE OD_DepartId", "Asset WHERE Asset_ID", "Department WHERE Dept_ID", "Customer WHERE Cust_ID" })
                Db.Run(Db.Brims, "DELETE FROM " + sql + " BETWEEN 9700 AND 9799");
            Db.Run(Db.Brims, "INSERT INTO Customer (Cust_ID, Cust_Name) VALUES (9701, 'FileJobs Co')");
            Db.Run(Db.Brims, "INSERT INTO Department (Dept_ID, Cust_ID) VALUES (9701, 9701)");
            Db.Run(Db.Brims, "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_AppName, Asset_Phone) VALUES (9701, 9701, 'FRIMS', ?)", Phone);
            // PublishTime is the current time in Unix milliseconds.
            Db.Run(Db.Brims, "INSERT INTO ApiToken (CustId, Token, PublishTime) VALUES (9701, 'TOK9701', ?)", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        static string AddOrder(string no, string dir1 = null, string dir2 = null)
        {
            // Null directories are written as DBNull by Db.Run. The new OD_ID is returned as text.
            return Db.Run(Db.Brims, "INSERT INTO OrderDetail (OD_DepartId, OD_OrderNo, OD_Pic_Dir1, OD_Pic_Dir2) VALUES (9701, ?, ?, ?) RETURNING OD_ID", no, dir1, dir2).ToString();
        }

        static string Code(string phone)
        {
            // The digits of "12345" sum to 15, matching Upload's default sum of "15".
            return new Encryption.Keys.Key().Encryption(256, phone + "12345");
        }

        static Stream Upload(string mode, string unit = "", string phone = Phone, string sum = "15", int headLength = -1, string text = "")
        {
            // Unit carries the order id that the file is attached to.
            byte[] head = Encoding.UTF8.GetBytes(Json.Serialize(new { Code = Code(phone), Value = sum, Name = "f." + mode, Mode = mode, Type = 3, Note = "n9701", Unit = unit }));
            // headLength lets a test announce a wrong length, such as 0.
            int len = headLength < 0 ? head.Length : headLength;
            byte[] body = Encoding.ASCII.GetBytes(text);
            // The length is written big-endian: a head of 300 bytes gives 0, 0, 1, 44.
            return new MemoryStream(new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len }.Concat(head).Concat(body).ToArray());
        }

        /// <summary>The Windows-style file names written under the day's folder (one name each on Linux).</summary>
        static string[] DayFiles(string folder, string ext)
        {
            DateTime now = DateTime.Now;
            // The month and day are not padded, so the path looks like folder\2024\5\3\.
            string day = folder + "\\" + now.Year + "\\" + now.Month + "\\" + now.Day + "\\";
            return Directory.GetFiles(".").Select(Path.GetFileName).Where(f => f.StartsWith(day) && f.EndsWith(ext)).ToArray();
        }

        static string Text(Result r)
        {
            return r.status + ": " + string.Join("|", r.data);
        }

        static string Image(string text)
        {
            // The expected Text of a picture reply is "OK: " plus the base64 of the ASCII content.
            return "OK: " + Convert.ToBase64String(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void UploadFileWritesEachModeToItsFolder()
        {
            string odId = AddOrder("FJ-9701-U");
            SysInfo si = SysInfo.instance;
            // XYZ is not a known mode and is expected in the "others" folder.
            var folders = new[] { Tuple.Create("DOC", si.GetDocumentCapturePath()), Tuple.Create("ORD", si.GetServerOrderPath()), Tuple.Create("OIMG", si.GetServerOrderImgPath()),
                Tuple.Create("ULOG", si.GetServerUploadLogPath()), Tuple.Create("SGN", si.GetSignaturePath()), Tuple.Create("XYZ", si.GetServerOthersPath()) };
            // The GUID makes each content unique, so files left over from older runs cannot match.
            string text = "file " + Guid.NewGuid();
            foreach (var f in folders)
            {
                Assert.Equal("OK: ", Text(sp.UploadFile(Upload(f.Item1, odId, text: text + f.Item1))));
                Assert.Contains(DayFiles(f.Item2, "." + f.Item1), n => File.ReadAllText(n) == text + f.Item1);
            }
            // OIMG is left out because its path goes to the order's OD_Pic_Dir1 instead of a
            // DocCapture row.
            foreach (string m in new[] { "DOC", "ORD", "ULOG", "SGN", "XYZ" })
                Assert.EndsWith("." + m, (string)Db.Run(Db.Brims, "SELECT DC_Url FROM DocCapture WHERE Asset_ID = 9701 AND DC_Type = 3 AND DC_Note = 'n9701' AND DC_Unit = ? AND DC_Url LIKE ?", odId, "%." + m));
            Assert.Equal(text + "OIMG", File.ReadAllText((string)Db.Run(Db.Brims, "SELECT OD_Pic_Dir1 FROM OrderDetail WHERE OD_ID = ?", long.Parse(odId))));
        }

        [Fact]
        public void UploadFileRefusesBadHeads()
        {
            // A head length of 0 gives the format error.
            Assert.Equal("Error: Data Format Error.", Text(sp.UploadFile(Upload("DOC", headLength: 0))));
            // Sum 16 no longer matches the digits of the code.
            Assert.Equal("Error: Wrong Format", Text(sp.UploadFile(Upload("DOC", sum: "16"))));
            // No asset has this phone.
            Assert.Equal("Error: Permission Denied.", Text(sp.UploadFile(Upload("DOC", phone: "6135559799"))));
        }

        [Fact]
        public void SendFileThroughAWebHostWritesRowsReadBackAsPictures()
        {
            string odId = AddOrder("FJ-9701-S");
            // Binding to port 0 makes the system pick a free port, which is freed again for the
            // host to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            WebServiceHost host = new WebServiceHost(typeof(SendFileHost), new Uri(url));
            host.Open();
            try
            {
                Func<string, string, string, string, string, string> send = (mode, index, type, note, name) =>
                {
                    WebClient wc = new WebClient();
                    wc.Headers["Content-Type"] = "application/octet-stream";
                    // The headers are, in order: code, sum, mode, order index, type, two empty
                    // fields and note.
                    string[] paras = { Code(Phone), "15", mode, index, type, "", "", note };
                    for (int i = 0; i < paras.Length; i++) wc.Headers["frims-para" + i] = paras[i];
                    wc.Headers["file-name"] = name;
                    return Encoding.UTF8.GetString(wc.UploadData(url + "send", Encoding.ASCII.GetBytes(mode + " 9701")));
                };
                Assert.Contains(">Received<", send("OIMG", odId, "", "", "oimg9701.jpg"));
                Assert.Contains(">Received<", send("SGN", odId, "25", "", "sgn9701.png"));
                // DOC is sent with the order number as index and the order id as note.
                Assert.Contains(">Received<", send("DOC", "FJ-9701-S", "0", odId, "bol9701.pdf"));
                // A name with "../" is refused.
                Assert.Contains(">Invalid file name.<", send("DOC", odId, "0", "", "../bol9701.pdf"));
            }
            finally
            {
                // Closing in finally releases the port even when an assertion fails.
                host.Close();
            }
            // Each read-back returns the body sent for its mode.
            Assert.Equal(Image("OIMG 9701"), Text(sp.OrderPictureByOrderId("TOK9701", "9701", odId)));
            Assert.Equal(Image("SGN 9701"), Text(sp.OrderSignatureByOrderId("TOK9701", "9701", odId)));
            Assert.Equal(Image("DOC 9701"), Text(sp.OrderBOLByOrderId("TOK9701", "9701", odId)));
        }

        [Fact]
        public void DocCaptureSavesAJpegReadBackAsScreenShot()
        {
            string odId = AddOrder("FJ-9701-D");
            MemoryStream png = new MemoryStream();
            // A 4×4 PNG is sent.
            new Bitmap(4, 4).Save(png, ImageFormat.Png);
            DocCapturePro dc = new DocCapturePro();
            // Empty data is refused.
            Assert.Equal("Error: Input Data contain null or empty.", Text(dc.UploadDocCapture(Phone, "26", odId, "shot", "")));
            Assert.Equal("OK: ", Text(dc.UploadDocCapture(Phone, "26", odId, "shot", Convert.ToBase64String(png.ToArray()))));
            // A null note is accepted as well.
            Assert.Equal("OK: ", Text(dc.UploadDocCapture(Phone, "26", odId, null, Convert.ToBase64String(png.ToArray()))));
            Result r = sp.OrderScreenShotByOrderId("TOK9701", "9701", odId);
            // Single() requires exactly one screenshot back. It starts with 0xFF 0xD8, the JPEG
            // start marker, although a PNG was sent.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, Convert.FromBase64String(r.data.Single()).Take(2));
        }

        [Fact]
        public void OrderPictureFallsBackToDir2AndIsEmptyWithoutARow()
        {
            // The file is written to the current folder, where the relative OD_Pic_Dir2 path finds
            // it.
            File.WriteAllText("pic9701.jpg", "dir2 9701");
            string odId = AddOrder("FJ-9701-P", "missing9701.jpg", "pic9701.jpg");
            // Dir1 names a file that does not exist, so the picture comes from Dir2.
            Assert.Equal(Image("dir2 9701"), Text(sp.OrderPictureByOrderId("TOK9701", "9701", odId)));
            // Order 9799 has no row, and the order has no signature, so both give status EMPTY.
            Assert.Equal("EMPTY", sp.OrderPictureByOrderId("TOK9701", "9701", "9799").status);
            Assert.Equal("EMPTY", sp.OrderSignatureByOrderId("TOK9701", "9701", odId).status);
        }
    }
}
