/*
 * Carries one RouteSqe row, linking an order to a route with its position RS_Sqe, counted from 1
 * by SetSeqence; AddRouteSqe fills RS_ID from the inserted key.
 */
using System.Web;

namespace FrimsLib.ords
{
    public class RouteSqeObject
    {
        public long RS_ID
        {
            get;
            set;
        }
        public long RM_ID
        {
            get;
            set;
        }
        public long OD_ID
        {
            get;
            set;
        }
        public int RS_Sqe
        {
            get;
            set;
        }
        public string RS_UpdateTime
        {
            get;
            set;
        }
        public RouteSqeObject()
        {
            RS_UpdateTime = "";
        }
    }
}
