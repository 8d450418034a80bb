/*
 * Drives the Run window end to end. Each test builds a new RunForm, runs the sample configuration
 * in it, and acts only through named controls, tool strip items and simulated cell clicks. Play
 * runs turns while the test pumps the message loop; pumping another 300 ms after a condition is
 * met shows whether play has really stopped. Modal message boxes and file dialogs block the
 * clicking call, so a timer, firing inside the dialog's own loop, answers or closes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OpenTK;
using WorldModel.Engine.Models;
using WorldModel.Engine.Simulations;
using WorldModel.Graphics;
using WorldModel.UI.Controls;
using WorldModel.UI.Enums;
using WorldModel.UI.Forms;
using Xunit;

namespace WorldModel.Tests
{
	/// <summary>
	/// Drives the Run window through its own buttons and drop-downs, on the sample simulation.
	/// </summary>
	public class RunFormTests
	{
		/// <summary>
		/// Set by WithRunWindow and read by every helper below, so the helpers only work inside its
		/// action.
		/// </summary>
		private RunForm _form;

		private void WithRunWindow(Action action)
		{
			_form = new RunForm();
			// Run is the call that shows the window. The action runs from its Shown handler, then
			// the form is closed and disposed, and any exception from the action is rethrown here.
			TestWorld.WhenShown(_form, () => _form.Run(TestWorld.SampleConfiguration()), action);
		}

		private T Find<T>(string name) where T : class
		{
			// Controls.Find searches nested controls, but tool strip items are not controls. The
			// fallback therefore scans items of tool strips placed directly on the form, and First
			// throws if the name matches nothing.
			return _form.Controls.Find(name, true).FirstOrDefault() as T
				?? _form.Controls.OfType<ToolStrip>().SelectMany(x => x.Items.Cast<ToolStripItem>()).First(x => x.Name == name) as T;
		}

		private void Click(string name) => Find<ToolStripItem>(name).PerformClick();

		private string Turn => Find<ToolStripItem>("TurnLabel").Text;

		private SimulationDisplayPanel Display => Find<SimulationDisplayPanel>("DisplayPanel");

		private Simulation Sim => Display.Simulation;

		/// <summary>
		/// Turns the camera to the cell and clicks it, as a user adding populations does.
		/// </summary>
		private void ClickCell(Cell cell)
		{
			var graphics = (QuickGraphicsControl)Display.Controls[0];
			// The camera is placed at distance 6 along the cell's direction with X negated,
			// matching how cells are drawn, so the cell sits under the middle of the control.
			graphics.CameraPosition = Vector3.Normalize(new Vector3(-cell.Position.X, cell.Position.Y, cell.Position.Z)) * 6;
			TestWorld.ClickMiddle(graphics);
		}

		/// <summary>
		/// Land cells (terrain 1) in the band where |Y| is under 1.5. Skip picks a different cell,
		/// so several populations can go on separate cells.
		/// </summary>
		private Cell LandCell(int skip = 0) => Sim.Cells.Where(x => x.CurrentState.PropertyTerrain == 1 && Math.Abs(x.Position.Y) < 1.5f).Skip(skip).First();

		[Fact]
		public void TakeTurnPlayAndStopRunTurns()
		{
			WithRunWindow(() =>
			{
				Click("TakeTurnButton");
				// The sample starts on turn 1, so one Take Turn shows 2.
				Assert.Equal("2", Turn);

				Click("PlayButton");
				TestWorld.PumpUntil(() => Sim.TurnCounter.CurrentTurn >= 6);
				Click("StopButton");
				int stoppedAt = Sim.TurnCounter.CurrentTurn;
				// Pumping 300 ms more after Stop proves no further turn was taken, since the label
				// still matches the stopped turn.
				TestWorld.PumpUntil(() => false, 300);

				Assert.True(stoppedAt >= 6);
				Assert.Equal(stoppedAt.ToString(), Turn);
				Assert.True(Find<ToolStripItem>("TakeTurnButton").Enabled);
			});
		}

		[Fact]
		public void BackAndForwardsMoveThroughRememberedTurns()
		{
			WithRunWindow(() =>
			{
				Assert.False(Find<ToolStripItem>("BackButton").Enabled);
				Click("TakeTurnButton");
				Click("TakeTurnButton");

				// After two turns, Back shows turn 2. Forwards is enabled only while a later
				// remembered turn exists, so it is disabled again on turn 3.
				Click("BackButton");
				Assert.Equal("2", Turn);
				Assert.True(Find<ToolStripItem>("ForwardsButton").Enabled);
				Click("ForwardsButton");
				Assert.Equal("3", Turn);
				Assert.False(Find<ToolStripItem>("ForwardsButton").Enabled);
			});
		}

		[Fact]
		public void ClickedLandCellsGetANewPopulationAndWaterCellsDoNot()
		{
			WithRunWindow(() =>
			{
				Click("AddPopulationButton");
				// The button toggles into adding mode, and its text becomes the way back out.
				Assert.Equal("Stop adding populations", Find<ToolStripItem>("AddPopulationButton").Text);
				var land = LandCell();
				var water = Sim.Cells.First(x => x.CurrentState.PropertyTerrain == 0 && Math.Abs(x.Position.Y) < 1.5f);

				ClickCell(land);
				ClickCell(water);

				var population = land.CurrentState.Populations.Single();
				Assert.Empty(water.CurrentState.Populations);
				// A new population starts at size 100 under its own identity, whose capital is the
				// clicked land cell; clicking water adds nothing.
				Assert.Equal(100, population.CurrentState.SizeProperty);
				Assert.Same(land, population.CurrentState.Identity.CapitalCell);
				// The details panel shows the cell under the mouse when the selection changes.
				Assert.Same(water, Find<SimulationDetailsPanel>("DetailsPanel").DisplayedCell);
			});
		}

		private System.Drawing.Color CellColor(Cell cell)
		{
			// Reads the panel's private cell mesh by reflection, so renaming that field breaks
			// this helper. The first vertex's colour is taken as the cell's colour.
			var mesh = (QuickMesh)typeof(SimulationDisplayPanel).GetField("_cellsMesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Display);
			var color = mesh.Colors[mesh.Polygons[cell.Index].VertexOffset];
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		[Fact]
		public void DetailsPanelShowsTheCellItsPopulationsAndTheirJourney()
		{
			WithRunWindow(() =>
			{
				var cell = LandCell();
				var population = TestWorld.AddPopulation(Sim, cell);
				var details = Find<SimulationDetailsPanel>("DetailsPanel");
				ClickCell(cell);

				Assert.Same(cell, details.DisplayedCell);
				var cellList = Find<ListView>("CellList");
				// One row per cell property plus one more, with the cell id in the second column
				// of the first row.
				Assert.Equal(Sim.CellProperties.Length + 1, cellList.Items.Count);
				Assert.Equal(cell.Id.ToString(), cellList.Items[0].SubItems[1].Text);

				Find<TabControl>("Tabs").SelectedIndex = 1;
				var populationList = Find<ListView>("PopulationList");
				Assert.Equal(population.CurrentState.Identity.ToString(), populationList.Items[0].Text);
				populationList.Items[0].Selected = true;
				Find<Button>("ShowJourneyButton").PerformClick();
				// Show Journey paints the selected population's cell hot pink.
				Assert.Equal(System.Drawing.Color.HotPink.ToArgb(), CellColor(cell).ToArgb());

				Click("TakeTurnButton");
				// Refreshed while live: the size grew by 15%, and the journey is hidden again.
				Assert.Equal("115", populationList.Items[0].SubItems[1].Text);
				Assert.NotEqual(System.Drawing.Color.HotPink.ToArgb(), CellColor(cell).ToArgb());
			});
		}

		[Fact]
		public void DisplayDropDownsSetTheDisplayedProperties()
		{
			WithRunWindow(() =>
			{
				// The drop-down lists cell property names in configuration order, so the selected
				// index is the property index passed to the display.
				Assert.Equal(Sim.CellProperties.Select(x => x.Name), Find<ToolStripComboBox>("CellDisplayPropertyDropDown").Items.Cast<string>());

				Find<ToolStripComboBox>("CellDisplayPropertyDropDown").SelectedIndex = 2;
				Find<ToolStripComboBox>("PopulationDisplayModeDropDown").SelectedIndex = 2;
				Find<ToolStripComboBox>("PopulationDisplayPropertyDropDown").SelectedIndex = 1;

				Assert.Equal(2, Display.CellPropertyIndex);
				Assert.Equal(PopulationDisplayMode.PopulationTotals, Display.PopulationDisplayMode);
				Assert.Equal(1, Display.PopulationPropertyIndex);
			});
		}

		[Fact]
		public void PlayStopsOnTheTurnOfATurnStopPoint()
		{
			WithRunWindow(() =>
			{
				Assert.True(Find<ToolStripTextBox>("StopTurnText").Width >= 90);
				Find<ToolStripTextBox>("StopTurnText").Text = "4";
				Click("StopTurnsTick");
				// Ticking locks the text box and makes turn 4 a stop point.
				Assert.False(Find<ToolStripTextBox>("StopTurnText").Enabled);

				Click("PlayButton");
				TestWorld.PumpUntil(() => Sim.TurnCounter.CurrentTurn >= 4);
				TestWorld.PumpUntil(() => false, 300);

				// Play reaches turn 4 and stays there through the extra pump, so it stops on that
				// turn, not after it.
				Assert.Equal(4, Sim.TurnCounter.CurrentTurn);
			});
		}

		[Theory]
		[InlineData("StopTurnsTick", "StopTurnText", "0")]
		[InlineData("StopOutOfRangeTick", "StopValuePercentOutOfRangeText", "1")]
		[InlineData("StopValueTick", "StopValueNumberTextBox", "x")]
		public void ABadStopPointEntryShowsAMessageAndUnticks(string tick, string textBox, string text)
		{
			WithRunWindow(() =>
			{
				Find<ToolStripTextBox>(textBox).Text = text;
				int messagesShown = 0;
				// The click blocks inside the modal message box. This timer runs on the UI thread
				// from within that loop, closes every other open form and counts it; exactly one
				// message must appear.
				var closer = new Timer { Interval = 100 };
				closer.Tick += (s, e) =>
				{
					foreach (var dialog in Application.OpenForms.Cast<Form>().Where(x => x != _form).ToList())
					{
						messagesShown++;
						dialog.Close();
					}
				};
				closer.Start();

				Click(tick);
				closer.Dispose();

				Assert.Equal(1, messagesShown);
				// The rejected tick is left unchecked, and its text box stays enabled for a new
				// entry.
				Assert.False(((ToolStripButton)Find<ToolStripItem>(tick)).Checked);
				Assert.True(Find<ToolStripTextBox>(textBox).Enabled);
			});
		}

		[Fact]
		public void PlayStopsWhenAPopulationValueConditionIsMet()
		{
			WithRunWindow(() =>
			{
				TestWorld.AddPopulation(Sim, LandCell());
				// The condition compares the first population property against 130 using the
				// second operator; the drop-downs' order decides which property and comparison
				// those indices pick.
				Find<ToolStripComboBox>("StopValuePropertyDropDown").SelectedIndex = 0;
				Find<ToolStripComboBox>("StopValueOperatorDropDown").SelectedIndex = 1;
				Find<ToolStripTextBox>("StopValueNumberTextBox").Text = "130";
				Click("StopValueTick");

				Click("PlayButton");
				TestWorld.PumpUntil(() => Sim.TurnCounter.CurrentTurn >= 3);
				TestWorld.PumpUntil(() => false, 300);

				// Size grows 15% a turn from 100: 115 on turn 2, 132 on turn 3.
				Assert.Equal(3, Sim.TurnCounter.CurrentTurn);
			});
		}

		/// <summary>
		/// Clicks the button and, in the file dialog it opens, types the path and accepts it.
		/// </summary>
		private void ClickAndChooseFile(string name, string path)
		{
			// The file dialog is modal, so the timer polls for it from inside that loop. It types
			// the path into the editable combo box and presses Open or Save, stopping first so the
			// dialog is handled only once.
			var chooser = new Timer { Interval = 100 };
			chooser.Tick += (s, e) =>
			{
				var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != _form);
				if (dialog == null)
					return;
				chooser.Stop();
				dialog.Controls.OfType<ComboBox>().First(x => x.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				dialog.Controls.OfType<Button>().First(x => x.Text == "Open" || x.Text == "Save").PerformClick();
			};
			chooser.Start();
			Click(name);
			chooser.Dispose();
		}

		[Fact]
		public void ALoadedWorldStateReplacesTheRunningOneAndKeepsTheTickedStopPoints()
		{
			WithRunWindow(() =>
			{
				string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wldx");
				var cell = LandCell();
				TestWorld.AddPopulation(Sim, cell);
				ClickAndChooseFile("SaveWorldStateButton", path);
				var saved = Sim;
				// The stop point is ticked after saving. Stopping on turn 3 after the load
				// therefore shows that ticked stop points carry over to the loaded simulation.
				Find<ToolStripTextBox>("StopTurnText").Text = "3";
				Click("StopTurnsTick");

				ClickAndChooseFile("LoadWorldStateButton", path);
				// Loading swaps in a new Simulation, and the population saved with it is still on
				// the cell with the same id.
				Assert.NotSame(saved, Sim);
				Assert.Equal(cell.Id, Sim.Populations.Single().Cell.Id);
				Click("PlayButton");
				TestWorld.PumpUntil(() => Sim.TurnCounter.CurrentTurn >= 3);
				TestWorld.PumpUntil(() => false, 300);

				Assert.Equal(3, Sim.TurnCounter.CurrentTurn);
			});
		}

		[Fact]
		public void JumbleColorsGivesIdentitiesNewColors()
		{
			WithRunWindow(() =>
			{
				// Four populations on four different land cells, each under a new identity.
				var identities = Enumerable.Range(0, 4).Select(i => TestWorld.AddPopulation(Sim, LandCell(i)).CurrentState.Identity).ToList();
				var before = identities.Select(x => x.Color).ToList();

				Click("JumbleColorsButton");

				// The colour lists are compared as a whole, so the test passes if any identity's
				// colour changed.
				Assert.NotEqual(before, identities.Select(x => x.Color));
			});
		}
	}
}
