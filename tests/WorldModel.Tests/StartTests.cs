/*
 * Checks loading and running configurations outside the run window. It covers the sample's cell
 * count and derived cell values, culture-independent reading and writing of fractions, the
 * imported starter map taking a turn, the sample's spread over fifty turns, and the test form
 * drawing the sample. Each test builds its own Simulation. The culture test restores the previous
 * culture in finally so later tests run under it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using WorldModel.Engine.Configurations;
using WorldModel.Engine.Simulations;
using WorldModel.UI;
using WorldModel.UI.Controls;
using WorldModel.UI.Forms;
using Xunit;

namespace WorldModel.Tests
{
	public class StartTests
	{
		[Fact]
		public void DefaultConfigurationLoadsItsMapAndBuildsASimulation()
		{
			var simulation = TestWorld.SampleSimulation();

			Assert.Equal(92, simulation.Cells.Count);
			Assert.Contains(simulation.Cells, x => x.CurrentState.PropertyTerrain == 1);
			// The shore count is worked out from the neighbours, and fertility by its initial formula.
			int fertility = simulation.CellProperties.ToList().FindIndex(x => x.Name == "fertility");
			Assert.All(simulation.Cells.Where(x => x.CurrentState.PropertyTerrain == 1), x => Assert.True(x.CurrentState.Properties[fertility] >= 1));
			Assert.Contains(simulation.Cells, x => x.CurrentState.PropertyShore > 0);
		}

		[Fact]
		public void FractionsReadTheSameUnderACommaDecimalCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			// German culture writes decimals with a comma, so reading -14.5 or 1.15 with the
			// current culture would go wrong.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var simulation = TestWorld.SampleSimulation();
				Assert.Equal(-14.5f, simulation.Configuration.CellProperties.Single(x => x.Name == "temperature").FromValue);
				// The size formula multiplies by 1.15.
				var population = TestWorld.AddPopulation(simulation, TestWorld.LandlockedCell(simulation));
				simulation.TakeTurn();
				Assert.Equal(115, population.CurrentState.SizeProperty, 3);

				var size = simulation.Configuration.PopulationProperties.Single(x => x.Name == "size");
				size.InitialValue = 0.5f;
				// A property written to XML and read back under the same culture keeps 0.5.
				Assert.Equal(0.5f, new PopulationPropertyConfiguration(size.ToXml()).InitialValue);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ImportedStarterConfigurationOpensAndTakesTurns()
		{
			// Import returns the starter configuration's path, and a .mapx map file is expected
			// beside it.
			string starterPath = Program.Import(@"MapData\Globe5.xml");
			var simulation = new Simulation(new SimulationConfiguration(XDocument.Load(starterPath)));
			var cell = TestWorld.LandlockedCell(simulation);
			// The starter has no formulas and every initial value is 0, so the size is set by hand.
			TestWorld.AddPopulation(simulation, cell).CurrentState.SizeProperty = 10;

			simulation.TakeTurn();

			Assert.Equal(2, simulation.TurnCounter.CurrentTurn);
			Assert.True(File.Exists(Path.ChangeExtension(starterPath, ".mapx")));
			// With no formulas, the size stays at the hand-set 10 after the turn.
			Assert.Equal(10, cell.CurrentState.Populations.Single().CurrentState.SizeProperty);
		}

		[Fact]
		public void SampleSpreadsSplitsAndJoinsWithinFiftyTurns()
		{
			var simulation = TestWorld.SampleSimulation();
			TestWorld.AddPopulation(simulation, TestWorld.LandlockedCell(simulation));
			int splits = 0, joins = 0;
			// Splits and joins are summed from each turn's log as TurnTaken fires.
			simulation.TurnTaken += (s, e) =>
			{
				splits += e.TurnLog.SplitsCount;
				joins += e.TurnLog.JoinsCount;
			};

			for (int i = 0; i < 50; i++)
			{
				simulation.TakeTurn();
			}

			// After fifty turns from one population, more than five cells must hold populations,
			// with at least one split, one join and more than one identity.
			Assert.True(simulation.Cells.Count(x => x.CurrentState.Populations.Count > 0) > 5);
			Assert.True(splits > 0);
			Assert.True(joins > 0);
			Assert.True(simulation.Identities.Count > 1);
		}

		[Fact]
		public void TestFormDrawsTheSampleSimulation()
		{
			// This call makes sure the sample map has been imported; the configuration it returns
			// is not used.
			TestWorld.SampleConfiguration();
			using (var form = new TestForm())
			{
				form.Show();
				Application.DoEvents();
				var panel = (SimulationDisplayPanel)form.Controls.Find("simulationDisplayPanel1", true)[0];
				Assert.Equal(92, panel.Simulation.Cells.Count);
			}
		}
	}
}
