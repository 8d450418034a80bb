/*
 * One vertex with its position, tree depth and integer id lists of neighbouring polygons,
 * neighbouring vertices and parent vertices. The default constructor gives Id -1, depth 0, the
 * origin and null lists; the full constructor keeps the passed list and position references rather
 * than copying them.
 */
using System.Collections.Generic;

namespace EvleRex
{
	public class RichVertexFlat
	{
		public int Id { get; set; }
		public RichVector3Flat Position { get; set; }
		public List<int> NeighbourPolygons;
		public List<int> NeighbourVertices;
		public List<int> ParentVertices;
		public int TreeDepth { get; set; }

		public RichVertexFlat()
		{
			Id = -1;
			TreeDepth = 0;
			Position = new RichVector3Flat();
			NeighbourPolygons = null;
			NeighbourVertices = null;
			ParentVertices = null;
		}

		public RichVertexFlat(int ParsedId, int ParsedTreeDepth, RichVector3Flat ParsedPosition, List<int> ParsedNeighbourPolygons, List<int> ParsedNeighbourVertices, List<int> ParsedParentVertices)
        {
            Id = ParsedId;
			TreeDepth = ParsedTreeDepth;
			Position = ParsedPosition;
			NeighbourPolygons = ParsedNeighbourPolygons;
			NeighbourVertices = ParsedNeighbourVertices;
			ParentVertices = ParsedParentVertices;
		}

	}
}
