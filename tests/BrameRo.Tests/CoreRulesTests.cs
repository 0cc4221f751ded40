/*
 * Checks core rules of the program without opening its windows: how dates and times pack into two
 * 16-bit words, how credentials are scrambled, how an account looks up positions and orders, how
 * settings and the language file are saved and read back, and the display rotation call. Several
 * tests write static fields of Program and files next to the assembly. The assembly attribute
 * therefore turns off parallel runs for the whole test assembly.
 */
using System;
using System.IO;
using System.Text;
using BrameRo.Indicators;
using BrameRo.LineStudies;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameRo.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void ServerDateAndTimeWordsDecodeAndRoundTrip()
        {
            // 2024-03-15 = (44 << 9) | (3 << 5) | 15; 13:45:30 = (13 << 11) | (45 << 5) | 15
            Assert.Equal(new DateTime(2024, 3, 15, 13, 45, 30), Program.IDSTimeToDateTime(22639, 28079));
            // Seconds are stored halved, as the 30 becoming 15 above shows. An even second such as
            // 58 is needed for the round trip to come back exact.
            DateTime dtTime = new DateTime(2009, 12, 31, 23, 59, 58);
            ushort nDate, nTime;
            Program.DateTimeToIDSTime(dtTime, out nDate, out nTime);
            Assert.Equal(dtTime, Program.IDSTimeToDateTime(nDate, nTime));
        }

        /// <summary>
        /// Adds nothing to CServer; it only gives the test an instance to call Encrypt on.
        /// </summary>
        private class CTestServer : CServer { }

        [Fact]
        public void EncryptedCredentialsDecodeWithTheKey()
        {
            // The credential text and the key below are both turned into bytes with this shared
            // encoding, so it is set before either is encoded.
            Program.m_oEncoding = Encoding.GetEncoding(1251);
            // The text is longer than the key, so the loop below wraps the key index with j %
            // arKeys.Length and also checks that the key repeats.
            string sCredentials = "demo1 secret-password-longer-than-the-key";
            byte[] arSource = Program.m_oEncoding.GetBytes(sCredentials);
            byte[] arResult = new CTestServer().Encrypt(arSource);
            byte[] arKeys = Program.m_oEncoding.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            byte[] arDecoded = new byte[arSource.Length];
            // Undoes Encrypt step by step. Result byte j is XORed with key byte j modulo the key
            // length, subtracted from 256 and stored at the mirrored index, so the first result
            // byte gives the last source byte. For example, an XOR result of 200 decodes to 56.
            for (int j = 0; j < arSource.Length; j++)
                arDecoded[arSource.Length - 1 - j] = (byte)(256 - (arResult[j] ^ arKeys[j % arKeys.Length]));
            Assert.Equal(sCredentials, Program.m_oEncoding.GetString(arDecoded));
            // Encrypt returns one byte more than it was given, and that extra last byte must be
            // zero.
            Assert.Equal(0, arResult[arSource.Length]);
        }

        [Fact]
        public void AccountKeepsPositionsByInstrumentAndOrdersById()
        {
            CAccount oAccount = new CAccount();
            CInstrument oEuro = new CInstrument { nID = 3 }, oFrank = new CInstrument { nID = 5 };
            // Positions are added out of ID order. GetPosition must match the instrument's nID
            // against nInstrumentID, so the instrument with ID 3 finds the second position, with
            // lot -2.
            oAccount.AddPosition(new CPosition { nInstrumentID = 5, fLot = 1 });
            oAccount.AddPosition(new CPosition { nInstrumentID = 3, fLot = -2 });
            Assert.Equal(-2, oAccount.GetPosition(oEuro).fLot);
            oAccount.DeletePosition(oAccount.GetPosition(oFrank));
            Assert.Null(oAccount.GetPosition(oFrank));
            Assert.Single(oAccount.m_arPositions);

            // Orders go straight into the list as 12, 10, 11, so only SortOrderList can bring them
            // to ascending ID order.
            foreach (int nID in new int[] { 12, 10, 11 })
                oAccount.m_arOrders.Add(new COrder { nID = nID });
            oAccount.SortOrderList();
            Assert.Equal(new[] { 10, 11, 12 }, oAccount.m_arOrders.ConvertAll(o => o.nID));
            // GetOrder finds an order by its ID; after 11 is deleted the other two stay.
            oAccount.DeleteOrder(oAccount.GetOrder(11));
            Assert.Null(oAccount.GetOrder(11));
            Assert.Equal(2, oAccount.m_arOrders.Count);
        }

        [Fact]
        public void ConfigWithAlertIndicatorAndLineStudySavesAndLoadsBack()
        {
            Config.Reload();
            Program.m_config = Config.Instance;
            Program.m_config.arAlerts.Clear();
            // Each list is cleared before one item is added, so Assert.Single after loading proves
            // the saved file holds exactly what was set here.
            Program.m_config.arAlerts.Add(new CAlert("EURUSD", 'B', 1.2345f, "ring.wav", CAlert.AlertRule.Less, CAlert.AlertState.Pause, CAlert.MusicState.PlayAlways));
            Program.m_config.m_arIndicators.Clear();
            // A derived indicator and a derived line study are stored, so loading must bring back
            // the same subclasses, not only their base types.
            Program.m_config.m_arIndicators.Add(new CMAIndicator { m_nAverangingPeriod = 7, m_nType = MA_TYPE.EXPONENTIAL });
            Program.m_config.m_arLineStudies.Clear();
            CLineLS oLine = new CLineLS();
            oLine.m_arControlPoints.Add(new CControlPoint { m_fValue = 1.5f, nDateTime = new DateTime(2024, 1, 2) });
            Program.m_config.m_arLineStudies.Add(oLine);
            Program.m_config.m_nShowType = SHOW_TYPE.BAR;
            Program.m_config.Save();

            Config.Reload();
            Config oLoaded = Config.Instance;
            // Reload replaces the instance, so the checks below read values that came back from
            // the saved file, not the object that was saved.
            Assert.NotSame(Program.m_config, oLoaded);
            CAlert oAlert = Assert.Single(oLoaded.arAlerts);
            Assert.Equal("EURUSD", oAlert.m_sInstrumentName);
            Assert.Equal(CAlert.AlertRule.Less, oAlert.m_UpAlert);
            Assert.Equal(CAlert.MusicState.PlayAlways, oAlert.m_MusicState);
            CMAIndicator oMA = Assert.IsType<CMAIndicator>(Assert.Single(oLoaded.m_arIndicators));
            Assert.Equal(7, oMA.m_nAverangingPeriod);
            Assert.Equal(MA_TYPE.EXPONENTIAL, oMA.m_nType);
            CLineLS oLoadedLine = Assert.IsType<CLineLS>(Assert.Single(oLoaded.m_arLineStudies));
            Assert.Equal(new DateTime(2024, 1, 2), oLoadedLine.m_arControlPoints[0].nDateTime);
            Assert.Equal(SHOW_TYPE.BAR, oLoaded.m_nShowType);
        }

        [Fact]
        public void ScreenTurnsFromTheCurrentAngleToTheAskedOneAndTheBufferReadsBack()
        {
            // CoreDllCalls gives the recorded native calls as name-and-argument strings. Turning
            // from 90 to 180 must produce exactly one display-settings call.
            string[] arCalls = QuotesRulesTests.CoreDllCalls(() => CScreenRotate.ChangeModeByNorm(90, 180));
            Assert.Equal(new[] { "ChangeDisplaySettingsEx 2" }, arCalls);
            devicemodeW oMode = new devicemodeW();
            // A value with the top bit set shows that the field reads back unsigned, not
            // sign-extended.
            oMode.dmPelsWidth = 0x80000000;
            // Get reads a value of the given type from byte offset 172 of the mode's buffer, where
            // the test expects dmPelsWidth to lie.
            Assert.Equal(0x80000000, (uint)oMode.Get(typeof(uint), 172));
        }

        [Fact]
        public void LanguageFileSavesTheEditedTextsAndLoadsThemBack()
        {
            // LanguageID picks the file by index: 0 eng.xml, 1 rus.xml, 2 chn.xml, all beside the
            // test assembly.
            string sFile = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), new[] { "eng.xml", "rus.xml", "chn.xml" }[Config.LanguageID]);
            // Save overwrites the language file that later tests read, so the file's bytes are
            // kept and the finally block puts them back whatever happens.
            byte[] arKept = File.ReadAllBytes(sFile);
            try
            {
                CLocalization.Reload();
                // A new instance with one edited text is saved. The second Reload makes Instance
                // read it from the file, which proves Save wrote it.
                new CLocalization { sExit = "Quit now" }.Save();
                CLocalization.Reload();
                Assert.Equal("Quit now", CLocalization.Instance.sExit);
            }
            finally
            {
                File.WriteAllBytes(sFile, arKept);
                // After the file is restored, reloading drops the edited text from the shared
                // instance as well.
                CLocalization.Reload();
            }
        }
    }
}
