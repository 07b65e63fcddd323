/*
 * Orders a set of points into a short round trip by simulated annealing. Path copies the points
 * and precomputes every pairwise distance. solve then repeatedly proposes swapping two tour
 * positions and keeps the swap when it shortens the tour, or when it lengthens it with a chance
 * that falls as the temperature cools. order holds the current tour as indexes into points and is
 * what solve returns. Position 0 is never picked for a swap, so the first point stays first.
 */
using FrimsLib.geo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FrimsLib.tsp
{
    public class SalesMan
    {
        private Location[] points;
        private List<int> order;
        private List<double> distances;
        private int len;
        private readonly Random random = new Random();

        public double Distance(Location p, Location q)
        {
            double lat1 = p.Latitude * Math.PI / 180.0;
            double lat2 = q.Latitude * Math.PI / 180.0;
            double dLon = (q.Longitude - p.Longitude) * Math.PI / 180.0;
            // The radius is in metres, so results are in metres; one degree of longitude at the
            // equator gives 0.01745 × 6.371e6 ≈ 111,195 m. The clamp stops rounding just past ±1
            // from making Acos return NaN.
            double radius = 6.371e+06;
            double dist = Math.Acos(Math.Max(-1, Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(dLon)))) * radius;
            return dist;
        }

        public void Path(Location[] points)
        {
            len = points.Length;
            this.points = points;
            order = new List<int>();
            for (int i = 0; i < len; i++)
                order.Add(i);

            // This is a flattened len×len table in which the distance from point i to point j sits
            // at i*len + j. For len 3, the pair (2,1) is entry 7.
            distances = new List<Double>();
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; j < len; j++)
                    distances.Add(Distance(points[i], points[j]));
            }
        }

        private void change(Double temp)
        {
            int[] pos = randomPos();
            int i = pos[0], j = pos[1];
            var delta = delta_distance(i, j);
            double p = random.NextDouble();
            // A longer tour is still accepted with probability exp(-delta/temp); for example,
            // delta 50 at temp 100 gives about 0.61.
            if (delta < 0 || p < Math.Exp(-delta / temp))
            {
                swap(i, j);
            }
        }

        private Double size()
        {
            Double total = 0;
            for (int i = 0; i < len; i++)
            {
                total += Distance(i, (i + 1) % len);
            }
            return total;
        }

        private void swap(int i, int j)
        {
            int temp = order[i];
            order[i] = order[j];
            order[j] = temp;
        }

        private Double delta_distance(int i, int j)
        {
            var j_p = index(j - 1);
            var j_s = index(j + 1);
            var i_p = index(i - 1);
            var i_s = index(i + 1);

            var delta = Distance(j_p, i)
                 + Distance(i, j_s)
                 + Distance(i_p, j)
                 + Distance(j, i_s)
                 - Distance(i_p, i)
                 - Distance(i, i_s)
                 - Distance(j_p, j)
                 - Distance(j, j_s);

            // When the two positions are neighbours, the eight-edge sum subtracts the shared edge
            // twice too many, so it is added back twice.
            if (j_p == i || j_s == i)
                delta += 2 * Distance(i, j);

            return delta;
        }

        private int index(int i)
        {
            var idx = (i + this.len) % this.len;
            return idx;
        }

        private Location access(int i)
        {
            return points[order[index(i)]];
        }

        private Double Distance(int i, int j)
        {
            return distances[order[i] * len + order[j]];
        }

        private int[] randomPos()
        {
            int[] pos = new int[2];
            double p = random.NextDouble();
            double q = random.NextDouble();
            pos[0] = 1 + (int)(Math.Floor(p * (len - 1)));
            pos[1] = 1 + (int)(Math.Floor(q * (len - 1)));
            return pos;
        }

        public List<int> solve(Location[] points, double temp_coeff)
        {
            Path(points);
            if (points.Length < 2)
                return order;

            if ((int)Math.Round(temp_coeff) != 1)
                temp_coeff = 1 - Math.Exp(-10 - Math.Min(points.Length, 1e6) / 1e5);
            temp_coeff = 0.99996;
            // The temperature starts at 100 times the first leg and shrinks by 0.99996 each step.
            // With a first leg of 111,195 m that is about 751,000 steps. If the first two points
            // coincide, the temperature starts at 0 and the loop does not run.
            for (double temp = 100 * Distance(access(0), access(1)); temp > 1e-6; temp *= temp_coeff)
            {
                change(temp);
            }
            return order;
        }

    }
}
