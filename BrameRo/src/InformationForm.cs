/*
 * Fills a details list with per-instrument figures from the program's data server and defines a
 * report container. The constructor first builds the designer controls, then replaces their texts
 * with localized strings, then adds one row per instrument: the name plus four integer fields,
 * each divided by 100 and shown with two decimals. CReport keeps operations and open positions in
 * two lists, and GetOperation looks operations up by ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
namespace BrameRo
{
    public partial class InformationForm : Form
    {
        private CultureInfo m_oCulture = new CultureInfo("en-US");
        public InformationForm()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because the label and the five columns only
            // exist after it runs.
            label3.Text = Program.m_oLocalization.sInformation;
            listView1.Columns[0].Text = Program.m_oLocalization.sInstrument;
            listView1.Columns[1].Text = Program.m_oLocalization.sSpread;
            listView1.Columns[2].Text = Program.m_oLocalization.sSWAPLong;
            listView1.Columns[3].Text = Program.m_oLocalization.sSWAPShort;
            listView1.Columns[4].Text = Program.m_oLocalization.sPriceOnePip;

            listView1.Items.Clear();
            // With no data server the list stays empty.
            if (Program.m_oDataServer != null)
            {
                foreach (CInstrumentInfo oII in Program.m_oDataServer.m_arInstrumentInfos)
                {
                    ListViewItem oLI = new ListViewItem(oII.sName);
                    // The en-US culture fixes the decimal point regardless of system settings. For
                    // example, an nSpread of 150 becomes 1.5 and is shown as "1.50".
                    oLI.SubItems.Add(((float)(oII.nSpread / 100.0)).ToString("F2",m_oCulture));
                    oLI.SubItems.Add(((float)(oII.nLongSwap / 100.0)).ToString("F2", m_oCulture));
                    oLI.SubItems.Add(((float)(oII.nShortSwap / 100.0)).ToString("F2", m_oCulture));
                    oLI.SubItems.Add(((float)(oII.nPipsPrice / 100.0)).ToString("F2", m_oCulture));
                    listView1.Items.Add(oLI);
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
    public class CReport
    {
        public List<CReportOperation> m_arReportOperations; // операция сделки или замыкания
        public float m_fDeposit; 
        public DateTime m_oDateTime;
        public List<CReportPosition> m_arReportPositions; // открытая позиция

        public CReport()
        {
            m_arReportOperations = new List<CReportOperation>();
            m_arReportPositions = new List<CReportPosition>();
        }

        /// <summary>
        /// This is a linear scan that returns the first operation whose ID matches, so a duplicate
        /// ID after it is never found.
        /// </summary>
        public CReportOperation GetOperation(int nID)
        {
            foreach (CReportOperation oOperation in m_arReportOperations)
                if (oOperation.m_nID == nID)
                    return(oOperation);
            
            return(null);
        }
    }
}
