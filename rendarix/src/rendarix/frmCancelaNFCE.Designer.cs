namespace rendarix {
    partial class frmCancelaNFCE {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.reportViewerCancel = new Microsoft.Reporting.WinForms.ReportViewer();
            this.SuspendLayout();
            // 
            // reportViewerCancel
            // 
            this.reportViewerCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportViewerCancel.LocalReport.ReportEmbeddedResource = "rendarix.DanfeCancelamento.rdlc";
            this.reportViewerCancel.Location = new System.Drawing.Point(0, 0);
            this.reportViewerCancel.Name = "reportViewer1";
            this.reportViewerCancel.Size = new System.Drawing.Size(481, 590);
            this.reportViewerCancel.TabIndex = 0;
            // 
            // frmCancelaNFCE
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(481, 590);
            this.Controls.Add(this.reportViewerCancel);
            this.MaximizeBox = false;
            this.Name = "frmCancelaNFCE";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Visualizador de Impressão do DANFE de cancelamento";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        private Microsoft.Reporting.WinForms.ReportViewer reportViewerCancel;
    }
}
