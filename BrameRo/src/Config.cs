/*
 * Holds the application's settings and persists them as config.xml beside the executable through
 * XmlSerializer. The Instance property loads the file once, under a lock, and keeps the result as
 * one process-wide object; any load failure yields a Config with the field defaults. Save writes
 * that shared object back, and Reload drops it so the next Instance read goes to the file again.
 * Colors live in XmlIgnore Color fields and travel through int properties holding their ARGB
 * value. The symbol area height is stored as a fraction of a static area height.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BrameRo.Indicators;
using BrameRo.LineStudies;
using CustumisationsM;

namespace BrameRo
{
	/// <summary>
	/// Public instance fields and read-write properties make up the XML content; static members
	/// stay out of it, because XmlSerializer handles only instance members.
	/// </summary>
	public class Config
	{
		public List<string> arSubscribedInstruments = new List<string>();

		public List<int> arPositionsListViewColumnsWidth = new List<int>();
		public List<int> arOrdersListViewColumnsWidth = new List<int>();
		public List<int> arTickListViewColumnsWidth = new List<int>();
		public List<int> arTickListViewColumns = new List<int>();
		public List<string> arTickGraphField = new List<string>();

		public bool DealingEnable = true;
		public bool GraphicsEnable = true;
		public bool AlertsEnable = true;
		public bool LastCandleIndicatorEnable = true;

		public int m_iAreaCount = 1;

		public bool RussianNews = true;
		public bool EnglishNews = true;
		public int NewsHistoryLenght = 30;

		public string Login = "";

		/// <summary>
		/// Each server has a primary and a secondary host with its own port, and the ticker and
		/// history servers also have a third. When config.xml lacks an element, the field keeps the
		/// default set here, because XmlSerializer creates the object with the parameterless
		/// constructor before reading.
		/// </summary>
		public string VirtualDealerServerPrimaryIP = "virtualdealer-prim.trading.example";
		public int VirtualDealerServerPrimaryIPPort = 1002;
		public string VirtualDealerServerSecondaryIP = "virtualdealer-sec.trading.example";
		public int VirtualDealerServerSecondaryIPPort = 1002;
		public string VirtualDataServerPrimaryIP = "virtualdata-prim.trading.example";
		public int VirtualDataServerPrimaryIPPort = 1001;
		public string VirtualDataServerSecondaryIP = "virtualdata-sec.trading.example";
		public int VirtualDataServerSecondaryIPPort = 1001;

		public string RealDealerServerPrimaryIP = "realdealer-prim.trading.example";
		public int RealDealerServerPrimaryIPPort = 1004;
		public string RealDealerServerSecondaryIP = "realdealer-sec.trading.example";
		public int RealDealerServerSecondaryIPPort = 1004;
		public string RealDataServerPrimaryIP = "realdata-prim.trading.example";
		public int RealDataServerPrimaryIPPort = 1003;
		public string RealDataServerSecondaryIP = "realdata-sec.trading.example";
		public int RealDataServerSecondaryIPPort = 1003;

		public string RealFBDealerServerPrimaryIP = "fbdealer-prim.trading.example";
		public int RealFBDealerServerPrimaryIPPort = 1006;
		public string RealFBDealerServerSecondaryIP = "fbdealer-sec.trading.example";
		public int RealFBDealerServerSecondaryIPPort = 1006;
		public string RealFBDataServerPrimaryIP = "fbdata-prim.trading.example";
		public int RealFBDataServerPrimaryIPPort = 1005;
		public string RealFBDataServerSecondaryIP = "fbdata-sec.trading.example";
		public int RealFBDataServerSecondaryIPPort = 1005;

		public string TickerServerPrimaryIP = "rt-prim.trading.example";
		public int TickerServerPrimaryIPPort = 2020;
		public string TickerServerSecondaryIP = "rt-sec.trading.example";
		public int TickerServerSecondaryIPPort = 2020;
		public string TickerServerThirdIP = "rt-third.trading.example";
		public int TickerServerThirdIPPort = 2020;

		public string NewsServerPrimaryIP = "news-prim.trading.example";
		public int NewsServerPrimaryIPPort = 2000;
		public string NewsServerSecondaryIP = "news-sec.trading.example";
		public int NewsServerSecondaryIPPort = 2000;

		public string HistoryServerPrimaryIP = "hist-prim.trading.example";
		public int HistoryServerPrimaryIPPort = 2022;
		public string HistoryServerSecondaryIP = "hist-sec.trading.example";
		public int HistoryServerSecondaryIPPort = 2022;
		public string HistoryServerThirdIP = "hist-third.trading.example";
		public int HistoryServerThirdIPPort = 2022;

		/// <summary>
		/// Both CHGK entries default to the same host and port.
		/// </summary>
		public string CHGKDealerServerPrimaryIP = "chgk-dealing.trading.example";
		public int CHGKDealerServerPrimaryIPPort = 1007;
		public string CHGKDealerServerSecondaryIP = "chgk-dealing.trading.example";
		public int CHGKDealerServerSecondaryIPPort = 1007;

		/// <summary>
		/// Alerts are written to the file with everything else, so CAlert has to be a type
		/// XmlSerializer can handle.
		/// </summary>
		public List<CAlert> arAlerts = new List<CAlert>();

		public string GraphicsCurrentSymbolName = "CHF";
		public char GraphicsCurrentSymbolField = 'B';
		public string GraphicsCurrentSymbolPeriod = "H";
		public int GraphicsCurrentSymbolCandlesCount = 350;
		public int GraphicsCurrentSymbolCandlesCountToDel = 50;
		public bool GraphicRightScaleEnable = true;
		/// <summary>
		/// Skipped by the serializer; the value is saved through cColorUp.
		/// </summary>
		[XmlIgnore]
		public Color m_cColorUp = Color.Blue;
		[XmlIgnore]
		public Color m_cColorDown = Color.Black;


		/// <summary>
		/// The symbol area height is stored as this fraction of m_nAreaHeight, not in pixels, and
		/// m_nSymbolAreaHeight converts in both directions. The default 1 gives the symbol the
		/// whole area.
		/// </summary>
		public float m_nSymbolPart = 1;

		public List<CIndicator> m_arIndicators = new List<CIndicator>();
		public List<CLineStudy> m_arLineStudies = new List<CLineStudy>();

		public bool GraphicsTradingEnable = true;

		public string ServerVersionFile = "http://download.trading.example/Mobile/PDA/version.txt";

		[XmlIgnore]
		public Color m_cGridColor = Color.FromArgb(200, 200, 200);

		[XmlIgnore]
		public Color m_cFontColor = Color.FromArgb(200, 200, 200);

		[XmlIgnore]
		public Color m_cBGColor = Color.White;

		/// <summary>
		/// Serialized form of m_cColorUp: ToArgb packs alpha, red, green and blue into one int and
		/// FromArgb unpacks it, so Color.Blue is stored as 0xFF0000FF, which is -16776961.
		/// </summary>
		public int cColorUp {
			get { return m_cColorUp.ToArgb(); }
			set { m_cColorUp = Color.FromArgb(value); }
		}
		public int cColorDown
		{
			get { return m_cColorDown.ToArgb(); }
			set { m_cColorDown = Color.FromArgb(value); }
		}

		[XmlIgnore]
		public int m_nSymbolAreaHeight {
			get {
				return (int)(Math.Round(m_nSymbolPart * m_nAreaHeight));
			}
			set {
				if(m_nAreaHeight != 0)
				    m_nSymbolPart = (float)value / m_nAreaHeight;
			}
		}

		public int cGridColor {
			get { return m_cGridColor.ToArgb(); }
			set { m_cGridColor = Color.FromArgb(value); }
		}

		public int cFontColor {
			get { return m_cFontColor.ToArgb(); }
			set { m_cFontColor = Color.FromArgb(value); }
		}

		public int cBGColor {
			get { return m_cBGColor.ToArgb(); }
			set { m_cBGColor = Color.FromArgb(value); }
		}

		public int FontSize = 7;

		public bool GraphicLeftScaleEnable = true;


		
		public bool TickGraphicsEnable = true;
		public bool NewsEnable = false;
		public bool LocatorEnable = false;
		public string msTickGraphInstrument = "";
		public SHOW_TYPE m_nShowType = SHOW_TYPE.SHOW_ASK;
		public ACCOUNT_TYPE AccountType = ACCOUNT_TYPE.VIRTUAL;

		/// <summary>
		/// Static, so it is never written to config.xml and starts at the Russian value of
		/// Custumisation.Lang on every run.
		/// </summary>
		public static int LanguageID = (int)Custumisation.Lang.Russian;

		[XmlIgnore]
		public static int m_nAreaHeight = 0;
		/// <summary>
		/// Cached result of the first Instance read; it is null again after Reload.
		/// </summary>
		private static Config instance;
		public bool GraphicLocatorTransparent = false;

		[XmlIgnore]
		public static Config Instance
		{
			get
			{
				lock (lockFlag)
				{
					if (instance == null)
					{
						try
						{
							//Загружаем конфиг.
							String hPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
							// The path is the folder of the assembly's first module, then a
							// backslash and the file name.
							using (FileStream hFileStream = new FileStream(hPath + @"\config.xml", (FileMode.OpenOrCreate)))
							{
								XmlSerializer hSerializer = new XmlSerializer(typeof(Config));
								instance = (Config)hSerializer.Deserialize(hFileStream);
							}
						}
						catch (Exception)
						{
							//При ошибке загрузки создаем новый конфиг.
							instance = new Config();
						}
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Only clears the cache: objects already taken from Instance stay in memory, and the next
		/// Instance read loads config.xml afresh.
		/// </summary>
		public static void Reload()
		{
			instance = null;
		}

		/// <summary>
		/// Writes the shared instance field, not the object Save is called on. FileMode.Create
		/// truncates any existing file first, and a failure goes to Program.ExceptionMessage
		/// without being rethrown.
		/// </summary>
		public void Save()
		{
			try
			{
				//Сохраняем конфиг.
				String hPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
				using (FileStream hFileStream = new FileStream(hPath + @"\config.xml", ( FileMode.Create)))
				{
					XmlSerializer hSerializer = new XmlSerializer(typeof(Config));
					hSerializer.Serialize(hFileStream, instance);
				}
			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		/// <summary>
		/// Guards the first load in Instance.
		/// </summary>
		private static object lockFlag = new object();
	}
}
