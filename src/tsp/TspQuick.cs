/*
 * Finds the exact shortest round trip from a chosen start by trying every ordering of the other
 * points. Solution fills a matrix of whole-metre distances and sets V, which
 * travllingSalesmanProblem reads, so Solution must run first. The search walks all permutations in
 * lexicographic order with findNextPermutation and keeps the cheapest. The returned list leaves
 * out the start index, and the leg back to the start closes the trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FrimsLib.tsp
{
    public class TspQuick
    {
        private int V = 4;
        private int[][] distances;
        public List<int> Solution(List<Location> locs, int start)
        {
            V = locs.Count;
            distances = new int[V][];
            for (int i = 0; i < V; i++)
            {
                distances[i] = new int[V];
                for (int j = 0; j < V; j++)
                {
                    if (i == j) distances[i][j] = 0;
                    else distances[i][j] = (int)Distance(locs[i], locs[j]);
                }
            }
            List<int> solution = travllingSalesmanProblem(distances, start);
            return solution;
        }

        public double Distance(Location p, Location q)
        {
            double lat1 = p.Latitude * Math.PI / 180.0;
            double lat2 = q.Latitude * Math.PI / 180.0;
            double dLon = (q.Longitude - p.Longitude) * Math.PI / 180.0;
            double radius = 6.371e+06;
            double dist = Math.Acos(Math.Max(-1, Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(dLon)))) * radius;
            return dist;
        }

        public List<int> travllingSalesmanProblem(int[][] graph, int s)
        {
            List<int> solution = new List<int>();
            // store all vertex apart from source vertex
            for (int i = 0; i < V; i++)
                if (i != s)
                    solution.Add(i);

            List<int> best = new List<int>(solution);

            // store minimum weight Hamiltonian Cycle
            int min_path = Int32.MaxValue;
            // The search starts from ascending order, the lexicographically first permutation, so
            // the loop visits all (V-1)! orderings: 362,880 for ten points.
            do
            {

                // store current Path weight(cost)
                int current_pathweight = 0;

                // compute current path weight
                int k = s;
                for (int i = 0; i < solution.Count; i++)
                {
                    current_pathweight += graph[k][solution[i]];
                    k = solution[i];
                }
                current_pathweight += graph[k][s];

                // update minimum
                if (current_pathweight < min_path)
                {
                    // The strict less-than keeps the first of several equally short tours.
                    min_path = current_pathweight;
                    best = new List<int>(solution);
                }

            } while (findNextPermutation(solution));

            return best;
        }

        public List<int> swap(List<int> data, int left, int right)
        {
            int temp = data[left];
            data[left] = data[right];
            data[right] = temp;
            return data;
        }

        public List<int> reverse(List<int> data, int left, int right)
        {
            while (left < right)
            {
                int temp = data[left];
                data[left++] = data[right];
                data[right--] = temp;
            }
            return data;
        }

        public Boolean findNextPermutation(List<int> data)
        {
            // An empty or one-element list has no next ordering, so a tour through one or two
            // points is costed once.
            if (data.Count <= 1)
                return false;

            int last = data.Count - 2;
            while (last >= 0)
            {
                // Finds the rightmost position whose value is smaller than its successor;
                // everything after that position is descending.
                if (data[last] < data[last + 1])
                {
                    break;
                }
                last--;
            }
            // beyond the first permutation
            if (last < 0)
                return false;

            // For example, [1,3,2] gives last 0 and the rightmost larger value 2 at index 2.
            // Swapping yields [2,3,1], and reversing the tail gives [2,1,3]. The list is changed
            // in place, so the caller's list advances.
            int nextGreater = data.Count - 1;

            for (int i = data.Count - 1; i > last; i--)
            {
                if (data[i] > data[last])
                {
                    nextGreater = i;
                    break;
                }
            }
            // 调换两个数
            data = swap(data, nextGreater, last);
            // 将L+1作为起点,直到数列结尾reverse这数列
            data = reverse(data, last + 1, data.Count - 1);
            return true;
        }
    }
}
