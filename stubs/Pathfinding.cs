// Stand-in for the A* Pathfinding Project, which can't be had here: only the members that the scripts,
// the example and the tests call. With no physics to test against, every node a scan lays out is walkable.
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public Pathfinding.AstarData astarData = new Pathfinding.AstarData();

    void Awake()
    {
        active = this;
    }

    public void Scan()
    {
        astarData.gridGraph.Scan();
    }
}

namespace Pathfinding
{
    public class AstarData
    {
        public GridGraph gridGraph = new GridGraph();
    }

    public class GridGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1;
        public Vector3 center;
        // The size in world units along x and z.
        public Vector3 size;
        // The node positions, width x depth, nodeSize apart around center.
        public Vector3[] nodes = new Vector3[0];

        public void UpdateSizeFromWidthDepth()
        {
            size = new Vector3(width * nodeSize, 0, depth * nodeSize);
        }

        public void Scan()
        {
            nodes = new Vector3[width * depth];
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    nodes[z * width + x] = center + new Vector3((x + 0.5f) * nodeSize - size.x / 2, 0, (z + 0.5f) * nodeSize - size.z / 2);
                }
            }
        }
    }

    namespace Util { }
}
