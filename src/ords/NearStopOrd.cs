/*
 * Holds an order's id, number, status, company, stop coordinates and three times, all as public
 * string fields.
 */
using System.Web;

namespace FrimsLib.ords
{
    public class NearStopOrd
    {
        public string OD_ID;
        public string OD_OrderNo;
        public string OD_Status;
        public string OD_Company;
        public string OD_Stop_Lat;
        public string OD_Stop_Lon;
        public string OD_Ready_At;
        public string OD_Arrived;
        public string OD_Departed;

        /// <summary>
        /// Ids and status start as the text "0" and the other fields as empty strings, so no field
        /// is null after construction.
        /// </summary>
        public NearStopOrd()
        {
            OD_ID = "0";
            OD_OrderNo = "0";
            OD_Status = "0";
            OD_Company = "";
            OD_Stop_Lat = "";
            OD_Stop_Lon = "";
            OD_Ready_At = "";
            OD_Arrived = "";
            OD_Departed = "";
        }        
    }
}
