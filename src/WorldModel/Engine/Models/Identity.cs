/*
 * Keeps an identity's metadata together with one State per remembered turn, using the same
 * TurnCounter ring indexes as cells, so each turn's populations, start/end flags and aggregates
 * can be read back. Reset returns an identity to a blank form, with ids set to -1 and every state
 * cleared, so the object can be reused, and IsInRecycleBin marks that status for display. Dispose
 * releases all states and the counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using WorldModel.Engine.Simulations;

namespace WorldModel.Engine.Models
{
	public class Identity : IDisposable
	{
		public int Id;
		public int ParentId;
		public Cell CapitalCell;
		public TurnCounter TurnCounter;
		public int StartTurn;
		public int? EndTurn;
		public State[] States;
		// Working Variables (not stored per-turn):
		public bool IsInRecycleBin;
		public Color Color;

		public Identity(TurnCounter turnCounter, int populationPropertiesCount)
		{
			States = new State[turnCounter.TurnsToRemember];
			for (int i = 0; i < States.Length; i++)
				States[i] = new State(populationPropertiesCount);
			TurnCounter = turnCounter;
		}

		public State CurrentState => States[TurnCounter.CurrentIndex];
		public State PreviousState => States[TurnCounter.PreviousIndex];
		public State OldestState => States[TurnCounter.OldestRememberedIndex];
		public List<State> FutureStates => TurnCounter.GetFutureIndexes().Select(i => States[i]).ToList();
		/// <summary>
		/// True only when the end turn lies before the oldest turn still held; for example, EndTurn
		/// 5 with OldestRememberedTurn 8 gives true, while EndTurn 8 gives false.
		/// </summary>
		public bool HasEndedBeforeICanRemember => EndTurn.HasValue && EndTurn.Value < TurnCounter.OldestRememberedTurn;

		/// <summary>
		/// Clears metadata and every turn's state but leaves IsInRecycleBin and the TurnCounter as
		/// they are, so callers set the bin flag themselves.
		/// </summary>
		public void Reset()
		{
			Color = Color.Black;
			Id = -1;
			ParentId = -1;
			StartTurn = -1;
			EndTurn = null;
			CapitalCell = null;

			for (int i = 0, l = States.Length; i < l; i++)
				States[i].Reset();
		}

		public override string ToString()
		{
			// Checks the recycle flag first, because a reset identity has no meaningful id or
			// state.
			if (IsInRecycleBin) return "(recycle bin)";
			else if (CurrentState.IsAliveNow) return "Id #" + Id;
			else return "Id #" + Id + " (dead)";
		}

		public void Dispose()
		{
			States.ToList().ForEach(x =>
			{
				x.PopulationAverages = null;
				x.PopulationTotals = null;
				x.Populations.Clear();
				x.Populations = null;
			});
			States = null;
			TurnCounter = null;
		}

		public class State
		{
			public bool HasStarted;
			/// <summary>
			/// A set, so one population can be counted only once per identity and turn.
			/// </summary>
			public HashSet<Population> Populations = new HashSet<Population>();
			public bool HasEnded;
			public float[] PopulationTotals;
			public float[] PopulationAverages;
			public bool IsAggregatesDirty;

			public State(int populationPropertiesCount)
			{
				PopulationTotals = new float[populationPropertiesCount];
				PopulationAverages = new float[populationPropertiesCount];
			}

			/// <summary>
			/// Alive only in the span between the start and end flags; a state never started counts
			/// as not alive.
			/// </summary>
			public bool IsAliveNow => HasStarted && !HasEnded;

			/// <summary>
			/// Unlike a cell state, the aggregate arrays are zeroed here too, so a reused identity
			/// starts with no leftover totals.
			/// </summary>
			public void Reset()
			{
				HasStarted = false;
				HasEnded = false;
				Populations.Clear();
				Array.Clear(PopulationTotals, 0, PopulationTotals.Length);
				Array.Clear(PopulationAverages, 0, PopulationAverages.Length);
			}

			public void RecalculateAggregates()
			{
				AggregationUtilities.RecalculateAggregates(Populations, ref PopulationTotals, ref PopulationAverages);
				IsAggregatesDirty = false;
			}
		}
	}
}
