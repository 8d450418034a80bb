/*
 * Holds a shape's polygons and vertices; both lists start null and must be assigned before use.
 */
using System.Collections.Generic;

namespace EvleRex
{
	public class RichPolyhedronFlat
	{
		public List<RichPolygonFlat> Polygons { get; set; }
		public List<RichVertexFlat> Vertices { get; set; }
		public float Radius { get; set; }
		public int TreeDepth;

		public RichPolyhedronFlat()
		{
			Polygons = null;
			Vertices = null;
			Radius = 0;
			TreeDepth = 0;
		}
	}
}
