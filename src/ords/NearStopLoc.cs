/*
 * Holds a latitude/longitude pair and a timestamp as text; the constructor starts both coordinates
 * at 0 and the timestamp as an empty string rather than null.
 */
using System;
using System.Web;

namespace FrimsLib.ords
{
    public class NearStopLoc
    {
        public Double Loc_Lat
        {
            get;
            set;
        }
        public Double Loc_Long
        {
            get;
            set;
        }
        public string Local_TimeStamp
        {
            get;
            set;
        }

        public NearStopLoc()
        {
            Loc_Lat = 0;
            Loc_Long = 0;
            Local_TimeStamp = "";
        }
    }
}
