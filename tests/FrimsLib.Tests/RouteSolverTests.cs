/*
 * Checks the TspQuick, TspSlow, SalesMan, Algorithm and OrderTspPro route solvers on small layouts
 * whose best tour is known, plus Location distances and a Dijkstra helper. A round tour can be run
 * either way, so the ring and box checks accept an order or its reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrimsLib.dijkstra;
using FrimsLib.ords;
using FrimsLib.tsp;
using Xunit;

namespace FrimsLib.Tests
{
    public class RouteSolverTests
    {
        // Five points on a ring, listed out of ring order: the ring order is 0, 3, 1, 4, 2.
        static readonly Location[] Ring = new[] { 0, 144, 288, 72, 216 }
            .Select((deg, i) => new Location(i, 45 + 0.05 * Math.Sin(deg * Math.PI / 180), -75 + 0.05 * Math.Cos(deg * Math.PI / 180)))
            .ToArray();
        /// <summary>
        /// These are the ring after point 0, going each way round.
        /// </summary>
        static readonly int[] Around = { 3, 1, 4, 2 };
        static readonly int[] Back = { 2, 4, 1, 3 };

        static void AssertRing(IEnumerable<long> order)
        {
            int[] seq = order.Select(i => (int)i).ToArray();
            // The failure message shows the sequence that was produced.
            Assert.True(seq.SequenceEqual(Around) || seq.SequenceEqual(Back), string.Join(",", seq));
        }

        [Fact]
        public void ExactSolversGoRoundTheRing()
        {
            // Solution takes the start index and returns the visits without the start, four items
            // here.
            AssertRing(new TspQuick().Solution(Ring.ToList(), 0).Select(i => (long)i));
            AssertRing(new TspSlow().Solution(Ring.ToList(), 0).Select(i => (long)i));
        }

        [Fact]
        public void AnnealingKeepsTheStartAndGoesRoundTheRing()
        {
            // solve returns the start as its first element, unlike Solution.
            List<int> order = new SalesMan().solve(Ring, 1);
            Assert.Equal(0, order[0]);
            AssertRing(order.Skip(1).Select(i => (long)i));
        }

        // Corners A, D, B, C of a box at latitudes 45.47 and 45.74, where a point's cosine sum rounds
        // past 1, and a second stop at D; round the box from A is B, D, C or C, D, B.
        static readonly Location[] Box = new[] { new[] { 45.47, -75 }, new[] { 45.74, -74.7 }, new[] { 45.47, -74.7 }, new[] { 45.74, -75 }, new[] { 45.74, -74.7 } }
            .Select((c, i) => new Location(i, c[0], c[1])).ToArray();

        static void AssertRoundTheBox(IEnumerable<int> order)
        {
            // Each index maps to a letter through "ADBCD", so stop 4 reads as a second D; the
            // start, 0, is dropped.
            string corners = string.Concat(order.Where(i => i != 0).Select(i => "ADBCD"[i]));
            // The three-letter forms cover SalesMan, which is given only the first four points and
            // so has no second D.
            Assert.Contains(corners, new[] { "BDDC", "CDDB", "BDC", "CDB" });
        }

        [Fact]
        public void SolversGoRoundTheBoxWhenPointsShareAPlace()
        {
            AssertRoundTheBox(new TspSlow().Solution(Box.ToList(), 0));
            AssertRoundTheBox(new SalesMan().solve(Box.Take(4).ToArray(), 1));
        }

        [Fact]
        public void BestSolutionOrdersFindsTheRingOrderFromTheStart()
        {
            Order start = new Order { ID = 0, Lat = Ring[0].Latitude, Lon = Ring[0].Longitude };
            // Stops are given in reverse with Ord = 100 + id, and the result must keep each Ord
            // paired with its own id.
            List<Order> stops = Ring.Skip(1).Reverse().Select(l => new Order { ID = l.Id, Ord = 100 + l.Id, Lat = l.Latitude, Lon = l.Longitude }).ToList();

            List<Order> path = new OrderTspPro().BestSolutionOrders(start, stops);

            AssertRing(path.Select(o => o.ID));
            Assert.Equal(path.Select(o => 100 + o.ID), path.Select(o => o.Ord));
        }

        [Fact]
        public void GeneticSolverBeatsTheGivenOrderOnManyStops()
        {
            // Twelve stops along a line, given shuffled: the best path from the line's end visits
            // them by distance.
            Location start = new Location(0, 45, -75);
            Location[] stops = new[] { 7, 2, 11, 5, 9, 1, 12, 4, 8, 3, 10, 6 }
                .Select(i => new Location(i, 45, -75 + 0.01 * i)).ToArray();

            Location[] best = new Algorithm(start, stops, 114).GetBestSolutionSoFar().ToArray();

            // The stops must come back as ids 1 to 12 in order, nearest first along the line.
            Assert.Equal(Enumerable.Range(1, 12).Select(i => (long)i), best.Select(l => l.Id));
        }

        [Fact]
        public void DistanceIsInMilesUnlessKOrN()
        {
            Location a = new Location(1, 45, -75), b = new Location(2, 46, -75);
            // One degree of latitude is 69.09 by default in miles, 111.19 with 'K' and 60 with
            // 'N'; the same point gives 0.
            Assert.Equal(69.09, a.GetDistance(b, 'M'), 2);
            Assert.Equal(111.19, a.GetDistance(b, 'K'), 2);
            Assert.Equal(60.0, a.GetDistance(b, 'N'), 1);
            Assert.Equal(0, a.GetDistance(new Location(3, 45, -75), 'K'));
        }

        [Fact]
        public void DijkstraFindsShortestPaths()
        {
            Graph graph = new Graph();
            Dictionary<string, Node> nodes = "ABCD".ToDictionary(c => c.ToString(), c => new Node(c.ToString()));
            graph.NodeList.AddRange(nodes.Values);
            Action<string, string, int> link = (from, to, w) =>
                nodes[from].EdgeList.Add(new Edge { StartNode = nodes[from], EndNode = nodes[to], Weight = w });
            link("A", "B", 1); link("A", "C", 5); link("B", "C", 2); link("C", "D", 1); link("B", "D", 7);

            CaculateHelper helper = new CaculateHelper();
            // The start node is set up first, then the minimum weights from it are computed.
            helper.IniFirstNode(graph, "A");
            helper.CatelateMinWeightRoad(graph, "A");

            // C costs 3 by way of A-B-C, which beats the direct edge of 5.
            Assert.Equal(3, helper.DicPath["C"].Weight);
            // D costs 4 by way of A-B-C-D (1+2+1), which beats A-C-D at 6 and A-B-D at 8.
            Assert.Equal(4, helper.DicPath["D"].Weight);
            // PathNodeList holds the nodes before D, so it reads "ABC".
            Assert.Equal("ABC", string.Concat(helper.DicPath["D"].PathNodeList.Select(n => n.Id)));
        }
    }
}
