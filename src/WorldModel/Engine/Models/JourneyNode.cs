/*
 * Tree node tying a cell id and population id to its parent and child nodes.
 */
using System.Collections.Generic;

namespace WorldModel.Engine.Models
{
	public class JourneyNode
	{
		public JourneyNode Parent;
		public List<JourneyNode> Children;
		public int CellId;
		public int PopulationId;
		// Working Variables (not stored per-turn):
		public bool DoesPopulationStillExistInMemory;
	}
}
