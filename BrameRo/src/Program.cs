using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BrameRo
{
    /// <summary>
    /// The start of the program and what all its parts share: settings, texts, the account, the
    /// servers and the open dialogs.
    /// </summary>
    public static class Program
    {
        public static Config m_config;
        public static CLocalization m_oLocalization;
        public static Encoding m_oEncoding;
        public static global::CustumisationsM.Custumisation ApplicationCustumisation = new global::CustumisationsM.Custumisation();

        public static CClient m_oClient;
        public static CDataServer m_oDataServer;
        public static CDealerServer m_oDealerServer;
        public static CQuotesServer m_oQuotesServer;
        public static CHistoryServer m_oHistoryServer;
        public static CNewsServer m_oNewsServer;

        public static MainForm m_oMainForm;
        public static NewPositionForm m_oNewPositionForm;
        public static NewOrderForm m_oNewOrderForm;
        public static NewOCOOrderForm m_oNewOCOOrderForm;
        public static NewIDOrderForm m_oNewIDOrderForm;
        public static RequestReportForm m_oRequestReportForm;
        /// <summary>
        /// The form a server condition opened at login (password change); the main window waits
        /// while it is open.
        /// </summary>
        public static Form m_oSpecialForm;

        public static List<CQuotesInstrument> m_arQuotesInstruments = new List<CQuotesInstrument>();

        public static EventWaitHandle m_oAuthenticationFormEndDialogEvent = new AutoResetEvent(false);
        public static volatile bool m_bExit;
        public static volatile bool m_bSomeoneConnected;
        public static string m_sDealerMessage = "";
        public static bool m_bDealerMessageShown;
        public static int m_nProgressMaximum;
        public static int m_nProgressPos;

        private static bool m_bExitCalled;
        private static int m_nLoseInternetMessageShown;
        private static object m_oLogLock = new object();

        [STAThread]
        public static void Main()
        {
            m_bExit = false;
            m_bExitCalled = false;
            // The servers' receive callbacks hold pool threads while they wait in Control.Invoke
            // for the window's thread: the pool starts new threads at once instead of one at a
            // time.
            ThreadPool.SetMinThreads(64, 64);
            // No control installs the window synchronization context on its thread: the password
            // form and its boxes are made on a receive thread, and with the context installed
            // there the version request at start held the main window in some runs until its
            // timeout.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            m_config = Config.Instance;
            m_oEncoding = Encoding.GetEncoding(1251);
            m_oLocalization = CLocalization.Instance;

            AuthenticationForm oAuthenticationForm = new AuthenticationForm();
            Thread oLoginThread = new Thread(new ParameterizedThreadStart(Login));
            oLoginThread.IsBackground = true;
            oLoginThread.Start(oAuthenticationForm);
            Application.Run(oAuthenticationForm);

            if (!m_bExit && m_oClient != null && m_oClient.oAccount.IsLogined)
            {
                m_oMainForm = new MainForm();
                m_oMainForm.CreateForm();
                if (!m_bExit)
                    Application.Run(m_oMainForm);
            }

            m_bExit = true;
            foreach (CServer oServer in new CServer[] { m_oNewsServer, m_oHistoryServer, m_oQuotesServer, m_oDealerServer, m_oDataServer })
            {
                if (oServer != null)
                    oServer.Stop();
            }
            // The shown chart's candles are kept, as a switch of its symbol keeps them.
            if (m_oMainForm != null && m_oMainForm.m_oGraphic != null)
                m_oMainForm.m_oGraphic.m_oSymbol.Save();
            m_config.Save();
        }

        /// <summary>
        /// Waits for the login window's answer, then creates the account and every server and
        /// logs in; the login window closes once the data, dealer and quotes servers have
        /// answered.
        /// </summary>
        private static void Login(object oForm)
        {
            AuthenticationForm oAuthenticationForm = (AuthenticationForm)oForm;
            m_oAuthenticationFormEndDialogEvent.WaitOne();
            if (oAuthenticationForm.bOKStatus)
            {
                m_config.Login = oAuthenticationForm.sLogin;
                CAccount oAccount = new CAccount();
                oAccount.sLogin = oAuthenticationForm.sLogin;
                oAccount.sPassword = oAuthenticationForm.sPassword;
                oAccount.language = Config.LanguageID;
                oAccount.nType = m_config.AccountType;
                m_oClient = new CClient();
                m_oClient.oAccount = oAccount;

                m_oQuotesServer = new CQuotesServer();
                m_oDataServer = new CDataServer(oAccount);
                m_oDealerServer = new CDealerServer(oAccount);
                if (m_config.GraphicsEnable)
                    m_oHistoryServer = new CHistoryServer();
                if (m_config.NewsEnable)
                    m_oNewsServer = new CNewsServer(oAccount);

                foreach (CServer oServer in new CServer[] { m_oDataServer, m_oDealerServer, m_oQuotesServer })
                {
                    oServer.Start();
                    oServer.m_oServerLoginedEvent.WaitOne();
                    if (!oAccount.IsLogined || m_bExit)
                        return;
                }
                if (m_oHistoryServer != null)
                    m_oHistoryServer.Start();
                if (m_oNewsServer != null)
                    m_oNewsServer.Start();
            }
            // A password change asked at login comes first.
            while (m_oSpecialForm != null)
                Thread.Sleep(100);
            CloseForms(() => new Form[] { oAuthenticationForm });
        }

        /// <summary>
        /// Closes the windows until none is left open, or a new run has begun: Mono ignores the
        /// closing of a window while another thread's dialog (a server's message) is up.
        /// </summary>
        private static void CloseForms(Func<Form[]> oForms)
        {
            bool bExit = m_bExit;
            for (Form[] arForms = oForms(); bExit == m_bExit && Array.Exists(arForms, o => o.IsHandleCreated); arForms = oForms())
            {
                foreach (Form oForm in arForms)
                    CloseForm(oForm);
                Thread.Sleep(200);
            }
        }

        private static void CloseForm(Form oForm)
        {
            try
            {
                if (oForm != null && oForm.IsHandleCreated)
                    oForm.BeginInvoke(new MethodInvoker(oForm.Close));
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
        }

        /// <summary>
        /// Ends the program from any thread: every open window closes, and Main then stops the
        /// servers and saves the settings.
        /// </summary>
        public static void Exit()
        {
            lock (m_oLogLock)
            {
                if (m_bExitCalled)
                    return;
                m_bExitCalled = true;
            }
            m_bExit = true;
            Thread oThread = new Thread(() => CloseForms(OpenForms));
            oThread.IsBackground = true;
            oThread.Start();
        }

        private static Form[] OpenForms()
        {
            Form[] arForms = null;
            while (arForms == null)
            {
                try
                {
                    arForms = new Form[Application.OpenForms.Count];
                    ((System.Collections.ICollection)Application.OpenForms).CopyTo(arForms, 0);
                }
                catch (Exception)
                {
                    // another thread opened or closed a window meanwhile
                    arForms = null;
                }
            }
            return arForms;
        }

        public static void Log(string sText)
        {
            lock (m_oLogLock)
            {
                try
                {
                    string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    File.AppendAllText(sPath + @"\BrameRo.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + sText + Environment.NewLine);
                }
                catch (Exception)
                { }
            }
        }

        public static void ExceptionMessage(Exception e)
        {
            Log(e.ToString());
        }

        /// <summary>
        /// Asks whether to try connecting again when no server address could be found. One
        /// question is open at a time; the other threads get false and wait for its answer.
        /// </summary>
        public static bool ShowLoseInternetMessage()
        {
            if (Interlocked.Exchange(ref m_nLoseInternetMessageShown, 1) == 1)
                return false;
            m_bSomeoneConnected = false;
            bool bRetry = MessageBox.Show(global::CustumisationsM.Custumisation.AllLang[Config.LanguageID].DisconnectMessage,
                    "BrameRo",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes;
            if (!bRetry)
                Exit();
            m_nLoseInternetMessageShown = 0;
            return bRetry;
        }

        public static void ShowErrorForm(string sCaption, string sMessage)
        {
            MessageBox.Show(m_oLocalization.sErrorFormAlertMessage + "\r\n" + m_oLocalization.sErrorFormMessageFromServer + "\r\n" + sMessage, sCaption);
            Exit();
        }

        public static void ShowChangePWDForm()
        {
            m_oSpecialForm = new ChangePasswordForm();
            m_oSpecialForm.ShowDialog();
            m_oSpecialForm = null;
            // The main window hides itself when this form was still open at the end of its start.
            if (m_oMainForm != null && m_oMainForm.IsHandleCreated && !m_bExit)
                m_oMainForm.BeginInvoke(new MethodInvoker(m_oMainForm.Show));
        }

        public static bool IsNumber(string sText)
        {
            float fValue;
            return float.TryParse(sText, NumberStyles.Float, new CultureInfo("en-US"), out fValue);
        }

        /// <summary>
        /// The quote record of an instrument's field ('A', 'B', 'L', 'P'); it is created on the
        /// first request.
        /// </summary>
        public static CQuotesInstrument GetInstrument(string sName, char cField)
        {
            lock (m_arQuotesInstruments)
            {
                foreach (CQuotesInstrument oInstrument in m_arQuotesInstruments)
                {
                    if (oInstrument.sName == sName && oInstrument.cField == cField)
                        return oInstrument;
                }
                CQuotesInstrument oNewInstrument = new CQuotesInstrument();
                oNewInstrument.sName = sName;
                oNewInstrument.cField = cField;
                m_arQuotesInstruments.Add(oNewInstrument);
                return oNewInstrument;
            }
        }

        public static CSymbol GetSymbol(string sName, char cField, string sPeriod)
        {
            return GetInstrument(sName, cField).GetSymbol(sPeriod);
        }

        /// <summary>
        /// The chart's symbols come from the quotes server's instrument list.
        /// </summary>
        public static void LoadSymbols()
        {
            m_oQuotesServer.m_oServerLoginedEvent.WaitOne();
        }

        public static string getFullName(string sName)
        {
            return sName;
        }

        public static string getShortName(string sName)
        {
            return sName;
        }

        /// <summary>
        /// The server's date and time words: date = (year - 1980) &lt;&lt; 9 | month &lt;&lt; 5 | day,
        /// time = hour &lt;&lt; 11 | minute &lt;&lt; 5 | second / 2.
        /// </summary>
        public static DateTime IDSTimeToDateTime(ushort nDate, ushort nTime)
        {
            return new DateTime(1980 + (nDate >> 9), (nDate >> 5) & 0x0F, nDate & 0x1F,
                nTime >> 11, (nTime >> 5) & 0x3F, (nTime & 0x1F) * 2);
        }

        public static void DateTimeToIDSTime(DateTime dtDateTime, out ushort nDate, out ushort nTime)
        {
            nDate = (ushort)(((dtDateTime.Year - 1980) << 9) | (dtDateTime.Month << 5) | dtDateTime.Day);
            nTime = (ushort)((dtDateTime.Hour << 11) | (dtDateTime.Minute << 5) | (dtDateTime.Second / 2));
        }
    }
}
