/*
 * Sends a plain-text error notice about one asset through SMTP to a single fixed support address,
 * and swallows any failure inside the send so the caller gets no error back.
 */
using System.Net.Mail;
using System.Threading;

namespace FrimsLib.basic
{
    internal class EmailNotice
    {
        private const string SMTP_HOST = "mx2.corp.example";    //server
        private const string FAX = "@rcfax.com";                //fax

        private const string FROM = "dtis@transport.example";
        private const string DISPLAY = "FRIMS Wcf Error";

        public static void Send(string assetId, string strBody)
        {
            // Declared outside the try so the finally block can dispose the message even when
            // building or sending it throws.
            MailMessage msg = null;
            try
            {
                msg = new MailMessage();
                msg.From = new MailAddress(FROM, DISPLAY);
                msg.To.Add(new MailAddress("support@itsolutions.example"));
                msg.Subject = "FRIMS Wcf Error (AssetId: " + assetId + ")";
                msg.Body = strBody + "\n";
                using (SmtpClient smtp = new SmtpClient(SMTP_HOST))
                    smtp.Send(msg);
                // Runs only after a successful send, so a successful call takes at least 200 ms
                // longer.
                Thread.Sleep(200);
            }
            catch { }
            finally
            {
                if (msg != null) msg.Dispose();
            }
        }
    }
}
