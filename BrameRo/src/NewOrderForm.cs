/*
 * Collects an instrument, lot, side and price, and sends a new, changed or removed pending order
 * to the dealer server. After sending, the dialog locks its inputs until the dealer confirms (the
 * dialog closes), the dealer rejects (the inputs unlock) or the user cancels. The constructor
 * fills the texts, the instrument list and the lots, and SetOrderAsDefault then switches the
 * dialog into change/remove mode. Once the dialog is loaded, a 500 ms timer and every change of
 * the instrument name refresh the bid and ask through ShowQuotes. Closing stops the timer and
 * clears Program.m_oNewOrderForm.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Pending order dialog: places a new order, or changes or removes the order given to
	/// SetOrderAsDefault. The side is sent as the sign of the lot (positive = BUY).
	/// </summary>
	public class NewOrderForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Lots and prices go through text both ways, so a fixed culture keeps '.' as the decimal
		/// point whatever the system culture is.
		/// </summary>
		private static System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");

		// The order being changed or removed; null for a new order.
		private COrder m_oOrder;

		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label CurrentBidLabel;
		private System.Windows.Forms.Label CurrentAskLabel;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MainMenu mainMenu1;

		public NewOrderForm()
		{
			InitializeComponent();

			label9.Text = Program.m_oLocalization.sOrder;
			label1.Text = Program.m_oLocalization.sInstrument;
			label2.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			button1.Text = Program.m_oLocalization.sPlace;
			button2.Text = Program.m_oLocalization.sChange;
			button3.Text = Program.m_oLocalization.sRemove;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			button4.Text = Program.m_oLocalization.sCancel;
			comboBox3.Items.Add(Program.m_oLocalization.sBuy);
			comboBox3.Items.Add(Program.m_oLocalization.sSell);
			// Index 0 is buy and index 1 is sell; SetOrderAsDefault and button1_Click both depend
			// on this order.
			comboBox3.SelectedIndex = 0;

			// The dialog starts in new-order mode, where only Place is visible.
			button2.Hide();
			button3.Hide();
			button4.Hide();
			label6.Hide();

			// Without a data server, the instrument and lot lists stay empty; FillLots reads the
			// server directly.
			if(Program.m_oDataServer!=null)
			{
				foreach(CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
				{
					comboBox5.Items.Add(oInstrument.sName);
				}
				FillLots(comboBox1);
			}
		}

		/// <summary>
		/// Lists the lots the data server accepts from 0.001 to 10 (steps 0.001 to 0.009, 0.01 to
		/// 0.09, 0.1 to 0.9, 1 to 10), as NewIDOrderForm does, and selects the first.
		/// </summary>
		internal static void FillLots(ComboBox oComboBox)
		{
			foreach(float fStep in new float[] { 0.001f, 0.01f, 0.1f, 1f })
			{
				// Steps below 1 take i from 1 to 9, and step 1 takes i from 1 to 10, so the list
				// ends at 10.000. For example, step 0.01 with i = 3 gives "0.030".
				for(int i=1;i<(fStep==1f ? 11 : 10);i++)
				{
					float f = fStep*i;
					if(Program.m_oDataServer.IsLotValid(f))
					{
						oComboBox.Items.Add(f.ToString("F3",m_oCulture));
					}
				}
			}
			// If IsLotValid rejects every value, the list is empty and setting index 0 throws.
			oComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Fills the dialog from an order and switches it to change/remove; null leaves a new order.
		/// </summary>
		public void SetOrderAsDefault(COrder oOrder)
		{
			m_oOrder = oOrder;
			if(oOrder==null)
			{
				return;
			}
			CInstrument oInstrument = oOrder.oInstrument;
			comboBox5.Text = oInstrument.sName;
			// The lot is shown without its sign, and the sign picks the side: -0.5 becomes "0.500"
			// with Sell.
			comboBox1.Text = Math.Abs(oOrder.fLot).ToString("F3",m_oCulture);
			comboBox3.SelectedIndex = oOrder.fLot>0 ? 0 : 1;
			// The price uses the instrument's own digits; with 5 digits the format is "F5".
			textBox1.Text = oOrder.fCorrectPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			button1.Hide();
			button2.Show();
			button3.Show();
		}

		/// <summary>
		/// Once the dialog is loaded, the name change also refreshes and subscribes the quotes
		/// through OnTimer1.
		/// </summary>
		public void SetCurrentInstrumentPrice(CQuotesInstrument oInstrument, float fPrice)
		{
			textBox1.Text = fPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			comboBox5.Text = oInstrument.sName;
		}

		public string sCurrentInstrumentName
		{
			get { return comboBox5.Text; }
			set { comboBox5.Text = value; }
		}

		/// <summary>
		/// Place (new order) and Change (given order) share this handler.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox5.Text);
			if(oInstrument==null)
			{
				return;
			}
			// float.Parse throws on text that is not a number in the fixed culture.
			float fLot = float.Parse(comboBox1.Text, m_oCulture);
			// Sell turns the lot into a negative number, so Sell 0.5 is sent as -0.5.
			if(comboBox3.SelectedIndex==1)
			{
				fLot = -fLot;
			}
			if(Program.m_oDataServer.IsLotValid(fLot)==false)
			{
				String sMessage = String.Format(Program.m_oLocalization.sInvalidLot,Program.m_oDataServer.m_fMinLot.ToString(m_oCulture),Program.m_oDataServer.m_fMaxLot.ToString(m_oCulture));
				MessageBox.Show(sMessage);
				return;
			}
			float fPrice = float.Parse(textBox1.Text, System.Globalization.NumberStyles.Float, m_oCulture);
			// A null order means Place was pressed; otherwise Change replaces the order given to
			// SetOrderAsDefault.
			if(m_oOrder==null)
			{
				Program.m_oDealerServer.AddOrder(oInstrument, fLot, fPrice);
			}
			else
			{
				Program.m_oDealerServer.ReplaceOrder(m_oOrder, oInstrument, fLot, fPrice);
			}
			EnableInputs(false);
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			// Remove is shown only after SetOrderAsDefault received an order, so m_oOrder is set
			// here.
			Program.m_oDealerServer.DelOrder(m_oOrder);
			EnableInputs(false);
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			// The request is withdrawn, and the inputs unlock without waiting for a reply.
			Program.m_oDealerServer.CancelRequest();
			EnableInputs(true);
		}

		/// <summary>
		/// Inputs stay locked from sending until the dealer confirms or rejects, or the user cancels.
		/// </summary>
		private void EnableInputs(bool bEnabled)
		{
			button1.Enabled = bEnabled;
			button2.Enabled = bEnabled;
			button3.Enabled = bEnabled;
			// The waiting label and the Cancel button are visible exactly while the inputs are
			// locked, and the quote labels are hidden then.
			button4.Visible = !bEnabled;
			label6.Visible = !bEnabled;
			CurrentBidLabel.Visible = bEnabled;
			CurrentAskLabel.Visible = bEnabled;
			foreach(Control oControl in new Control[] { textBox1, comboBox1, comboBox3, comboBox5 })
			{
				oControl.Enabled = bEnabled;
			}
		}

		public void OnConfirmOrderReceive()
		{
			// Close raises OnClosing, which stops the timer.
			Close();
		}

		public void OnRejectOrderReceive()
		{
			EnableInputs(true);
		}

		/// <summary>
		/// Shows the instrument's bid and ask, green after a rise and red otherwise, as NewIDOrderForm
		/// does, and subscribes its A and B quotes when they are not subscribed yet.
		/// </summary>
		internal static void ShowQuotes(string sName, Label oBidLabel, Label oAskLabel)
		{
			try
			{
				// A field with no valid quote is left empty instead of keeping an old value.
				oBidLabel.Text = "";
				oAskLabel.Text = "";
				// B comes after A, so when both fields have a last value the bid decides the
				// color. For example, a rise from 1.1000 to 1.1005 gives green, and an unchanged
				// price gives red.
				foreach(char cField in new char[] { 'A', 'B' })
				{
					// A name not seen before gets a new record here, even when it is typed by
					// hand.
					CQuotesInstrument oInstrument = Program.GetInstrument(sName, cField);
					if(oInstrument.bIsSubscribed==true && oInstrument.bValidValue==true)
					{
						if(oInstrument.bValidLastValue==true)
						{
							oBidLabel.ForeColor = oAskLabel.ForeColor = oInstrument.fLastValue < oInstrument.fValue ? Color.Green : Color.Red;
						}
						string sValue = oInstrument.fValue.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
						if(cField=='B')
						{
							oBidLabel.Text = "Bid: "+sValue;
						}
						else
						{
							oAskLabel.Text = "Ask: "+sValue;
						}
					}
					if(oInstrument.bIsSubscribed==false)
					{
						Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
						Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');
						Program.m_oQuotesServer.UpdateInstrumentsData();
						Program.m_oMainForm.UpdateSubscribedInstrument();
					}
				}
			}
			catch(Exception ex)
			{
				// Errors are only logged; the labels keep whatever was set before the error.
				Program.ExceptionMessage(ex);
			}
		}

		private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the event keeps focus in the control until its text parses as a number.
			if(Program.IsNumber(((Control)sender).Text)==false)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Quotes are shown and subscribed only once the dialog is shown: callers that create it
		/// only to remove an order never show it.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			// The handler is attached here and not in InitializeComponent, so name changes made
			// before the dialog is shown do not subscribe quotes.
			comboBox5.TextChanged += new System.EventHandler(this.OnTimer1);
			timer1.Enabled = true;
			// The first refresh runs at once instead of after the first 500 ms tick.
			OnTimer1(sender, e);
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			timer1.Enabled = false;
			// The shared reference to this dialog is cleared when it closes.
			Program.m_oNewOrderForm = null;
		}

		/// <summary>
		/// Runs every 500 ms and on each change of the instrument name.
		/// </summary>
		private void OnTimer1(object sender, System.EventArgs e)
		{
			ShowQuotes(comboBox5.Text, CurrentBidLabel, CurrentAskLabel);
		}

		#region Windows Form Designer generated code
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
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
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
			// comboBox1 (lot), comboBox3 (side), textBox1 (price)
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
			// button1 (place), button2 (change), button3 (remove)
			// 
			this.button1.Location = new System.Drawing.Point(64, 112);
			this.button1.Size = new System.Drawing.Size(100, 22);
			this.button1.TabIndex = 5;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button2.Location = new System.Drawing.Point(11, 112);
			this.button2.Size = new System.Drawing.Size(105, 22);
			this.button2.TabIndex = 6;
			this.button2.Click += new System.EventHandler(this.button1_Click);
			this.button3.Location = new System.Drawing.Point(124, 112);
			this.button3.Size = new System.Drawing.Size(105, 22);
			this.button3.TabIndex = 7;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// label6, button4 (cancel)
			// 
			this.label6.Location = new System.Drawing.Point(4, 143);
			this.label6.Size = new System.Drawing.Size(233, 20);
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.button4.Location = new System.Drawing.Point(64, 166);
			this.button4.Size = new System.Drawing.Size(100, 22);
			this.button4.TabIndex = 8;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.OnTimer1);
			// 
			// NewOrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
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
			this.Name = "NewOrderForm";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
