/*
 * Computes lowest-total-weight routes from one start node to every other node of a Graph in
 * Dijkstra fashion. IniFirstNode must run first on a fresh helper: it gives dicPath one Path per
 * non-start node and seeds the start node's direct neighbours with their edge weights.
 * CatelateMinWeightRoad then keeps taking the unprocessed entry with the smallest Weight from
 * GetFromNodeMinWeightNode. It relaxes that node's outgoing edges and marks it processed, until
 * none is left. Results are read through DicPath.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FrimsLib.dijkstra
{
    public class CaculateHelper
    {
        //Calculated path list, Key is end node's Id
        private Dictionary<string, Path> dicPath = new Dictionary<string, Path>();

        /// <summary>
        /// Initialize all nodes connected to the first node
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="StartNodeId"></param>
        public void IniFirstNode(Graph graph, string StartNodeId)
        {
            // StartNodeId must match a node in NodeList, or startNode stays null and the edge loop
            // below throws.
            Node startNode = null;
            foreach (Node node in graph.NodeList)
            {
                if (node.Id == StartNodeId)
                {
                    startNode = node;
                }
                else
                {
                    Path path = new Path();
                    path.CurrentNodeId = node.Id;
                    // Add throws on a repeated key, so node Ids must be unique and the method can
                    // run only once per helper.
                    dicPath.Add(path.CurrentNodeId, path);
                }
            }

            foreach (Edge edge in startNode.EdgeList)
            {
                Path path = new Path() { CurrentNodeId = edge.EndNode.Id, Weight = edge.Weight };
                path.PathNodeList.Add(edge.StartNode);
                // Replaces the placeholder; if the start node lists several edges to one
                // neighbour, the last one is kept.
                dicPath[path.CurrentNodeId] = path;
            }
        }
        public Dictionary<string, Path> DicPath
        {
            get { return dicPath; }
        }

        /// <summary>
        /// Get unprocessed paths with the minimum current weight
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public Node GetFromNodeMinWeightNode(Graph graph)
        {
            Node fromMinNode = null;

            // OrderBy is stable, so equal weights go to the earliest entry in enumeration order;
            // with nothing unprocessed, FirstOrDefault returns a default pair whose Key is null.
            KeyValuePair<string, Path> KVPPath = dicPath.Where(m => m.Value.IsProcessed == false).OrderBy(m => m.Value.Weight).FirstOrDefault();
            if (KVPPath.Key != null)
            {
                fromMinNode = graph.NodeList.Where(m => m.Id == KVPPath.Value.CurrentNodeId).FirstOrDefault();
            }
            return fromMinNode;
        }

        /// <summary>
        /// Start by searching for the minimum weight path
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="StartNodeId"></param>
        public void CatelateMinWeightRoad(Graph graph, string StartNodeId)
        {
            for (Node fromMinNode = GetFromNodeMinWeightNode(graph); fromMinNode != null; fromMinNode = GetFromNodeMinWeightNode(graph))
            {
                Path fromMinPath = dicPath[fromMinNode.Id];
                foreach (Edge edge in fromMinNode.EdgeList)
                {
                    // Skipped because the start node has no dicPath entry; every other EndNode
                    // must have one, or the lookup throws KeyNotFoundException.
                    if (edge.EndNode.Id == StartNodeId)
                        continue;
                    Path toPath = dicPath[edge.EndNode.Id];
                    int newWeight = fromMinPath.Weight + edge.Weight;
                    // Example: A->B weighs 2 and B->C weighs 3, so processing B gives C 2 + 3 = 5;
                    // if 5 is below C's Weight, C's list becomes [A, B].
                    if (newWeight < toPath.Weight)
                    {
                        toPath.Weight = newWeight;
                        toPath.PathNodeList.Clear();
                        for (int i = 0; i < fromMinPath.PathNodeList.Count; i++)
                        {
                            toPath.PathNodeList.Add(fromMinPath.PathNodeList[i]);
                        }
                        toPath.PathNodeList.Add(fromMinNode);
                    }
                }
                // Once processed an entry is never picked again, so each pass of the loop settles
                // one node.
                dicPath[fromMinNode.Id].IsProcessed = true;
            }
        }
    }

    public class Edge
    {
        /// <summary>
        /// ScriptIgnore keeps JavaScriptSerializer off StartNode and EndNode, so serializing a node
        /// does not cycle from Node to Edge and back; only Weight is written.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public Node StartNode { get; set; }
        [System.Web.Script.Serialization.ScriptIgnore]
        public Node EndNode { get; set; }
        public int Weight { get; set; }
    }


    public class Graph
    {
        public List<Node> NodeList = new List<Node>();
    }

    public class Node
    {
        private string id;

        private IList<Edge> edgeList;

        public double Lat { get; set; }

        public double Lng { get; set; }

        // constructor
        public Node(string nid)
        {
            this.id = nid;
            edgeList = new List<Edge>();
        }

        // properties
        public string Id
        {
            get
            {
                return id;
            }
        }

        //  Nodes connected to this node 
        public IList<Edge> EdgeList
        {
            get
            {
                return edgeList;
            }
        }
    }

}
