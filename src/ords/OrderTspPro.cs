/*
 * Puts a set of orders into visiting order. Each order becomes a Location carrying its id and
 * coordinates. Algorithm receives the start and destination locations with a population size of
 * 114, and the path it returns is mapped back to copies of the matching orders.
 */
using FrimsLib.model;
using FrimsLib.tsp;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FrimsLib.ords
{
    // Order TravelingSalesmanProblem Processing
    public class OrderTspPro
    {
        private const int _populationCount = 114;  // defines the size of the initial population

        /// <summary>
        /// Matching is by ID: each path location yields a copy of the first destination order with
        /// that id. A location that matches no destination is skipped, so the start order appears
        /// only if it is also a destination.
        /// </summary>
        public List<Order> BestSolutionOrders(Order start_order, List<Order> des_orders)
        {
            List<Order> path_orders = new List<Order>();
            //Order Class -> Location Class
            Location start_loc = GetLocation(start_order);

            //Order Class -> Location Class
            Location[] des_locs = GetDesLocation(des_orders).ToArray();

            Location[] bestSolution = BestSolution(start_loc, des_locs);
            foreach (Location mdes_loc in bestSolution)
            {
                foreach (Order order in des_orders)
                {
                    if (mdes_loc.Id == order.ID)
                    {
                        Order path_order = new Order();
                        path_order.ID = order.ID;
                        path_order.Ord = order.Ord;
                        path_order.Adr = order.Adr;
                        path_order.Lat = order.Lat;
                        path_order.Lon = order.Lon;
                        path_orders.Add(path_order);
                        break;
                    }
                }

            }
            return path_orders;
        }

        /** Order Class -> Location Class
        */
        public List<Location> GetDesLocation(List<Order> des_orders)
        {
            List<Location> des_locs = new List<Location>();
            foreach (Order order in des_orders)
            {
                Location des_loc = GetLocation(order);
                des_locs.Add(des_loc);
            }
            return des_locs;
        }

        /** Order Class -> Location Class
         */
        public Location GetLocation(Order order)
        {
            Location loc = new Location(order.ID, order.Lat, order.Lon);
            return loc;
        }

        public Location[] BestSolution(Location startLocation, Location[] destinations)
        {
            Algorithm algo = new Algorithm(startLocation, destinations, _populationCount);
            Location[] bestPath = algo.GetBestSolutionSoFar().ToArray();
            return bestPath;
        }
    }
}
