// Stand-in for the Google Maps directions service: the types and members geo/RoutePro.cs uses.
// The answer is computed from the request's points: one leg between each pair of stops in the
// order given, with the straight-line distance in metres where both ends have coordinates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common;
using GoogleApi.Entities.Maps.Common.Enums;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.Directions.Response;

namespace GoogleApi.Entities.Common.Enums
{
    public enum Status { Ok, ZeroResults }
}

namespace GoogleApi.Entities.Common
{
    public class Address
    {
        public string String { get; private set; }
        public Address(string address) { String = address; }
    }
}

namespace GoogleApi.Entities.Maps.Common.Enums
{
    public enum TravelMode { Driving }
}

namespace GoogleApi.Entities.Maps.Common
{
    public class CoordinateEx
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public CoordinateEx(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
    }

    public class LocationEx
    {
        public CoordinateEx Coordinate { get; private set; }
        public Address Address { get; private set; }
        public LocationEx(CoordinateEx coordinate) { Coordinate = coordinate; }
        public LocationEx(Address address) { Address = address; }
    }

    public class WayPoint
    {
        public LocationEx Location { get; private set; }
        public bool IsVia { get; private set; }
        public WayPoint(LocationEx location, bool isVia) { Location = location; IsVia = isVia; }
    }
}

namespace GoogleApi.Entities.Maps.Directions.Request
{
    public class DirectionsRequest
    {
        public string Key { get; set; }
        public bool OptimizeWaypoints { get; set; }
        public TravelMode TravelMode { get; set; }
        public LocationEx Origin { get; set; }
        public LocationEx Destination { get; set; }
        public IEnumerable<WayPoint> WayPoints { get; set; }
    }
}

namespace GoogleApi.Entities.Maps.Directions.Response
{
    public class DirectionsResponse
    {
        public Status Status { get; set; }
        public string RawJson { get; set; }
    }
}

namespace GoogleApi
{
    public static class GoogleMaps
    {
        public static class Directions
        {
            /// <summary>
            /// Nothing is sent over the network, unlike the library, which calls Google's
            /// Directions service. Key, TravelMode, OptimizeWaypoints, each waypoint's IsVia and
            /// httpEngineOptions are ignored, and Status is always Ok, where Google can answer
            /// ZeroResults or an error status.
            /// </summary>
            public static DirectionsResponse Query(DirectionsRequest request, object httpEngineOptions)
            {
                List<LocationEx> stops = new List<LocationEx> { request.Origin };
                stops.AddRange((request.WayPoints ?? Enumerable.Empty<WayPoint>()).Select(w => w.Location));
                stops.Add(request.Destination);
                StringBuilder json = new StringBuilder("{\"routes\":[{\"legs\":[");
                for (int i = 1; i < stops.Count; i++)
                {
                    if (i > 1)
                        json.Append(',');
                    json.Append("{\"start\":").Append(Describe(stops[i - 1])).Append(",\"end\":").Append(Describe(stops[i]));
                    if (stops[i - 1].Coordinate != null && stops[i].Coordinate != null)
                        json.Append(",\"distance\":{\"value\":").Append(Metres(stops[i - 1].Coordinate, stops[i].Coordinate).ToString("0", CultureInfo.InvariantCulture)).Append('}');
                    json.Append('}');
                }
                json.Append("]}],\"status\":\"OK\"}");
                return new DirectionsResponse { Status = Status.Ok, RawJson = json.ToString() };
            }

            static string Describe(LocationEx location)
            {
                if (location.Coordinate != null)
                    return string.Format(CultureInfo.InvariantCulture, "{{\"lat\":{0},\"lng\":{1}}}", location.Coordinate.Latitude, location.Coordinate.Longitude);
                return "\"" + location.Address.String.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }

            /// <summary>
            /// Gives the great-circle (haversine) distance on a sphere with a radius of 6371 km,
            /// not the road distance Google reports for a leg.
            /// </summary>
            static double Metres(CoordinateEx a, CoordinateEx b)
            {
                double rad = Math.PI / 180;
                double h = Math.Pow(Math.Sin((b.Latitude - a.Latitude) * rad / 2), 2)
                    + Math.Cos(a.Latitude * rad) * Math.Cos(b.Latitude * rad) * Math.Pow(Math.Sin((b.Longitude - a.Longitude) * rad / 2), 2);
                return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
            }
        }
    }
}
