/*
 * Carries one message as eleven strings. It is the JSON shape that MessageAddProcess parses from
 * callers and returns in GetList results, and it holds the values GetInsertSql writes to
 * Brims.dbo.Messages.
 */
namespace FrimsLib.model
{
    public class MessageObject
    {
        public string Msg_From
        {
            get;
            set;
        }
        public string Msg_To
        {
            get;
            set;
        }
        public string OD_ID
        {
            get;
            set;
        }
        public string Msg_Short
        {
            get;
            set;
        }
        public string Msg_Info
        {
            get;
            set;
        }
        public string Msg_Status
        {
            get;
            set;
        }
        /// <summary>
        /// GetInsertSql overwrites this and Msg_SendTime with the current server time.
        /// </summary>
        public string Msg_TimeStamp
        {
            get;
            set;
        }
        public string Msg_SendTime
        {
            get;
            set;
        }
        /// <summary>
        /// Filled only when reading; GetInsertSql does not write it.
        /// </summary>
        public string Read_time
        {
            get;
            set;
        }
        public string orig_msg_id
        {
            get;
            set;
        }
        public string Msg_Urgent
        {
            get;
            set;
        }
    }
}
