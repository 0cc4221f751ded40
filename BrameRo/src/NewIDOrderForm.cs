/*
 * Builds an if-done order from up to three rows of lot, side and price, and sends them to the
 * dealer server in one AddIDOrder call. The constructor fills the lot lists with candidate values
 * that Program.m_oDataServer accepts. button1_Click then parses, signs and checks the inputs,
 * sends them, and locks the form in a waiting state. The dealer's answer arrives through
 * OnConfirmIDOrderReceive, which closes the form, or OnRejectIDOrderReceive, which unlocks it;
 * button4 cancels and unlocks it in the same way. Meanwhile a timer and changes to the instrument
 * name refresh the bid and ask labels through UpdateCurrentInstrumentLabels and
 * SetCurrentInstrumentData.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrameRo
{
    /// <summary>
    /// The three rows line up on screen: comboBox1, comboBox3 and textBox1 hold lot, side and price
    /// for the first order, comboBox2, comboBox4 and textBox2 for the second, and comboBox6,
    /// comboBox7 and textBox3 for the third.
    /// </summary>
    public class NewIDOrderForm : System.Windows.Forms.Form
	{
	    /// <summary>
	    /// The fixed en-US culture keeps '.' as the decimal separator for parsing and formatting,
	    /// whatever the device locale.
	    /// </summary>
	    private System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");

		/// <summary>
		/// This flag is set in KeyDown and read in KeyPress for the same keystroke.
		/// </summary>
		private bool nonNumberEntered;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;

		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.ComboBox comboBox6;
		private System.Windows.Forms.ComboBox comboBox7;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label label6;

		private System.Windows.Forms.Label CurrentBidLabel;
		private System.Windows.Forms.Label CurrentAskLabel;
		/// <summary>
		/// InitializeComponent enables it, so it ticks from construction until OnClosing turns it
		/// off.
		/// </summary>
		private System.Windows.Forms.Timer timer1;

	    public NewIDOrderForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            label9.Text = Program.m_oLocalization.sIfDoneOrders;
			label1.Text = Program.m_oLocalization.sOpeningOrder;
			label2.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			label12.Text = Program.m_oLocalization.sIfDone+":";
			checkBox1.Text = Program.m_oLocalization.sOCO;
			button1.Text = Program.m_oLocalization.sPlace;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			button4.Text = Program.m_oLocalization.sCancel;

			// When there is no data server, none of this block runs. The form keeps the designer
			// lot lists and selects no side, and the third row stays visible although checkBox1 is
			// unchecked.
			if(Program.m_oDataServer!=null)
			{
				// The chosen name's text is what button1_Click passes to GetInstrument and what
				// the quote lookups use.
				foreach( CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
				{
					comboBox5.Items.Add(oInstrument.sName);
				}
				// Side combos need a selection because button1_Click reads SelectedIndex. Index 0
				// is BUY.
				comboBox3.SelectedIndex = 0;
				comboBox4.SelectedIndex = 0;
				comboBox7.SelectedIndex = 0;
				// The third row starts hidden to match checkBox1, which starts unchecked.
				textBox3.Hide();
				comboBox6.Hide();
				comboBox7.Hide();
				// button4 and label6 make up the waiting state that button1_Click shows.
				button4.Hide();
				label6.Hide();

				CurrentBidLabel.Show();
				CurrentAskLabel.Show();

				comboBox1.Items.Clear();
				comboBox2.Items.Clear();
				comboBox6.Items.Clear();


				// These lists replace the designer items with lots the server accepts. They come
				// from four decades: 0.001 to 0.009, 0.01 to 0.09, 0.1 to 0.9 and 1 to 10. For
				// example, 0.001 * 3 formats as "0.003".
				for(int i=1;i<10;i++)
				{
					// IsLotValid checks the float product, while the list shows it rounded to
					// three decimals by F3.
					float f = 0.001f*i;
					if(Program.m_oDataServer.IsLotValid(f))
					{
						comboBox1.Items.Add(f.ToString("F3",m_oCulture));
						comboBox2.Items.Add(f.ToString("F3",m_oCulture));
						comboBox6.Items.Add(f.ToString("F3",m_oCulture));
					}
				}
		
				for(int i=1;i<10;i++)
				{
					float f = 0.01f*i;
					if(Program.m_oDataServer.IsLotValid(f))
					{
						comboBox1.Items.Add(f.ToString("F3",m_oCulture));
						comboBox2.Items.Add(f.ToString("F3",m_oCulture));
						comboBox6.Items.Add(f.ToString("F3",m_oCulture));
					}
				}
		
				for(int i=1;i<10;i++)
				{
					float f = 0.1f*i;
					if(Program.m_oDataServer.IsLotValid(f))
					{
						comboBox1.Items.Add(f.ToString("F3",m_oCulture));
						comboBox2.Items.Add(f.ToString("F3",m_oCulture));
						comboBox6.Items.Add(f.ToString("F3",m_oCulture));
					}
				}

				// The bound 1+10 makes this decade run up to 10. The smaller decades stop after 9
				// steps because a tenth step would equal the next decade's first value, for
				// example 0.001 * 10 = 0.01 * 1.
				for(int i=1;i<1+10;i++)
				{
					float f = 1f*i;
					if(Program.m_oDataServer.IsLotValid(f))
					{
						comboBox1.Items.Add(f.ToString("F3",m_oCulture));
						comboBox2.Items.Add(f.ToString("F3",m_oCulture));
						comboBox6.Items.Add(f.ToString("F3",m_oCulture));
					}
				}


				// This throws if IsLotValid rejected every candidate and the list is empty.
				comboBox1.SelectedIndex = 0;
				comboBox2.SelectedIndex = 0;
				comboBox6.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Prices are formatted with the instrument's precision, for example 1.2345 with 4 digits
		/// gives "1.2345". All three price boxes start at this price.
		/// </summary>
		public void SetCurrentInstrumentPrice(CQuotesInstrument oInstrument, float fPrice)
		{
			textBox1.Text = fPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			textBox2.Text = fPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			textBox3.Text = fPrice.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			// If the name differs from the current text, this raises TextChanged, so
			// OnInstrumentNameChanged refreshes the labels once before the explicit call below.
			comboBox5.Text = oInstrument.sName;
			UpdateCurrentInstrumentLabels();
		}

		/// <summary>
		/// OCO fields are visible only while the box is checked. Their values are ignored
		/// otherwise.
		/// </summary>
		private void checkBox1_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(checkBox1.Checked==true)
			{
				textBox3.Show();
				comboBox6.Show();
				comboBox7.Show();
			}
			else
			{
				textBox3.Hide();
				comboBox6.Hide();
				comboBox7.Hide();
			}
		}

		/// <summary>
		/// The steps run in a fixed order: find the instrument, parse and sign the three lots,
		/// check them, parse the prices, zero the third order when OCO is off, send, then lock the
		/// form. If any float.Parse throws, nothing is sent.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			// An instrument name unknown to the data server is ignored silently, with no message.
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox5.Text);
            if(oInstrument==null)
			{
				return;
			}

			// Lot text can be typed freely (DropDown style), so it is parsed here rather than
			// taken from the list.
			float f1 = float.Parse(comboBox1.Text, m_oCulture);
			float f2 = float.Parse(comboBox2.Text, m_oCulture);
			float f3 = float.Parse(comboBox6.Text, m_oCulture);

			// Side is sent as the sign of the lot: index 1 (SELL) makes it negative. IsLotValid
			// therefore receives the signed value.
			if(comboBox3.SelectedIndex==1)
			{
				f1 = -f1;
			}
			if(comboBox4.SelectedIndex==1)
			{
				f2 = -f2;
			}
			if(comboBox7.SelectedIndex==1)
			{
				f3 = -f3;
			}

			// The message shows the allowed range from m_fMinLot and m_fMaxLot, and nothing is
			// sent.
			if( Program.m_oDataServer.IsLotValid(f1)==false ||
				Program.m_oDataServer.IsLotValid(f2)==false ||
				Program.m_oDataServer.IsLotValid(f3)==false)
			{
				// sInvalidLot receives the minimum lot as argument 0 and the maximum as argument
				// 1.
				String sMessage = String.Format(Program.m_oLocalization.sInvalidLot,Program.m_oDataServer.m_fMinLot.ToString(m_oCulture),Program.m_oDataServer.m_fMaxLot.ToString(m_oCulture));
				MessageBox.Show(sMessage);
				return;
			}

			// NumberStyles.Float accepts leading and trailing white space, a leading sign, a
			// decimal point and an exponent, but no thousands separators.
			float fPrice1 = float.Parse(textBox1.Text, System.Globalization.NumberStyles.Float, m_oCulture);
			float fPrice2 = float.Parse(textBox2.Text, System.Globalization.NumberStyles.Float, m_oCulture);
			float fPrice3 = float.Parse(textBox3.Text, System.Globalization.NumberStyles.Float, m_oCulture);

			// Without OCO the third order is sent with zero lot and zero price. textBox3 is still
			// parsed above, so even while hidden it must hold a number, or float.Parse throws.
			if(checkBox1.Checked==false)
			{
				fPrice3 = 0;
				f3 = 0;
			}

			// The arguments follow row order: the lots f1, f2 and f3 first, then the prices
			// fPrice1, fPrice2 and fPrice3.
			Program.m_oDealerServer.AddIDOrder(oInstrument, f1, f2, f3, fPrice1, fPrice2, fPrice3);
			
			// Inputs stay locked until the dealer confirms or rejects, or the user cancels. Each
			// of those paths restores or closes the form.
			button1.Enabled = false;
			
			button4.Show();
			label6.Show();

			// Hiding the labels matches SetCurrentInstrumentData, which stops writing them while
			// label6 is visible.
			CurrentBidLabel.Hide();
			CurrentAskLabel.Hide();

			textBox1.Enabled = false;
			textBox2.Enabled = false;
			textBox3.Enabled = false;
			comboBox1.Enabled = false;
			comboBox2.Enabled = false;
			comboBox3.Enabled = false;
			comboBox4.Enabled = false;
			comboBox5.Enabled = false;
			comboBox6.Enabled = false;
			comboBox7.Enabled = false;
			checkBox1.Enabled = false;
		}

		/// <summary>
		/// CancelRequest is sent before anything is unlocked. The unlock steps match
		/// OnRejectIDOrderReceive step for step, so any control added to the lock in button1_Click
		/// must be unlocked in both places.
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			Program.m_oDealerServer.CancelRequest();

			button1.Enabled = true;
			
			button4.Hide();
			label6.Hide();

			CurrentBidLabel.Show();
			CurrentAskLabel.Show();

			textBox1.Enabled = true;
			textBox2.Enabled = true;
			textBox3.Enabled = true;
			comboBox1.Enabled = true;
			comboBox2.Enabled = true;
			comboBox3.Enabled = true;
			comboBox4.Enabled = true;
			comboBox5.Enabled = true;
			comboBox6.Enabled = true;
			comboBox7.Enabled = true;
			checkBox1.Enabled = true;
		}

		/// <summary>
		/// Confirmation ends the dialog. OnClosing then stops the timer and clears the global
		/// reference.
		/// </summary>
		public void OnConfirmIDOrderReceive()
		{
			Close();			
		}

		/// <summary>
		/// Rejection restores the same editable state as a user cancel.
		/// </summary>
		public void OnRejectIDOrderReceive()
		{
			button1.Enabled = true;
			
			button4.Hide();
			label6.Hide();

			CurrentBidLabel.Show();
			CurrentAskLabel.Show();

			textBox1.Enabled = true;
			textBox2.Enabled = true;
			textBox3.Enabled = true;
			comboBox1.Enabled = true;
			comboBox2.Enabled = true;
			comboBox3.Enabled = true;
			comboBox4.Enabled = true;
			comboBox5.Enabled = true;
			comboBox6.Enabled = true;
			comboBox7.Enabled = true;
			checkBox1.Enabled = true;
		}

		/// <summary>
		/// The text is returned as typed, without being checked against the instrument list.
		/// </summary>
		public string sCurrentInstrumentName
		{
			get
			{
				return comboBox5.Text;
			}
		}

		/// <summary>
		/// UpdateCurrentInstrumentLabels calls this once for the ask side and once for the bid
		/// side, each time with whichever quote its lookup found.
		/// </summary>
		public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
		{
			// While the waiting label is shown, an order is pending and the price labels stay
			// frozen. Only subscribed quotes with a valid value update the text.
			if(label6.Visible==false && oInstrument.bIsSubscribed==true && oInstrument.bValidValue==true)
			{
				// The colour changes only when a previous value exists; otherwise the labels keep
				// their last colour.
				if(oInstrument.bValidLastValue==true)
				{
					// Green marks a rise from the last value; a fall or no change shows red.
					if(oInstrument.fLastValue < oInstrument.fValue)
					{
						CurrentBidLabel.ForeColor = Color.Green;
						CurrentAskLabel.ForeColor = Color.Green;
					}
					else
					{
						CurrentBidLabel.ForeColor = Color.Red;
						CurrentAskLabel.ForeColor = Color.Red;
					}
				}

				// Fields B and L write the bid label, and every other field, such as A or P,
				// writes the ask label. For example, a B quote of 1.2 with 4 precision digits
				// shows "Bid: 1.2000".
				if(oInstrument.cField=='B' || oInstrument.cField=='L')
				{
					CurrentBidLabel.Text = "Bid: "+oInstrument.fValue.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
				}
				else
				{
					CurrentAskLabel.Text = "Ask: "+oInstrument.fValue.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
				}
			}
			// The A and B fields are subscribed even when the lookup fell back to P or L. The next
			// timer tick can then find the A and B quotes.
			if(oInstrument.bIsSubscribed==false)
			{
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');
				Program.m_oQuotesServer.UpdateInstrumentsData();
				Program.m_oMainForm.UpdateSubscribedInstrument();
			}
		}

		/// <summary>
		/// comboBox5.TextChanged raises this, so every typed character triggers a fresh lookup.
		/// </summary>
		private void OnInstrumentNameChanged(object sender, System.EventArgs e)
		{
			UpdateCurrentInstrumentLabels();
		}

		/// <summary>
		/// Focus cannot leave a field whose text Program.IsNumber rejects.
		/// </summary>
		private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// One handler serves the three price boxes and the three lot combos, so the sender is
			// cast to Control, their common base.
			Control oControl = (Control)sender;
			if(Program.IsNumber(oControl.Text)==false)
			{
				e.Cancel = true;
			}
		}

		private void textBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The flag is reset on every key. KeyPress follows KeyDown for the same key and uses
			// the flag to swallow characters that are not digits.
			nonNumberEntered = false;
			// Top-row digits, numeric-pad digits, Backspace and the key whose value equals
			// Keys.OemPeriod pass. Any other key sets the flag, so a minus sign or a letter is
			// dropped in KeyPress, and the numeric-pad decimal key is not in the allowed set.
			if(e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9)
			{
				if(e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9)
				{
					if(e.KeyCode != Keys.Back && e.KeyValue != (int)Keys.OemPeriod)
					{
						nonNumberEntered = true;
					}						
				}
			}
		}

		/// <summary>
		/// Setting Handled keeps the character out of the control. Filtering in KeyDown alone would
		/// not stop it from being inserted.
		/// </summary>
		private void textBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(nonNumberEntered == true)
			{
				e.Handled = true;
			}			
		}

		/// <summary>
		/// This runs on every 500 ms timer tick and on each change of the instrument name.
		/// Exceptions are reported instead of propagating out of the event.
		/// </summary>
		private void UpdateCurrentInstrumentLabels()
		{
			// Both labels are cleared first, so an instrument with no quotes shows blanks rather
			// than the previous instrument's prices.
			try
			{
				CurrentBidLabel.Text = "";
				CurrentAskLabel.Text = "";

				string sName = sCurrentInstrumentName;
				CQuotesInstrument oInstrument = null;

				// The ask side falls back to field P and the bid side to field L when the primary
				// quote is missing.
				oInstrument = Program.GetInstrument(sName, 'A');
				if(oInstrument==null)
				{
					oInstrument = Program.GetInstrument(sName, 'P');
				}
				if(oInstrument!=null)
				{
					SetCurrentInstrumentData(oInstrument);
				}

				oInstrument = Program.GetInstrument(sName, 'B');
				if(oInstrument==null)
				{
					oInstrument = Program.GetInstrument(sName, 'L');
				}
				if(oInstrument!=null)
				{
					SetCurrentInstrumentData(oInstrument);
				}
			}
			catch(Exception ex)
			{
            	Program.ExceptionMessage(ex);
			}
		}

		/// <summary>
		/// The timer is stopped so no tick touches a closing form. The global reference is cleared
		/// so other code stops routing quotes and dealer replies here.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			timer1.Enabled = false;
			Program.m_oNewIDOrderForm = null;
		}

		/// <summary>
		/// Each tick repeats the refresh that a name change does, so prices keep updating while the
		/// instrument stays the same.
		/// </summary>
		private void OnTimer1(object sender, System.EventArgs e)
		{
			UpdateCurrentInstrumentLabels();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is disposed only on an explicit Dispose and not from a finalizer. The
			// base class then disposes the form and its child controls.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.comboBox6 = new System.Windows.Forms.ComboBox();
			this.comboBox7 = new System.Windows.Forms.ComboBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label9 = new System.Windows.Forms.Label();
			this.button4 = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.CurrentBidLabel = new System.Windows.Forms.Label();
			this.CurrentAskLabel = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// comboBox5
			// 
			this.comboBox5.Location = new System.Drawing.Point(143, 40);
			this.comboBox5.Name = "comboBox5";
			this.comboBox5.Size = new System.Drawing.Size(86, 22);
			this.comboBox5.TabIndex = 22;
			this.comboBox5.TextChanged += new System.EventHandler(this.OnInstrumentNameChanged);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(2, 43);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(101, 20);
			this.label1.Text = "Открывающий";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(168, 81);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(61, 21);
			this.textBox1.TabIndex = 30;
			this.textBox1.Text = "0.0000";
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.textBox1.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(168, 63);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(37, 20);
			this.label4.Text = "Цена";
			// 
			// comboBox3
			// 
			this.comboBox3.Items.Add("BUY");
			this.comboBox3.Items.Add("SELL");
			this.comboBox3.Location = new System.Drawing.Point(88, 80);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(68, 22);
			this.comboBox3.TabIndex = 29;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(88, 63);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(82, 20);
			this.label3.Text = "Тип ордера";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.comboBox1.Items.Add("0.001");
			this.comboBox1.Items.Add("0.002");
			this.comboBox1.Items.Add("0.003");
			this.comboBox1.Items.Add("0.004");
			this.comboBox1.Items.Add("0.005");
			this.comboBox1.Items.Add("0.006");
			this.comboBox1.Items.Add("0.007");
			this.comboBox1.Items.Add("0.008");
			this.comboBox1.Items.Add("0.009");
			this.comboBox1.Items.Add("0.010");

			this.comboBox1.Items.Add("0.020");
			this.comboBox1.Items.Add("0.030");
			this.comboBox1.Items.Add("0.040");
			this.comboBox1.Items.Add("0.050");
			this.comboBox1.Items.Add("0.060");
			this.comboBox1.Items.Add("0.070");
			this.comboBox1.Items.Add("0.080");
			this.comboBox1.Items.Add("0.090");
			this.comboBox1.Items.Add("0.100");

			this.comboBox1.Items.Add("0.200");
			this.comboBox1.Items.Add("0.300");
			this.comboBox1.Items.Add("0.400");
			this.comboBox1.Items.Add("0.500");
			this.comboBox1.Items.Add("0.600");
			this.comboBox1.Items.Add("0.700");
			this.comboBox1.Items.Add("0.800");
			this.comboBox1.Items.Add("0.900");
			this.comboBox1.Items.Add("1.000");
			
			this.comboBox1.Items.Add("2.000");
			this.comboBox1.Items.Add("3.000");
			this.comboBox1.Items.Add("4.000");
			this.comboBox1.Items.Add("5.000");
			this.comboBox1.Items.Add("6.000");
			this.comboBox1.Items.Add("7.000");
			this.comboBox1.Items.Add("8.000");
			this.comboBox1.Items.Add("9.000");
			this.comboBox1.Items.Add("10.000");

			this.comboBox1.Location = new System.Drawing.Point(11, 80);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(65, 22);
			this.comboBox1.TabIndex = 28;
			this.comboBox1.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.comboBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.comboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(11, 63);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 20);
			this.label2.Text = "Лот";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(64, 191);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 21);
			this.button1.TabIndex = 40;
			this.button1.Text = "Установить";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label12.Location = new System.Drawing.Point(4, 104);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(108, 17);
			this.label12.Text = "По исполнении:";
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.comboBox2.Items.Add("0.001");
			this.comboBox2.Items.Add("0.002");
			this.comboBox2.Items.Add("0.003");
			this.comboBox2.Items.Add("0.004");
			this.comboBox2.Items.Add("0.005");
			this.comboBox2.Items.Add("0.006");
			this.comboBox2.Items.Add("0.007");
			this.comboBox2.Items.Add("0.008");
			this.comboBox2.Items.Add("0.009");
			this.comboBox2.Items.Add("0.010");

			this.comboBox2.Items.Add("0.020");
			this.comboBox2.Items.Add("0.030");
			this.comboBox2.Items.Add("0.040");
			this.comboBox2.Items.Add("0.050");
			this.comboBox2.Items.Add("0.060");
			this.comboBox2.Items.Add("0.070");
			this.comboBox2.Items.Add("0.080");
			this.comboBox2.Items.Add("0.090");
			this.comboBox2.Items.Add("0.100");

			this.comboBox2.Items.Add("0.200");
			this.comboBox2.Items.Add("0.300");
			this.comboBox2.Items.Add("0.400");
			this.comboBox2.Items.Add("0.500");
			this.comboBox2.Items.Add("0.600");
			this.comboBox2.Items.Add("0.700");
			this.comboBox2.Items.Add("0.800");
			this.comboBox2.Items.Add("0.900");
			this.comboBox2.Items.Add("1.000");
			
			this.comboBox2.Items.Add("2.000");
			this.comboBox2.Items.Add("3.000");
			this.comboBox2.Items.Add("4.000");
			this.comboBox2.Items.Add("5.000");
			this.comboBox2.Items.Add("6.000");
			this.comboBox2.Items.Add("7.000");
			this.comboBox2.Items.Add("8.000");
			this.comboBox2.Items.Add("9.000");
			this.comboBox2.Items.Add("10.000");

			this.comboBox2.Location = new System.Drawing.Point(11, 122);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(65, 22);
			this.comboBox2.TabIndex = 28;
			this.comboBox2.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.comboBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.comboBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// comboBox4
			// 
			this.comboBox4.Items.Add("BUY");
			this.comboBox4.Items.Add("SELL");
			this.comboBox4.Location = new System.Drawing.Point(88, 121);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(68, 22);
			this.comboBox4.TabIndex = 29;
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(168, 122);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(61, 21);
			this.textBox2.TabIndex = 30;
			this.textBox2.Text = "0.0000";
			this.textBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.textBox2.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.textBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// comboBox6
			// 
			this.comboBox6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.comboBox6.Items.Add("0.001");
			this.comboBox6.Items.Add("0.002");
			this.comboBox6.Items.Add("0.003");
			this.comboBox6.Items.Add("0.004");
			this.comboBox6.Items.Add("0.005");
			this.comboBox6.Items.Add("0.006");
			this.comboBox6.Items.Add("0.007");
			this.comboBox6.Items.Add("0.008");
			this.comboBox6.Items.Add("0.009");
			this.comboBox6.Items.Add("0.010");

			this.comboBox6.Items.Add("0.020");
			this.comboBox6.Items.Add("0.030");
			this.comboBox6.Items.Add("0.040");
			this.comboBox6.Items.Add("0.050");
			this.comboBox6.Items.Add("0.060");
			this.comboBox6.Items.Add("0.070");
			this.comboBox6.Items.Add("0.080");
			this.comboBox6.Items.Add("0.090");
			this.comboBox6.Items.Add("0.100");

			this.comboBox6.Items.Add("0.200");
			this.comboBox6.Items.Add("0.300");
			this.comboBox6.Items.Add("0.400");
			this.comboBox6.Items.Add("0.500");
			this.comboBox6.Items.Add("0.600");
			this.comboBox6.Items.Add("0.700");
			this.comboBox6.Items.Add("0.800");
			this.comboBox6.Items.Add("0.900");
			this.comboBox6.Items.Add("1.000");
			
			this.comboBox6.Items.Add("2.000");
			this.comboBox6.Items.Add("3.000");
			this.comboBox6.Items.Add("4.000");
			this.comboBox6.Items.Add("5.000");
			this.comboBox6.Items.Add("6.000");
			this.comboBox6.Items.Add("7.000");
			this.comboBox6.Items.Add("8.000");
			this.comboBox6.Items.Add("9.000");
			this.comboBox6.Items.Add("10.000");

			this.comboBox6.Location = new System.Drawing.Point(11, 146);
			this.comboBox6.Name = "comboBox6";
			this.comboBox6.Size = new System.Drawing.Size(65, 22);
			this.comboBox6.TabIndex = 28;
			this.comboBox6.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.comboBox6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.comboBox6.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// comboBox7
			// 
			this.comboBox7.Items.Add("BUY");
			this.comboBox7.Items.Add("SELL");
			this.comboBox7.Location = new System.Drawing.Point(88, 146);
			this.comboBox7.Name = "comboBox7";
			this.comboBox7.Size = new System.Drawing.Size(68, 22);
			this.comboBox7.TabIndex = 29;
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(168, 147);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(61, 21);
			this.textBox3.TabIndex = 30;
			this.textBox3.Text = "0.0000";
			this.textBox3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.textBox3.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			this.textBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(11, 171);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(148, 18);
			this.checkBox1.TabIndex = 49;
			this.checkBox1.Text = "Взаимоотменяемые";
			this.checkBox1.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label9.Location = new System.Drawing.Point(19, 1);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(202, 18);
			this.label9.Text = "Ордера \"по исполнении\"";
			this.label9.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(64, 243);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(100, 20);
			this.button4.TabIndex = 60;
			this.button4.Text = "Отмена";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(4, 220);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(233, 20);
			this.label6.Text = "Ждите подтверждение дилера...";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// CurrentBidLabel
			// 
			this.CurrentBidLabel.Location = new System.Drawing.Point(39, 20);
			this.CurrentBidLabel.Name = "CurrentBidLabel";
			this.CurrentBidLabel.Size = new System.Drawing.Size(78, 17);
			// 
			// CurrentAskLabel
			// 
			this.CurrentAskLabel.Location = new System.Drawing.Point(123, 20);
			this.CurrentAskLabel.Name = "CurrentAskLabel";
			this.CurrentAskLabel.Size = new System.Drawing.Size(78, 17);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.OnTimer1);
			// 
			// NewIDOrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboBox7);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBox6);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox5);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.CurrentAskLabel);
			this.Controls.Add(this.CurrentBidLabel);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "NewIDOrderForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
