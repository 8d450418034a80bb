/*
 * Keeps one State per remembered turn for a map cell, in a fixed array whose slots are picked by
 * the shared TurnCounter, so CurrentState, PreviousState, OldestState and FutureStates all resolve
 * through the counter's current indexes. Each State holds the populations in the cell for that
 * turn, its raw property values and aggregated population totals and averages. Aggregates are
 * refreshed on demand from the populations list, and Dispose drops every state so the cell cannot
 * be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Common;
using WorldModel.Engine.Simulations;

namespace WorldModel.Engine.Models
{
	public class Cell : IDisposable
	{
		public int Index;
		public int Id;
		public Point3d Position;
		public List<Point3d> Vertices;
		public Cell[] AdjacentCells;
		public State[] States;
		// Read-only properties (not recorded per-turn):
		public bool HasEverBeenPopulated;
		public bool IsLandLocked;
		// Private:
		private TurnCounter _turnCounter;

		public Cell(TurnCounter turnCounter, int cellPropertiesCount, int populationPropertiesCount, int cellTerrainPropertyIndex, int cellShorePropertyIndex)
		{
			_turnCounter = turnCounter;

			// One slot per remembered turn, all allocated up front; turns reuse these objects as
			// the counter wraps around instead of creating new ones.
			States = new State[_turnCounter.TurnsToRemember];
			for (int i = 0; i < States.Length; i++)
				States[i] = new State(cellPropertiesCount, populationPropertiesCount, cellTerrainPropertyIndex, cellShorePropertyIndex);
		}

		public State CurrentState => States[_turnCounter.CurrentIndex];
		public State PreviousState => States[_turnCounter.PreviousIndex];
		public State OldestState => States[_turnCounter.OldestRememberedIndex];
		/// <summary>
		/// States after the current one up to the latest remembered turn, in turn order; the list
		/// is empty when the counter is at its latest turn.
		/// </summary>
		public List<State> FutureStates => _turnCounter.GetFutureIndexes().Select(i => States[i]).ToList();

		public override string ToString() => "Cell #" + Id;

		/// <summary>
		/// After this, every state accessor fails because States is null, so no one may use the
		/// cell once it is disposed.
		/// </summary>
		public void Dispose()
		{
			States.ToList().ForEach(x =>
			{
				x.Properties = null;
				x.PopulationAverages = null;
				x.PopulationTotals = null;
				x.Populations.Clear();
				x.Populations = null;
			});
			States = null;
			_turnCounter = null;
		}

		public class State
		{
			public List<Population> Populations = new List<Population>();
			public float[] Properties;
			public float[] PopulationTotals;
			public float[] PopulationAverages;
			public bool IsAggregatesDirty;
			private int _cellTerrainPropertyIndex;
			private int _cellShorePropertyIndex;

			/// <summary>
			/// The terrain and shore indexes are kept so the named property accessors can read
			/// fixed slots of Properties.
			/// </summary>
			public State(int cellPropertiesCount, int populationPropertiesCount, int cellTerrainPropertyIndex, int cellShorePropertyIndex)
			{
				Properties = new float[cellPropertiesCount];
				PopulationTotals = new float[populationPropertiesCount];
				PopulationAverages = new float[populationPropertiesCount];
				Populations = new List<Population>();
				_cellTerrainPropertyIndex = cellTerrainPropertyIndex;
				_cellShorePropertyIndex = cellShorePropertyIndex;
			}

			public void RecalculateAggregates()
			{
				// Totals and averages are overwritten in place from the current populations;
				// callers should check IsAggregatesDirty to decide when this is needed.
				AggregationUtilities.RecalculateAggregates(Populations, ref PopulationTotals, ref PopulationAverages);
				IsAggregatesDirty = false;
			}

			/// <summary>
			/// Both accessors read and write Properties at the index given to the constructor, so
			/// that index must be below cellPropertiesCount.
			/// </summary>
			public float PropertyTerrain { get => Properties[_cellTerrainPropertyIndex]; set => Properties[_cellTerrainPropertyIndex] = value; }
			public float PropertyShore { get => Properties[_cellShorePropertyIndex]; set => Properties[_cellShorePropertyIndex] = value; }

			public void Reset()
			{
				// Note: we don't clear Property or Aggregates, because we assume Properties are overwritten periodically,
				// and Aggregates are calculated anew each turn.
				Populations.Clear();
			}
		}
	}
}
