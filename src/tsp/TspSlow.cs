using System;
using System.Collections.Generic;
using System.Linq;

namespace FrimsLib.tsp
{
    /// <summary>
    /// Exact solver by brute force: it scores all (n-1)! orderings of the non-start points, so 10
    /// locations means 362880 tours.
    /// </summary>
    public class TspSlow
    {
        /// <summary>
        /// Solution overwrites this value. Calling travllingSalesmanProblem directly uses whatever
        /// V was last set to, initially 4, which must match the graph size.
        /// </summary>
        private int V = 4;
        private double[][] distances;

        public List<int> Solution(List<Location> locs, int start)
        {
            V = locs.Count;
            distances = new double[V][];
            for (int i = 0; i < V; i++)
            {
                distances[i] = new double[V];
                for (int j = 0; j < V; j++)
                {
                    if (i == j)
                        distances[i][j] = 0;
                    else
                        distances[i][j] = Distance(locs[i], locs[j]);
                }
            }
            // The result excludes start; the tour is start, then the list in order, then back to
            // start.
            List<int> soln = travllingSalesmanProblem(distances, start);

            return soln;
        }
        /// <summary>
        /// Calculate the distance between point p (Latitude1, Longitude1) and point q (Latitude2, Longitude2).
        /// Using the spherical law of cosines.
        /// <code>
        /// var c = sin(lat1)sin(lat2) + cos(lat1)cos(lat2)cos(lon2-lon1);
        /// var d = acos(c) R;
        /// </code>
        /// </summary>
        /// <returns>The distance in meters.</returns>
        public double Distance(Location p, Location q)
        {
            double lat1 = p.Latitude * Math.PI / 180;
            double lat2 = q.Latitude * Math.PI / 180;
            double deltaLon = (q.Longitude - p.Longitude) * Math.PI / 180;
            double R = 6.371e+6; // Earth’s radius (meters),
            // The clamp keeps rounding from pushing the cosine just outside [-1, 1] for nearly
            // identical points, which would make Acos return NaN.
            double distance = Math.Acos(Math.Max(-1, Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(deltaLon)))) * R;

            return distance;
        }

        /// <summary>
        /// 旅行SalesmanProblem;
        /// </summary>
        /// <param name="graph">各点间距离表；</param>
        /// <param name="s">出发点id</param>
        public List<int> travllingSalesmanProblem(double[][] graph, int s)
        {
            //store all vertex apart from source vertex
            List<int> vertex = new List<int>();
            // Ascending order is the first permutation, so the loop enumerates every ordering
            // exactly once and ends at descending order.
            for (int i = 0; i < V; i++)
                if (i != s)
                    vertex.Add(i);
            double min_path = double.MaxValue;
            // With a single location, vertex is empty and the empty list is returned.
            List<int> best_path = new List<int>(vertex);
            do
            {
                double current_pathweight = 0;
                int k = s;
                for (int i = 0; i < vertex.Count; i++)
                {
                    current_pathweight += graph[k][vertex[i]];
                    k = vertex[i];
                }
                // The closing leg back to start is counted, so this scores round trips, not open
                // paths.
                current_pathweight += graph[k][s];
                // Strict comparison keeps the first tour found among equal lengths.
                if (current_pathweight < min_path)
                {
                    min_path = current_pathweight;
                    // A copy is taken because vertex keeps being permuted in place.
                    best_path = new List<int>(vertex);
                }
            } while (findNextPermutation(vertex));
            return best_path;
        }


        /// <summary>
        /// Mutates the list in place and returns the same instance.
        /// </summary>
        public List<int> swap(List<int> data, int left, int right)
        {
            var temp = data[left];
            data[left] = data[right];
            data[right] = temp;
            return data;
        }

        public List<int> reverse(List<int> data, int left, int right)
        {
            while (left < right)
            {
                var temp = data[left];
                data[left++] = data[right];
                data[right--] = temp;
            }
            return data;
        }

        public bool findNextPermutation(List<int> data)
        {
            // Algorithm:
            // 1. Starting from the rightmost element of the array, find an index i such that data[i] < data[i+1]. 
            // Therefore, i + 1 is the fist sequence that is not in descending order
            // 2. Now, find the successor to a[k] in the right side of the array then swap it with a[k] 
            // 3. Then, reverse the right side of a[k]. We can get it done by just switching elements 
            // in position until we reach the middle.
            // Example: Step 3: If we have 1 2 3 4 reverse to turn it to 4 3 2 1;

            // 1. if it only has 1 elements, return.
            if (data.Count <= 1) return false;

            int index = data.Count - 2;
            while (index >= 0)
            {
                if (data[index] < data[index + 1])
                {
                    break;
                }
                index--;
            }
            // 1.a. If the whole list is in descending order, there is no next permutation
            if (index < 0) return false;

            // 2. If we have multiple elements in the list already, check out the one 
            // that has the higher number at the end of the array.
            var indexB = data.Count - 1;

            // The suffix is descending, so the first larger element found from the right is the
            // smallest value greater than data[index].
            for (int indexA = data.Count - 1; indexA > index; indexA--)
            {
                if (data[indexA] > data[index])
                {
                    indexB = indexA;
                    break;
                }
            }
            // 3. Swap a[i], a[k]
            data = swap(data, indexB, index);
            // 4. Reverse a[i+1.....a[n-1] to a[n - 1]
            data = reverse(data, index + 1, data.Count - 1);
            return true;
        }
    }
}
