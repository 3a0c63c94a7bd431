namespace rendarix
{
    partial class frmEmissaoNFCE
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Microsoft.Reporting.WinForms.ReportViewer reportViewerEmissao;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.reportViewerEmissao = new Microsoft.Reporting.WinForms.ReportViewer();
            this.SuspendLayout();
            // 
            // reportViewer1
            // 
            this.reportViewerEmissao.AutoSize = true;
            this.reportViewerEmissao.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportViewerEmissao.LocalReport.ReportEmbeddedResource = "rendarix.DanfeEmissao.rdlc";
            this.reportViewerEmissao.Location = new System.Drawing.Point(0, 0);
            this.reportViewerEmissao.Name = "reportViewer1";
            this.reportViewerEmissao.Size = new System.Drawing.Size(481, 590);
            this.reportViewerEmissao.TabIndex = 0;
            // 
            // frmEmissaoNFCE
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(481, 590);
            this.Controls.Add(this.reportViewerEmissao);
            this.MaximizeBox = false;
            this.Name = "frmEmissaoNFCE";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Visualizador de Impressão do DANFE NFCE";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
