/*
 * Describes one polygon by integer ids for its vertices, neighbouring polygons and centre point,
 * plus position, radius, terrain id and area summary. The default constructor leaves both lists
 * null and CentrePoint at -1.
 */
using System.Collections.Generic;

namespace EvleRex
{
	public class RichPolygonFlat
	{
		public List<int> Vertices;
		public List<int> NeighbourPolygons;
		public int CentrePoint { get; set; }
		public int Id { get; set; }
		public int TerrainId { get; set; }
		public float Lat { get; set; }
		public float Lng { get; set; }
		public float Radius { get; set; }
		/// <summary>
		/// AreaData is a struct returned by copy, so assign a whole AreaDataSummary rather than one
		/// of its fields.
		/// </summary>
		public AreaDataSummary AreaData { get; set; }

		public RichPolygonFlat()
		{
			Id = 0;
			Vertices = null;
			NeighbourPolygons = null;
			CentrePoint = -1;
			TerrainId = 0;
			Lat = 0;
			Lng = 0; 
			Radius = 0; 
			AreaData = new AreaDataSummary();
		}


		public RichPolygonFlat (int ParsedId, List<int> ParsedVertices, List<int> ParsedNeighbourPolygons, int ParsedCentrePoint, int ParsedTerrainId)
		{
			Id = ParsedId;
			Vertices = ParsedVertices;
			NeighbourPolygons = ParsedNeighbourPolygons;
			CentrePoint = ParsedCentrePoint;
			TerrainId = ParsedTerrainId;
			Lat = 0;
			Lng = 0; 
			Radius = 0; 
			AreaData = new AreaDataSummary();
		}

	}
}
