/*
 * Shows the current client's account restrictions as a text list under a localized heading, with
 * an OK button that closes the form. The constructor first builds the designer controls, then
 * walks Program.m_oClient.oAccount.m_arRestricts and writes one formatted line per entry into
 * label1. With no client, label1 keeps its empty designer text. If formatting fails partway, the
 * error is reported through Program.ExceptionMessage and the lines built so far are still shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
	public class AccountRestrictsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button button1;
    
		private System.ComponentModel.IContainer components;
        
		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base form
		/// release the window.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
        
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(233, 210);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(65, 4);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(111, 21);
			this.label3.Text = "Ограничения";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(81, 240);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(77, 20);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// AccountRestrictsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "AccountRestrictsForm";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Field initializers run before the constructor body, so this culture exists before the
		/// restriction loop formats amounts with it.
		/// </summary>
		private CultureInfo m_oCulture = new CultureInfo("en-US");
		public AccountRestrictsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Overwrites the designer's fixed heading text with the localized restrictions
			// caption.
			label3.Text = Program.m_oLocalization.sRestrictions;

			if(Program.m_oClient != null)
			{
				// With no restrictions the constructor returns early, and label1 keeps its empty
				// designer text.
				if(Program.m_oClient.oAccount.m_arRestricts.Count == 0)
					return;
				string sRestrictions = "";
				try
				{
					// Builds one line per restriction: the localized type name, then its amount,
					// then CRLF.
					foreach(CRestrict oRestrict in Program.m_oClient.oAccount.m_arRestricts)
					{
						// The enum value is used as an array index, so arsRestrictsType needs an
						// entry for every RESTRICT_TYPE value.
						sRestrictions += Program.m_oLocalization.arsRestrictsType[(int)oRestrict.nType];
						// A restriction type not listed in this switch gets its name only, with no
						// amount after it.
						switch(oRestrict.nType)
						{
                            // The four lot limits show fLot with three decimals and the rest show
                            // fDeposit with two; 1.5 becomes "1.500" or "1.50". The en-US culture
                            // always gives a dot separator.
                            case RESTRICT_TYPE.rstrMaxLotOper:
                                sRestrictions += " "+oRestrict.fLot.ToString("F3", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMaxLotPos:
                                sRestrictions += " "+oRestrict.fLot.ToString("F3", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMaxLotAll:
                                sRestrictions += " "+oRestrict.fLot.ToString("F3", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMinLot:
                                sRestrictions += " "+oRestrict.fLot.ToString("F3", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMaxLosPos:
                                sRestrictions += " "+oRestrict.fDeposit.ToString("F2", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMaxLosAll:
                                sRestrictions += " "+oRestrict.fDeposit.ToString("F2", m_oCulture);
                                break;
                            case RESTRICT_TYPE.rstrMaxProfPos:
                                sRestrictions += " "+oRestrict.fDeposit.ToString("F2", m_oCulture);
                                break;
						    case RESTRICT_TYPE.rstrMaxProfAll:
                                sRestrictions += " "+oRestrict.fDeposit.ToString("F2", m_oCulture);
							    break;
                        }
						sRestrictions += "\r\n";
					}
				}
				catch(Exception ex)
				{
					// The exception is reported and swallowed, so construction goes on and the
					// partial text is still assigned below.
					Program.ExceptionMessage(ex);

				}
				// Example: a per-operation lot limit of 1.5 and a loss limit of 200 give two
				// CRLF-terminated lines, each the localized name followed by " 1.500" or "
				// 200.00".
				label1.Text = sRestrictions;
			}
		}

		/// <summary>
		/// The OK button only closes the form; nothing on it is edited, so there is nothing to
		/// save.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
