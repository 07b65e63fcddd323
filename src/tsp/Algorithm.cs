using System;
using System.Collections.Generic;
using System.Linq;

namespace FrimsLib.tsp
{
    /// <summary>
    /// Genetic solver for the visiting order of the destinations. A path leaves the start and ends
    /// at the last destination; its length is the sum of Location.GetDistance in miles. The best
    /// paths are kept from one generation to the next (elitism), and the random source is seeded so
    /// a run repeats.
    /// </summary>
    public class Algorithm
    {
        private const int _generations = 300;
        private const int _eliteCount = 2;
        private const double _mutationRate = 0.2;

        private readonly Location _start;
        private readonly Location[] _destinations;
        private readonly Random _random = new Random(0);
        private List<int[]> _population;

        public Algorithm(Location start, Location[] destinations, int populationCount)
        {
            _start = start;
            _destinations = destinations;
            _population = new List<int[]>();
            int[] ordered = Enumerable.Range(0, destinations.Length).ToArray();
            _population.Add(ordered);
            for (int i = 1; i < Math.Max(populationCount, _eliteCount + 1); i++)
                _population.Add(ordered.OrderBy(x => _random.Next()).ToArray());
            SortPopulation();
            for (int g = 0; g < _generations && destinations.Length > 2; g++)
                NextGeneration();
        }

        public IEnumerable<Location> GetBestSolutionSoFar()
        {
            return _population[0].Select(i => _destinations[i]);
        }

        private double PathLength(int[] order)
        {
            double length = 0;
            Location from = _start;
            foreach (int i in order)
            {
                length += from.GetDistance(_destinations[i], 'M');
                from = _destinations[i];
            }
            return length;
        }

        private void SortPopulation()
        {
            _population = _population.OrderBy(PathLength).ToList();
        }

        private void NextGeneration()
        {
            List<int[]> next = _population.Take(_eliteCount).ToList();
            while (next.Count < _population.Count)
            {
                int[] child = Crossover(Select(), Select());
                if (_random.NextDouble() < _mutationRate)
                {
                    int a = _random.Next(child.Length), b = _random.Next(child.Length);
                    int tmp = child[a]; child[a] = child[b]; child[b] = tmp;
                }
                next.Add(child);
            }
            _population = next;
            SortPopulation();
        }

        // Tournament of two: the shorter of two random members.
        private int[] Select()
        {
            int a = _random.Next(_population.Count), b = _random.Next(_population.Count);
            return _population[Math.Min(a, b)];
        }

        // Ordered crossover: a slice of the first parent, the rest in the second parent's order.
        private int[] Crossover(int[] first, int[] second)
        {
            int from = _random.Next(first.Length), to = _random.Next(from, first.Length);
            List<int> slice = first.Skip(from).Take(to - from + 1).ToList();
            List<int> rest = second.Where(x => !slice.Contains(x)).ToList();
            rest.InsertRange(from, slice);
            return rest.ToArray();
        }
    }
}
