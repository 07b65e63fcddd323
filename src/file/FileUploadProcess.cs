/*
 * Receives one file as a single binary stream and hands it to a storage class chosen by the
 * header's Mode. UploadFile reads the whole stream, takes a 4-byte big-endian header length,
 * decodes that many bytes as a JSON FileHead, and treats the rest as content. Decode checks the
 * header's encrypted code against its checksum and looks up the user into the userInfo field.
 * SaveFile then passes userInfo, the header and the content to the matching storage class, so
 * Decode must succeed first.
 */
using System;
using System.Text;
using System.Web;
using FrimsLib.safe;

namespace FrimsLib.file
{
    /// <summary>
    /// Header parsed from the upload's JSON section. Code and Value carry the encrypted user code
    /// and its checksum, Mode selects the storage class, and Name supplies only the extension. The
    /// storage classes write Type, Note and Unit.
    /// </summary>
    class FileHead
    {
        public string Code { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string Mode { get; set; }
        public int Type { get; set; }
        public string Note { get; set; }
        public string Unit { get; set; }
        public string Data { get; set; }
    }


    class FileUploadProcess
    {
               // Processing mode
        public const string ORD = "ORD"; // Order file
        public const string OIMG = "OIMG"; // Order image
        public const string DOC = "DOC"; // Doc files
        public const string ULOG = "ULOG"; // Upload Log files
        public const string SGN = "SGN"; // Signature files
        public const string OTHS = "OTHS"; // Other files

        public const string UOD = "UOD";
        public const string UOI = "UOI";
        public const string UDD = "UDD";
        public const string UDI = "UDI";
        
        /// <summary>
        /// Written by Decode through CheckUser and read by SaveFile, so an instance holds the user
        /// of its latest upload.
        /// </summary>
        BasicUserInfo userInfo;

        public Result UploadFile(System.IO.Stream stream)
        {

            Result res = null;

            int intIdx = 0; 

            // Exceptions from reading, slicing, decoding or saving land in the catch below and
            // become an Error Result carrying the exception's message.
            try
            {
                byte[] data = ReadToEnd(stream);
                stream.Close();

                // For example, bytes 00 00 01 2C declare a 300-byte header at bytes 4–303; a
                // 1,304-byte upload then leaves 1,000 content bytes.
                byte[] lengthData = new byte[4];
                Array.Copy(data, intIdx, lengthData, 0, 4);
                intIdx += 4;

                int headLength = GetInteger(lengthData);
                // Zero is rejected here. A negative length makes the allocation throw, and a
                // length past the end makes Array.Copy throw; the catch handles both.
                if (headLength == 0)
                {
                    res = new Result();
                    res.status = "Error";
                    res.data.Add("Data Format Error.");
                    return res;
                }

                byte[] headData = new byte[headLength];
                Array.Copy(data, intIdx, headData, 0, headLength);
                intIdx += headLength;

                // Encoding.Default is the platform's default encoding, so the client must encode
                // the JSON header the same way.
                string json = System.Text.Encoding.Default.GetString(headData);

                FileHead head = null;

                res = Decode(json, out head);
                if (res != null) // Error
                {
                    return res;
                }

                // Calculate content data
                int intContentLength = data.Length - intIdx;
                // The content may be zero bytes, in which case an empty file is saved.
                byte[] contentData = new byte[intContentLength];
                Array.Copy(data, intIdx, contentData, 0, intContentLength);

                // Save file
                res = SaveFile(head, contentData);
            
            }
            catch(Exception e)
            {
                res = new Result();
                res.status = "Error";
                res.data.Add(e.Message);
            }

            // Storage classes return null on success, so callers receive a non-null Result either
            // way.
            if (res == null) res = new Result();

            return res;
        }

        /// <summary>
        /// Returns the stream's bytes in an array sized exactly to them. A seekable stream is read
        /// from position 0 and has its position restored; any other stream is read from where it
        /// stands.
        /// </summary>
        private byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer triggers one probe byte. For a 5,000-byte stream, 4,096 bytes
                    // fill the buffer, the probe returns byte 4,097, the buffer doubles to 8,192,
                    // and the next Read adds the last 903. At exactly 4,096 bytes the probe
                    // returns -1, and the next Read asks for 0 bytes, ending the loop.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the spare capacity; a buffer that is exactly full is returned as is.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }

                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
        /// <summary>
        /// Reverses the bytes because BitConverter follows the machine's byte order. On a
        /// little-endian machine, 00 00 01 2C becomes 300. If an exception occurs, the result stays
        /// 0, which UploadFile rejects.
        /// </summary>
        private int GetInteger(byte[] data)
        {
            int intVal = 0;
            byte[] numByte = new byte[4];
            numByte[0] = data[3];
            numByte[1] = data[2];
            numByte[2] = data[1];
            numByte[3] = data[0];
            try
            {
                intVal = BitConverter.ToInt32(numByte, 0);
            }
            catch (Exception)
            {
            }
            return intVal;
        }


        private string WriteFile(string filename, byte[] f_bytes)
        {

            string strErr = null;

            try
            {
                System.IO.File.WriteAllBytes(filename, f_bytes);
            }
            catch (Exception e)
            {
                strErr = e.Message;
            }

            return strErr;

        }

        /// <summary>
        /// Decrypts Code with KEY256 and splits the text. Past five characters, the last five are
        /// the checksum and the rest is the user value: 12 characters give a 7-character value and
        /// a 5-character sum. Shorter text serves as both. The checksum is tested against Value
        /// read as an integer, and CheckUser then fills userInfo. Returns null when both checks
        /// pass.
        /// </summary>
        private Result Decode(string json, out FileHead head)
        {

            Result res = null;

            head = null;

            try
            {

                head = Json.Deserialize<FileHead>(json);

                string decValues = Encode.Decryption(Encode.KEY256, head.Code);
                string strVal = decValues;
                string strSum = decValues;

                if (decValues.Length > 5)
                {
                    strVal = decValues.Substring(0, decValues.Length - 5);
                    strSum = decValues.Substring(decValues.Length - 5);
                }

                bool bolCheck = Utilities.CheckSum(strSum, Utilities.getInteger(head.Value));
                if (!bolCheck)
                {
                    res = new Result();
                    res.status = "Error";
                    res.data.Add("Wrong Format");
                    return res;
                }

                FrimsLib.safe.BasicUserProcess up = new FrimsLib.safe.BasicUserProcess();

                res = up.CheckUser(strVal, out userInfo);
                // A non-null CheckUser Result becomes the upload's response unchanged.
                if (res != null) // Find user or check password has problem
                {
                    return res;
                }

               
            }
            catch (Exception e)
            {
                res = new Result();
                res.status = "Error";
                res.data.Add(e.Message);
            }

            return res;

        }


        /// <summary>
        /// Mode is matched with case-sensitive equality, so "doc" or a null Mode goes to OtherFile
        /// along with OTHS.
        /// </summary>
        private Result SaveFile(FileHead head, byte[] f_bytes)
        {
            
            Result res = null;

            string strMode = head.Mode;

            if (strMode == DOC)
            {
                DocFile dc = new DocFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }
            else if (strMode == ORD)
            {
                OrderFile dc = new OrderFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }
            else if (strMode == OIMG)
            {
                OrderImgFile dc = new OrderImgFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }
            else if (strMode == ULOG)
            {
                UploadLogFile dc = new UploadLogFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }
            else if (strMode == SGN)
            {
                SignatureFile dc = new SignatureFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }
            else
            {
                OtherFile dc = new OtherFile();
                res = dc.SaveFile(userInfo, head, f_bytes);
            }

            return res;

        }

    }
}
