/*
 * Dialog with a bold localized title and a read-only, vertically scrolling text box. The caller
 * fills it through SetText, and OK closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Shows the dealer's message; its CRLF breaks show as lines.
	/// </summary>
	public class MessageForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button button1;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(4, 27);
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(232, 207);
			this.textBox1.TabStop = false;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(4, 4);
			this.label3.Size = new System.Drawing.Size(232, 21);
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(81, 240);
			this.button1.Size = new System.Drawing.Size(77, 22);
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// MessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBox1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ResumeLayout(false);
		}
		#endregion

		public MessageForm()
		{
			InitializeComponent();
			label3.Text = Program.m_oLocalization.sDealerMessage;
		}

		public void SetText(string sText)
		{
			// Text is shown as given. Long text scrolls rather than being cut off.
			textBox1.Text = sText;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
