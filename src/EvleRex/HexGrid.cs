/*
 * Holds an ordered polygon list with a current position that starts at -1, and a degree step that
 * defaults to 1.
 */
using System.Collections.Generic;

namespace EvleRex
{
	public class HexGrid
	{

		public List<RichPolygonFlat> HexList { get; set; }
		public int CurrentIndex;
		public int DegreeStep;

		public HexGrid()
		{
			HexList = new List<RichPolygonFlat>();
			CurrentIndex = -1;
            DegreeStep = 1;
		} 

		public HexGrid(int DegreeStep)
        {
			HexList = new List<RichPolygonFlat>();
			CurrentIndex = -1;
            this.DegreeStep = DegreeStep;
		} 

	}
}
