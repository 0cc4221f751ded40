/*
 * Lets the user pick a date, asks the data server for an operations report, and renders the
 * returned report as an HTML page. ShowForm puts the form in its request state. The button click
 * shows the wait label, disables the button and calls RequestReport. ReportReceived then reads
 * Program.m_oDataServer.m_oReport, hides the inputs and fills the form with a web browser.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace BrameRo
{
    public partial class RequestReportForm : Form
    {
        /// <summary>
        /// A fixed culture makes formatted numbers always use '.' as the decimal separator,
        /// whatever the device culture is.
        /// </summary>
        CultureInfo m_oCulture = new CultureInfo("en-US");
        public RequestReportForm()
        {
            InitializeComponent();

            // Localized strings replace the bracketed placeholder texts set in the designer.
            label1.Text = Program.m_oLocalization.sReportFrom;
            label3.Text = Program.m_oLocalization.sPleaseWait;
            button1.Text = Program.m_oLocalization.sRequest;
        }

        /// <summary>
        /// Resets the form to the request state: the wait label is hidden, the date picker, label
        /// and button are visible, and the button is enabled again after an earlier click.
        /// </summary>
        public void ShowForm()
        {
            label3.Hide();
            dateTimePicker1.Show();
            label1.Show();
            button1.Show();

            button1.Enabled = true;

            Show();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            label3.Show();
            // The button stays disabled while the request is pending, and ShowForm re-enables it.
            button1.Enabled = false;

            Program.m_oDataServer.RequestReport(dateTimePicker1.Value);
        }

        public void ReportReceived()
        {
            try
            {
                // A new browser is created and added on every call, docked to fill the form over
                // the hidden input controls.
                webBrowser1 = new System.Windows.Forms.WebBrowser();
                webBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
                webBrowser1.Location = new System.Drawing.Point(0, 0);
                webBrowser1.Name = "webBrowser1";
                webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.Controls.Add(webBrowser1);

                dateTimePicker1.Hide();
                label3.Hide();
                label1.Hide();
                button1.Hide();

                CReport oReport = Program.m_oDataServer.m_oReport;

                string sRez = "<HTML><HEAD><META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=windows-1251\">\n";
                sRez += "</HEAD>\n";
                sRez += "<BODY><P ALIGN=\"LEFT\"><B>Internet Dealing System. " + Program.m_oLocalization.sOperationsReport + "</B></P>\n";
                sRez += "<P ALIGN=\"LEFT\"><B>" + Program.m_oLocalization.sAccount + " " + HtmlEncode(Program.m_oClient.oAccount.sLogin) + "</B></P>\n";
                sRez += "<P ALIGN=\"LEFT\"><B>" + oReport.m_oDateTime.ToString() + "</B></P>\n";

                float fTotalProfit;
                float fTotalCommission;

                // The operations table and its totals row are written only when there is at least
                // one operation. Otherwise the page has just the heading paragraphs.
                if (oReport.m_arReportOperations.Count > 0)
                {
                    sRez += "<TABLE BORDER=1 CELLSPACING=0 WIDTH=\"100%\">\n";
                    sRez += "<TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sDate + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sTime + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sInstr + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sLot + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sPrice + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sOperation + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sProfit + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sCommission + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sDeposit + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sComments + "</TH>\n";

                    fTotalProfit = 0;
                    fTotalCommission = 0;
                    foreach (CReportOperation oOperation in oReport.m_arReportOperations)
                    {
                        sRez += "<TR>";
                        // Quoted separators give a literal '.' and ':' instead of the culture's
                        // separators, producing day.month.two-digit-year and 24-hour time.
                        sRez += "<TD>" + oOperation.m_oDateTime.ToString("dd'.'MM'.'yy") + "</TD>";
                        sRez += "<TD>" + oOperation.m_oDateTime.ToString("HH':'mm':'ss") + "</TD>";
                        sRez += String.Format("<TD>{0}</TD>", HtmlEncode(oOperation.m_oInstrument != null ? oOperation.m_oInstrument.ToString() : null));
                        // The lot uses three decimals, so 1.5 becomes "1.500". Rows without an
                        // instrument get a non-breaking space instead.
                        sRez += "<TD>" + (oOperation.m_oInstrument != null ? oOperation.m_fLot.ToString("F3", m_oCulture) : "&nbsp") + "</TD>";
                        // The rate is shown at the instrument's own precision: with
                        // nPrecisionDigits 4 the format is "F4", so 1.23456 prints as "1.2346".
                        // NaN prints as a blank cell.
                        sRez += "<TD>" + (float.IsNaN(oOperation.m_fRate) ? "&nbsp" : oOperation.m_fRate.ToString("F" + oOperation.m_oInstrument.nPrecisionDigits.ToString(), m_oCulture)) + "</TD>";
                        sRez += "<TD>" + HtmlEncode(oOperation.sName) + "</TD>";
                        // For operation ID 2 the profit column shows the lot scaled by 1000000, so
                        // a lot of 0.25 displays as 250000.00. Other operations show their profit.
                        float f = oOperation.m_nID == 2 ? oOperation.m_fLot * 1000000 : oOperation.m_fProfit;
                        sRez += "<TD>" + f.ToString("F2", m_oCulture) + "</TD>";
                        sRez += "<TD>" + oOperation.m_fCommission.ToString("F2", m_oCulture) + "</TD>";
                        sRez += "<TD>" + oOperation.m_fDeposit.ToString("F2", m_oCulture) + "</TD>";
                        sRez += "<TD>" + HtmlEncode(oOperation.m_sComment) + "</TD>";

                        sRez += "</TR>\n";

                        // The totals add m_fProfit and m_fCommission for every row, ID 2 rows
                        // included, whatever the profit column displayed.
                        fTotalProfit += oOperation.m_fProfit;
                        fTotalCommission += oOperation.m_fCommission;
                    }
                    sRez += "<TR>";
                    // Spanning the first six columns puts the two totals under the profit and
                    // commission headers.
                    sRez += "<TD COLSPAN=6><B>" + Program.m_oLocalization.sReportTotal + "</B></TD>";
                    sRez += "<TD><B>" + fTotalProfit.ToString("F2", m_oCulture) + "</B></TD>";
                    sRez += "<TD><B>" + fTotalCommission.ToString("F2", m_oCulture) + "</B></TD>";
                    sRez += "<TD></TD>";
                    sRez += "<TD></TD>";
                    sRez += "</TR>\n";
                    sRez += "</TABLE>\n";
                }

                // Open positions get their own table only when the report has any.
                if (oReport.m_arReportPositions.Count > 0)
                {
                    sRez += "<P ALIGN=\"LEFT\"><B>" + Program.m_oLocalization.sOpenPositionsAt + " " + oReport.m_oDateTime.ToString() + "</B></P>\n";
                    sRez += "<TABLE BORDER CELLSPACING=0 WIDTH=\"100%\">\n";
                    sRez += "<TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sInstrument + "</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sLot + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</TH><TH ALIGN=\"LEFT\">" + Program.m_oLocalization.sPrice + "</TH>\n";
                    foreach (CReportPosition oPosition in oReport.m_arReportPositions)
                    {
                        sRez += "<TR>";
                        sRez += "<TD>" + HtmlEncode(oPosition.m_oInstrument.sName) + "</TD>";
                        sRez += "<TD>" + oPosition.m_fLot.ToString("F3", m_oCulture) + "</TD>";
                        sRez += "<TD>" + oPosition.m_fRate.ToString("F" + oPosition.m_oInstrument.nPrecisionDigits.ToString(), m_oCulture) + "</TD>";
                        
                        sRez += "</TR>\n";
                    }
                    sRez += "</TABLE>\n";
                }

                sRez += "<BR><BR></BODY></HTML>\n";

                webBrowser1.DocumentText = sRez;
                webBrowser1.Show();
            }
            catch (Exception oException)
            {
                // On any failure the error is shown and the form closes, which also runs OnClose.
                Program.ExceptionMessage(oException);
                this.Close();
            }
        }

        private static string HtmlEncode(string sText)
        {
            if (sText == null)
                return String.Empty;
            // The & is replaced first so that entities added by the later replacements are not
            // encoded again. For example, "a<b" becomes "a&lt;b", and null becomes an empty
            // string.
            return sText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        private void OnClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Drops the program's reference to this form once it is closing.
            Program.m_oRequestReportForm = null;
        }
    }
}
