using System;

namespace FrimsLib.tsp
{
    /// <summary>
    /// Immutable point; the coordinates are set once in the constructor.
    /// </summary>
    public sealed class Location
    {
        public Location(long id, double lat, double lon)
        {
            this.Id = id;
            this.Latitude = lat;
            this.Longitude = lon;
        }

        public long Id { get; private set; }

        /// <summary>
        /// Latitude in decimal degrees
        /// </summary>
        public double Latitude { get; private set; }

        /// <summary>
        /// Longitude in decimal degrees
        /// </summary>
        public double Longitude { get; private set; }

        /**
	 * Distance between two points on the earth's surface.
	 * 
	 * Unit: miles by default, 'K' for kilometres, 'N' for nautical miles.
	 * 
	 * @param other                 the other point
	 * @param unit                  length unit
	 * @return the distance between the two points
	 */
        public double GetDistance(Location other, char unit)
        {
            return distance(Latitude, Longitude, other.Latitude, other.Longitude, unit);
        }

        private double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            // Identical points return exactly 0, because rounding could otherwise push the cosine
            // slightly past 1, where Math.Acos yields NaN.
            if ((lat1 == lat2) && (lon1 == lon2))
            {
                return 0;
            }
            else
            {
                double theta = lon1 - lon2;
                double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2))
                    + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2))
                    * Math.Cos(deg2rad(theta));
                dist = Math.Acos(Math.Max(-1, Math.Min(1, dist)));
                dist = rad2deg(dist);
                // Degrees of arc times 60 gives nautical miles, times 1.1515 gives statute miles.
                // Example: 1 degree is 69.09 miles, or 111.19 km.
                dist = dist * 60 * 1.1515;
                // Any unit other than 'K' or 'N' leaves the result in miles.
                if (unit == 'K')
                {
                    dist *= 1.609344;
                }
                else if (unit == 'N')
                {
                    dist *= 0.8684;
                }
                return dist;
            }
        }

        private double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private double rad2deg(double rad)
        {
            return rad / Math.PI * 180.0;
        }
    }

}
