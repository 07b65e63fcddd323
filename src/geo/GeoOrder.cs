/*
 * Holds one order's number, address and coordinates, which are zero or empty after construction,
 * plus the maps key constant that GeoProcess.GetMapSrc appends to its script URL.
 */
using System;
using FrimsLib.ords;

namespace FrimsLib.geo
{
    public class GeoOrder
    {
        public Int64 Id { get; set; }
        public Int64 OrderNo { get; set; }
        public string Address { get; set; }
        public Double Latitude { get; set; }
        public Double Longitude { get; set; }

        public GeoOrder()
        {
            Id = 0;
            OrderNo = 0;
            Address = "";
            Latitude = 0.0;
            Longitude = 0.0;
        }
    }

    internal class GeoParameters
    {
        public const string MAP_KEY = "YOUR_GOOGLE_MAPS_API_KEY";
    }




}
