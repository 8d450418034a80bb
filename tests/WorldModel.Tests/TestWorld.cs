using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml.Linq;
using WorldModel.Engine.Configurations;
using WorldModel.Engine.Models;
using WorldModel.Engine.Simulations;
using WorldModel.UI;
using Xunit;

// The forms share one UI thread, and the area data tests set the data paths and read the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorldModel.Tests
{
	/// <summary>
	/// The shipped sample simulation, with its map imported as the program's import command does,
	/// and the ways the tests drive forms and controls as a user would.
	/// </summary>
	public static class TestWorld
	{
		private static readonly Lazy<string> _importedSimulationPath = new Lazy<string>(() => Program.Import(@"MapData\Globe5.xml"));

		public static SimulationConfiguration SampleConfiguration()
		{
			_ = _importedSimulationPath.Value;
			return new SimulationConfiguration(XDocument.Load(Program.DefaultSimulationPath));
		}

		public static Simulation SampleSimulation() => new Simulation(SampleConfiguration());

		public static Population AddPopulation(Simulation simulation, Cell cell)
		{
			var identity = simulation.CreateIdentity(cell, null);
			var population = simulation.CreatePopulation(cell, identity, null, true);
			cell.CurrentState.RecalculateAggregates();
			identity.CurrentState.RecalculateAggregates();
			return population;
		}

		public static Cell LandlockedCell(Simulation simulation) => simulation.Cells.First(x => x.CurrentState.PropertyTerrain == 1 && x.IsLandLocked);

		/// <summary>
		/// Calls a control's protected On... method, as the message loop does for mouse input.
		/// </summary>
		public static void Raise(Control control, string onMethod, EventArgs args)
		{
			typeof(Control).GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
		}

		/// <summary>
		/// Runs the action once the form is shown, closes the form, and rethrows what the action
		/// threw.
		/// </summary>
		public static void WhenShown(Form form, Action show, Action action)
		{
			ExceptionDispatchInfo failure = null;
			form.Shown += (s, e) =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					failure = ExceptionDispatchInfo.Capture(ex);
				}
				form.Close();
			};
			show();
			form.Dispose();
			failure?.Throw();
		}

		/// <summary>
		/// Once the window has settled at its size, moves the mouse to the middle of the control,
		/// lets it draw (which picks the polygon under the mouse) and clicks there with the left
		/// button.
		/// </summary>
		public static void ClickMiddle(Control graphics)
		{
			PumpUntil(() => false, 300);
			var middle = new MouseEventArgs(MouseButtons.Left, 1, graphics.Width / 2, graphics.Height / 2, 0);
			Raise(graphics, "OnMouseMove", middle);
			graphics.Refresh();
			Application.DoEvents();
			graphics.Refresh();
			Raise(graphics, "OnMouseUp", middle);
		}

		public static void PumpUntil(Func<bool> condition, int milliseconds = 20000)
		{
			var end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
			}
		}
	}
}
