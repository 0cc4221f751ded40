using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The program run against the stand-in servers (stubs/StandIns) on free ports, driven as a user
    /// drives it: Program.Main on an STA thread, the login window filled and confirmed, message
    /// boxes read and closed. Dispose ends the program and the stand-ins.
    /// </summary>
    public class StandInSession : IDisposable
    {
        public static readonly string m_sFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        public readonly Config m_oConfig = new Config();
        private readonly Process m_oStandIns;
        private Thread m_oMain;

        /// <summary>
        /// Starts the stand-ins with a config of free ports, also written as the program's
        /// config.xml; oSetup may change that config first.
        /// </summary>
        public StandInSession(Action<Config> oSetup = null)
        {
            Dictionary<string, int> arPorts = new Dictionary<string, int>();
            foreach (FieldInfo oField in typeof(Config).GetFields())
            {
                string sServer = Regex.Replace(oField.Name, "(Primary|Secondary|Third)IPPort$", "");
                if (oField.Name.EndsWith("IP"))
                    oField.SetValue(m_oConfig, "127.0.0.1");
                else if (sServer != oField.Name)
                {
                    if (!arPorts.ContainsKey(sServer))
                        arPorts[sServer] = FreePort();
                    oField.SetValue(m_oConfig, arPorts[sServer]);
                }
            }
            // The version file as a file: MainForm.CheckUpdate never closes its response, and under
            // Mono a later request of the process to the same web server can then hang.
            m_oConfig.ServerVersionFile = new Uri(Path.GetFullPath(Path.Combine(m_sFolder, "../../../../../stubs/version.txt"))).AbsoluteUri;
            if (oSetup != null)
                oSetup(m_oConfig);
            string sConfig = Path.Combine(m_sFolder, "config.xml");
            using (FileStream oStream = new FileStream(sConfig, FileMode.Create))
                new XmlSerializer(typeof(Config)).Serialize(oStream, m_oConfig);
            string sStandIns = Path.Combine(m_sFolder, "../../../../../stubs/StandIns/bin/Debug/net48/StandIns.exe");
            m_oStandIns = Process.Start(new ProcessStartInfo("mono", "\"" + sStandIns + "\" \"" + sConfig + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("ready", m_oStandIns.StandardOutput.ReadLine());
        }

        private static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }

        /// <summary>
        /// Resets what one run of the program leaves behind and starts Program.Main.
        /// </summary>
        public void Start()
        {
            Config.Reload();
            Program.m_oForm1 = null;
            Program.m_oClient = null;
            Program.m_arQuotesInstruments.Clear();
            Program.m_sDealerMessage = "";
            Program.m_bDealerMessageShown = false;
            Program.m_bSomeoneConnected = false;
            Program.m_oSpeshalForm = null;
            Program.m_oAuthentificationFormEndDialogEvent.Reset();
            m_oMain = new Thread(Program.Main);
            m_oMain.SetApartmentState(ApartmentState.STA);
            m_oMain.Start();
        }

        public void LogIn(string sLogin, string sPassword)
        {
            AuthenticationForm oForm = WaitFor(() => Find<AuthenticationForm>());
            oForm.Invoke(new MethodInvoker(() =>
            {
                oForm.sLogin = sLogin;
                oForm.sPassword = sPassword;
                ((Button)oForm.Controls.Find("ОКButton", true)[0]).PerformClick();
            }));
        }

        public static T WaitFor<T>(Func<T> oGet, int nSeconds = 30)
        {
            for (DateTime dtEnd = DateTime.Now.AddSeconds(nSeconds); ; Thread.Sleep(100))
            {
                T oValue = oGet();
                if (!Equals(oValue, default(T)))
                    return oValue;
                if (DateTime.Now > dtEnd)
                    throw new TimeoutException("waited for " + typeof(T).Name);
            }
        }

        /// <summary>
        /// A shown window of the type (Mono's message box is a Form named MessageBoxForm).
        /// </summary>
        public static Form Find(Predicate<Form> oMatch)
        {
            try
            {
                foreach (Form oForm in Application.OpenForms)
                {
                    if (oForm.IsHandleCreated && oForm.Visible && oMatch(oForm))
                        return oForm;
                }
            }
            catch (InvalidOperationException)
            { }
            return null;
        }

        public static T Find<T>() where T : Form
        {
            return (T)Find(o => o is T);
        }

        public MainForm WaitForMainForm()
        {
            return WaitFor(() => Program.m_oForm1 != null && Program.m_oForm1.IsHandleCreated && Program.m_oForm1.Visible ? Program.m_oForm1 : null);
        }

        /// <summary>
        /// Waits for a window of the type and closes it.
        /// </summary>
        public static Form Close(Predicate<Form> oMatch)
        {
            Form oForm = WaitFor(() => Find(oMatch));
            oForm.Invoke(new MethodInvoker(oForm.Close));
            return oForm;
        }

        /// <summary>
        /// Waits for a message box, closes it and returns its text.
        /// </summary>
        public static string CloseMessageBox()
        {
            Form oBox = Close(o => o.GetType().Name == "MessageBoxForm");
            return (string)oBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oBox);
        }

        /// <summary>
        /// Waits for Main to return, the end of every session.
        /// </summary>
        public void WaitForEnd()
        {
            Assert.True(m_oMain.Join(30000), "Main did not return");
        }

        public void Dispose()
        {
            try
            {
                if (m_oMain != null && m_oMain.IsAlive)
                {
                    Program.Exit();
                    WaitForEnd();
                }
            }
            finally
            {
                m_oStandIns.Kill();
                m_oStandIns.WaitForExit();
            }
        }
    }
}
