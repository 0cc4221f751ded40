using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
        private static readonly List<Form> m_arSeen = new List<Form>();
        private static readonly HashSet<Form> m_arLeft = new HashSet<Form>();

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
                        arPorts[sServer] = FreePort(arPorts);
                    oField.SetValue(m_oConfig, arPorts[sServer]);
                }
            }
            // The version file as a file: the sessions of one test process would reach the web
            // servers of several stand-ins, and Mono may reuse a connection to an ended one.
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

        /// <summary>
        /// A free port that no other server of the config has: the stand-ins serve one server a
        /// port, and the system may hand out a port again once its listener has stopped.
        /// </summary>
        private static int FreePort(Dictionary<string, int> arPorts)
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return arPorts.ContainsValue(nPort) ? FreePort(arPorts) : nPort;
        }

        /// <summary>
        /// Resets what one run of the program leaves behind and starts Program.Main.
        /// </summary>
        public void Start()
        {
            // A user runs the program again as a new process; here a second run shares the
            // process with the first. Main of the first has stopped its servers, but their last
            // receive callbacks may still be queued: run after the new Main has cleared
            // Program.m_bExit, they reconnect into the new run (the data server with the old
            // password, whose reject then ends the new run). They are given time to end first.
            if (m_oMain != null)
                Thread.Sleep(1000);
            // A window an earlier run left open belongs to a thread that has ended: never found.
            Find(o => !m_arLeft.Add(o));
            Config.Reload();
            Program.m_oMainForm = null;
            Program.m_oClient = null;
            Program.m_arQuotesInstruments.Clear();
            Program.m_sDealerMessage = "";
            Program.m_bDealerMessageShown = false;
            Program.m_bSomeoneConnected = false;
            Program.m_oSpecialForm = null;
            Program.m_oNewPositionForm = null;
            Program.m_oNewOrderForm = null;
            Program.m_oNewOCOOrderForm = null;
            Program.m_oNewIDOrderForm = null;
            Program.m_oRequestReportForm = null;
            Program.m_oAuthenticationFormEndDialogEvent.Reset();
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
                ((Button)oForm.Controls.Find("OKButton", true)[0]).PerformClick();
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
                    if (!m_arLeft.Contains(oForm) && oForm.IsHandleCreated && oForm.Visible && oMatch(oForm))
                    {
                        lock (m_arSeen)
                            m_arSeen.Add(oForm);
                        return oForm;
                    }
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

        /// <summary>
        /// A non-public field of a window or its part, as the program's own code holds it.
        /// </summary>
        public static T Get<T>(object oObject, string sField)
        {
            return (T)oObject.GetType().GetField(sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(oObject);
        }

        /// <summary>
        /// Calls a non-public method (an event's raiser, such as a list's OnItemActivate).
        /// </summary>
        public static object Call(object oObject, string sMethod, params object[] arArgs)
        {
            for (Type oType = oObject.GetType(); ; oType = oType.BaseType)
            {
                MethodInfo oMethod = oType.GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (oMethod != null)
                    return oMethod.Invoke(oObject, arArgs);
            }
        }

        /// <summary>
        /// Runs an action on a window's thread and waits for it.
        /// </summary>
        public static void Do(Control oControl, Action oAction)
        {
            oControl.Invoke(new MethodInvoker(oAction));
        }

        /// <summary>
        /// Runs an action on a window's thread without waiting: for actions that open a dialog.
        /// </summary>
        public static void Post(Control oControl, Action oAction)
        {
            oControl.BeginInvoke(new MethodInvoker(oAction));
        }

        /// <summary>
        /// Mono has no web engine here and a WebBrowser keeps no page: the engine of a browser
        /// added to the window later is replaced by one that keeps the HTML set as its
        /// DocumentText; the result reads it.
        /// </summary>
        public static Func<string> KeepPage(Form oForm)
        {
            CPage oPage = new CPage("IWebBrowser", null);
            oForm.ControlAdded += (s, e) =>
            {
                if (e.Control is WebBrowser)
                    CPage.m_oEngineField.SetValue(e.Control, oPage.GetTransparentProxy());
            };
            return () => oPage.m_sHtml;
        }

        /// <summary>
        /// The engine, its document and the document's element: each call answers nothing but the
        /// page's HTML.
        /// </summary>
        private class CPage : RealProxy
        {
            public static readonly FieldInfo m_oEngineField = typeof(WebBrowserBase).GetField("webHost", BindingFlags.NonPublic | BindingFlags.Instance);
            public string m_sHtml;
            private readonly CPage m_oEngine;

            public CPage(string sInterface, CPage oEngine)
                : base(m_oEngineField.FieldType.Assembly.GetType("Mono.WebBrowser." + sInterface))
            {
                m_oEngine = oEngine ?? this;
            }

            public override IMessage Invoke(IMessage oMessage)
            {
                IMethodCallMessage oCall = (IMethodCallMessage)oMessage;
                Type oReturns = ((MethodInfo)oCall.MethodBase).ReturnType;
                object oResult = oReturns.IsValueType && oReturns != typeof(void) ? Activator.CreateInstance(oReturns) : null;
                switch (oCall.MethodName)
                {
                    case "get_Document": oResult = new CPage("DOM.IDocument", m_oEngine).GetTransparentProxy(); break;
                    case "get_DocumentElement": oResult = new CPage("DOM.IElement", m_oEngine).GetTransparentProxy(); break;
                    case "set_OuterHTML": m_oEngine.m_sHtml = (string)oCall.InArgs[0]; break;
                    case "get_OuterHTML": oResult = m_oEngine.m_sHtml; break;
                }
                return new ReturnMessage(oResult, null, 0, oCall.LogicalCallContext, oCall);
            }
        }

        /// <summary>
        /// Runs a function on a window's thread and returns its value.
        /// </summary>
        public static T Do<T>(Control oControl, Func<T> oGet)
        {
            return (T)oControl.Invoke(oGet);
        }

        public static MainForm Open(StandInSession oSession, string sLogin, string sPassword = "demo")
        {
            oSession.Start();
            oSession.LogIn(sLogin, sPassword);
            if (sLogin == "1001")
                Close(o => o is MessageForm);
            return oSession.WaitForMainForm();
        }

        public static void Press(MainForm oMain, string sButton)
        {
            Post(oMain, () => Call(Get<ToolBar>(oMain, "toolBar1"), "OnButtonClick", new ToolBarButtonClickEventArgs(Get<ToolBarButton>(oMain, sButton))));
        }

        public static void Choose(MainForm oMain, string sMenu, int nItem = -1)
        {
            Post(oMain, () =>
            {
                Menu oMenu = Get<Menu>(oMain, sMenu);
                if (oMenu is ContextMenu)
                    Call(oMenu, "OnPopup", EventArgs.Empty);
                (nItem < 0 ? (MenuItem)oMenu : oMenu.MenuItems[nItem]).PerformClick();
            });
        }

        public static void Select(MainForm oMain, string sList, int nRow, bool bActivate = false)
        {
            Do(oMain, () =>
            {
                ListView oList = Get<ListView>(oMain, sList);
                oList.Items[nRow].Selected = true;
                if (bActivate)
                    oMain.BeginInvoke(new MethodInvoker(() => Call(oList, "OnItemActivate", EventArgs.Empty)));
            });
        }

        public static string[][] Rows(Form oForm, string sList)
        {
            return Do(oForm, () => Get<ListView>(oForm, sList).Items.Cast<ListViewItem>().Select(o => o.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray()).ToArray());
        }

        public static string[] Row(MainForm oMain, string sList, int nRow)
        {
            return Rows(oMain, sList)[nRow];
        }

        public static void Fill(Form oForm, params string[] arFields)
        {
            Do(oForm, () =>
            {
                for (int i = 0; i < arFields.Length; i += 2)
                {
                    Control oControl = Get<Control>(oForm, arFields[i]);
                    if (arFields[i + 1].StartsWith("#"))
                        ((ComboBox)oControl).SelectedIndex = int.Parse(arFields[i + 1].Substring(1));
                    else if (oControl is CheckBox)
                        ((CheckBox)oControl).Checked = bool.Parse(arFields[i + 1]);
                    else
                        oControl.Text = arFields[i + 1];
                }
            });
        }

        public static void Click(Form oForm, string sButton)
        {
            Post(oForm, () => Get<Button>(oForm, sButton).PerformClick());
        }

        public MainForm WaitForMainForm()
        {
            return WaitFor(() => Program.m_oMainForm != null && Program.m_oMainForm.IsHandleCreated && Program.m_oMainForm.Visible ? Program.m_oMainForm : null);
        }

        /// <summary>
        /// Waits for a window of the type and closes it; a dialog ends with the answer, as its
        /// buttons end it (Mono ignores Close of a dialog while another thread's dialog is the
        /// active window), and this returns once its loop has ended (Mono serves what is posted
        /// meanwhile inside that loop, and a main window closed there never ends its own loop).
        /// </summary>
        public static Form Close(Predicate<Form> oMatch, DialogResult nAnswer = DialogResult.Cancel)
        {
            Form oForm = WaitFor(() => Find(oMatch));
            oForm.Invoke(new MethodInvoker(() =>
            {
                if (oForm.Modal)
                    oForm.DialogResult = nAnswer;
                else
                    oForm.Close();
            }));
            WaitFor(() => !oForm.Modal);
            return oForm;
        }

        /// <summary>
        /// Waits for a message box, answers it and returns its text.
        /// </summary>
        public static string CloseMessageBox(DialogResult nAnswer = DialogResult.OK)
        {
            Form oBox = Close(o => o.GetType().Name == "MessageBoxForm", nAnswer);
            return Get<string>(oBox, "msgbox_text");
        }

        /// <summary>
        /// Whether no dialog is open or still ending its loop (hidden yet modal; see Close): a dialog
        /// may close itself just after the message box it showed.
        /// </summary>
        public static bool DialogsEnded()
        {
            try
            {
                foreach (Form oForm in Application.OpenForms)
                {
                    if (oForm.Modal)
                        return false;
                }
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for Main to return, the end of every session.
        /// </summary>
        public void WaitForEnd()
        {
            Assert.True(m_oMain.Join(30000), "Main did not return");
            // The process of a run ends here; the next run shares it. The main window's timer that
            // subscribes the tick chart's instrument is stopped, and the calls that wait for the
            // stopped quotes server's login go on, or each would hold a pool thread for good.
            FieldInfo oTimer = typeof(MainForm).GetField("mHistoryTickTimer", BindingFlags.NonPublic | BindingFlags.Static);
            ((IDisposable)oTimer.GetValue(null))?.Dispose();
            oTimer.SetValue(null, null);
            Program.m_oQuotesServer?.m_oServerLoginedEvent.Set();
        }

        /// <summary>
        /// Ends the program as a server-forced exit does, once no dialog is open.
        /// </summary>
        public void End()
        {
            WaitFor(DialogsEnded);
            Program.Exit();
            WaitForEnd();
        }

        public void Dispose()
        {
            try
            {
                if (m_oMain != null && m_oMain.IsAlive)
                    End();
            }
            finally
            {
                m_oStandIns.Kill();
                m_oStandIns.WaitForExit();
                // The dialogs the program shows and never disposes would be finalized at the end
                // of the process, after the graphics library, and fail there.
                foreach (Form oForm in m_arSeen)
                    GC.SuppressFinalize(oForm);
            }
        }
    }
}
