/*
 * Exercises the globe display on a real, shown form holding a SimulationDisplayPanel bound to the
 * sample simulation. It covers picking the cell under the mouse, where population triangles sit
 * relative to the cell mesh, and the camera's zoom and tilt limits. The constructor shows the
 * form, sets Simulation, then takes the panel's first child as the graphics control. Dispose
 * closes the form after each test. Mouse input is simulated by calling the control's protected
 * handlers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenTK;
using WorldModel.Engine.Models;
using WorldModel.Graphics;
using WorldModel.UI.Controls;
using WorldModel.UI.Utilities;
using Xunit;

namespace WorldModel.Tests
{
	public class GlobeTests : IDisposable
	{
		private readonly Form _form = new Form { ClientSize = new Size(500, 400) };
		private readonly SimulationDisplayPanel _panel = new SimulationDisplayPanel { Dock = DockStyle.Fill };
		private readonly QuickGraphicsControl _graphics;

		public GlobeTests()
		{
			_form.Controls.Add(_panel);
			_form.Show();
			_panel.Simulation = TestWorld.SampleSimulation();
			_graphics = (QuickGraphicsControl)_panel.Controls[0];
		}

		public void Dispose() => _form.Dispose();

		/// <summary>
		/// The camera looks at the origin, so the middle of the control shows the cell facing it;
		/// cells are drawn with X negated.
		/// </summary>
		private void LookAt(Cell cell)
		{
			// A distance of 6 lies between the zoom limits of 3.2 and 10 checked below.
			_graphics.CameraPosition = Vector3.Normalize(new Vector3(-cell.Position.X, cell.Position.Y, cell.Position.Z)) * 6;
		}

		[Fact]
		public void MouseOverAndClickPickTheCellUnderTheMouse()
		{
			// Only cells in the band where |Y| is under 1.5 are tried, and at most three of them.
			foreach (var cell in _panel.Simulation.Cells.Where(x => Math.Abs(x.Position.Y) < 1.5f).Take(3))
			{
				LookAt(cell);
				TestWorld.ClickMiddle(_graphics);

				Assert.Same(cell, _panel.MouseOverCell);
				Assert.Same(cell, _panel.SelectedCell);
			}
		}

		[Fact]
		public void PopulationTriangleLiesOverItsCellAsTheMeshDrawsIt()
		{
			var mesh = GlobeUtilities.CreateCellMesh(_panel.Simulation.Cells);
			foreach (var cell in _panel.Simulation.Cells)
			{
				var polygon = mesh.Polygons[cell.Index];
				// Distinct drops repeated vertices in the polygon's slice of the positions, so the
				// centre is not weighted toward them.
				var cellPoints = mesh.Positions.Skip(polygon.VertexOffset).Take(polygon.VertexCount).Distinct().ToArray();
				var cellCentre = new Vector3(cellPoints.Average(x => x.X), cellPoints.Average(x => x.Y), cellPoints.Average(x => x.Z));
				var triangle = _panel.GetPopulationPolygonForCell(cell, 0.2f, 0);
				var triangleCentre = new Vector3(triangle.Average(x => x.X), triangle.Average(x => x.Y), triangle.Average(x => x.Z));

				// The triangle's centre must lie within 0.05 of the cell's centre and farther from
				// the origin, which puts it above the cell surface.
				Assert.True((triangleCentre - cellCentre).Length < 0.05f, cell + " triangle is off its cell");
				Assert.True(triangleCentre.Length > cellCentre.Length, cell + " triangle is under its cell");
			}
		}

		[Fact]
		public void WheelZoomsWithinItsLimitsAndRightDragTiltIsHeld()
		{
			for (int i = 0; i < 60; i++)
			{
				// Sixty wheel notches of delta 120 drive the camera to its nearest limit, a
				// distance of 3.2; sixty in the other direction end at 10.
				TestWorld.Raise(_graphics, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
			}
			Assert.Equal(3.2f, _graphics.CameraPosition.Length, 3);
			for (int i = 0; i < 60; i++)
			{
				TestWorld.Raise(_graphics, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
			}
			Assert.Equal(10f, _graphics.CameraPosition.Length, 3);

			var before = _graphics.CameraPosition;
			TestWorld.Raise(_graphics, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
			// The move goes 200 pixels sideways and 2000 up from the press point. The inclination
			// stays capped at 1 radian, the heading changes, and the distance holds at the
			// zoomed-out 10.
			TestWorld.Raise(_graphics, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 300, -1900, 0));
			var after = _graphics.CameraPosition;

			double inclination = Math.Atan2(Math.Abs(after.Y), Math.Sqrt(after.X * after.X + after.Z * after.Z));
			Assert.Equal(1, inclination, 3);
			Assert.NotEqual(Math.Atan2(before.X, before.Z), Math.Atan2(after.X, after.Z), 2);
			Assert.Equal(10f, after.Length, 3);
		}
	}
}
