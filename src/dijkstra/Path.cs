/*
 * Stores a node id, processed flag, weight defaulting to 99999999, and a Node list.
 */
using System.Collections.Generic;

namespace FrimsLib.dijkstra
{
    public class Path
    {
        public string CurrentNodeId;
        public bool IsProcessed = false;
        public int Weight = 99999999;
        public List<Node> PathNodeList = new List<Node>();
    }
}
