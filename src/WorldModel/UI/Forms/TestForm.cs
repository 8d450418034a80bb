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
            blah();
            // Relative path resolves against the working directory; a missing file throws from the
            // constructor.
            var xDoc = XDocument.Load(@"MapData\Sample sim 1.simx");
            blah();
            var simulationConfiguration = new SimulationConfiguration(xDoc);
            blah();
            var simulation = new Simulation(simulationConfiguration);
            blah();
            this.simulationDisplayPanel1.Simulation = simulation;
            blah();
            this.simulationDisplayPanel1.UpdateAllCellsDisplay();
            blah();
            this.simulationDisplayPanel1.UpdateAllPopulationDisplay();
            blah();
        }

        public static void blah() {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Second pass frees objects whose finalizers just ran, so readings between steps
            // exclude leftover garbage.
            GC.Collect();
        }
    }
}
