/*
 * Carries one RouteMng row. AddRouteMng fills RM_ID from the inserted key, and SetSeqence sets the
 * other values. The constructor starts the update time as an empty string rather than null.
 */
using System.Web;

namespace FrimsLib.ords
{
    public class RouteMngObject
    {  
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
        public long OD_UnitId
        {
            get;
            set;
        }
        public int OD_Type
        {
            get;
            set;
        }
        public string RM_UpdateTime
        {
            get;
            set;
        }
        public RouteMngObject()
        {
            RM_UpdateTime = "";
        }
    }
}
