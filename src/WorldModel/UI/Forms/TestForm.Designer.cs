using WorldModel.UI.Controls;

namespace WorldModel.UI.Forms {
    partial class TestForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.simulationDisplayPanel1 = new SimulationDisplayPanel();
            this.SuspendLayout();
            // 
            // simulationDisplayPanel1
            // 
            this.simulationDisplayPanel1.Cursor = System.Windows.Forms.Cursors.Default;
            this.simulationDisplayPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.simulationDisplayPanel1.Location = new System.Drawing.Point(0, 0);
            this.simulationDisplayPanel1.Name = "simulationDisplayPanel1";
            this.simulationDisplayPanel1.Size = new System.Drawing.Size(958, 591);
            this.simulationDisplayPanel1.TabIndex = 0;
            // 
            // TestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(958, 591);
            this.Controls.Add(this.simulationDisplayPanel1);
            this.Name = "TestForm";
            this.Text = "TestForm";
            this.ResumeLayout(false);

        }

        #endregion

        private SimulationDisplayPanel simulationDisplayPanel1;
    }
}
