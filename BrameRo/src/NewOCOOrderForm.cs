/*
 * Collects two pending orders, each with a lot, side and price, on one instrument and sends them
 * to the dealer server as one OCO request. After sending, the inputs are locked and a waiting
 * label and cancel button appear. This lasts until the dealer's confirm closes the form, a reject
 * unlocks it, or the user cancels the request. The bid and ask labels follow the instrument name
 * through OnTimer1. Closing stops the timer and clears the program's reference to this form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Two pending orders on one instrument, each cancelling the other when it is done. The side is
	/// sent as the sign of each lot (positive = BUY).
	/// </summary>
	public class NewOCOOrderForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Fixed culture for parsing lots and prices and for writing the start price, so a dot is
		/// the decimal separator.
		/// </summary>
		private System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");

		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label CurrentBidLabel;
		private System.Windows.Forms.Label CurrentAskLabel;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MainMenu mainMenu1;

		public NewOCOOrderForm()
		{
			InitializeComponent();

			label9.Text = Program.m_oLocalization.sOCOOrders;
			label1.Text = Program.m_oLocalization.sInstrument;
			label2.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			button1.Text = Program.m_oLocalization.sPlace;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			button4.Text = Program.m_oLocalization.sCancel;
			// Both side combos use row 0 for buy and row 1 for sell. button1_Click turns row 1
			// into a negative lot.
			foreach(ComboBox oComboBox in new ComboBox[] { comboBox3, comboBox4 })
			{
				oComboBox.Items.Add(Program.m_oLocalization.sBuy);
				oComboBox.Items.Add(Program.m_oLocalization.sSell);
				oComboBox.SelectedIndex = 0;
			}
			// The waiting controls stay hidden until a request is sent.
			button4.Hide();
			label6.Hide();

			// Without a data server, the instrument and lot lists stay empty.
			if(Program.m_oDataServer!=null)
			{
				foreach(CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
				{
					comboBox5.Items.Add(oInstrument.sName);
				}
				NewOrderForm.FillLots(comboBox1);
				NewOrderForm.FillLots(comboBox2);
			}
		}

		/// <summary>
		/// Both price boxes start at this price.
		/// </summary>
		public void SetCurrentInstrumentPrice(CQuotesInstrument oInstrument, float fPrice)
		{
			// The price is formatted to the instrument's precision: 1.23456 with 4 digits becomes
			// "1.2346". Setting comboBox5.Text raises TextChanged, which refreshes the quote
			// labels at once.
			textBox1.Text = fPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			textBox2.Text = textBox1.Text;
			comboBox5.Text = oInstrument.sName;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// A name the data server doesn't know sends nothing and shows no message.
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox5.Text);
			if(oInstrument==null)
			{
				return;
			}
			float f1 = float.Parse(comboBox1.Text, m_oCulture);
			float f2 = float.Parse(comboBox2.Text, m_oCulture);
			// A sell makes the lot negative, e.g. 0.5 sold becomes -0.5.
			if(comboBox3.SelectedIndex==1)
			{
				f1 = -f1;
			}
			if(comboBox4.SelectedIndex==1)
			{
				f2 = -f2;
			}
			// Both signed lots must pass. The message fills in the minimum and maximum lot.
			if(Program.m_oDataServer.IsLotValid(f1)==false || Program.m_oDataServer.IsLotValid(f2)==false)
			{
				String sMessage = String.Format(Program.m_oLocalization.sInvalidLot,Program.m_oDataServer.m_fMinLot.ToString(m_oCulture),Program.m_oDataServer.m_fMaxLot.ToString(m_oCulture));
				MessageBox.Show(sMessage);
				return;
			}
			float fPrice1 = float.Parse(textBox1.Text, System.Globalization.NumberStyles.Float, m_oCulture);
			float fPrice2 = float.Parse(textBox2.Text, System.Globalization.NumberStyles.Float, m_oCulture);
			// After sending, the inputs lock. The dealer's reply comes back through
			// OnConfirmOCOOrderReceive or OnRejectOCOOrderReceive.
			Program.m_oDealerServer.AddOCOOrder(oInstrument, f1, f2, fPrice1, fPrice2);
			EnableInputs(false);
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			// Withdraws the pending request and unlocks the inputs for another try.
			Program.m_oDealerServer.CancelRequest();
			EnableInputs(true);
		}

		/// <summary>
		/// Inputs stay locked from sending until the dealer confirms or rejects, or the user cancels.
		/// </summary>
		private void EnableInputs(bool bEnabled)
		{
			// The quote labels are hidden while waiting and shown again when the inputs unlock.
			button1.Enabled = bEnabled;
			button4.Visible = !bEnabled;
			label6.Visible = !bEnabled;
			CurrentBidLabel.Visible = bEnabled;
			CurrentAskLabel.Visible = bEnabled;
			foreach(Control oControl in new Control[] { textBox1, textBox2, comboBox1, comboBox2, comboBox3, comboBox4, comboBox5 })
			{
				oControl.Enabled = bEnabled;
			}
		}

		public void OnConfirmOCOOrderReceive()
		{
			// Closing raises Closing, whose handler stops the timer and clears the program's
			// reference.
			Close();
		}

		public void OnRejectOCOOrderReceive()
		{
			EnableInputs(true);
		}

		private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A non-numeric value cancels validation, which keeps focus in the lot combo or price
			// box.
			if(Program.IsNumber(((Control)sender).Text)==false)
			{
				e.Cancel = true;
			}
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The timer stops first, so no tick refreshes the labels of a closed form.
			timer1.Enabled = false;
			Program.m_oNewOCOOrderForm = null;
		}

		/// <summary>
		/// Runs every 500 ms and on each change of the instrument name.
		/// </summary>
		private void OnTimer1(object sender, System.EventArgs e)
		{
			NewOrderForm.ShowQuotes(comboBox5.Text, CurrentBidLabel, CurrentAskLabel);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The first order's row is at y 80 and the second's at y 108, each with lot, side and
		/// price columns under label2, label3 and label4.
		/// </summary>
		private void InitializeComponent()
		{
			this.label9 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.button4 = new System.Windows.Forms.Button();
			this.CurrentBidLabel = new System.Windows.Forms.Label();
			this.CurrentAskLabel = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label9.Location = new System.Drawing.Point(19, 1);
			this.label9.Size = new System.Drawing.Size(202, 18);
			this.label9.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// CurrentBidLabel, CurrentAskLabel
			// 
			this.CurrentBidLabel.Location = new System.Drawing.Point(39, 20);
			this.CurrentBidLabel.Size = new System.Drawing.Size(78, 17);
			this.CurrentAskLabel.Location = new System.Drawing.Point(123, 20);
			this.CurrentAskLabel.Size = new System.Drawing.Size(78, 17);
			// 
			// label1, comboBox5
			// 
			this.label1.Location = new System.Drawing.Point(11, 43);
			this.label1.Size = new System.Drawing.Size(128, 20);
			this.comboBox5.Location = new System.Drawing.Point(143, 40);
			this.comboBox5.Size = new System.Drawing.Size(86, 22);
			this.comboBox5.TabIndex = 1;
			this.comboBox5.TextChanged += new System.EventHandler(this.OnTimer1);
			// 
			// label2, label3, label4
			// 
			this.label2.Location = new System.Drawing.Point(11, 63);
			this.label2.Size = new System.Drawing.Size(72, 17);
			this.label3.Location = new System.Drawing.Point(88, 63);
			this.label3.Size = new System.Drawing.Size(78, 17);
			this.label4.Location = new System.Drawing.Point(168, 63);
			this.label4.Size = new System.Drawing.Size(61, 17);
			// 
			// first order: comboBox1 (lot), comboBox3 (side), textBox1 (price)
			// 
			this.comboBox1.Location = new System.Drawing.Point(11, 80);
			this.comboBox1.Size = new System.Drawing.Size(65, 22);
			this.comboBox1.TabIndex = 2;
			this.comboBox1.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox3.Location = new System.Drawing.Point(88, 80);
			this.comboBox3.Size = new System.Drawing.Size(68, 22);
			this.comboBox3.TabIndex = 3;
			this.textBox1.Location = new System.Drawing.Point(168, 81);
			this.textBox1.Size = new System.Drawing.Size(61, 21);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "0.0000";
			this.textBox1.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			// 
			// second order: comboBox2 (lot), comboBox4 (side), textBox2 (price)
			// 
			this.comboBox2.Location = new System.Drawing.Point(11, 108);
			this.comboBox2.Size = new System.Drawing.Size(65, 22);
			this.comboBox2.TabIndex = 5;
			this.comboBox2.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.Location = new System.Drawing.Point(88, 108);
			this.comboBox4.Size = new System.Drawing.Size(68, 22);
			this.comboBox4.TabIndex = 6;
			this.textBox2.Location = new System.Drawing.Point(168, 109);
			this.textBox2.Size = new System.Drawing.Size(61, 21);
			this.textBox2.TabIndex = 7;
			this.textBox2.Text = "0.0000";
			this.textBox2.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			// 
			// button1 (place)
			// 
			this.button1.Location = new System.Drawing.Point(64, 140);
			this.button1.Size = new System.Drawing.Size(100, 22);
			this.button1.TabIndex = 8;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label6, button4 (cancel)
			// 
			this.label6.Location = new System.Drawing.Point(4, 171);
			this.label6.Size = new System.Drawing.Size(233, 20);
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.button4.Location = new System.Drawing.Point(64, 194);
			this.button4.Size = new System.Drawing.Size(100, 22);
			this.button4.TabIndex = 9;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.OnTimer1);
			// 
			// NewOCOOrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox5);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.CurrentAskLabel);
			this.Controls.Add(this.CurrentBidLabel);
			this.Controls.Add(this.label9);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "NewOCOOrderForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
