/*
 * Hosts one Simulation and drives it from three toolbars: Run builds the simulation, hands it to
 * the map and details panels, fills the drop-downs from the configuration and then shows the form
 * modally. Turns advance one at a time or through a timer whose Enabled flag is the only running
 * state, and a breakpoint event from the simulation switches that timer off. Each stop-point tick
 * button checks its entries, pushes the values into the simulation and locks the entries while
 * ticked, with a guard flag so that unticking from code does not check them again. Loading a world
 * replaces the simulation and reapplies the stop points, while back and forward move through the
 * turns the turn counter remembers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using WorldModel.Engine.Configurations;
using WorldModel.Engine.Simulations;
using WorldModel.UI.Enums;
using WorldModel.Data;
using WorldModel.Engine.Models;

namespace WorldModel.UI.Forms
{
    /// <summary>
    /// Modal run window; every handler below reads the simulation through _sim, so none may run
    /// before Run has loaded one.
    /// </summary>
    public class RunForm : Form
    {
        /// <summary>
        /// Only GetRandomHabitableCell draws from this generator.
        /// </summary>
        private Random _random = new Random();
        /// <summary>
        /// Kept from Run so a world file can later be loaded against the same configuration.
        /// </summary>
        private SimulationConfiguration _config;
        /// <summary>
        /// The one live simulation; LoadSimulation disposes the previous one before replacing it,
        /// and the Disposed handler disposes the last.
        /// </summary>
        private Simulation _sim;
        /// <summary>
        /// Set while a stop-point handler unticks its own button, so the CheckedChanged event that
        /// raises returns at once instead of validating and showing the message again.
        /// </summary>
        private bool _changingTick;
        /// <summary>
        /// Built once and cached, so the -= inside it and each later += refer to the same delegate
        /// instance.
        /// </summary>
        private EventHandler<Simulation.TurnTakenEventArgs> _resetJourneyDisplayEventHandler;

        public RunForm()
        {
            InitializeComponent();
            // Mono sizes an empty ToolStripTextBox from its text, to no width at all; a minimum
            // width keeps the designer's 100 pixels there and changes nothing on .NET.
            foreach (var box in new[] { StopValuePercentOutOfRangeText, StopValueNumberTextBox, StopTurnText })
                box.TextBox.MinimumSize = new System.Drawing.Size(100, 0);

            // Appends the running assembly's version to the title, replacing the designer's plain
            // "Run window".
            Text = "Run window (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";
            // The simulation is disposed when the form itself is disposed, and a full collection
            // is forced straight afterwards.
            Disposed += (s, a) =>
            {
                _sim?.Dispose();
                GC.Collect();
            };
        }

        /// <summary>
        /// If creating or loading the simulation throws, a message is shown and the form never
        /// opens. LoadSimulation runs before LoadConfiguration so the panels already hold the
        /// simulation when the SelectedIndex assignments there fire their change handlers.
        /// </summary>
        public void Run(SimulationConfiguration config)
        {
            try
            {
                var sim = new Simulation(config);
                LoadSimulation(sim);
            }
            catch (Exception e)
            {
                MessageBox.Show($"Unable to create simulation.\n\n{e.Message}");
                return;
            }

            LoadConfiguration(config);
            InitializeInteractivity();
            // Blocks until the window closes.
            ShowDialog();
        }

        #region Loading and prepping

        /// <summary>
        /// Setting SelectedIndex to 0 on an empty combo box throws, so the configuration needs at
        /// least one cell property and one population property.
        /// </summary>
        private void LoadConfiguration(SimulationConfiguration config)
        {
            this._config = config;
            CellDisplayPropertyDropDown.Items.Clear();
            foreach (var item in this._config.CellProperties)
            {
                CellDisplayPropertyDropDown.Items.Add(item.Name);
            }
            CellDisplayPropertyDropDown.SelectedIndex = 0;

            // Item order matters: PopulationDisplayModeDropDown_SelectedIndexChanged casts the
            // index straight to PopulationDisplayMode, so "Hex total" is value 2.
            PopulationDisplayModeDropDown.Items.Clear();
            PopulationDisplayModeDropDown.Items.Add("Populations");
            PopulationDisplayModeDropDown.Items.Add("Hex average");
            PopulationDisplayModeDropDown.Items.Add("Hex total");
            PopulationDisplayModeDropDown.SelectedIndex = 0;

            PopulationDisplayPropertyDropDown.Items.Clear();
            foreach (var item in this._config.PopulationProperties)
            {
                PopulationDisplayPropertyDropDown.Items.Add(item.Name);
            }
            PopulationDisplayPropertyDropDown.SelectedIndex = 0;

            // Left unselected on purpose; StopValueTick_CheckedChanged refuses to tick until a
            // property is chosen, and the index is passed on as a population property index in
            // configuration order.
            StopValuePropertyDropDown.Items.Clear();
            foreach (var item in this._config.PopulationProperties)
            {
                StopValuePropertyDropDown.Items.Add(item.Name);
            }
        }

        /// <summary>
        /// Subscribes once per Run; calling it again would add each handler a second time. Both
        /// SelectedCellChanged handlers run, in the order added.
        /// </summary>
        private void InitializeInteractivity()
        {
            DisplayPanel.SelectedCellChanged += DisplayPanel_SelectedCellChanged;
            DisplayPanel.MouseOverCellChanged += DisplayPanel_MouseOverCellChanged;
            DisplayPanel.SelectedCellChanged += DisplayPanel_SelectedCellChangedAddPopulation;
            DetailsPanel.PopulationShowJourneyRequested += DetailsPanel_PopulationShowJourneyRequested;
        }

        private void DisplayPanel_MouseOverCellChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The details panel is given the cell under the mouse, not DisplayPanel.SelectedCell.
        /// </summary>
        private void DisplayPanel_SelectedCellChanged(object sender, EventArgs e)
        {
            DetailsPanel.DisplayedCell = DisplayPanel.MouseOverCell;
        }

        /// <summary>
        /// Resets the buttons to the stopped state but does not touch the timer; the world-load
        /// path only reaches here when not running. Ticking the two live-update buttons raises
        /// their CheckedChanged only when they were unticked, which is the case on the first load.
        /// </summary>
        private void LoadSimulation(Simulation sim)
        {
            if (_sim != null)
            {
                _sim.Dispose();
            }

            _sim = sim;
            DisplayPanel.Simulation = _sim;
            DetailsPanel.Simulation = _sim;

            TakeTurnButton.Enabled = true;
            PlayButton.Enabled = true;
            StopButton.Enabled = false;

            UpdateMapLiveTick.Checked = true;
            UpdateDetailsLiveTick.Checked = true;

            _sim.TurnCounter.CurrentTurnChanged += TurnCounter_CurrentTurnChanged;
            _sim.BreakpointsHit += _sim_BreakpointsHit;
            UpdateEnablementOfBackAndForwardButtons();
        }

        /// <summary>
        /// Keeps the turn label and the back/forward buttons in step with every turn change,
        /// whether from a new turn or from moving through remembered ones.
        /// </summary>
        private void TurnCounter_CurrentTurnChanged(object sender, EventArgs e)
        {
            UpdateEnablementOfBackAndForwardButtons();
            TurnLabel.Text = _sim.TurnCounter.CurrentTurn.ToString();
        }

        /// <summary>
        /// Only stops the timer; the Play and Stop buttons keep the enablement they had.
        /// </summary>
        private void _sim_BreakpointsHit(object sender, BreakpointHitEventArgs e)
        {
            IsRunning = false;
        }

        #endregion

        #region Simulation running

        private void TakeTurnButton_Click(object sender, EventArgs e)
        {
            _sim.TakeTurn();
        }

        /// <summary>
        /// The timer's Enabled flag is the sole record of running, so stopping the timer anywhere
        /// ends the run.
        /// </summary>
        private bool IsRunning
        {
            get { return RunTimer.Enabled; }
            set { RunTimer.Enabled = value; }
        }

        /// <summary>
        /// Add-population mode is switched off first, since AddPopulationButton_Click refuses to
        /// turn it on while turns run.
        /// </summary>
        private void PlayButton_Click(object sender, EventArgs e)
        {
            if (AddPopulationButton.Checked)
            {
                AddPopulationButton.Checked = false;
                AddPopulationButton.Text = "Click to add populations";
            }

            TakeTurnButton.Enabled = false;
            PlayButton.Enabled = false;
            StopButton.Enabled = true;

            IsRunning = true;
        }

        /// <summary>
        /// With a 1 ms interval, each tick runs one whole turn on the UI thread; a Windows Forms
        /// timer raises its next tick only once this handler has returned.
        /// </summary>
        private void RunTimer_Tick(object sender, EventArgs e)
        {
            _sim.TakeTurn();
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            IsRunning = false;

            TakeTurnButton.Enabled = true;
            PlayButton.Enabled = true;
            StopButton.Enabled = false;
        }

        /// <summary>
        /// Stepping back does not redraw on its own, so cells and populations are redrawn
        /// explicitly afterwards.
        /// </summary>
        private void BackButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                // No back button while running
                return;
            }

            _sim.TurnCounter.GoPrevious();
            DisplayPanel.UpdateAllCellsDisplay();
            DisplayPanel.UpdateAllPopulationDisplay();
            UpdateEnablementOfBackAndForwardButtons();
        }

        private void ForwardsButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                // No forwards button while running
                return;
            }

            _sim.TurnCounter.GoNext();
            DisplayPanel.UpdateAllCellsDisplay();
            DisplayPanel.UpdateAllPopulationDisplay();
            UpdateEnablementOfBackAndForwardButtons();
        }

        /// <summary>
        /// Example: oldest 3, current 3, latest 7 gives Back disabled and Forwards enabled; at
        /// current 7 Forwards is disabled too.
        /// </summary>
        private void UpdateEnablementOfBackAndForwardButtons()
        {
            BackButton.Enabled = _sim.TurnCounter.CurrentTurn > _sim.TurnCounter.OldestRememberedTurn;
            ForwardsButton.Enabled = _sim.TurnCounter.CurrentTurn < _sim.TurnCounter.LatestRememberedTurn;
        }

        #endregion

        #region Display interactivity

        /// <summary>
        /// The index matches the order of CellProperties as added in LoadConfiguration.
        /// </summary>
        private void CellDisplayPropertyDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            DisplayPanel.CellPropertyIndex = CellDisplayPropertyDropDown.SelectedIndex;
        }

        private void PopulationDisplayModeDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            DisplayPanel.PopulationDisplayMode = (PopulationDisplayMode)PopulationDisplayModeDropDown.SelectedIndex;
        }

        private void PopulationDisplayPropertyDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            DisplayPanel.PopulationPropertyIndex = PopulationDisplayPropertyDropDown.SelectedIndex;
        }

        private void UpdateMapLiveTick_CheckedChanged(object sender, EventArgs e)
        {
            DisplayPanel.IsLiveUpdateEnabled = UpdateMapLiveTick.Checked;
        }

        private void UpdateDetailsLiveTick_CheckedChanged(object sender, EventArgs e)
        {
            DetailsPanel.IsLiveUpdateEnabled = UpdateDetailsLiveTick.Checked;
        }

        private void AutoSpinButton_CheckedChanged(object sender, EventArgs e)
        {
            DisplayPanel.IsAutoSpinEnabled = AutoSpinButton.Checked;
        }

        #endregion

        #region Breakpoints and stop points

        /// <summary>
        /// Ticking checks the percentage; if it fails, the button is unticked under the guard and
        /// the code falls through with Checked now false, so the breakpoint is switched off and the
        /// entry unlocked. Unticking by hand skips the check and does the same last two steps.
        /// </summary>
        private void StopOutOfRangeTick_CheckedChanged(object sender, EventArgs e)
        {
            if (_changingTick)
                return;

            if (StopOutOfRangeTick.Checked)
            {
                float newValue;
                bool valid = float.TryParse(StopValuePercentOutOfRangeText.Text, out newValue);

                // A failed parse leaves newValue at 0, so it is rejected here too; "0.5" and "1"
                // are rejected, "1.5" passes.
                valid &= newValue > 1f;

                if (!valid)
                {
                    MessageBox.Show("Please enter a % value greater than 1.");
                    _changingTick = true;
                    StopOutOfRangeTick.Checked = false;
                    _changingTick = false;
                }
                else
                {
                    // Converted from percent to a fraction: "150" becomes 1.5.
                    _sim.SetOutOfRangePercentage(newValue / 100f);
                }
            }

            _sim.DoBreakpointOnOutOfRange = StopOutOfRangeTick.Checked;
            StopValuePercentOutOfRangeText.Enabled = !StopOutOfRangeTick.Checked;
        }

        /// <summary>
        /// Needs no entry, so it is passed straight through.
        /// </summary>
        private void StopInfinityTick_CheckedChanged(object sender, EventArgs e)
        {
            _sim.DoBreakpointOnInfinities = StopInfinityTick.Checked;
        }

        /// <summary>
        /// Same tick, check and lock pattern as the out-of-range stop point; the turn must parse as
        /// an integer above 0, so "0", "-5" and "abc" are all refused and the button unticked.
        /// </summary>
        private void StopTurnsTick_CheckedChanged(object sender, EventArgs e)
        {
            if (_changingTick)
                return;

            if (StopTurnsTick.Checked)
            {
                int newValue;
                bool valid = int.TryParse(StopTurnText.Text, out newValue);

                valid &= newValue > 0;

                if (!valid)
                {
                    MessageBox.Show("Please enter a value turn number.");
                    _changingTick = true;
                    StopTurnsTick.Checked = false;
                    _changingTick = false;
                }
                else
                {
                    _sim.BreakpointTurnNumber = newValue;
                }
            }

            _sim.DoBreakpointOnTurn = StopTurnsTick.Checked;
            StopTurnText.Enabled = !StopTurnsTick.Checked;
        }

        /// <summary>
        /// Needs a property, an operator and a number that parses; the number itself has no range
        /// check, so negative values are allowed.
        /// </summary>
        private void StopValueTick_CheckedChanged(object sender, EventArgs e)
        {
            if (_changingTick)
                return;

            if (StopValueTick.Checked)
            {
                float newValue = 0f;
                bool valid =
                    StopValuePropertyDropDown.SelectedIndex >= 0 &&
                    StopValueOperatorDropDown.SelectedIndex >= 0 &&
                    float.TryParse(StopValueNumberTextBox.Text, out newValue);

                if (!valid)
                {
                    MessageBox.Show("Please specify a property, operator and value.");
                    _changingTick = true;
                    StopValueTick.Checked = false;
                    _changingTick = false;
                }
                else
                {
                    _sim.BreakpointConditionMetPopulationPropertyIndex = StopValuePropertyDropDown.SelectedIndex;
                    // Index 0 is "equals", 1 "is greater than", anything else "is less than",
                    // matching the item order the designer adds.
                    _sim.BreakpointConditionMetOperator = StopValueOperatorDropDown.SelectedIndex == 0 ? BreakpointOperator.EqualTo : StopValueOperatorDropDown.SelectedIndex == 1 ? BreakpointOperator.GreaterThan : BreakpointOperator.LessThan;
                    _sim.BreakpointConditionMetValue = newValue;
                }
            }

            _sim.DoBreakpointOnConditionMet = StopValueTick.Checked;

            // One chained assignment locks all three entries while ticked and unlocks them when
            // unticked.
            StopValuePropertyDropDown.Enabled =
                StopValueOperatorDropDown.Enabled =
                StopValueNumberTextBox.Enabled = !StopValueTick.Checked;
        }

        #endregion

        /// <summary>
        /// After colours are reshuffled, both the map and the details page are refreshed to show
        /// them.
        /// </summary>
        private void JumbleColorsButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                // No jumble while running
                return;
            }

            _sim.JumbleIdentityColors();
            DisplayPanel.UpdateAllPopulationColors();
            DetailsPanel.UpdateSelectedPage();
        }

        private void AutoSpinButton_Click(object sender, EventArgs e)
        {

        }

        private void UpdateDetailsLiveTick_Click(object sender, EventArgs e)
        {

        }

        private void AddPopulationButton_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adds a population only in add mode, on a selected cell whose terrain property is exactly
        /// 1f. Aggregates of both the cell and the new identity are recalculated before the map is
        /// redrawn so the display shows the new totals.
        /// </summary>
        private void DisplayPanel_SelectedCellChangedAddPopulation(object sender, EventArgs e)
        {
            if (AddPopulationButton.Checked && DisplayPanel.SelectedCell != null && DisplayPanel.SelectedCell.CurrentState.PropertyTerrain == 1f)
            {
                var startingCell = DisplayPanel.SelectedCell;
                var identity = _sim.CreateIdentity(startingCell, null);
                var pop = _sim.CreatePopulation(startingCell, identity, null, true);

                startingCell.CurrentState.RecalculateAggregates();
                identity.CurrentState.RecalculateAggregates();
                DisplayPanel.UpdateAllPopulationDisplay();
            }
        }

        private void AddPopulationButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                // Check-on-click has already ticked it, so it is unticked again: no populations
                // are added while turns run.
                AddPopulationButton.Checked = false;
                return;
            }

            // The button text tells which mode a click will leave: ticked shows "Stop adding
            // populations".
            this.AddPopulationButton.Text = this.AddPopulationButton.Checked ? "Stop adding populations" : "Click to add populations";
        }

        /// <summary>
        /// Picks cells at random until one has Properties[0] equal to 1, so it never returns when
        /// no such cell exists; cells are drawn with replacement, so one may be tried more than
        /// once.
        /// </summary>
        private Cell GetRandomHabitableCell()
        {
            Cell randomCell;
            do
            {
                randomCell = _sim.Cells[_random.Next(0, _sim.Cells.Count)];
            }
            while (randomCell.CurrentState.Properties[0] != 1); // properties[0] is the terrain property
            return randomCell;
        }

        /// <summary>
        /// Ignored while running. The dialog is closed and disposed before the file is read, and
        /// any failure in reading, building or loading is shown as a message instead of
        /// propagating.
        /// </summary>
        private void LoadWorldStateButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                return;
            }

            string filePath;
            using (var openDlg = new OpenFileDialog())
            {
                openDlg.Title = "Select world data file";
                openDlg.Filter = "World data *.wldx|*.wldx";
                openDlg.InitialDirectory = DataLoader.UserDataFolder;

                if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                filePath = openDlg.FileName;
            }

            try
            {
                var wd = WorldData.FromFile(filePath);
                // Built against the configuration kept from Run, not one stored in the file.
                var sim = WorldDataUtilities.LoadSimulationFromWorldData(_config, wd);
                LoadSimulation(sim);
                // The ticked stop points, whose entries stay locked, apply to the loaded world too.
                StopOutOfRangeTick_CheckedChanged(null, null);
                // The handlers ignore their sender and arguments, so null is fine; a ticked stop
                // point parses its locked entry again and writes it into the new simulation, an
                // unticked one switches that breakpoint off there.
                StopInfinityTick_CheckedChanged(null, null);
                StopTurnsTick_CheckedChanged(null, null);
                StopValueTick_CheckedChanged(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"The file could not be loaded:\n\n{ex.Message}");
            }
        }

        /// <summary>
        /// Ignored while running; cancelling the dialog writes nothing, and the current simulation
        /// is turned into world data and written to the chosen path.
        /// </summary>
        private void SaveWorldStateButton_Click(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                return;
            }

            string filePath;
            using (var saveDlg = new SaveFileDialog())
            {
                saveDlg.Title = "Save world data file as";
                saveDlg.Filter = "World data *.wldx|*.wldx";
                saveDlg.InitialDirectory = DataLoader.UserDataFolder;

                if (saveDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                filePath = saveDlg.FileName;
            }

            var wd = WorldDataUtilities.SaveSimulationWorldData(_sim);
            wd.ToFile(filePath);
        }

        /// <summary>
        /// Cells are redrawn first to clear any earlier journey before the new one is drawn. The
        /// first turn afterwards redraws the cells again and the handler removes itself, so the
        /// journey shows until the next turn.
        /// </summary>
        private void DetailsPanel_PopulationShowJourneyRequested(object sender, Controls.SimulationDetailsPanel.ShowJourneyRequestedEventArgs e)
        {
            DisplayPanel.UpdateAllCellsDisplay();
            var journeyCells = _sim.GetPopulationJourney(e.Population);
            DisplayPanel.ShowJourney(journeyCells);
            _resetJourneyDisplayEventHandler = _resetJourneyDisplayEventHandler ?? ((s, a) =>
            {
                DisplayPanel.UpdateAllCellsDisplay();
                _sim.TurnTaken -= _resetJourneyDisplayEventHandler;
            });

            _sim.TurnTaken += _resetJourneyDisplayEventHandler;
        }

        #region Designer

        /// <summary>
        /// Owns the components built with it, which includes RunTimer; disposing the form disposes
        /// them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripButton TakeTurnButton;
        private System.Windows.Forms.ToolStripButton PlayButton;
        private System.Windows.Forms.ToolStripButton StopButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton BackButton;
        private System.Windows.Forms.ToolStripButton ForwardsButton;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripButton StopOutOfRangeTick;
        private System.Windows.Forms.ToolStripComboBox CellDisplayPropertyDropDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripComboBox PopulationDisplayModeDropDown;
        private System.Windows.Forms.ToolStripComboBox PopulationDisplayPropertyDropDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton UpdateMapLiveTick;
        private System.Windows.Forms.ToolStripButton UpdateDetailsLiveTick;
        private System.Windows.Forms.ToolStripButton AutoSpinButton;
        private System.Windows.Forms.ToolStripTextBox StopValuePercentOutOfRangeText;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton StopValueTick;
        private System.Windows.Forms.ToolStripComboBox StopValuePropertyDropDown;
        private System.Windows.Forms.ToolStripComboBox StopValueOperatorDropDown;
        private System.Windows.Forms.ToolStripTextBox StopValueNumberTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton StopTurnsTick;
        private System.Windows.Forms.ToolStripTextBox StopTurnText;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton StopInfinityTick;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton AddPopulationButton;
        private System.Windows.Forms.ToolStripStatusLabel TurnLabel;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        private WorldModel.UI.Controls.SimulationDetailsPanel DetailsPanel;
        private WorldModel.UI.Controls.SimulationDisplayPanel DisplayPanel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton JumbleColorsButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton LoadWorldStateButton;
        private System.Windows.Forms.ToolStripButton SaveWorldStateButton;
        private System.Windows.Forms.Timer RunTimer;

        /// <summary>
        /// base.Dispose raises the Disposed event, which is where the simulation itself is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three toolbars, status strip and split panels. The stop-point ticks,
        /// add-population button and display ticks use CheckOnClick, the live-update and auto-spin
        /// buttons start hidden, and the operator items' order is the one the value stop point maps
        /// to operators.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.TakeTurnButton = new System.Windows.Forms.ToolStripButton();
            this.PlayButton = new System.Windows.Forms.ToolStripButton();
            this.StopButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.BackButton = new System.Windows.Forms.ToolStripButton();
            this.ForwardsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.AddPopulationButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.LoadWorldStateButton = new System.Windows.Forms.ToolStripButton();
            this.SaveWorldStateButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.CellDisplayPropertyDropDown = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.PopulationDisplayModeDropDown = new System.Windows.Forms.ToolStripComboBox();
            this.PopulationDisplayPropertyDropDown = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.UpdateMapLiveTick = new System.Windows.Forms.ToolStripButton();
            this.UpdateDetailsLiveTick = new System.Windows.Forms.ToolStripButton();
            this.AutoSpinButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.JumbleColorsButton = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.TurnLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.StopOutOfRangeTick = new System.Windows.Forms.ToolStripButton();
            this.StopValuePercentOutOfRangeText = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.StopValueTick = new System.Windows.Forms.ToolStripButton();
            this.StopValuePropertyDropDown = new System.Windows.Forms.ToolStripComboBox();
            this.StopValueOperatorDropDown = new System.Windows.Forms.ToolStripComboBox();
            this.StopValueNumberTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.StopTurnsTick = new System.Windows.Forms.ToolStripButton();
            this.StopTurnText = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.StopInfinityTick = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.DisplayPanel = new WorldModel.UI.Controls.SimulationDisplayPanel();
            this.DetailsPanel = new WorldModel.UI.Controls.SimulationDetailsPanel();
            this.RunTimer = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.TakeTurnButton,
            this.PlayButton,
            this.StopButton,
            this.toolStripSeparator1,
            this.BackButton,
            this.ForwardsButton,
            this.toolStripSeparator7,
            this.AddPopulationButton,
            this.toolStripSeparator9,
            this.LoadWorldStateButton,
            this.SaveWorldStateButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.MinimumSize = new System.Drawing.Size(0, 40);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1113, 40);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "adsflkjasdlkjadsf";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(61, 37);
            this.toolStripLabel1.Text = "Control";
            // 
            // TakeTurnButton
            // 
            this.TakeTurnButton.Image = ((System.Drawing.Image)(resources.GetObject("TakeTurnButton.Image")));
            this.TakeTurnButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.TakeTurnButton.Name = "TakeTurnButton";
            this.TakeTurnButton.Size = new System.Drawing.Size(99, 37);
            this.TakeTurnButton.Text = "Take one turn";
            this.TakeTurnButton.Click += new System.EventHandler(this.TakeTurnButton_Click);
            // 
            // PlayButton
            // 
            this.PlayButton.Image = ((System.Drawing.Image)(resources.GetObject("PlayButton.Image")));
            this.PlayButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.PlayButton.Name = "PlayButton";
            this.PlayButton.Size = new System.Drawing.Size(49, 37);
            this.PlayButton.Text = "Play";
            this.PlayButton.Click += new System.EventHandler(this.PlayButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Image = ((System.Drawing.Image)(resources.GetObject("StopButton.Image")));
            this.StopButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(51, 37);
            this.StopButton.Text = "Stop";
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // BackButton
            // 
            this.BackButton.Image = ((System.Drawing.Image)(resources.GetObject("BackButton.Image")));
            this.BackButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BackButton.Name = "BackButton";
            this.BackButton.Size = new System.Drawing.Size(100, 37);
            this.BackButton.Text = "Back one turn";
            this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
            // 
            // ForwardsButton
            // 
            this.ForwardsButton.Image = ((System.Drawing.Image)(resources.GetObject("ForwardsButton.Image")));
            this.ForwardsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ForwardsButton.Name = "ForwardsButton";
            this.ForwardsButton.Size = new System.Drawing.Size(123, 37);
            this.ForwardsButton.Text = "Forwards one turn";
            this.ForwardsButton.Click += new System.EventHandler(this.ForwardsButton_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 30);
            // 
            // AddPopulationButton
            // 
            this.AddPopulationButton.CheckOnClick = true;
            this.AddPopulationButton.Image = ((System.Drawing.Image)(resources.GetObject("AddPopulationButton.Image")));
            this.AddPopulationButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AddPopulationButton.Name = "AddPopulationButton";
            this.AddPopulationButton.Size = new System.Drawing.Size(156, 37);
            this.AddPopulationButton.Text = "Click to add populations";
            this.AddPopulationButton.CheckedChanged += new System.EventHandler(this.AddPopulationButton_CheckedChanged);
            this.AddPopulationButton.Click += new System.EventHandler(this.AddPopulationButton_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 40);
            // 
            // LoadWorldStateButton
            // 
            this.LoadWorldStateButton.Image = ((System.Drawing.Image)(resources.GetObject("LoadWorldStateButton.Image")));
            this.LoadWorldStateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.LoadWorldStateButton.Name = "LoadWorldStateButton";
            this.LoadWorldStateButton.Size = new System.Drawing.Size(123, 37);
            this.LoadWorldStateButton.Text = "Load world state...";
            this.LoadWorldStateButton.Click += new System.EventHandler(this.LoadWorldStateButton_Click);
            // 
            // SaveWorldStateButton
            // 
            this.SaveWorldStateButton.Image = ((System.Drawing.Image)(resources.GetObject("SaveWorldStateButton.Image")));
            this.SaveWorldStateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SaveWorldStateButton.Name = "SaveWorldStateButton";
            this.SaveWorldStateButton.Size = new System.Drawing.Size(121, 37);
            this.SaveWorldStateButton.Text = "Save world state...";
            this.SaveWorldStateButton.Click += new System.EventHandler(this.SaveWorldStateButton_Click);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.toolStripLabel4,
            this.CellDisplayPropertyDropDown,
            this.toolStripSeparator5,
            this.toolStripLabel5,
            this.PopulationDisplayModeDropDown,
            this.PopulationDisplayPropertyDropDown,
            this.toolStripSeparator6,
            this.UpdateMapLiveTick,
            this.UpdateDetailsLiveTick,
            this.AutoSpinButton,
            this.toolStripSeparator8,
            this.JumbleColorsButton});
            this.toolStrip2.Location = new System.Drawing.Point(0, 40);
            this.toolStrip2.MinimumSize = new System.Drawing.Size(0, 40);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1113, 40);
            this.toolStrip2.TabIndex = 1;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(60, 37);
            this.toolStripLabel2.Text = "Display";
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(41, 37);
            this.toolStripLabel4.Text = "Hexes:";
            // 
            // CellDisplayPropertyDropDown
            // 
            this.CellDisplayPropertyDropDown.Name = "CellDisplayPropertyDropDown";
            this.CellDisplayPropertyDropDown.Size = new System.Drawing.Size(121, 40);
            this.CellDisplayPropertyDropDown.SelectedIndexChanged += new System.EventHandler(this.CellDisplayPropertyDropDown_SelectedIndexChanged);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 40);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Size = new System.Drawing.Size(73, 37);
            this.toolStripLabel5.Text = "Populations:";
            // 
            // PopulationDisplayModeDropDown
            // 
            this.PopulationDisplayModeDropDown.Name = "PopulationDisplayModeDropDown";
            this.PopulationDisplayModeDropDown.Size = new System.Drawing.Size(121, 40);
            this.PopulationDisplayModeDropDown.SelectedIndexChanged += new System.EventHandler(this.PopulationDisplayModeDropDown_SelectedIndexChanged);
            // 
            // PopulationDisplayPropertyDropDown
            // 
            this.PopulationDisplayPropertyDropDown.Name = "PopulationDisplayPropertyDropDown";
            this.PopulationDisplayPropertyDropDown.Size = new System.Drawing.Size(121, 40);
            this.PopulationDisplayPropertyDropDown.SelectedIndexChanged += new System.EventHandler(this.PopulationDisplayPropertyDropDown_SelectedIndexChanged);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
            // 
            // UpdateMapLiveTick
            // 
            this.UpdateMapLiveTick.CheckOnClick = true;
            this.UpdateMapLiveTick.Image = ((System.Drawing.Image)(resources.GetObject("UpdateMapLiveTick.Image")));
            this.UpdateMapLiveTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UpdateMapLiveTick.Name = "UpdateMapLiveTick";
            this.UpdateMapLiveTick.Size = new System.Drawing.Size(113, 37);
            this.UpdateMapLiveTick.Text = "Update map live";
            this.UpdateMapLiveTick.Visible = false;
            this.UpdateMapLiveTick.CheckedChanged += new System.EventHandler(this.UpdateMapLiveTick_CheckedChanged);
            // 
            // UpdateDetailsLiveTick
            // 
            this.UpdateDetailsLiveTick.CheckOnClick = true;
            this.UpdateDetailsLiveTick.Image = ((System.Drawing.Image)(resources.GetObject("UpdateDetailsLiveTick.Image")));
            this.UpdateDetailsLiveTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UpdateDetailsLiveTick.Name = "UpdateDetailsLiveTick";
            this.UpdateDetailsLiveTick.Size = new System.Drawing.Size(123, 37);
            this.UpdateDetailsLiveTick.Text = "Update details live";
            this.UpdateDetailsLiveTick.Visible = false;
            this.UpdateDetailsLiveTick.CheckedChanged += new System.EventHandler(this.UpdateDetailsLiveTick_CheckedChanged);
            this.UpdateDetailsLiveTick.Click += new System.EventHandler(this.UpdateDetailsLiveTick_Click);
            // 
            // AutoSpinButton
            // 
            this.AutoSpinButton.CheckOnClick = true;
            this.AutoSpinButton.Image = ((System.Drawing.Image)(resources.GetObject("AutoSpinButton.Image")));
            this.AutoSpinButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AutoSpinButton.Name = "AutoSpinButton";
            this.AutoSpinButton.Size = new System.Drawing.Size(78, 37);
            this.AutoSpinButton.Text = "Auto spin";
            this.AutoSpinButton.Visible = false;
            this.AutoSpinButton.CheckedChanged += new System.EventHandler(this.AutoSpinButton_CheckedChanged);
            this.AutoSpinButton.Click += new System.EventHandler(this.AutoSpinButton_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 30);
            // 
            // JumbleColorsButton
            // 
            this.JumbleColorsButton.Image = ((System.Drawing.Image)(resources.GetObject("JumbleColorsButton.Image")));
            this.JumbleColorsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.JumbleColorsButton.Name = "JumbleColorsButton";
            this.JumbleColorsButton.Size = new System.Drawing.Size(100, 37);
            this.JumbleColorsButton.Text = "Jumble colors";
            this.JumbleColorsButton.Click += new System.EventHandler(this.JumbleColorsButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.TurnLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 823);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1113, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(35, 17);
            this.toolStripStatusLabel1.Text = "Turn:";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 17);
            // 
            // TurnLabel
            // 
            this.TurnLabel.Name = "TurnLabel";
            this.TurnLabel.Size = new System.Drawing.Size(13, 17);
            this.TurnLabel.Text = "0";
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel3,
            this.StopOutOfRangeTick,
            this.StopValuePercentOutOfRangeText,
            this.toolStripSeparator2,
            this.StopValueTick,
            this.StopValuePropertyDropDown,
            this.StopValueOperatorDropDown,
            this.StopValueNumberTextBox,
            this.toolStripSeparator3,
            this.StopTurnsTick,
            this.StopTurnText,
            this.toolStripSeparator4,
            this.StopInfinityTick});
            this.toolStrip3.Location = new System.Drawing.Point(0, 80);
            this.toolStrip3.MinimumSize = new System.Drawing.Size(0, 40);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(1113, 40);
            this.toolStrip3.TabIndex = 3;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(89, 37);
            this.toolStripLabel3.Text = "Stop points";
            // 
            // StopOutOfRangeTick
            // 
            this.StopOutOfRangeTick.CheckOnClick = true;
            this.StopOutOfRangeTick.Image = ((System.Drawing.Image)(resources.GetObject("StopOutOfRangeTick.Image")));
            this.StopOutOfRangeTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StopOutOfRangeTick.Name = "StopOutOfRangeTick";
            this.StopOutOfRangeTick.Size = new System.Drawing.Size(139, 37);
            this.StopOutOfRangeTick.Text = "Value % out of range:";
            this.StopOutOfRangeTick.CheckedChanged += new System.EventHandler(this.StopOutOfRangeTick_CheckedChanged);
            // 
            // StopValuePercentOutOfRangeText
            // 
            this.StopValuePercentOutOfRangeText.Name = "StopValuePercentOutOfRangeText";
            this.StopValuePercentOutOfRangeText.Size = new System.Drawing.Size(100, 40);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // StopValueTick
            // 
            this.StopValueTick.CheckOnClick = true;
            this.StopValueTick.Image = ((System.Drawing.Image)(resources.GetObject("StopValueTick.Image")));
            this.StopValueTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StopValueTick.Name = "StopValueTick";
            this.StopValueTick.Size = new System.Drawing.Size(58, 37);
            this.StopValueTick.Text = "Value:";
            this.StopValueTick.CheckedChanged += new System.EventHandler(this.StopValueTick_CheckedChanged);
            // 
            // StopValuePropertyDropDown
            // 
            this.StopValuePropertyDropDown.Name = "StopValuePropertyDropDown";
            this.StopValuePropertyDropDown.Size = new System.Drawing.Size(121, 40);
            // 
            // StopValueOperatorDropDown
            // 
            this.StopValueOperatorDropDown.Items.AddRange(new object[] {
            "equals",
            "is greater than",
            "is less than"});
            this.StopValueOperatorDropDown.Name = "StopValueOperatorDropDown";
            this.StopValueOperatorDropDown.Size = new System.Drawing.Size(121, 40);
            // 
            // StopValueNumberTextBox
            // 
            this.StopValueNumberTextBox.Name = "StopValueNumberTextBox";
            this.StopValueNumberTextBox.Size = new System.Drawing.Size(100, 40);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
            // 
            // StopTurnsTick
            // 
            this.StopTurnsTick.CheckOnClick = true;
            this.StopTurnsTick.Image = ((System.Drawing.Image)(resources.GetObject("StopTurnsTick.Image")));
            this.StopTurnsTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StopTurnsTick.Name = "StopTurnsTick";
            this.StopTurnsTick.Size = new System.Drawing.Size(60, 37);
            this.StopTurnsTick.Text = "Turns:";
            this.StopTurnsTick.CheckedChanged += new System.EventHandler(this.StopTurnsTick_CheckedChanged);
            // 
            // StopTurnText
            // 
            this.StopTurnText.Name = "StopTurnText";
            this.StopTurnText.Size = new System.Drawing.Size(100, 40);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Margin = new System.Windows.Forms.Padding(5);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 30);
            // 
            // StopInfinityTick
            // 
            this.StopInfinityTick.CheckOnClick = true;
            this.StopInfinityTick.Image = ((System.Drawing.Image)(resources.GetObject("StopInfinityTick.Image")));
            this.StopInfinityTick.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StopInfinityTick.Name = "StopInfinityTick";
            this.StopInfinityTick.Size = new System.Drawing.Size(64, 37);
            this.StopInfinityTick.Text = "Infinity";
            this.StopInfinityTick.CheckedChanged += new System.EventHandler(this.StopInfinityTick_CheckedChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 120);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.DisplayPanel);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.DetailsPanel);
            this.splitContainer1.Size = new System.Drawing.Size(1113, 703);
            this.splitContainer1.SplitterDistance = 722;
            this.splitContainer1.TabIndex = 4;
            // 
            // DisplayPanel
            // 
            this.DisplayPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DisplayPanel.Location = new System.Drawing.Point(0, 0);
            this.DisplayPanel.Name = "DisplayPanel";
            this.DisplayPanel.Size = new System.Drawing.Size(722, 703);
            this.DisplayPanel.TabIndex = 0;
            // 
            // DetailsPanel
            // 
            this.DetailsPanel.DisplayedCell = null;
            this.DetailsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailsPanel.Location = new System.Drawing.Point(0, 0);
            this.DetailsPanel.Name = "DetailsPanel";
            this.DetailsPanel.Size = new System.Drawing.Size(387, 703);
            this.DetailsPanel.TabIndex = 0;
            // 
            // RunTimer
            // 
            this.RunTimer.Interval = 1;
            this.RunTimer.Tick += new System.EventHandler(this.RunTimer_Tick);
            // 
            // RunForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1113, 845);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip3);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RunForm";
            this.Text = "Run window";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
