using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Shows the progress of the update download that MainForm.DownloadUpdateThread runs.
	/// </summary>
	public class UpdateDownloadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.MainMenu mainMenu1;

		public UpdateDownloadForm()
		{
			InitializeComponent();
			Text = Program.m_oLocalization.sDownloadUpdate;
			label1.Text = Program.m_oLocalization.sDownloadUpdate;
		}

		/// <summary>
		/// Called through Invoke after each read. The length is -1 when the server does not
		/// send it, and the position can pass it, so both are kept inside the bar's range.
		/// </summary>
		public void SetProgressMinMax()
		{
			progressBar1.Maximum = Math.Max(Program.m_nProgressMaximum, 1);
			progressBar1.Value = Math.Max(Math.Min(Program.m_nProgressPos, progressBar1.Maximum), 0);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(4, 90);
			this.label1.Size = new System.Drawing.Size(233, 21);
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(10, 120);
			this.progressBar1.Size = new System.Drawing.Size(220, 20);
			// 
			// UpdateDownloadForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "UpdateDownloadForm";
			this.ResumeLayout(false);
		}
	}
}
