/*
 * Draws a simulation on a 3D globe inside a WinForms control by feeding meshes to a hosted
 * graphics control: cell polygons colored by a chosen cell property, one of two population meshes,
 * and a star backdrop. Assigning Simulation builds the meshes, the cell lookup and the population
 * triangle size, and subscribes to turn events. While live update is on, each turn redraws the
 * populations and, when needed, the cells. Mouse input on the graphics control drives zoom,
 * orbiting, and the selected and hovered cells. Display setters depend on Simulation having been
 * assigned first, because they use the meshes it creates.
 */
using OpenGLTest3;
using OpenTK;
using WorldModel.Data;
using WorldModel.Engine.Common;
using WorldModel.Engine.Models;
using WorldModel.Engine.Simulations;
using Vector3d = OpenGLTest3.Vector3d;
using WorldModel.Graphics;
using WorldModel.UI.Enums;
using WorldModel.UI.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WorldModel.UI.Controls
{
	public class SimulationDisplayPanel : UserControl
	{
		public SimulationDisplayPanel()
		{
			// This must run first because it creates GraphicsControl, and the two calls after it
			// subscribe to that control's events.
			InitializeComponent();
			InitializeInteractivity();
			InitializeCameraControl();
		}

		/// <summary>
		/// This is null when the picked polygon id has no matching cell, because TryGetValue yields
		/// null on a miss.
		/// </summary>
		public Cell SelectedCell { get; private set; }
		public event EventHandler SelectedCellChanged;
		public Cell MouseOverCell { get; private set; }
		public event EventHandler MouseOverCellChanged;

		private void InitializeInteractivity()
		{
			GraphicsControl.SelectedPolygonChanged += GraphicsControl_SelectedPolygonChanged;
			GraphicsControl.MouseOverPolygonChanged += GraphicsControl_MouseOverPolygonChanged;
			this.MouseMove += SimulationDisplayPanel_MouseMove;
			this.Resize += SimulationDisplayPanel_Resize;
		}
		
		/// <summary>
		/// The panel's own mouse movement only forces a repaint; camera dragging is handled by the
		/// graphics control's MouseMove.
		/// </summary>
		private void SimulationDisplayPanel_MouseMove(object sender, MouseEventArgs e)
		{
			GraphicsControl.Invalidate();
		}

		/// <summary>
		/// Maps the picked polygon id to a cell through _cellDict, so picking empty space clears
		/// the selection. The event is raised only on a real change, with null sender and
		/// arguments.
		/// </summary>
		private void GraphicsControl_SelectedPolygonChanged(object sender, EventArgs e)
		{
			Cell selectedCell;
			_cellDict.TryGetValue(GraphicsControl.SelectedPolygonId, out selectedCell);
			if (SelectedCell != selectedCell)
			{
				SelectedCell = selectedCell;
				if (SelectedCellChanged != null)
				{
					SelectedCellChanged(null, null);
				}
			}
		}

		/// <summary>
		/// This works the same way as the selection handler, but for the polygon under the pointer.
		/// </summary>
		private void GraphicsControl_MouseOverPolygonChanged(object sender, EventArgs e)
		{
			Cell mouseOverCell;
			_cellDict.TryGetValue(GraphicsControl.MouseOverPolygonId, out mouseOverCell);
			if (MouseOverCell != mouseOverCell)
			{
				MouseOverCell = mouseOverCell;
				if (MouseOverCellChanged != null)
				{
					MouseOverCellChanged(null, null);
				}
			}
		}

		private void SimulationDisplayPanel_Resize(object sender, EventArgs e)
		{
			GraphicsControl.Invalidate();
		}

		private Simulation _sim;
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Simulation Simulation
		{
			get
			{
				return _sim;
			}
			// Unsubscribing first stops the old simulation's turns from reaching this display.
			// Assigning null keeps the existing meshes and builds nothing.
			set
			{
				if (_sim != null)
				{
					_sim.TurnTaken -= _simulation_TurnTaken;
				}
				_sim = value;
				if (_sim != null)
				{
					InitializeSimulation();
				}
			}
		}

		/// <summary>
		/// When this is false, turn events are ignored completely, so the view keeps its old state
		/// until a setter or an update method runs.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLiveUpdateEnabled { get; set; }

		private QuickMesh _cellsMesh;
		private QuickMesh _populationsMesh;
		private QuickMesh _populationAggregatesMesh;
		/// <summary>
		/// Keyed by cell Id and looked up with the polygon ids reported by GraphicsControl.
		/// </summary>
		private IDictionary<int, Cell> _cellDict;
		private QuickMesh _starsMesh;
		private float _populationTriangleHeight;

		/// <summary>
		/// Clears every mesh and adds the cells, individual-population, aggregate and star meshes
		/// in that order. Cell polygons are created from _sim.Cells, so a polygon index is a
		/// position in that list. At least one cell is required, because the last cell is read
		/// directly.
		/// </summary>
		private void InitializeSimulation()
		{
			GraphicsControl.ClearMeshes();

			_cellsMesh = GlobeUtilities.CreateCellMesh(_sim.Cells);
			GraphicsControl.AddMesh(_cellsMesh);

			_populationsMesh = new QuickMesh(100);
			GraphicsControl.AddMesh(_populationsMesh);
			
			_populationAggregatesMesh = new QuickMesh(100);
			GraphicsControl.AddMesh(_populationAggregatesMesh);

			_starsMesh = MeshUtilities.CreateStarsMesh(5000);
			GraphicsControl.AddMesh(_starsMesh);

			_sim.TurnTaken += _simulation_TurnTaken;

			Cell someCell = _sim.Cells[_sim.Cells.Count - 1];
			// Half the largest distance between any two vertices of the last cell, used as the
			// population triangle height for all cells. For example, a widest vertex pair 0.1
			// apart gives a height of 0.05.
			_populationTriangleHeight = someCell.Vertices.Max(x => someCell.Vertices.Max(y => Point3d.EuclideanDistance(x, y))) * 0.5f;

			_cellDict = _sim.Cells.ToDictionary(x => x.Id);

			UpdateAllCellsDisplay();
			UpdateAllPopulationDisplay();
		}

		/// <summary>
		/// Populations are redrawn every turn, but cells are recolored only when the turn log
		/// reports a cell property change.
		/// </summary>
		void _simulation_TurnTaken(object sender, Simulation.TurnTakenEventArgs e)
		{
			if (IsLiveUpdateEnabled == false)
			{
				return;
			}
			UpdateAllPopulationDisplay();
			if (e.TurnLog.AnyCellPropertiesUpdated)
			{
				UpdateAllCellsDisplay();
			}
			GraphicsControl.Invalidate();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PopulationDisplayMode PopulationDisplayMode
		{
			get { return _populationDisplayMode; }
			// Exactly one population mesh is visible at a time, and both aggregate modes share the
			// aggregates mesh.
			set
			{
				_populationDisplayMode = value;
				_populationsMesh.IsVisible = _populationDisplayMode == PopulationDisplayMode.IndividualPopulations;
				_populationAggregatesMesh.IsVisible = _populationDisplayMode != PopulationDisplayMode.IndividualPopulations;
				UpdateAllPopulationDisplay();
				GraphicsControl.Invalidate();
			}
		}
		private PopulationDisplayMode _populationDisplayMode;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int PopulationPropertyIndex
		{
			get { return _populationPropertyIndex; }
			// The value must be a valid index into the populations' totals and averages, because
			// the display is rebuilt immediately.
			set
			{
				_populationPropertyIndex = value;
				UpdateAllPopulationDisplay();
				GraphicsControl.Invalidate();
			}
		}
		private int _populationPropertyIndex;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int CellPropertyIndex
		{
			get { return _cellPropertyIndex; }
			// The value must index both _sim.CellProperties and each cell's Properties, because
			// every cell is recolored immediately.
			set
			{
				_cellPropertyIndex = value;
				UpdateAllCellsDisplay();
				GraphicsControl.Invalidate();
			}
		}

		private int _cellPropertyIndex;

		private bool _isAutoSpinEnabled { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsAutoSpinEnabled
		{
			get
			{
				return _isAutoSpinEnabled;
			}
			set
			{
				_isAutoSpinEnabled = value;
			}
		}

		/// <summary>
		/// Cells with PropertyTerrain 0 are drawn dark blue and ignore the property. Every other
		/// cell gets a linear blend from FromColor to ToColor, clamped to [0,1] so values out of
		/// range take the end colors. For example, with From 0, To 10, value 2.5, From R 0 and To R
		/// 200, the fraction is 0.25 and R is 50.
		/// </summary>
		public void UpdateAllCellsDisplay()
		{
			CellProperty cellProp = _sim.CellProperties[_cellPropertyIndex];
			for (int cellIdx = 0; cellIdx < _sim.Cells.Count; cellIdx++)
			{
				Cell cell = _sim.Cells[cellIdx];
				float cellValue = cell.CurrentState.PropertyTerrain == 0
				                  	? 0
				                  	: cell.CurrentState.Properties[_cellPropertyIndex];
				if (cell.CurrentState.PropertyTerrain == 0)
				{
					_cellsMesh.UpdatePolygonColor(cellIdx, Color.DarkBlue);
				}
				else
				{
					float gradientPercentage = (cellValue - cellProp.FromValue)/(cellProp.ToValue - cellProp.FromValue);
					if (gradientPercentage < 0f)
					{
						gradientPercentage = 0f;
					} else if (gradientPercentage > 1f)
					{
						gradientPercentage = 1f;
					}
					_cellsMesh.UpdatePolygonColor(cellIdx ,
						255,
						(byte) ((cellProp.ToColor.R - cellProp.FromColor.R)*gradientPercentage + cellProp.FromColor.R),
						(byte) ((cellProp.ToColor.G - cellProp.FromColor.G)*gradientPercentage + cellProp.FromColor.G),
						(byte) ((cellProp.ToColor.B - cellProp.FromColor.B)*gradientPercentage + cellProp.FromColor.B));
				}
			}
		}

		/// <summary>
		/// Recolors only the living populations and leaves their positions alone. An exception from
		/// one population is swallowed, so the rest still get recolored.
		/// </summary>
		public void UpdateAllPopulationColors()
		{
			foreach (Population pop in _sim.Populations)
			{
				try
				{
					if (pop.CurrentState.IsAliveNow)
					{
						_populationsMesh.UpdatePolygonColor(pop.Index,
							pop.CurrentState.Identity.Color);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// In individual mode, polygon pop.Index belongs to population pop.Index. The mesh grows
		/// with zero-size triangles until every population has a slot, and polygons are never
		/// removed. Dead populations collapse to the hidden triangle, which keeps the indices
		/// aligned.
		/// </summary>
		public void UpdateAllPopulationDisplay()
		{
			if (PopulationDisplayMode == PopulationDisplayMode.IndividualPopulations)
			{
				while (_populationsMesh.Polygons.Count < _sim.Populations.Count)
				{
					_populationsMesh.AddPolygon(_hiddenTriangle, 0, 0, 0, 0);
				}
				foreach (Population pop in _sim.Populations)
				{
					if (pop.CurrentState.IsAliveNow)
					{
						var poly = GetPopulationPolygonForCell(pop.Cell, _populationTriangleHeight, pop.CurrentState.StackPosition);
						_populationsMesh.UpdatePolygonPosition(pop.Index, poly);
						_populationsMesh.UpdatePolygonColor(pop.Index, pop.CurrentState.Identity.Color);
					}
					else
					{
						_populationsMesh.UpdatePolygonPosition(pop.Index, _hiddenTriangle);
					}
				}
			}
			else
			{
				// In aggregate mode, polygon i belongs to entry i of the list of ever-populated
				// cells. Cells that are empty right now are hidden. Averages are used for every
				// mode except PopulationTotals.
				while (_populationAggregatesMesh.Polygons.Count < _sim.CellsWhichHaveEverBeenPopulatedList.Count)
				{
					_populationAggregatesMesh.AddPolygon(_hiddenTriangle, 0, 0, 0, 0);
				}
				for (int i = 0; i < _sim.CellsWhichHaveEverBeenPopulatedList.Count; i++)
				{
					Cell c = _sim.CellsWhichHaveEverBeenPopulatedList[i];
					if (c.CurrentState.Populations.Count > 0)
					{
						var poly = GetPopulationPolygonForCell(c, _populationTriangleHeight, 0);
						_populationAggregatesMesh.UpdatePolygonPosition(i, poly);

						float cellPopulationPropValue;
						if (PopulationDisplayMode == PopulationDisplayMode.PopulationTotals)
						{
							cellPopulationPropValue = c.CurrentState.PopulationTotals[PopulationPropertyIndex];
						} else
						{
							cellPopulationPropValue = c.CurrentState.PopulationAverages[PopulationPropertyIndex];
						}
						var color = _sim.GetPopulationPropertyColor(PopulationPropertyIndex, cellPopulationPropValue);
						_populationAggregatesMesh.UpdatePolygonColor(i, color);
					}
					else
					{
						_populationAggregatesMesh.UpdatePolygonPosition(i, _hiddenTriangle);
					}
				}
			}
		}

		private void InitializeCameraControl()
		{
			GraphicsControl.MouseUp += SimulationDisplayPanel_MouseUp;
			GraphicsControl.MouseDown += SimulationDisplayPanel_MouseDown;
			GraphicsControl.MouseMove += SimulationDisplayPanel_CameraMouseMove;
			GraphicsControl.MouseWheel += SimulationDisplayPanel_MouseWheel;
			GraphicsControl.MouseLeave += SimulationDisplayPanel_MouseLeave;
			// Only right-drag orbiting checks this flag; wheel zoom runs either way.
			IsCameraControlEnabled = true;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsCameraControlEnabled
		{
			get;
			set;
		}

		/// <summary>
		/// All three vertices sit at the origin, so this zero-area triangle draws nothing. One
		/// array is shared by every hidden slot.
		/// </summary>
		private Vector3d[] _hiddenTriangle = new[]
			{
				new Vector3d(0, 0, 0),
				new Vector3d(0, 0, 0),
				new Vector3d(0, 0, 0)
			};
		/// <summary>
		/// These bound the camera's distance from the globe's center.
		/// </summary>
		private const float MinimumCameraDistance = 3.2f;
		private const float MaximumCameraDistance = 10f;

		/// <summary>
		/// Each wheel event scales the camera distance by 1.05, whatever the size of Delta. For
		/// example, zooming in from 3.3 gives about 3.14, which is then rescaled to exactly 3.2.
		/// </summary>
		private void SimulationDisplayPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				GraphicsControl.CameraPosition *= 1 / 1.05f;
			}
			else if (e.Delta < 0)
			{
				GraphicsControl.CameraPosition *= 1.05f;
			}

			if (GraphicsControl.CameraPosition.Length < MinimumCameraDistance)
			{
				GraphicsControl.CameraPosition *= (MinimumCameraDistance / GraphicsControl.CameraPosition.Length);
				return;
			}
			if (GraphicsControl.CameraPosition.Length > MaximumCameraDistance)
			{
				GraphicsControl.CameraPosition *= (MaximumCameraDistance / GraphicsControl.CameraPosition.Length);
				return;
			}
		}

		public bool IsMouseDown { get; private set; }
		public bool IsLeftMouseDown { get; private set; }
		public bool IsRightMouseDown { get; private set; }
		private Point _lastMousePosition;

		/// <summary>
		/// Records the drag start point; only a right-button press enables orbiting.
		/// </summary>
		private void SimulationDisplayPanel_MouseDown(object sender, MouseEventArgs e)
		{
			_lastMousePosition = new Point(e.X, e.Y);
			IsMouseDown = true;
			IsLeftMouseDown = e.Button == MouseButtons.Left;
			IsRightMouseDown = e.Button == MouseButtons.Right;
		}

		/// <summary>
		/// Clearing the button state when the pointer leaves stops a drag from resuming on return
		/// without a new press.
		/// </summary>
		private void SimulationDisplayPanel_MouseLeave(object sender, EventArgs e)
		{
			IsMouseDown = false;
			IsLeftMouseDown = false;
			IsRightMouseDown = false;
		}

		private void SimulationDisplayPanel_MouseUp(object sender, MouseEventArgs e)
		{
			IsMouseDown = false;
			IsLeftMouseDown = false;
			IsRightMouseDown = false;
		}

		/// <summary>
		/// Converts the pixel movement at 400 px per radian, so moving 200 px right spins the
		/// camera 0.5 rad. Resetting _lastMousePosition makes each step incremental.
		/// </summary>
		private void SimulationDisplayPanel_CameraMouseMove(object sender, MouseEventArgs e)
		{
			if (IsRightMouseDown && IsCameraControlEnabled)
			{
				Point amountMouseMoved = new Point(e.X - _lastMousePosition.X, e.Y - _lastMousePosition.Y);
				float amountToSpin = amountMouseMoved.X / 400f;
				float amountToTilt = -amountMouseMoved.Y / 400f;
				CameraRotateHorizontal(amountToSpin);
				CameraRotateVertical(amountToTilt);
				_lastMousePosition = new Point (e.X, e.Y);
			}
		}

		/// <summary>
		/// These are inclination limits in radians, about ±57 degrees.
		/// </summary>
		private const float MinimumInclination = -1f;
		private const float MaximumInclination = 1f;

		/// <summary>
		/// Copies the camera position into a Vector3d array so the rotation extension can be used.
		/// It rotates about the Y axis, which keeps the distance and the height.
		/// </summary>
		public void CameraRotateHorizontal(float radians)
		{
			Vector3d[] points = new[] {new Vector3d(GraphicsControl.CameraPosition.X, GraphicsControl.CameraPosition.Y, GraphicsControl.CameraPosition.Z)};
			points.RotateAroundYAxis(radians);
			GraphicsControl.CameraPosition = new Vector3(
				points[0].X,
				points[0].Y,
				points[0].Z);
		}

		/// <summary>
		/// Turns the camera about Y by its azimuth atan2(X, Z) so the X-axis rotation tilts it
		/// vertically, then turns it back by the same angle. If the measured inclination leaves
		/// [-1, 1], the excess (for example 1.2 - 1 = 0.2) is applied as one more X-axis rotation.
		/// </summary>
		public void CameraRotateVertical(float radians)
		{
			Vector3d[] points = new[] {new Vector3d(GraphicsControl.CameraPosition.X, GraphicsControl.CameraPosition.Y, GraphicsControl.CameraPosition.Z)};
			float originalSpin = (float)Math.Atan2(points[0].X, points[0].Z);
			points.RotateAroundYAxis(originalSpin);
			points.RotateAroundXAxis(radians);
			float inclination = (float) Math.Atan2(points[0].Y, points[0].Z);
			if (inclination > MaximumInclination)
			{
				float excessInclination = inclination - MaximumInclination;
				points.RotateAroundXAxis(excessInclination);
			}
			if (inclination < MinimumInclination)
			{
				float excessInclination = inclination - MinimumInclination;
				points.RotateAroundXAxis(excessInclination);
			}
			points.RotateAroundYAxis(-originalSpin);
			GraphicsControl.CameraPosition = new Vector3(
				points[0].X,
				points[0].Y,
				points[0].Z);
		}

		/// <summary>
		/// Keyed by cell reference, height and stack position. Entries are never removed, and the
		/// same array is returned for the same key.
		/// </summary>
		private Dictionary<Tuple<Cell, float, int>, Vector3d[]> _cache =
			new Dictionary<Tuple<Cell, float, int>, Vector3d[]>();
		
		/// <summary>
		/// Starts from a unit equilateral triangle in the YZ plane. Stacked triangles are turned
		/// 0.13 of a full turn per position. Scaling the circumradius to 2/3 of triangleHeight
		/// makes the triangle's height equal triangleHeight. The triangle is then pushed out along
		/// X to just above the cell's radius, plus 0.0002 of that radius per stack position, so
		/// radius 3 at stack 2 gives 3.0018. Finally it is rotated by the cell's tilt and spin.
		/// </summary>
		public Vector3d[] GetPopulationPolygonForCell(Cell cell, float triangleHeight, int stackPosition)
		{
			Vector3d[] result;
			Tuple<Cell, float, int> cacheKey = new Tuple<Cell, float, int>(cell, triangleHeight, stackPosition);
			if (_cache.TryGetValue(cacheKey, out result))
			{
				return result;
			}
			result = new Vector3d[3];
			result[0].X = 0;
			result[0].Y = 1;
			result[0].Z = 0;
			result[1].X = 0;
			result[1].Y = -0.5f;
			result[1].Z = (float)Math.Sqrt(3) / 2;
			result[2].X = 0;
			result[2].Y = -0.5f;
			result[2].Z = -(float)Math.Sqrt(3) / 2;
			
			if (stackPosition != 0)
			{
				result.RotateAroundXAxis(0.13f * stackPosition * MathHelper.Pi * 2f);
			}
			result.Scale(triangleHeight * 2 / 3);

			float cellDistanceFromCenter = (float)Math.Sqrt(cell.Position.X * cell.Position.X + cell.Position.Y * cell.Position.Y + cell.Position.Z * cell.Position.Z);
			result.Translate(cellDistanceFromCenter * 1.0002f + cellDistanceFromCenter * 0.0002f * stackPosition, 0, 0);

			Vector3d[] cellPosition = new[] { new Vector3d(cell.Position.X, cell.Position.Y, cell.Position.Z) };
			float cellSpin = (float)Math.Atan2(cell.Position.Z, cell.Position.X);
			cellPosition.RotateAroundYAxis(-cellSpin);
			float cellTilt = (float)Math.Atan2(cellPosition[0].Y, cellPosition[0].X);
			result.RotateAroundZAxis(cellTilt);
			result.RotateAroundYAxis(cellSpin);

			for (int i = 0; i < result.Length; i++)
			{
				result[i].X = -result[i].X;
			}

			_cache.Add(cacheKey, result);
			return result;
		}

		/// <summary>
		/// This color overwrites journey cells until the cells are next recolored.
		/// </summary>
		public Color JourneyColor = Color.HotPink;

		/// <summary>
		/// Colors cells by cell.Index, which must match the cell's position in _sim.Cells. A turn
		/// that updates cell properties repaints over the journey.
		/// </summary>
		public void ShowJourney(List<Cell> journey)
		{
			foreach (Cell cell in journey)
			{
				_cellsMesh.UpdatePolygonColor(cell.Index, JourneyColor);
			}
		}

		/// <summary>
		/// Restores the journey cells by recoloring every cell from the current property.
		/// </summary>
		public void HideJourney()
		{
			UpdateAllCellsDisplay();
		}

		/// <summary>
		/// Dropping the event handlers and unsubscribing from TurnTaken stops the simulation's
		/// event from holding a reference to this control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);

			SelectedCell = null;
			SelectedCellChanged = null;
			MouseOverCell = null;
			MouseOverCellChanged = null;
			if (_sim != null)
			{
				_sim.TurnTaken -= _simulation_TurnTaken;
			}
			_sim = null;
			_starsMesh = null;
			_populationAggregatesMesh = null;
			_populationsMesh = null;
			_cellDict = null;

		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.GraphicsControl = new WorldModel.Graphics.QuickGraphicsControl();
			this.SuspendLayout();
			// 
			// GraphicsControl
			// 
			this.GraphicsControl.BackColor = System.Drawing.Color.Black;
			this.GraphicsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GraphicsControl.Location = new System.Drawing.Point(0, 0);
			this.GraphicsControl.Name = "GraphicsControl";
			this.GraphicsControl.Size = new System.Drawing.Size(570, 382);
			this.GraphicsControl.TabIndex = 0;
			this.GraphicsControl.VSync = false;
			// 
			// SimulationDisplayPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.GraphicsControl);
			this.Name = "SimulationDisplayPanel";
			this.Size = new System.Drawing.Size(570, 382);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Created in InitializeComponent and docked to fill the panel; it holds every mesh and the
		/// camera position.
		/// </summary>
		private QuickGraphicsControl GraphicsControl;

	}
}

namespace WorldModel.UI.Enums
{
	/// <summary>
	/// IndividualPopulations draws one triangle per population. The other two modes draw one
	/// triangle per cell, colored by the total or average of the selected population property.
	/// </summary>
	public enum PopulationDisplayMode
	{
		IndividualPopulations,
		PopulationAverages,
		PopulationTotals
	}
}
