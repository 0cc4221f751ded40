/*
 * Tests profit conversion, lot limits, version ordering, and how the dealer and data clients read
 * framed TCP traffic. Every test first calls NewDataServer, which replaces the static Program
 * state that the servers and positions share. The frame tests then open a loopback listener that
 * stands in for the remote peer and point the config at it. They start a client, accept its
 * connection, feed it hand-built frames in chosen pieces, and wait until the parsed result shows
 * on the account or the report.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrameRo.Servers;
using Xunit;

namespace BrameRo.Tests
{
    public class TradingRulesTests
    {
        /// <summary>
        /// Program fields are static and shared between tests, so each test calls this first: it
        /// installs a data server holding only the given instruments, a new quotes server, and an
        /// empty quote list.
        /// </summary>
        private static CDataServer NewDataServer(params CInstrument[] arInstruments)
        {
            CDataServer oDataServer = new CDataServer(new CAccount());
            oDataServer.m_arInstruments.AddRange(arInstruments);
            Program.m_oDataServer = oDataServer;
            Program.m_oQuotesServer = new CQuotesServer();
            Program.m_arQuotesInstruments.Clear();
            return oDataServer;
        }

        [Fact]
        public void ProfitIsConvertedByDepositQuoteOwnQuoteOrCrossRate()
        {
            NewDataServer(new CInstrument { sName = "EURUSD", nID = 1, nReverse = 1, nPrecisionDigits = 4, sXQuote = "" },
                          new CInstrument { sName = "USDCHF", nID = 2, nReverse = 0, nPrecisionDigits = 4, sXQuote = "" },
                          new CInstrument { sName = "EURCHF", nID = 3, nReverse = 0, nPrecisionDigits = 4, sXQuote = "USDCHF" });
            Program.GetInstrument("EURUSD", 'B').fValue = 1.2050f;
            Program.GetInstrument("USDCHF", 'B').fValue = 1.2500f;
            Program.GetInstrument("USDCHF", 'A').fValue = 1.2000f;
            Program.GetInstrument("EURCHF", 'A').fValue = 1.5000f;

            // long 0.1 lot EURUSD from 1.2000 (reverse flag: quoted in the deposit currency): 50 points
            CPosition oDirect = new CPosition { nInstrumentID = 1, fLot = 0.1f, fRate = 12000 };
            // Rates are held in points at four digits: bid 12050 minus open 12000 gives 50.
            Assert.Equal(50, oDirect.GetPipsProfit());
            // With no division, 50 points at 0.1 lot is worth 500. The USDCHF case below uses the
            // same scale, 500 points giving 5000 before conversion.
            Assert.Equal(500f, oDirect.GetProfit(), 1);
            // long 0.1 lot USDCHF from 1.2000: divided by its own quote
            CPosition oOwnQuote = new CPosition { nInstrumentID = 2, fLot = 0.1f, fRate = 12000 };
            // The long position is valued at the bid: 12500 - 12000 = 500 points, so 5000 before
            // conversion. Dividing by the USDCHF bid 1.25 gives 4000.
            Assert.Equal(5000f / 1.25f, oOwnQuote.GetProfit(), 1);
            // short 0.1 lot EURCHF from 1.5100 (quote side Ask): converted by the USDCHF Ask
            CPosition oCross = new CPosition { nInstrumentID = 3, fLot = -0.1f, fRate = 15100 };
            // A short closes at the ask: 15100 - 15000 = 100 points.
            Assert.Equal(100, oCross.GetPipsProfit());
            // 1000 is divided by the USDCHF ask 1.2, not by its bid 1.25, which gives about 833.3.
            // The last argument sets the number of decimal places compared.
            Assert.Equal(1000f / 1.2f, oCross.GetProfit(), 1);
            // no quote yet: no profit
            Program.m_arQuotesInstruments.Clear();
            // Once the list is cleared, the EURUSD bid is no longer found and the profit falls to
            // zero.
            Assert.Equal(0f, oDirect.GetProfit());
        }

        [Fact]
        public void LotIsValidOnlyWithinTheAccountLimits()
        {
            CDataServer oDataServer = NewDataServer();
            // With the default limits, a lot of 1000 still passes.
            Assert.True(oDataServer.IsLotValid(1000));
            oDataServer.m_fMinLot = 0.1f;
            oDataServer.m_fMaxLot = 5f;
            Assert.True(oDataServer.IsLotValid(0.1f));
            // A negative lot marks a short, as with fLot -0.1 above. It passes here, so its size
            // is checked without the sign, and both bounds are inclusive.
            Assert.True(oDataServer.IsLotValid(-5f));
            Assert.False(oDataServer.IsLotValid(0.09f));
            Assert.False(oDataServer.IsLotValid(5.01f));
        }

        [Fact]
        public void VersionsCompareFieldByFieldFromMajorToBuild()
        {
            // The format is four dotted fields and a build number in brackets. The second field
            // decides first here, so 2 beats 1 whatever follows.
            Assert.True(new CVersion("1.2.0.0(1)") > new CVersion("1.1.9.9(99)"));
            // The build number decides only when all four fields are equal.
            Assert.True(new CVersion("1.0.0.0(2)") > new CVersion("1.0.0.0(1)"));
            Assert.False(new CVersion("1.0.0.0(1)") > new CVersion("1.0.0.0(1)"));
            // The third field outranks the fourth, so 0.1.0 is greater than 0.0.1.
            Assert.True(new CVersion("1.0.0.1(0)") < new CVersion("1.0.1.0(0)"));
        }

        /// <summary>
        /// A scripted dealer or data peer: it takes the client's connections and writes frames in
        /// the pieces a test chooses.
        /// </summary>
        private sealed class CFramePeer : IDisposable
        {
            private readonly TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 0);
            private Socket m_oSocket;
            public readonly CAccount m_oAccount = new CAccount { sLogin = "1001", sPassword = "demo" };
            public readonly CServer m_oServer;

            public CFramePeer(bool bDealer)
            {
                m_oListener.Start();
                int nPort = ((IPEndPoint)m_oListener.LocalEndpoint).Port;
                Program.m_oEncoding = Encoding.GetEncoding(1251);
                Program.m_config = new Config();
                // Primary and secondary addresses and ports all point at this listener, so any
                // address the client tries, including when it reconnects, reaches the test.
                Program.m_config.VirtualDealerServerPrimaryIP = Program.m_config.VirtualDealerServerSecondaryIP = "127.0.0.1";
                Program.m_config.VirtualDataServerPrimaryIP = Program.m_config.VirtualDataServerSecondaryIP = "127.0.0.1";
                Program.m_config.VirtualDealerServerPrimaryIPPort = Program.m_config.VirtualDealerServerSecondaryIPPort = nPort;
                Program.m_config.VirtualDataServerPrimaryIPPort = Program.m_config.VirtualDataServerSecondaryIPPort = nPort;
                // The account is shared with the test, which reads fDeposit to see whether a frame
                // was applied.
                m_oServer = bDealer ? (CServer)new CDealerServer(m_oAccount) : new CDataServer(m_oAccount);
                m_oServer.Start();
                // Construction fails if the client never connects.
                Assert.True(Accept());
            }

            /// <summary>
            /// Takes the client's next connection within five seconds and reads its login frame.
            /// </summary>
            public bool Accept()
            {
                // Polls every 100 ms up to 50 times, which gives the five seconds.
                for (int i = 0; i < 50 && !m_oListener.Pending(); i++)
                    Thread.Sleep(100);
                if (!m_oListener.Pending())
                    return false;
                m_oSocket = m_oListener.AcceptSocket();
                m_oSocket.ReceiveTimeout = 5000;
                // A single receive discards the login frame without checking its content.
                m_oSocket.Receive(new byte[1000]);
                return true;
            }

            /// <summary>
            /// The layout is an id byte, a ushort payload length written little-endian by
            /// BinaryWriter, the payload, and the id again as a trailer. A ChangeDepo frame is
            /// therefore 1 + 2 + 6 + 1 = 10 bytes.
            /// </summary>
            public static byte[] Frame(PACKET_ID nPacketID, Action<BinaryWriter> oPayload)
            {
                MemoryStream mPayload = new MemoryStream();
                oPayload(new BinaryWriter(mPayload));
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write((ushort)mPayload.Length);
                oWriter.Write(mPayload.ToArray());
                oWriter.Write((byte)nPacketID);
                return mStream.ToArray();
            }

            public static byte[] ChangeDepo(float fDeposit)
            {
                // The payload is a ushort 1 followed by the deposit as a float, 6 bytes in all.
                return Frame(PACKET_ID.ntChangeDepo, w => { w.Write((ushort)1); w.Write(fDeposit); });
            }

            public void Send(byte[] arBytes, int nFrom, int nCount)
            {
                m_oSocket.Send(arBytes, nFrom, nCount, SocketFlags.None);
                // The pause lets each piece arrive in its own receive, so the client has to join
                // the pieces.
                Thread.Sleep(200);
            }

            public void Close()
            {
                // Only the accepted socket closes. The listener stays open so that Accept can take
                // the reconnect.
                m_oSocket.Close();
            }

            public void Dispose()
            {
                // The client is stopped before the sockets close.
                m_oServer.Stop();
                if (m_oSocket != null)
                    m_oSocket.Close();
                m_oListener.Stop();
            }
        }

        [Fact]
        public void DealingServersJoinFramesSplitAcrossSegmentsAndReconnectWhenClosedMidFrame()
        {
            // The same script runs once against the dealer client and once against the data
            // client.
            foreach (bool bDealer in new[] { true, false })
            {
                NewDataServer();
                using (CFramePeer oPeer = new CFramePeer(bDealer))
                {
                    byte[] arFirst = CFramePeer.ChangeDepo(100), arSecond = CFramePeer.ChangeDepo(200);
                    byte[] arBoth = new byte[arFirst.Length + arSecond.Length];
                    arFirst.CopyTo(arBoth, 0);
                    arSecond.CopyTo(arBoth, arFirst.Length);
                    // the first frame without its trailer; the trailer, the next id and half its
                    // length; the rest
                    oPeer.Send(arBoth, 0, arFirst.Length - 1);
                    oPeer.Send(arBoth, arFirst.Length - 1, 3);
                    oPeer.Send(arBoth, arFirst.Length + 2, arSecond.Length - 2);
                    // A deposit of 200 shows that both frames were parsed in order.
                    QuotesRulesTests.WaitUntil(() => oPeer.m_oAccount.fDeposit == 200);

                    // a frame cut short by a closed connection: the client connects anew
                    oPeer.Send(arFirst, 0, 5);
                    oPeer.Close();
                    // A new connection to the listener shows that the client reconnected.
                    Assert.True(oPeer.Accept());
                }
            }
        }

        [Fact]
        public void DataServerReadsTheAnnouncedConditionMessageAndTheNextFrame()
        {
            NewDataServer();
            using (CFramePeer oPeer = new CFramePeer(false))
            {
                // The announced message length of 4 matches "Hi" in UTF-16, which is two
                // characters of two bytes each.
                byte[] arCondition = CFramePeer.Frame(PACKET_ID.ntUserSpecalCondition, w =>
                {
                    w.Write((ushort)1);
                    w.Write(100f);
                    w.Write((byte)0);
                    w.Write((ushort)4);
                    w.Write(Encoding.Unicode.GetBytes("Hi"));
                });
                byte[] arDepo = CFramePeer.ChangeDepo(300);
                byte[] arBoth = new byte[arCondition.Length + arDepo.Length];
                arCondition.CopyTo(arBoth, 0);
                arDepo.CopyTo(arBoth, arCondition.Length);
                oPeer.Send(arBoth, 0, arBoth.Length);
                // A deposit of 300 shows that the parser took exactly the condition frame and
                // found the start of the next frame.
                QuotesRulesTests.WaitUntil(() => oPeer.m_oAccount.fDeposit == 300);
            }
        }

        [Fact]
        public void DealerReportSkipsTheRatesOfUnknownInstruments()
        {
            CDataServer oDataServer = NewDataServer(new CInstrument { sName = "EURUSD", nID = 1, nPrecisionDigits = 4, sXQuote = "" });
            using (CFramePeer oPeer = new CFramePeer(true))
            {
                // The fields are packed into 16 bits: 46 << 9 = 23552, plus 12 << 5 = 384, plus
                // 13, giving 23949.
                ushort nDate = (46 << 9) | (12 << 5) | 13;
                byte[] arReport = CFramePeer.Frame(PACKET_ID.ntReport, w =>
                {
                    w.Write(10000f);
                    // The values 1 and 2 match the one operation and two positions that follow.
                    w.Write((short)1);
                    w.Write((short)2);
                    w.Write((short)0);
                    w.Write(nDate);
                    w.Write((ushort)0);
                    // an operation on instrument 9, which the list does not have
                    w.Write(nDate);
                    w.Write((ushort)0);
                    w.Write((byte)9);
                    w.Write(100000f);
                    // This rate is in points, so it needs the instrument's precision to become a
                    // price.
                    w.Write((ushort)12000);
                    w.Write((byte)0);
                    // This 5 comes back as m_fProfit in the assertion below.
                    w.Write(5f);
                    w.Write(0f);
                    w.Write(10005f);
                    // positions on instruments 9 and 1
                    foreach (byte nInstrument in new byte[] { 9, 1 })
                    {
                        w.Write(nInstrument);
                        w.Write(10f);
                        w.Write((uint)12000);
                    }
                });
                oPeer.Send(arReport, 0, arReport.Length);
                // One position means the one on instrument 9 was dropped and the one on instrument
                // 1 was kept.
                QuotesRulesTests.WaitUntil(() => oDataServer.m_oReport.m_arReportPositions.Count == 1);
                CReportOperation oOperation = Assert.Single(oDataServer.m_oReport.m_arReportOperations);
                // The operation is kept but has no instrument, and without a precision its rate
                // stays NaN.
                Assert.Null(oOperation.m_oInstrument);
                Assert.True(float.IsNaN(oOperation.m_fRate));
                Assert.Equal(5f, oOperation.m_fProfit);
                // 12000 at four digits gives 1.2.
                Assert.Equal(1.2f, oDataServer.m_oReport.m_arReportPositions[0].m_fRate);
            }
        }
    }
}
