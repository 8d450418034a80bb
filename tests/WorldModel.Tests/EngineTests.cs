/*
 * Engine tests built on TestWorld's sample simulation and configuration. They cover saving and
 * reloading world state, migration and journeys, breakpoint checks, the TurnCounter ring, cell
 * aggregates, property colours and configuration checks. Several tests start from
 * SimulationWithMigrants. It seeds one population in a landlocked cell and takes turns until three
 * populations are alive. Later assertions can then rely on populations that have moved away from
 * the first one's cell.
 */
using System;
using System.IO;
using System.Linq;
using WorldModel.Engine.Models;
using WorldModel.Engine.Simulations;
using WorldModel.Engine.Configurations;
using Xunit;

namespace WorldModel.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// One population on land, grown until it has migrated at least once.
		/// </summary>
		private static Simulation SimulationWithMigrants()
		{
			var simulation = TestWorld.SampleSimulation();
			TestWorld.AddPopulation(simulation, TestWorld.LandlockedCell(simulation));
			// Three living populations are taken to mean the first has grown and migrated at least
			// once; the loop ends only when that holds.
			while (simulation.Populations.Count(x => x.CurrentState.IsAliveNow) < 3)
			{
				simulation.TakeTurn();
			}
			return simulation;
		}

		[Fact]
		public void WorldStateIsWrittenAndReadBackIntoANewSimulation()
		{
			var simulation = SimulationWithMigrants();
			string path = Path.GetTempFileName();
			// The state goes to a file and back, then into a new simulation built from the same
			// configuration.
			WorldDataUtilities.SaveSimulationWorldData(simulation).ToFile(path);

			var loaded = WorldDataUtilities.LoadSimulationFromWorldData(simulation.Configuration, WorldData.FromFile(path));

			// Only living populations are expected back, in the same order and with the same ids,
			// cells, sizes and identity colours.
			var living = simulation.Populations.Where(x => x.CurrentState.IsAliveNow).ToList();
			Assert.Equal(living.Select(x => x.Id), loaded.Populations.Select(x => x.Id));
			Assert.Equal(living.Select(x => x.Cell.Id), loaded.Populations.Select(x => x.Cell.Id));
			Assert.Equal(living.Select(x => x.CurrentState.SizeProperty), loaded.Populations.Select(x => x.CurrentState.SizeProperty));
			Assert.Equal(living.Select(x => x.CurrentState.Identity.Color), loaded.Populations.Select(x => x.CurrentState.Identity.Color));
			var migrant = living.Last();
			// The last population's journey is compared by cell ids, so the loaded world must
			// rebuild the same path of cells.
			Assert.Equal(simulation.GetPopulationJourney(migrant).Select(x => x.Id), loaded.GetPopulationJourney(loaded.Populations.Last()).Select(x => x.Id));
			// The aggregates are rebuilt on load, so the loaded world takes turns at once.
			Assert.Equal(living.Sum(x => x.CurrentState.SizeProperty), loaded.Cells.Sum(x => x.CurrentState.PopulationTotals[loaded.PopulationSizePropertyIndex]));
			loaded.TakeTurn();
			// One turn after loading reads as turn 2, so a loaded world restarts its counter at
			// turn 1.
			Assert.Equal(2, loaded.TurnCounter.CurrentTurn);
		}

		[Fact]
		public void WorldStateOfAnotherMapIsRefused()
		{
			var worldData = WorldDataUtilities.SaveSimulationWorldData(TestWorld.SampleSimulation());
			// Dropping the first cell leaves the saved world one cell short of the configuration's
			// map.
			worldData.CellsData = worldData.CellsData.Skip(1).ToArray();

			var error = Assert.Throws<Exception>(() => WorldDataUtilities.LoadSimulationFromWorldData(TestWorld.SampleConfiguration(), worldData));
			Assert.Contains("does not match", error.Message);
		}

		[Fact]
		public void JourneyRunsFromThePopulationsCellBackToWhereItsAncestorsStarted()
		{
			var simulation = SimulationWithMigrants();
			var origin = simulation.Populations[0];
			var migrant = simulation.Populations.Last(x => x.CurrentState.IsAliveNow);

			var journey = simulation.GetPopulationJourney(migrant);

			// The journey starts at the migrant's own cell and ends at the first population's
			// cell; its first two steps are neighbours.
			Assert.Same(migrant.Cell, journey.First());
			Assert.Same(origin.Cell, journey.Last());
			Assert.Contains(journey[1], journey[0].AdjacentCells);
		}

		[Fact]
		public void MigrantsStepToANeighbourAndCountTheirDistanceFromTheCapital()
		{
			var simulation = SimulationWithMigrants();
			var capital = simulation.Populations[0].Cell;

			foreach (var population in simulation.Populations.Where(x => x.CurrentState.IsAliveNow && x.Cell != capital))
			{
				// Distance is counted in cell steps to the first population's cell, so any
				// population away from it is at least 1.
				Assert.Equal(simulation.CalculateShortestPath(population.Cell, capital), population.CurrentState.CapitalDistanceProperty);
				Assert.True(population.CurrentState.CapitalDistanceProperty >= 1);
			}
			// The source keeps what did not move: no identity appears twice in a cell.
			Assert.All(simulation.Cells, x => Assert.Equal(x.CurrentState.Populations.Count, x.CurrentState.Populations.Select(p => p.CurrentState.Identity).Distinct().Count()));
		}

		[Fact]
		public void BreakpointConditionsCompareWithTheChosenOperator()
		{
			var simulation = TestWorld.SampleSimulation();
			var population = TestWorld.AddPopulation(simulation, TestWorld.LandlockedCell(simulation));
			// The new population has size 100: above 99 is met, below 100 is not, equal to 100 is,
			// and None never matches.
			simulation.SetBreakpointOnConditionMet(simulation.PopulationSizePropertyIndex, BreakpointOperator.GreaterThan, 99);
			Assert.True(simulation.IsConditionMet(population));
			simulation.SetBreakpointOnConditionMet(simulation.PopulationSizePropertyIndex, BreakpointOperator.LessThan, 100);
			Assert.False(simulation.IsConditionMet(population));
			simulation.SetBreakpointOnConditionMet(simulation.PopulationSizePropertyIndex, BreakpointOperator.EqualTo, 100);
			Assert.True(simulation.IsConditionMet(population));
			simulation.SetBreakpointOnConditionMet(simulation.PopulationSizePropertyIndex, BreakpointOperator.None, 100);
			Assert.False(simulation.IsConditionMet(population));
		}

		[Fact]
		public void OutOfRangeAndInfinityBreakpointsAreHitDuringATurn()
		{
			var simulation = TestWorld.SampleSimulation();
			var size = simulation.PopulationProperties[simulation.PopulationSizePropertyIndex];
			simulation.SetOutOfRangePercentage(0.5f);
			// The size range is 0 to 100000: out of range above 150000 with 50%.
			Assert.False(simulation.IsValueOutOfRange(size, 149999));
			Assert.True(simulation.IsValueOutOfRange(size, 150001));
			// NaN counts as an infinity for the static check.
			Assert.True(Simulation.IsValueInfinity(float.NaN));

			var population = TestWorld.AddPopulation(simulation, TestWorld.LandlockedCell(simulation));
			simulation.DoBreakpointOnInfinities = true;
			simulation.DoBreakpointOnOutOfRange = true;
			var hit = new System.Collections.Generic.List<Simulation.BreakpointType>();
			simulation.BreakpointsHit += (s, e) => hit.AddRange(e.Breakpoints.Select(x => x.Type));

			simulation.TakeTurn();
			// A fresh population's values are all finite and in range, so a normal turn hits
			// nothing.
			Assert.Empty(hit);

			// Identity age counts up by one a turn, so a NaN stays NaN and a huge age stays past
			// its range of 0 to 500.
			population.CurrentState.IdentityAgeProperty = float.NaN;
			simulation.TakeTurn();
			// A NaN age set just before the turn is reported as two Infinity breakpoints in that
			// turn.
			Assert.Equal(new[] { Simulation.BreakpointType.Infinity, Simulation.BreakpointType.Infinity }, hit.ToArray());

			hit.Clear();
			population.CurrentState.IdentityAgeProperty = 1000000;
			simulation.TakeTurn();
			Assert.Contains(Simulation.BreakpointType.OutOfRange, hit);
			// A huge but finite age hits only OutOfRange.
			Assert.DoesNotContain(Simulation.BreakpointType.Infinity, hit);
		}

		[Fact]
		public void TurnCounterRemembersOnlyItsRingOfTurns()
		{
			// A ring of 3 remembered turns; the counter starts at turn 1, so four GoNext calls
			// reach turn 5.
			var counter = new TurnCounter(3);
			for (int i = 0; i < 4; i++)
			{
				counter.GoNext();
			}
			Assert.Equal(5, counter.CurrentTurn);
			// Turns 3, 4 and 5 are remembered: the oldest is 5 - 3 + 1 = 3, and its slot is the
			// one after the current slot in the ring.
			Assert.Equal(3, counter.OldestRememberedTurn);
			Assert.Equal(counter.Mod(counter.CurrentIndex + 1), counter.OldestRememberedIndex);

			counter.GoPrevious();
			counter.GoPrevious();
			Assert.True(counter.IsAtEarliestRememberedTurn);
			// At turn 3, the two slots ahead hold turns 4 and 5, and stepping back once more has
			// nothing left to reach.
			Assert.Equal(new[] { counter.Mod(counter.CurrentIndex + 1), counter.Mod(counter.CurrentIndex + 2) }, counter.GetFutureIndexes());
			Assert.Throws<InvalidOperationException>(() => counter.GoPrevious());
			counter.GoNext();
			Assert.Equal(4, counter.CurrentTurn);
			// Going forward again moves within the remembered turns, so the latest stays 5.
			Assert.Equal(5, counter.LatestRememberedTurn);
		}

		[Fact]
		public void ATurnTakenAfterGoingBackForgetsTheRememberedFuture()
		{
			var simulation = SimulationWithMigrants();
			int latest = simulation.TurnCounter.CurrentTurn;
			// Two steps back, a new turn replaces the remembered future instead of replaying it.
			simulation.TurnCounter.GoPrevious();
			simulation.TurnCounter.GoPrevious();
			var populationsThen = simulation.Populations.Count(x => x.CurrentState.IsAliveNow);

			simulation.TakeTurn();

			Assert.Equal(latest - 1, simulation.TurnCounter.CurrentTurn);
			// The new turn becomes the latest remembered turn, and the later turns it replaced are
			// forgotten.
			Assert.Equal(latest - 1, simulation.TurnCounter.LatestRememberedTurn);
			Assert.True(simulation.Populations.Count(x => x.CurrentState.IsAliveNow) >= populationsThen);
		}

		[Fact]
		public void AggregatesWeighAveragesBySizeButAverageTheSizesPlainly()
		{
			var simulation = TestWorld.SampleSimulation();
			var cell = TestWorld.LandlockedCell(simulation);
			var first = TestWorld.AddPopulation(simulation, cell);
			var second = TestWorld.AddPopulation(simulation, cell);
			int dominance = simulation.PopulationDominancePropertyIndex;
			first.CurrentState.SizeProperty = 30;
			first.CurrentState.Properties[dominance] = 2;
			second.CurrentState.SizeProperty = 10;
			second.CurrentState.Properties[dominance] = 6;

			cell.CurrentState.RecalculateAggregates();

			// Totals are plain sums: dominance 2 + 6 = 8. Averages weigh each value by size: (30 ×
			// 2 + 10 × 6) / 40 = 3.
			Assert.Equal(8, cell.CurrentState.PopulationTotals[dominance]);
			Assert.Equal(3, cell.CurrentState.PopulationAverages[dominance]);
			Assert.Equal(40, cell.CurrentState.PopulationTotals[simulation.PopulationSizePropertyIndex]);
			// The size property itself is averaged plainly: (30 + 10) / 2 = 20.
			Assert.Equal(20, cell.CurrentState.PopulationAverages[simulation.PopulationSizePropertyIndex]);

			simulation.EndPopulation(second);
			cell.CurrentState.RecalculateAggregates();
			// With the second population ended, only the first counts, so the dominance average is
			// its own 2.
			Assert.Equal(2, cell.CurrentState.PopulationAverages[dominance]);
		}

		[Fact]
		public void CellColoursBlendAcrossTheRangeAndANaNBlendIsBlack()
		{
			var simulation = TestWorld.SampleSimulation();
			var terrain = simulation.CellProperties[simulation.CellTerrainPropertyIndex];

			// Value 1 gives the terrain range's ToColor.
			Assert.Equal(terrain.ToColor, simulation.GetCellPropertyColor(simulation.CellTerrainPropertyIndex, 1));
			terrain.ToValue = terrain.FromValue;
			// With ToValue equal to FromValue the range has no width; the resulting NaN blend
			// comes out black.
			Assert.Equal(System.Drawing.Color.Black, simulation.GetCellPropertyColor(simulation.CellTerrainPropertyIndex, terrain.FromValue));
		}

		[Fact]
		public void ConfigurationWithoutTerrainOrSizeIsRefused()
		{
			var configuration = TestWorld.SampleConfiguration();
			configuration.PopulationProperties.RemoveAll(x => x.Name == "size");
			// Without a size population property the constructor throws, and the message names the
			// missing property.
			Assert.Contains("size", Assert.Throws<Exception>(() => new Simulation(configuration)).Message);

			configuration = TestWorld.SampleConfiguration();
			configuration.CellProperties.RemoveAll(x => x.Name == "terrain");
			configuration.LoadMapData();
			Assert.Contains("terrain", Assert.Throws<Exception>(() => new Simulation(configuration)).Message);
		}
	}
}
