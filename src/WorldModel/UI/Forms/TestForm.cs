/*
 * Loads the simulation XML from the default path, builds a configuration and simulation from it,
 * hands the simulation to the full-window display panel and refreshes its cell and population
 * views, forcing a full garbage collection between steps.
 */
using System;
using System.Windows.Forms;

using WorldModel.Engine.Configurations;
using WorldModel.Engine.Simulations;

using System.Xml.Linq;
using WorldModel.UI.Controls;

namespace WorldModel.UI.Forms {
    public partial class TestForm : Form {
        public TestForm() {
            InitializeComponent();
            CollectGarbage();
            // XDocument.Load throws on a missing file or malformed XML, so construction of the
            // form fails.
            var xDoc = XDocument.Load(Program.DefaultSimulationPath);
            CollectGarbage();
            var simulationConfiguration = new SimulationConfiguration(xDoc);
            CollectGarbage();
            var simulation = new Simulation(simulationConfiguration);
            CollectGarbage();
            this.simulationDisplayPanel1.Simulation = simulation;
            CollectGarbage();
            // The refreshes come after the Simulation is assigned to the panel.
            this.simulationDisplayPanel1.UpdateAllCellsDisplay();
            CollectGarbage();
            this.simulationDisplayPanel1.UpdateAllPopulationDisplay();
            CollectGarbage();
        }

        public static void CollectGarbage() {
            // Collecting, waiting for finalizers, then collecting again also reclaims objects
            // released only once their finalizers have run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
