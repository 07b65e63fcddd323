/*
 * Builds, signs and fetches a maps geocoding request, alongside plain holders for coordinates and
 * route legs. GetGeoCodeUrl puts the escaped address and client parameters into the URL and hands
 * it to Sign, which appends an HMAC-SHA1 signature computed over the path and query.
 * GetGoogleDdata then sends the GET request and, through ReadFully, returns the response body as
 * UTF-8 text. It returns an empty string on a failed response or on any status other than 200 or
 * 202.
 */
using System;
using System.Linq;
using System.Resources;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;



namespace FrimsLib.geo
{
    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public GeoCoordinate()
        {
            Latitude = 0.0;
            Longitude = 0.0;
        }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    public class GeoRouteLeg
    {
        public String StartAddress { get; set; }
        public String EndAddress { get; set; }
        public String Duration { get; set; }
        public String Distance { get; set; }
        public GeoCoordinate StartLocation { get; set; }
        public GeoCoordinate EndLocation { get; set; }
    }


    internal class Direction
    {
        public Direction()
        {

        }


    }

    public class GeoCode
    {
        public String GetGeoCodeUrl(String strAdd)
        {
            String url;
            StringBuilder tmp = new StringBuilder(6);
            tmp.Append("http://maps.googleapis.com/maps/api/geocode/json?address=");
            // A trailing space is trimmed and "+" becomes a space, then the address is encoded so
            // that "&" or "#" in it stays part of the address.
            tmp.Append(Uri.EscapeDataString(strAdd.TrimEnd().Replace("+", " ")));
            tmp.Append("&sensor=false&language=en-EN&client=gme-YOUR_CLIENT_ID");
            url = tmp.ToString();
            url = Sign(url);
            return url;
        }

        private String Sign(String url)
        {
            String key = "YOUR_URL_SIGNING_KEY";
            ASCIIEncoding encoding = new ASCIIEncoding();
            // The key is stored in URL-safe Base64, so '-' and '_' are mapped back to '+' and '/'
            // before decoding; text that still is not valid Base64 makes FromBase64String throw.
            string usablePrivateKey = key.Replace("-", "+").Replace("_", "/");
            byte[] privateKeyBytes = Convert.FromBase64String(usablePrivateKey);
            Uri uri = new Uri(url);
            // Only the path and query are signed, not the scheme or host; the query keeps its
            // percent-escapes, so the signed bytes match the text that is sent.
            byte[] encodedPathAndQueryBytes = encoding.GetBytes(uri.LocalPath + uri.Query);

            // compute the hash
            HMACSHA1 algorithm = new HMACSHA1(privateKeyBytes);
            byte[] hash = algorithm.ComputeHash(encodedPathAndQueryBytes);

            // convert the bytes to string and make url-safe by replacing 
            // '+' and '/' characters
            string signature = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");

            // Add the signature to the existing URI.
            string signedUrl = uri.Scheme + "://" + uri.Host + uri.LocalPath + uri.Query + "&signature=" + signature;

            return signedUrl;
        }

        public String GetGoogleDdata(String strUrl)
        {
            

            HttpWebResponse webResp = null;
            HttpWebRequest webReq = null;
            Stream respStream = null;
            // Create runs outside the try, so a malformed URL throws to the caller instead of
            // returning an empty string.
            webReq = (HttpWebRequest)WebRequest.Create(strUrl);
            byte[] buffer;
            String ret = "";
            try
            {
                webResp = (HttpWebResponse)webReq.GetResponse();
                // Only 200 and 202 are read; any other status leaves ret empty.
                if (webResp.StatusCode == HttpStatusCode.OK || webResp.StatusCode == HttpStatusCode.Accepted)
                {
                    using (respStream = webResp.GetResponseStream())
                    {
                        buffer = ReadFully(respStream);
                        respStream.Close();
                        respStream = null;
                        ret = System.Text.Encoding.UTF8.GetString(buffer);
                    }
                }
            }
            catch (WebException ex)
            {
                // The error response is closed so its connection is released; the method still
                // returns an empty string.
                if (ex.Response != null)
                    ex.Response.Close();
            }
            catch (Exception)
            {
            }
            
            // Reached after every caught exception too, so a response obtained before a later
            // failure is still closed.
            if (webResp != null)
            {
                webResp.Close();
            }

            return ret;
        }

        private byte[] ReadFully(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            byte[] chunk = new byte[1024];
            // Reads in chunks of up to 1024 bytes until Read returns 0, e.g. a 2500-byte body may
            // arrive as 1024, 1024 and 452 bytes.
            int bytesRead = stream.Read(chunk, 0, chunk.Length);

            while (bytesRead > 0)
            {
                ms.Write(chunk, 0, bytesRead);
                bytesRead = stream.Read(chunk, 0, chunk.Length);
            }

            byte[] buffer = ms.ToArray();
            ms.Close();
            
            return buffer;
        }
    }


}
