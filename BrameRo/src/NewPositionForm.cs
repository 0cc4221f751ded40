/*
 * Lets the user pick an instrument and lot, request a quote, and then buy or sell while that quote
 * is valid. The constructor localizes the captions, lists the instruments from
 * Program.m_oDataServer, and rebuilds the lot list from the lots the server accepts. The request
 * button locks the inputs and asks Program.m_oDealerServer for a quote. When the price arrives,
 * OnPriceReceive shows the ask and bid on the buy and sell buttons and starts
 * m_oRequestValidTimer. Expiry, cancel, buy and sell all return the form to its idle state through
 * ResetButtonState. While idle, timer1 (every 500 ms) and instrument text changes refresh the live
 * bid/ask labels; closing stops both timers and cancels a pending request.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
    #region NewPositionForm
    public partial class NewPositionForm : Form
    {
        /// <summary>
        /// en-US fixes '.' as the decimal separator for every lot and price parsed or formatted
        /// here, so "0.005" reads the same on any device locale.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");
        public NewPositionForm()
        {
            InitializeComponent();
            label3.Text = Program.m_oLocalization.sDeal;
            label1.Text = Program.m_oLocalization.sInstrument;
            label2.Text = Program.m_oLocalization.sLot;
            oRequestButton.Text = Program.m_oLocalization.sRequestPrice;
            oBuyButton.Text = Program.m_oLocalization.sBuy;
            oSellButton.Text = Program.m_oLocalization.sSell;
            oCancelButton.Text = Program.m_oLocalization.sCancel;
            m_bShowTicksValue = true;
            // Must follow InitializeComponent, since it touches the controls; it puts the form
            // into the idle state with only the request button and both combos enabled.
            ResetButtonState();
            // Without a data server, no instruments are listed and the lot combo keeps its
            // designer list.
            if (Program.m_oDataServer != null)
            {
                foreach (CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
                {
                    comboBox1.Items.Add(oInstrument.sName);
                }
                // Rebuilds the lot list in four decades (0.001–0.009, 0.01–0.09, 0.1–0.9, then
                // 1–10 inclusive), keeping only lots IsLotValid accepts; e.g. i = 5 in the second
                // loop gives 0.05F, shown as "0.050".
                comboBox2.Items.Clear();
                for (int i = 1; i < 10; i++)
                {
                    float fLot = 0.001F * i;
                    if (!Program.m_oDataServer.IsLotValid(fLot))
                    {
                        continue;
                    }
                    comboBox2.Items.Add(fLot.ToString("F3", m_oCulture));
                }
                for (int i = 1; i < 10; i++)
                {
                    float fLot = 0.01F * i;
                    if (!Program.m_oDataServer.IsLotValid(fLot))
                    {
                        continue;
                    }
                    comboBox2.Items.Add(fLot.ToString("F3", m_oCulture));
                }
                for (int i = 1; i < 10; i++)
                {
                    float fLot = 0.1F * i;
                    if (!Program.m_oDataServer.IsLotValid(fLot))
                    {
                        continue;
                    }
                    comboBox2.Items.Add(fLot.ToString("F3", m_oCulture));
                }
                for (int i = 1; i <= 10; i++)
                {
                    float fLot = 1F * i;
                    if (!Program.m_oDataServer.IsLotValid(fLot))
                    {
                        continue;
                    }
                    comboBox2.Items.Add(fLot.ToString("F3", m_oCulture));
                }
                // Preselects the smallest accepted lot.
                comboBox2.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Setting the name also refreshes the bid/ask labels at once instead of waiting for
        /// timer1.
        /// </summary>
        public string sCurrentInstrumentName
        {
            get { return comboBox1.Text; }
            set
            {
                comboBox1.Text = value;
                UpdateCurrentInstrumentLabels();
            }
        }

        /// <summary>
        /// An unknown instrument name leaves the form untouched. Otherwise the inputs are locked so
        /// the quote stays tied to this instrument and lot, and only cancel stays enabled while
        /// waiting.
        /// </summary>
        private void oRequestButton_Click(object sender, EventArgs e)
        {
            CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
            if (oInstrument == null)
            {
                return;
            }
            comboBox1.Enabled = false;
            comboBox2.Enabled = false;
            oRequestButton.Enabled = false;
            oBuyButton.Enabled = false;
            oSellButton.Enabled = false;
            oCancelButton.Enabled = true;
            float fLot = float.Parse(comboBox2.Text, m_oCulture);
            Program.m_oDealerServer.RequestQuote(oInstrument, fLot);
        }

        /// <summary>
        /// Public entry point for an arriving quote; no control on this form calls it. Buy shows
        /// the ask and sell the bid, each rounded to nPrecisionDigits, e.g. fAsk 1.23456 with 4
        /// digits gives "Buy: 1.2346". The validity timer runs nValidTime seconds, e.g. 5 gives
        /// 5000 ms. Live ticks are cleared and paused so they are not mixed with the quoted prices.
        /// </summary>
        public void OnPriceReceive()
        {
            CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
            comboBox1.Enabled = false;
            comboBox2.Enabled = false;
            oRequestButton.Enabled = false;
            oBuyButton.Enabled = true;
            oSellButton.Enabled = true;
            oCancelButton.Enabled = false;
            oBuyButton.Text = Program.m_oLocalization.sBuy + ": " + oInstrument.fAsk.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
            oSellButton.Text = Program.m_oLocalization.sSell + ": " + oInstrument.fBid.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
            // start request valid timer
            m_oRequestValidTimer.Interval = oInstrument.nValidTime * 1000;
            m_oRequestValidTimer.Enabled = true;
            pictureBox1.Show();
            pictureBox2.Show();
            CurrentBidLabel.Text = "";
            CurrentAskLabel.Text = "";
            m_bShowTicksValue = false;
        }

        /// <summary>
        /// Resets first, so the form is idle even if the lot is rejected. The lot is checked again
        /// against the server limits, and the message shows the minimum and maximum. Closing after
        /// Buy runs OnClosing, which finds the request button enabled and so sends no cancel.
        /// </summary>
        private void oBuyButton_Click(object sender, EventArgs e)
        {
            ResetButtonState();
            CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
            if (oInstrument == null)
            {
                return;
            }
            float fLot = float.Parse(comboBox2.Text, m_oCulture);
            if (!Program.m_oDataServer.IsLotValid(fLot))
            {
                string sText = string.Format(Program.m_oLocalization.sInvalidLot, Program.m_oDataServer.m_fMinLot.ToString(m_oCulture), Program.m_oDataServer.m_fMaxLot.ToString(m_oCulture));
                MessageBox.Show(sText);
                return;
            }
            Program.m_oDealerServer.Buy(oInstrument, fLot);
            this.Close();
        }

        /// <summary>
        /// Same as buying, but calls Sell.
        /// </summary>
        private void oSellButton_Click(object sender, EventArgs e)
        {
            ResetButtonState();
            CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
            if (oInstrument == null)
            {
                return;
            }
            float fLot = float.Parse(comboBox2.Text, m_oCulture);
            if (!Program.m_oDataServer.IsLotValid(fLot))
            {
                string sText = string.Format(Program.m_oLocalization.sInvalidLot, Program.m_oDataServer.m_fMinLot.ToString(m_oCulture), Program.m_oDataServer.m_fMaxLot.ToString(m_oCulture));
                MessageBox.Show(sText);
                return;
            }
            Program.m_oDealerServer.Sell(oInstrument, fLot);
            this.Close();
        }

        /// <summary>
        /// Clears the waiting state; the validity timer is not stopped here, and a later tick only
        /// resets the state again.
        /// </summary>
        private void oCancelButton_Click(object sender, EventArgs e)
        {
            ResetButtonState();
            Program.m_oDealerServer.CancelRequest();
        }

        /// <summary>
        /// When the quote expires, the form returns to idle and the timer is switched off, so it
        /// fires once per quote.
        /// </summary>
        public void RequestValidCallback(Object sender, EventArgs e)
        {
            ResetButtonState();
            m_oRequestValidTimer.Enabled = false;
        }

        /// <summary>
        /// Restores the plain buy/sell captions, hides the pictures next to them and turns live
        /// tick display back on.
        /// </summary>
        public void ResetButtonState()
        {
            oRequestButton.Enabled = true;
            comboBox1.Enabled = true;
            comboBox2.Enabled = true;
            oBuyButton.Enabled = false;
            oSellButton.Enabled = false;
            oCancelButton.Enabled = false;
            oBuyButton.Text = Program.m_oLocalization.sBuy;
            oSellButton.Text = Program.m_oLocalization.sSell;
            pictureBox1.Hide();
            pictureBox2.Hide();
            m_bShowTicksValue = true;
        }

        /// <summary>
        /// Fills in the instrument and the lot size of an existing position. Math.Abs turns a
        /// negative fLot such as -0.5 into "0.5"; the default format may not match a list entry,
        /// which the DropDown style allows.
        /// </summary>
        public void SetPositionAsDefault(CPosition oPosition)
        {
            comboBox1.Text = oPosition.oInstrument.sName;
            comboBox2.Text = Math.Abs(oPosition.fLot).ToString(m_oCulture);
        }

        public void SetInstrumentAsDefault(string sInstrument)
        {
            comboBox1.Text = sInstrument;
        }

        /// <summary>
        /// Shows one quote field only while live display is on and the data is subscribed and
        /// valid. Both labels get the same colour: green when the value rose since the last one,
        /// red when it fell or stayed the same. An unsubscribed instrument gets 'A' and 'B'
        /// subscriptions and a main-form refresh, so that later ticks arrive.
        /// </summary>
        public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
        {
            if (m_bShowTicksValue && oInstrument.bIsSubscribed && oInstrument.bValidValue)
            {
                if (oInstrument.bValidLastValue)
                {
                    if (oInstrument.fLastValue < oInstrument.fValue)
                    {
                        CurrentBidLabel.ForeColor = System.Drawing.Color.Green;
                        CurrentAskLabel.ForeColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        CurrentBidLabel.ForeColor = System.Drawing.Color.Red;
                        CurrentAskLabel.ForeColor = System.Drawing.Color.Red;
                    }
                }
                // 'B' and 'L' values are written to CurrentBidLabel, and all other fields go to
                // CurrentAskLabel.
                if (oInstrument.cField == 'B' || oInstrument.cField == 'L')
                {
                    CurrentBidLabel.Text = "Bid: " + oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
                }
                else
                {
                    CurrentAskLabel.Text = "Ask: " + oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
                }
            }
            if (!oInstrument.bIsSubscribed)
            {
                Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');
                Program.m_oQuotesServer.UpdateInstrumentsData();
                Program.m_oMainForm.UpdateSubscribedInstrument();
            }
        }

        private void OnInstrumentComboTextChanged(object sender, EventArgs e)
        {
            UpdateCurrentInstrumentLabels();
        }

        /// <summary>
        /// Runs every 500 ms from timer1, so the labels follow incoming ticks even when the text
        /// does not change.
        /// </summary>
        private void OnChangeDefaultInstrumentTimer(object sender, EventArgs e)
        {
            UpdateCurrentInstrumentLabels();
        }

        /// <summary>
        /// Clears both labels, then feeds the 'A' field (or 'P' if missing) and the 'B' field (or
        /// 'L') to SetCurrentInstrumentData. 'B'/'L' land in the bid label and the rest in the ask
        /// label. While a quote is shown, the labels just stay blank. Errors go to
        /// Program.ExceptionMessage instead of escaping the timer handler.
        /// </summary>
        private void UpdateCurrentInstrumentLabels()
        {
            try
            {
                CurrentBidLabel.Text = "";
                CurrentAskLabel.Text = "";
                string sName = comboBox1.Text;
                CQuotesInstrument oInstrument = null;
                oInstrument = Program.GetInstrument(sName, 'A');
                if (oInstrument == null)
                {
                    oInstrument = Program.GetInstrument(sName, 'P');
                }
                if (oInstrument != null)
                {
                    SetCurrentInstrumentData(oInstrument);
                }
                oInstrument = Program.GetInstrument(sName, 'B');
                if (oInstrument == null)
                {
                    oInstrument = Program.GetInstrument(sName, 'L');
                }
                if (oInstrument != null)
                {
                    SetCurrentInstrumentData(oInstrument);
                }
            }
            catch (Exception exc)
            {
                Program.ExceptionMessage(exc);
            }
        }

        /// <summary>
        /// Cancelling keeps focus in the lot combo until its text passes Program.IsNumber.
        /// </summary>
        private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Control oTextBox = (Control)sender;
            if (!Program.IsNumber(oTextBox.Text))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Flags any key other than top-row digits, keypad digits, Backspace or period. The
        /// KeyPress that follows reads the flag and discards the character.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            nonNumberEntered = false;
            if (e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9)
            {
                if (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9)
                {
                    if (e.KeyCode != Keys.Back && e.KeyValue != (int)Keys.OemPeriod)
                        nonNumberEntered = true;
                }
            }
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (nonNumberEntered == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clearing Program.m_oNewPositionForm drops the global reference to this form. The request
        /// button is disabled both while waiting for a quote and while one is shown, so closing in
        /// either state cancels it with the dealer server.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_oRequestValidTimer.Enabled = false;
            timer1.Enabled = false;
            Program.m_oNewPositionForm = null;
            if (oRequestButton.Enabled == false)
            {
                Program.m_oDealerServer.CancelRequest();
            }
        }

        /// <summary>
        /// True while idle, false from the arrival of a quote until the next reset.
        /// </summary>
        private bool m_bShowTicksValue;
        private bool nonNumberEntered;
    }
    #endregion
}
