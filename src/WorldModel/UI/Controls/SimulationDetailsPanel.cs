/*
 * Shows one cell of a simulation on a two-page tab control. The cell page lists each cell
 * property's name beside the cell's current value. The populations page lists every population in
 * the cell, with one column per population property. Setting Simulation or DisplayedCell,
 * switching tabs, or a turn taken while IsLiveUpdateEnabled is true rebuilds only the selected
 * page. Picking a population row and pressing the button raises PopulationShowJourneyRequested
 * with that population.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WorldModel.Engine.Models;
using WorldModel.Engine.Simulations;

namespace WorldModel.UI.Controls
{
	/// <summary>
	/// Shows the displayed cell on one page and the populations in it on another.
	/// </summary>
	public class SimulationDetailsPanel : UserControl
	{
		public SimulationDetailsPanel()
		{
			InitializeComponent();
		}

		public event EventHandler<ShowJourneyRequestedEventArgs> PopulationShowJourneyRequested;

		private Simulation _sim;
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Simulation Simulation
		{
			get { return _sim; }
			set
			{
				_sim = value;
				// A new simulation clears the displayed cell, so a cell from the previous
				// simulation is never shown against the new one's properties; both pages then show
				// empty.
				_displayedCell = null;
				if (_sim != null)
				{
					// The turn handler is attached to the new simulation; with live update off,
					// turns leave the page as it was.
					_sim.TurnTaken += _simulation_TurnTaken;
				}
				UpdateSelectedPage();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLiveUpdateEnabled { get; set; }

		private Cell _displayedCell;
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Cell DisplayedCell
		{
			get { return _displayedCell; }
			set
			{
				_displayedCell = value;
				UpdateSelectedPage();
			}
		}

		void _simulation_TurnTaken(object sender, Simulation.TurnTakenEventArgs e)
		{
			if (IsLiveUpdateEnabled)
			{
				UpdateSelectedPage();
			}
		}

		public void UpdateSelectedPage()
		{
			// Only the visible page is rebuilt; the other is filled when the tab changes, through
			// Tabs_SelectedIndexChanged.
			if (Tabs.SelectedTab == CellPage)
			{
				UpdateCellPage();
			}
			else
			{
				UpdatePopulationsPage();
			}
		}

		private void UpdateCellPage()
		{
			CellList.Items.Clear();
			if (_sim == null || _displayedCell == null)
			{
				return;
			}
			CellList.Items.Add(new ListViewItem(new[] { "id", _displayedCell.Id.ToString() }));
			for (int i = 0; i < _sim.CellProperties.Length; i++)
			{
				// Row i pairs CellProperties[i] with Properties[i], so the cell's values are
				// expected in the simulation's property order.
				CellList.Items.Add(new ListViewItem(new[] { _sim.CellProperties[i].Name, _displayedCell.CurrentState.Properties[i].ToString() }));
			}
		}

		private void UpdatePopulationsPage()
		{
			PopulationList.Items.Clear();
			// Columns are rebuilt as well, because they come from the current simulation's
			// population properties.
			PopulationList.Columns.Clear();
			if (_sim == null || _displayedCell == null)
			{
				return;
			}
			PopulationList.Columns.Add("identity", 80);
			foreach (var property in _sim.PopulationProperties)
			{
				PopulationList.Columns.Add(property.Name, 70);
			}
			foreach (Population pop in _displayedCell.CurrentState.Populations)
			{
				var item = new ListViewItem(new[] { pop.CurrentState.Identity.ToString() }
					.Concat(pop.CurrentState.Properties.Select(x => x.ToString())).ToArray())
				{
					// Turned off so the identity cell can keep its own BackColor, set below; Tag
					// keeps the population for ShowJourneyButton_Click.
					UseItemStyleForSubItems = false,
					Tag = pop
				};
				item.SubItems[0].BackColor = pop.CurrentState.Identity.Color;
				PopulationList.Items.Add(item);
			}
		}

		private void Tabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSelectedPage();
		}

		private void ShowJourneyButton_Click(object sender, EventArgs e)
		{
			// MultiSelect is off, so at most one row is selected; with none selected, no event is
			// raised.
			if (PopulationList.SelectedItems.Count == 0)
			{
				return;
			}
			PopulationShowJourneyRequested?.Invoke(this, new ShowJourneyRequestedEventArgs
			{
				Population = (Population)PopulationList.SelectedItems[0].Tag
			});
		}

		public class ShowJourneyRequestedEventArgs : EventArgs
		{
			public Population Population { get; set; }
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.Tabs = new System.Windows.Forms.TabControl();
			this.CellPage = new System.Windows.Forms.TabPage();
			this.CellList = new System.Windows.Forms.ListView();
			this.PopulationsPage = new System.Windows.Forms.TabPage();
			this.PopulationList = new System.Windows.Forms.ListView();
			this.ShowJourneyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Tabs
			// 
			this.Tabs.Controls.Add(this.CellPage);
			this.Tabs.Controls.Add(this.PopulationsPage);
			this.Tabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Tabs.Name = "Tabs";
			this.Tabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
			// 
			// CellPage
			// 
			this.CellPage.Controls.Add(this.CellList);
			this.CellPage.Name = "CellPage";
			this.CellPage.Text = "Cell";
			// 
			// CellList
			// 
			this.CellList.Columns.Add("property", 120);
			this.CellList.Columns.Add("value", 120);
			this.CellList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.CellList.Name = "CellList";
			this.CellList.View = System.Windows.Forms.View.Details;
			// 
			// PopulationsPage
			// 
			this.PopulationsPage.Controls.Add(this.PopulationList);
			this.PopulationsPage.Controls.Add(this.ShowJourneyButton);
			this.PopulationsPage.Name = "PopulationsPage";
			this.PopulationsPage.Text = "Populations";
			// 
			// PopulationList
			// 
			this.PopulationList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PopulationList.FullRowSelect = true;
			this.PopulationList.MultiSelect = false;
			this.PopulationList.Name = "PopulationList";
			this.PopulationList.View = System.Windows.Forms.View.Details;
			// 
			// ShowJourneyButton
			// 
			this.ShowJourneyButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ShowJourneyButton.Name = "ShowJourneyButton";
			this.ShowJourneyButton.Text = "Show journey";
			this.ShowJourneyButton.Click += new System.EventHandler(this.ShowJourneyButton_Click);
			// 
			// SimulationDetailsPanel
			// 
			this.Controls.Add(this.Tabs);
			this.Name = "SimulationDetailsPanel";
			this.ResumeLayout(false);
		}

		#endregion

		private TabControl Tabs;
		private TabPage CellPage;
		private ListView CellList;
		private TabPage PopulationsPage;
		private ListView PopulationList;
		private Button ShowJourneyButton;
	}
}
