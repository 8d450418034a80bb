/*
 * Collects counts and timings for a simulation turn: copies of cells, identities and populations,
 * population reordering, aggregate updates, and migration, split and join calculations with their
 * outcomes, plus free-form log lines, a start time and the total duration. Holds data only.
 */
using System.Collections.Generic;
using System;

namespace WorldModel.Engine.Simulations
{
	public class SimulationTurnLog
    {
		public int CellCopiesCount;
		public TimeSpan CellCopiesTime;
		public bool AnyCellPropertiesUpdated;
		public int IdentityCopiesCount;
		public TimeSpan IdentityCopiesTime;
		public int PopulationCopiesCount;
		public TimeSpan PopulationCopiesTime;
		public TimeSpan ReorderPopulationsTime { get; set; }
		public TimeSpan UpdateCellAggregatesTime;
		public TimeSpan UpdateIdentityAggregatesTime;
		public int MigrationCalculationsCount = 0;
		public TimeSpan MigrationCalculationsTime;
		public int MigrationsCount;
		public TimeSpan MigrationsTime;
		public int SplitCalculationsCount;
		public int SplitsCount;
		public TimeSpan SplitsTime;
		public int JoinCalculationsCount;
		public int JoinsCount;
		public TimeSpan JoinsTime;
		public List<string> Logs = new List<string>();
		public DateTime StartTime;
		public TimeSpan TotalTime;
	}
}
