/*
 * Tests the geo helpers. One is a short encoding that keeps only the last eight characters.
 * Another is a reversible encoding whose decryption also checks a trailing digit string. A third
 * is a geocoding URL signed with HMAC-SHA1 over its path and query. The last is an HTTP fetch that
 * returns the body only for a 200 reply. The last test runs its own HttpListener on a local port
 * so the fetch goes over a real socket, while the others are pure computations checked against
 * values rebuilt in the test.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Encryption.Keys;
using FrimsLib.geo;
using Xunit;

namespace FrimsLib.Tests
{
    public class GeoTests
    {
        [Fact]
        public void SimpleEncodeKeepsTheLastEightCharacters()
        {
            // Ten characters go in, and the decoded text is expected to be only the last eight, so
            // anything before them is lost.
            string code = new GeoEncode().SimpleEncode("1234567890");
            Assert.Equal("34567890", GeoEncode.SimpleDecode(code));
        }

        [Fact]
        public void EncodeProRoundTripsAndDecryptionChecksTheDigits()
        {
            GeoEncode geo = new GeoEncode();
            Assert.Equal("A7Q-1001", GeoEncode.Decryption(geo.GetEncodePro("A7Q-1001")));

            // Codes built directly with Key.Encryption at 256 take the form 'prefix,digits'.
            // Decryption returns the prefix only for the first digit string; changing its last
            // digit or shortening it gives an empty string, as does text that is not a code.
            Key key = new Key();
            Assert.Equal("A7Q", GeoEncode.Decryption(key.Encryption(256, "A7Q,12345621")));
            Assert.Equal("", GeoEncode.Decryption(key.Encryption(256, "A7Q,12345622")));
            Assert.Equal("", GeoEncode.Decryption(key.Encryption(256, "A7Q,123456")));
            Assert.Equal("", GeoEncode.Decryption("not a code"));
        }

        [Fact]
        public void GeoCodeUrlIsSignedOverPathAndQuery()
        {
            // Each pair is a raw address and its expected URL form: the '+' and the spaces become
            // %20, the trailing space is dropped, and '&' and '#' are percent-encoded so they
            // cannot split the query.
            foreach (string[] c in new[] { new[] { "1 Main St+Ottawa ", "1%20Main%20St%20Ottawa" }, new[] { "12 Bank & Queen St #4", "12%20Bank%20%26%20Queen%20St%20%234" } })
            {
                string url = new GeoCode().GetGeoCodeUrl(c[0]);

                string pathAndQuery = "/maps/api/geocode/json?address=" + c[1] + "&sensor=false&language=en-EN&client=gme-YOUR_CLIENT_ID";
                // The host is not part of the signed text: the HMAC covers only the ASCII path and
                // query, keyed with the Base64-decoded signing key.
                byte[] hash = new HMACSHA1(Convert.FromBase64String("YOUR/URL/SIGNING/KEY")).ComputeHash(Encoding.ASCII.GetBytes(pathAndQuery));
                // The Base64 signature is made URL-safe by swapping '+' for '-' and '/' for '_'.
                string signature = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
                Assert.Equal("http://maps.googleapis.com" + pathAndQuery + "&signature=" + signature, url);
            }
        }

        [Fact]
        public void GoogleDataReadsTheBodyOnlyOnAcceptedStatus()
        {
            // Next(2000) gives a port from 18000 to 19999, which lowers the chance of clashing
            // with another listener; HttpListener prefixes must end in '/'.
            int port = 18000 + new Random().Next(2000);
            string prefix = "http://127.0.0.1:" + port + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // GetContext throws once the listener is stopped, which ends this
                        // background loop.
                        try { ctx = listener.GetContext(); } catch { return; }
                        // Only '/ok' gets 200. Any other path gets 201 with the same body, so an
                        // empty result below shows the body is read only on 200 and not on other
                        // success codes.
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/ok" ? 200 : 201;
                        byte[] body = Encoding.UTF8.GetBytes("{\"results\":[\"Ottawa\"]}");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                });

                GeoCode geo = new GeoCode();
                Assert.Equal("{\"results\":[\"Ottawa\"]}", geo.GetGoogleDdata(prefix + "ok"));
                Assert.Equal("", geo.GetGoogleDdata(prefix + "created"));
                listener.Stop();
            }
        }
    }
}
