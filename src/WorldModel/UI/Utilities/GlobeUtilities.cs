using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Models;
using WorldModel.Graphics;
using Vector3d = OpenGLTest3.Vector3d;

namespace WorldModel.UI.Utilities
{
	public static class GlobeUtilities
	{
		/// <summary>
		/// One polygon per cell, in list order, fanned over the cell's vertices and tagged with the
		/// cell's Id for picking. X is negated, as GetPopulationPolygonForCell does for the
		/// population triangles, so both land on the same side of the globe.
		/// </summary>
		public static QuickMesh CreateCellMesh(List<Cell> cells)
		{
			var mesh = new QuickMesh(cells.Count) { HasPolygonIds = true };
			foreach (Cell cell in cells)
			{
				var fanPoints = cell.Vertices.Select(v => new Vector3d(-v.X, v.Y, v.Z)).ToArray();
				mesh.AddPolygon(fanPoints, 255, 128, 128, 128, (uint)cell.Id);
			}
			return mesh;
		}
	}
}
