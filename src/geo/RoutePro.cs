/*
 * Asks the Google Maps Directions service for a driving route through a list of orders and returns
 * the raw JSON of a successful reply. The first order becomes the origin and the last the
 * destination. Each order in between becomes a waypoint, which the service may reorder because
 * OptimizeWaypoints is set. setLocation turns each order into coordinates, or into its address
 * when the coordinates are unset.
 */
using GoogleApi;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common;
using GoogleApi.Entities.Maps.Common.Enums;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.Directions.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FrimsLib.geo
{
    class RoutePro
    {

        public string GetRoute(List<GeoOrder> geoOrders, out string err)
        {
            err = null;

            string strRouteJson = "";

            DirectionsRequest request = new DirectionsRequest();
            request.Key = "YOUR_GOOGLE_API_KEY";
            request.OptimizeWaypoints = true;
            request.TravelMode = TravelMode.Driving;

            // With one order, origin and destination are the same and there are no waypoints. An
            // empty list makes geoOrders[0] throw outside the try.
            int intLast = geoOrders.Count - 1;

            request.Origin = setLocation(geoOrders[0]);
            request.Destination = setLocation(geoOrders[intLast]);

            List<WayPoint> wayPoints = new List<WayPoint>();


            for (int a = 1; a < intLast; a++)
            {
                LocationEx location = setLocation(geoOrders[a]);
                WayPoint wayPoint = new WayPoint(location, false);
                wayPoints.Add(wayPoint);
            }

            request.WayPoints = wayPoints.AsEnumerable();

            try
            {
                DirectionsResponse response = GoogleApi.GoogleMaps.Directions.Query(request,null);

                      // A null reply or a non-Ok status returns "" with err left null; only an
                      // exception sets err.
                      if(response != null && response.Status == GoogleApi.Entities.Common.Enums.Status.Ok)
                   { 
                    strRouteJson = response.RawJson;
                   }
                   
            }
            catch(Exception ex)
            {
                err = "Google Directions Error: " + ex.Message;
            }

            return strRouteJson;
        }

        private LocationEx setLocation(GeoOrder geoOrder)
        {
            LocationEx location;
         
            // Zero in either coordinate counts as unset, so (0, 45) is sent as the Address text
            // instead.
            if (geoOrder.Latitude != 0 && geoOrder.Longitude != 0)
            {
                CoordinateEx coordinate = new CoordinateEx(geoOrder.Latitude, geoOrder.Longitude);

                location = new LocationEx(coordinate);
            }
            else
            {
                GoogleApi.Entities.Common.Address address = new GoogleApi.Entities.Common.Address(geoOrder.Address);

                location = new LocationEx(address);
            }

            return location;
        }
    }
}
