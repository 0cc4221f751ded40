// Stands in for the broker's servers that the client can't reach here: it listens on 127.0.0.1 on
// every port of a client config file (stubs/config.xml, or the path given as the argument) and
// serves there the dealer, data, quotes, history and news servers and the version file.
// Data files: stubs/accounts.txt, instruments.txt, news.txt, version.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using BrameRo;

namespace StandIns
{
    static class CStandIns
    {
        static XmlDocument m_oConfig = new XmlDocument();
        static Dictionary<int, Action<Socket>> m_arPorts = new Dictionary<int, Action<Socket>>();

        static int Main(string[] arArgs)
        {
            string sFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../../../.."));
            m_oConfig.Load(arArgs.Length > 0 ? arArgs[0] : Path.Combine(sFolder, "config.xml"));
            CMarket.Load(sFolder);
            CNewsClient.Load(Path.Combine(sFolder, "news.txt"));

            // The account type picks the client's server set (CDataServer/CDealerServer.Connect):
            // a CHGK account's data goes to the real data server.
            Frames("VirtualDataServer", false, ACCOUNT_TYPE.VIRTUAL);
            Frames("RealDataServer", false, ACCOUNT_TYPE.REAL, ACCOUNT_TYPE.CHGK);
            Frames("RealFBDataServer", false, ACCOUNT_TYPE.BUKA);
            Frames("VirtualDealerServer", true, ACCOUNT_TYPE.VIRTUAL);
            Frames("RealDealerServer", true, ACCOUNT_TYPE.REAL);
            Frames("RealFBDealerServer", true, ACCOUNT_TYPE.BUKA);
            Frames("CHGKDealerServer", true, ACCOUNT_TYPE.CHGK);
            Ports("TickerServer", s => Serve(new CQuotesClient(s), CQuotesClient.m_arClients, "quotes stand-in"));
            Ports("HistoryServer", s => new CHistoryClient(s).Run("history stand-in"));
            Ports("NewsServer", s => Serve(new CNewsClient(s), CNewsClient.m_arClients, "news stand-in"));
            Uri oVersionFile = new Uri(Field("ServerVersionFile"));
            // The version file is served only when the config gives it an http address on this
            // machine; for any other address, no listener is started for it here.
            if (oVersionFile.Scheme == Uri.UriSchemeHttp && oVersionFile.IsLoopback)
                m_arPorts[oVersionFile.Port] = s => CVersionFile.Serve(s, Path.Combine(sFolder, "version.txt"));

            foreach (KeyValuePair<int, Action<Socket>> oPort in m_arPorts)
                Listen(oPort.Key, oPort.Value);
            Console.WriteLine("ready");

            // Every half second one instrument moves: the quotes stream gets it and pending
            // orders execute; now and then a news item comes in.
            for (int nTick = 0; ; nTick++)
            {
                Thread.Sleep(500);
                CStubInstrument oInstrument = CMarket.m_arInstruments[nTick % CMarket.m_arInstruments.Count];
                DateTime dtNow = DateTime.Now;
                lock (CQuotesClient.m_arClients)
                {
                    foreach (CQuotesClient oClient in CQuotesClient.m_arClients)
                        oClient.Ticked(oInstrument, dtNow);
                }
                lock (CMarket.m_oLock)
                    CMarket.CheckOrders(oInstrument, dtNow);
                if (nTick % 60 == 59)
                    CNewsClient.Push();
            }
        }

        static string Field(string sName)
        {
            XmlElement oElement = m_oConfig.DocumentElement[sName];
            return oElement == null ? null : oElement.InnerText;
        }

        static void Ports(string sServer, Action<Socket> oServe)
        {
            foreach (string sWhich in new string[] { "Primary", "Secondary", "Third" })
            {
                string sPort = Field(sServer + sWhich + "IPPort");
                if (sPort != null)
                    m_arPorts[int.Parse(sPort)] = oServe;
            }
        }

        static void Frames(string sServer, bool bDealer, params ACCOUNT_TYPE[] arTypes)
        {
            Ports(sServer, s => new CFrameClient(s, bDealer, arTypes).Run());
        }

        static void Serve<T>(T oClient, List<T> arClients, string sGreeting) where T : CLineClient
        {
            lock (arClients)
                arClients.Add(oClient);
            try
            {
                oClient.Run(sGreeting);
            }
            finally
            {
                lock (arClients)
                    arClients.Remove(oClient);
            }
        }

        static void Listen(int nPort, Action<Socket> oServe)
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, nPort);
            oListener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Socket oSocket = oListener.AcceptSocket();
                    oSocket.NoDelay = true;
                    new Thread(() =>
                    {
                        try
                        {
                            oServe(oSocket);
                        }
                        catch (IOException)
                        { }
                        catch (SocketException)
                        { }
                        finally
                        {
                            oSocket.Close();
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
