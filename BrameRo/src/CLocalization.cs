/*
 * Holds text strings as public fields and loads them from an XML file beside the running assembly,
 * chosen by Config.LanguageID. The static Instance property deserializes that file on first use
 * under a lock and caches the result. Reload clears the cache so the next Instance read loads
 * again, and Save writes the current object back over the same file. A failed load still produces
 * an object: a default-constructed one whose bracketed default texts are used, with the exception
 * passed to Program.ExceptionMessage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using CustumisationsM;

namespace BrameRo
{
    /// <summary>
    /// Must stay usable by XmlSerializer: it needs the public parameterless constructor (the
    /// implicit one here) and maps each public field to an element with the field's name. Renaming
    /// a field therefore stops existing language files from matching it, and that field falls back
    /// to its default.
    /// </summary>
    public class CLocalization
    {
        /// <summary>
        /// Cached object handed to every Instance caller; null means it has not been loaded yet or
        /// was cleared by Reload.
        /// </summary>
        private static CLocalization instance;

        [XmlIgnore]
        public static CLocalization Instance
        {
            get
            {
                // Both the null check and the load happen inside the lock, so threads racing on
                // the first read load the file once; a thread that was waiting here finds instance
                // already set and returns it.
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        try
                        {
                            string sFileName = "";
                            // Maps the language id to a file name. An id matching none of the
                            // three cases leaves the name empty, so the path built below names the
                            // directory itself rather than a file. Save repeats this table, and
                            // the two must stay in step or a saved file would not be the one
                            // loaded.
                            switch (Config.LanguageID)
                            {
                                case (int)Custumisation.Lang.English:
                                    sFileName = "eng.xml";
                                    break;
                                case (int)Custumisation.Lang.Russian:
                                    sFileName = "rus.xml";
                                    break;
                                case (int)Custumisation.Lang.Chinese:
                                    sFileName = "chn.xml";
                                    break;
                            }
                            // Directory of the first module of the executing assembly, so language
                            // files are looked up next to the program rather than in the current
                            // working directory.
                            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                            // OpenOrCreate creates a missing file as an empty one. Deserializing
                            // an empty stream throws, so a missing language file ends in the catch
                            // below with default texts, and an empty file is left on disk.
                            using (FileStream oStream = new FileStream(sPath + "\\" + sFileName, FileMode.OpenOrCreate))
                            {
                                XmlSerializer ser = new XmlSerializer(typeof(CLocalization));
                                // The serializer runs the constructor first, so field initializers
                                // set the bracketed defaults; elements in the file then overwrite
                                // them. Any field without an element keeps its default, and list
                                // fields receive the file's items added to the empty lists their
                                // initializers created.
                                instance = (CLocalization)ser.Deserialize(oStream);
                            }
                        }
                        catch (Exception e)
                        {
                            // Keeps Instance non-null after any failure, so callers never receive
                            // null. Because instance is now set, the file is not read again until
                            // Reload is called.
                            instance = new CLocalization();
                            Program.ExceptionMessage(e);
                        }
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Only clears the cache; nothing is read here. The next Instance read loads the file for
        /// whatever Config.LanguageID is at that time. References already taken from Instance keep
        /// the old object and its texts.
        /// </summary>
        public static void Reload()
        {
            instance = null;
        }

        /// <summary>
        /// Static field initializers run before the class is first used, so this object exists
        /// before Instance first locks on it even though it is declared below.
        /// </summary>
        private static Object lockFlag = new Object();

        /// <summary>
        /// Writes this object to the file for the current language. FileMode.Create truncates any
        /// existing content.
        /// </summary>
        public void Save()
        {
            // Any failure, such as a folder that cannot be written, is reported through
            // Program.ExceptionMessage and not rethrown, so callers get no sign of whether the
            // save worked.
            try
            {
                string sFileName = "";
                switch (Config.LanguageID)
                {
                    case (int)Custumisation.Lang.English:
                        sFileName = "eng.xml";
                        break;
                    case (int)Custumisation.Lang.Russian:
                        sFileName = "rus.xml";
                        break;
                    case (int)Custumisation.Lang.Chinese:
                        sFileName = "chn.xml";
                        break;
                }
                // Same location rule as Instance, so the file written here is the one the next
                // load reads.
                string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                using (FileStream oStream = new FileStream(sPath + "\\" + sFileName, FileMode.Create))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(CLocalization));
                    // Writes every public field, list fields included, so the saved file holds all
                    // keys with their current values. Saving the fallback object produces a file
                    // of the bracketed defaults, which then loads without error.
                    ser.Serialize(oStream, this);
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Defaults are wrapped in angle brackets; these are the texts left wherever the file lacks
        /// an element or the load failed.
        /// </summary>
        public string sExit = "<Exit>";
        public string sConnecting = "<Connecting...>";
        public string sAccount = "<Account>";
        public string sPassword = "<Password>";
        public string sCancel = "<Cancel>";

        public string sPositions = "<Positions>"; 
        public string sOrders = "<Orders>";
        public string sDealing = "<Dealing>";
        public string sNews = "<News>"; 
        public string sQuotes = "<Quotes>";
        public string sAnalysis = "<Analysis>";
        public string sDeposit = "<Deposit>";
        public string sInstrument = "<Instrument>";
        public string sInstr = "<Instr.>";
        public string sLot = "<Lot>";
        public string sProfit = "<Profit>";
        public string sPPS = "<PPS>";
        public string sOpening = "<Opening>";
        public string sPrice = "<Price>";
        public string sStatus = "<Status>";
        public string sType = "<Type>";
        public string sTime = "<Time>";
        public string sDate = "<Date>";
        public string sFullProfit = "<FullProfit>";
        public string sRestrictions = "<Restrictions>";

        /// <summary>
        /// Starts empty and gets items only from the file, so with no matching element it has zero
        /// items.
        /// </summary>
        public List<string> arsRestrictsType = new List<string>();

        public string sInformation = "<Information>";
        public string sSpread = "<Spread>";
        public string sSWAPLong = "<SWAP long>";
        public string sSWAPShort = "<SWAP short>";
        public string sPriceOnePip = "<Price of one pip>";
        public string sDealerMessage = "<Dealer message>";
        public string sIfDoneOrders = "<If Done orders>";
        public string sOpeningOrder = "<Opening order>";
        public string sOrderType = "<Order type>";
        public string sIfDone = "<If Done>";
        public string sOCO = "<One Cancels the Other>";
        public string sPlace = "<Place>";
        public string sRemove = "<Remove>";
        public string sChange = "<Change>";
        public string sWaitingConfirmation = "<Waiting for confirmation...>";
        public string sOCOOrders = "<OCO orders>";
        public string sOrder = "<Order>";
        public string sDeal = "<Deal>";
        public string sRequestPrice = "<Request price>";
        public string sBuy = "<Buy>";
        public string sSell = "<Sell>";

        public string sIDSMSettings = "<IDSM Settings>";
        public string sCountOfLoadedNews = "<Count of loaded news>";
        public string sMin = "<Min>";
        public string sMax = "<Max>";
        public string sApply = "<Apply>";
        public string sPasswordChanging = "<Password changing>";
        public string sOldPassword = "<Old password>";
        public string sNewPassword = "<New password>";
        public string sConfirmNewPassword = "<Confirm new password>";

        public string sDepositChanging = "<Deposit changing>";

        /// <summary>
        /// Like arsRestrictsType, filled only from the file; its order is whatever order the file
        /// lists the items in.
        /// </summary>
        public List<string> arsLoginRejectReasons = new List<string>();

        public string sNeedCloseAnotherLogon = "<Need close another logon>";
        public string sDepositChanged = "<Deposit was changed>";
        public string sNotConnectedInternet = "<You are not connected to the Internet>";

        /// <summary>
        /// Both lists start empty and hold only what the file supplies, in file order.
        /// </summary>
        public List<string> arsRejectReasons = new List<string>();
        public List<string> arOperationNames = new List<string>();

        /// <summary>
        /// Composite format strings: placeholders {0}, {1} and {2} take caller arguments, and {2:F}
        /// formats the third as fixed-point. If these are passed to string.Format, a translation
        /// must keep the placeholders and add no higher index, since a placeholder without an
        /// argument makes string.Format throw.
        /// </summary>
        public string sYouBought = "<You bought {0} {1} in {2:F}>";
        public string sYouSold = "<You sold {0} {1} in {2:F}>";
        public string sOrderPlaced = "<Order placed>";
        public string sOrderChanged = "<Order changed>";
        public string sOrderRemoved = "<Order removed>";
        public string sOCOOrdersPlaced = "<OCO Orders placed>";
        public string sIfDoneOrdersPlaced = "<If Done Orders placed>";
        public string sPasswordChanged = "<Your password was changed>";
        public string sActive = "<Active>";
        public string sDone = "<Done>";
        public string sCancelled = "<Cancelled>";
        public string sSuspend = "<Suspend>";

        public string sBidLast = "<Bid/Last>";
        public string sAsk = "<Ask>";
        public string sBid = "<Bid>";
        public string sPercent = "<Change %>";
        public string sPrevRate1 = "<Prev. rate #1>";
        public string sPrevRate2 = "<Prev. rate #2>";
        public string sMaxRateTime = "<Max rate time>";
        public string sMinRateTime = "<Min rate time>";
        public string sMaxRate = "<Max rate>";
        public string sMinRate = "<Min rate>";
        public string sOpenRate = "<Open rate>";


        public string sDeleteDoneOrder = "<Delete done order>";
        public string sDeleteCancelledOrder = "<Delete cancelled order>";

        public string sReportFrom = "<Report from:>";
        public string sRequest = "<Request>";
        public string sPleaseWait = "<Please wait...>";
        public string sOperationsReport = "<Operations report>";
        public string sDepositAt = "<Deposit at>";
        public string sOperation = "<Operation>";
        public string sCommission = "<Commission>";
        public string sComments = "<Comments>";
        public string sReportTotal = "<Total>";
        public string sOpenPositionsAt = "<Open positions at>";

        public string sErrorChangePassword = "<Error! The confirmation password is not correct.>";
        /// <summary>
        /// Only message text; the limits it names are not checked anywhere in this class.
        /// </summary>
        public string sErrorChangeDeposit = "<Error! Initial deposit cannot be less than $100 or more than $100000.>";

        public string sSettings = "<Settings>";
        public string sGraphics = "<Graphics>";
        public string sReports = "<Reports>";

        public string sConnectionError = "<Error of connection>";
        public string sECFRetry = "<Retry>";
        /// <summary>
        /// Separate key from sExit even though the default text is the same, so each can be
        /// translated on its own.
        /// </summary>
        public string sECFExit = "<Exit>";
        public string sECF_Msg_NotConnected = "<Cannot connect to servers, please check your Internet connection>";
        public string sECF_Msg_NotConnectedQuotes = "<'Quotes' server is inaccessible. Continuation of work is impossible.>";
        public string sECF_Msg_NotConnectedData = "<'Data' server is inaccessible. Continuation of work is impossible.>";
        public string sECF_Msg_NotConnectedDealer = "<'Dealer' server is inaccessible. Continuation of work is impossible.>";
        public string sRejectRestrictMessage = "<Action rejected as a result of investor restriction:>";
        /// <summary>
        /// Contains a {0} placeholder and \r\n line breaks inside the text; a translated file has
        /// to keep both for the message to keep its layout.
        /// </summary>
        public string sNotWorkTime = "<Attention! Not work time!\r\n{0}\r\nWork time:\r\nfrom 21:00 sunday to 21:00 friday GMT>";
        public string sCreateNewDemoAccount = "<Create new demo account>";

        /// <summary>
        /// The sH_ fields are shorter variants of the rate fields above, for example sH_PrevRate1
        /// beside sPrevRate1; both sets are separate elements in the file.
        /// </summary>
        public string sH_Percent = "<Change %>";
        public string sH_PrevRate1 = "<Prev.#1>";
        public string sH_PrevRate2 = "<Prev.#2>";
        public string sH_MaxRateTime = "<Max time>";
        public string sH_MinRateTime = "<Min time>";
        public string sH_MaxRate = "<Max>";
        public string sH_MinRate = "<Min>";
        public string sH_OpenRate = "<Open>";

        public string sZoomIn = "<Zoom in>";
        public string sZoomOut = "<Zoom out>";
        public string sAddIndicator = "<Add indicator>";
        public string sProperties = "<Properties>";
        public string sAlerts = "<Alerts>";
        public string sAddAlert = "<Add>";
        public string sRemoveAlert = "<Remove>";
        public string sSignal = "<Signal>";
        public string sAddNewAlert = "<Add new alert>";
        public string sRemoveAlertQuestion = "<Remove alert>";
        
        public string sTimeShift = "<Time shift>";
        public string sAverangingPeriod = "<Averanging period>";
        public string sSourceField = "<Source field>";
        public string sColor = "<Color>";
        public string sLineWidth = "<Line width>";
        public string sDelete = "<Delete>";
        public string sShowType = "<Show type>";
        public string sFirstDate = "<First date>";
        public string sColorUp = "<Color up>";
        public string sColorDown = "<Color down>";
        public string sPeriod = "<Period>";
        public string sShortPeriod = "<Short period>";
        public string sLongPeriod = "<Long period>";
        public string sSignalLine = "<Signal line>";

        public string sComponents = "<Components>"; 
        public string sTicGraphics = "<Tic graphics>"; 
        public string sMenu = "<Menu>";

        public string sDeleteCancelledDoneOrder = "<Delete done order>";

        public string sInstruments = "<Instruments>";
        public string sNeedExitProgram = "<Restart program to apply this changes>";

        public string sQuotesView = "<Quotes View>";
        public string sQuotesAddDeal = "<Deal>";
        public string sQuotesAddOrder = "<Order>";
        public string sDealChange = "<Change position>";
        public string sOrderCancel = "<Remove order>";
        public string sOrderChange = "<Change order>";
        public string sOrderRemoveExecuted = "<Remove executed order>";
        public string sDeleteOrder = "<Delete order>";
        public string sOrderAdd = "<Add order>";
        public string sDealAdd = "<Add deal>";
        /// <summary>
        /// Two placeholders, {0} for the minimum lot and {1} for the maximum, per the default text.
        /// </summary>
        public string sInvalidLot = "<Invalid lot. Min: {0}, Max: {1}>";

        public string sLastCandleIndicator = "<Last candle indicator>";

        public string sNeedUpdate = "<New version available. Install now?>";
        public string sDownloadUpdate = "<Download update>";

        public string sTrendIndicators = "<Trend indicators>";
        public string sOscillators = "<Oscillators>";
        public string sVolatilityIndicators = "<Volatility indicators>";
        public string sOtherIndicators = "<Other indicators>";

        public string sSourceFieldDown = "<Field for botooms>";
        public string sSourceFieldUp = "<Field for tops>";
        public string sReversalParameter = "<sReversalParameter>";
        public string sMethod = "<Method>";
        public string sCheckUpdate = "<Check updates>";
        public string sYShift = "<Y Shift, %>";

        public string sLocator = "<Locator>";
        public string sLineStudies = "<Line studies>";

        public string sHorizontalLineLS = "<Horizontal line>";
        public string sVerticalLineLS = "<Vertical line>";
        public string sLineLS = "<Line>";
        public string sTextLS = "<Text>";
        public string sFibonacciFanLS = "<Fibonacci fan>";
        public string sFibonacciLevelsLS = "<Fibonacci levels>";
        public string sFibonacciExpancionLS = "<Fibonacci Expancion>";
        public string sChannelLS = "<Channel>";
        public string sRectangleLS = "<Rectangle>";
        public string sSetControlPoint = "<Set control point>";
        public string sRightScale = "<Right scale>";
        public string sLeftScale = "<Left scale>";
        public string sValue = "<Value>";
        public string sFontWidth = "<Font width>";
        public string sErrorInputData = "<Error input data>";
        public string sBought = "<Bought>";
        public string sSold = "<Sold>";
        public string sTrading = "<Trading>";
        public string sContacts = "<Contacts>";
        public string sTransparentLocator = "<Transparent locator>";
        public string sGridColor = "<Grid color>";
        public string sBGColor = "<Background color>";
        public string sFontColor = "<Font color>";
        public string sFontSize = "<Font size>";
        public string sMaxCandleCount = "<Max Count>";

        public string sChangePasswordForm = "<Create permanent password>";
        public string sAlert = "<For security purposes you must replace your temporary password with a permanent one.>";
        public string sComent = "<Please note that password is case sensitive.>";
        public string sPasswordNote = "<Input new permanent password (maximum 20 symbols)>";
        public string sPasswordConfim = "<Repeat password>";
        public string sOkPwd = "<Confirm password change>";
        public string sCancelPwdChange = "<Cancel>";

        public string sErrorFormName = "<ErrorFormName>";
        public string sErrorFormAlertMessage = "<ErrorFormAlertMessage>";
        public string sErrorFormMessageFromServer = "<ErrorFormMessageFromServer>";

        /// <summary>
        /// Three separate string fields despite the ar prefix, each stored as its own XML element,
        /// not as a list.
        /// </summary>
        public string arGraphicVariants1 = "<Candles>";
        public string arGraphicVariants2 = "<Bars>";
        public string arGraphicVariants3 = "<Line>";

        public string sServers = "<Servers>";

        public string sOnce = "<Once>";
        public string sContinually = "<Continually>";
        public string sPause = "<Pause>";
        public string sPauseAll = "<PauseAll>";
        public string sResume = "<Resume>";
        public string sResumeAll = "<ResumeAll>";

        public string sPlaySound = "<PlaySound>";
        public string sGraphic = "<Graphic>";
        public string sOnReaching = "<On Reaching>";
    }
}
