/*
 * Main window of a quotes and dealing client. It shows open positions and orders, a configurable
 * live quotes table with an optional tick chart, a history chart, news and price alerts, all built
 * from state held in the static Program class. CreateForm has to run after the constructor: it
 * localizes texts, builds the context menus, keeps or removes each tab according to the config
 * flags, picks image lists by screen DPI, shows the window and finally checks the server for a
 * newer version. Each public Update method redraws one view from that shared state, and
 * UpdatePositions also evaluates the alerts through CheckAlerts. Rows in the positions, orders and
 * alerts lists are added in the same order as the account's position and order collections and the
 * config's alert list, so the handlers turn a selected row index straight into an element of those
 * collections.
 */
using CustumisationsM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BrameRo
{
    /// <summary>
    /// InitializeComponent only lays out the controls. Localized texts, context menus, chart
    /// objects and the quotes columns come from CreateForm, so the window is incomplete until that
    /// has run.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Identifiers of the optional quotes-table columns. The config list arTickListViewColumns
        /// stores these numbers, and menuItemRate_Click sorts it after each addition, so numeric
        /// order is also display order. C_INSTRUMENT, being 1, lands in the first data column right
        /// after the blank image column.
        /// </summary>
        public const int C_INSTRUMENT = 1;
        public const int C_TIME = 2;
        public const int C_BIDLAST = 3;
        public const int C_ASK = 4;
        public const int C_PERCENT = 5;
        public const int C_PREVRATE1 = 6;
        public const int C_PREVRATE2 = 7;
        public const int C_MAXRATETIME = 8;
        public const int C_MINRATETIME = 9;
        public const int C_MAXRATE = 10;
        public const int C_MINRATE = 11;
        public const int C_OPENRATE = 12;
        /// <summary>
        /// Ids stored in CMenuItem.Id for the orders-list context menu; setOrderEnabledItems
        /// switches on them to enable or disable each entry.
        /// </summary>
        public const int CM_ADDORDER = 1;
        public const int CM_DELORDER = 2;
        public const int CM_CHANGEORDER = 3;
        public const int CM_DELEXECUTED = 4;
        /// <summary>
        /// Ids for the positions-list context menu. They reuse the numbers 1 and 2 of the order and
        /// quotes ids without clashing, because each Popup handler only looks at the items of its
        /// own menu.
        /// </summary>
        public const int CM_ADDDEAL = 1;
        public const int CM_CHANGEDEAL = 2;
        //quotes
        public const int CM_QUOTES_ADDDEAL = 1;
        /// <summary>
        /// Together with CM_QUOTES_ADDDEAL, tags the two entries of the quotes-table context menu
        /// so setQuotesEnabledItems can tell them apart.
        /// </summary>
        public const int CM_QUOTES_ADDORDER = 2;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.ListView ordersListView;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private System.Windows.Forms.ColumnHeader columnHeader10;
        private System.Windows.Forms.ColumnHeader columnHeader11;
        private System.Windows.Forms.ImageList MainToolBarImageList;
        private System.Windows.Forms.ColumnHeader columnHeader12;
        private System.Windows.Forms.ListView ticksListView;
        private System.Windows.Forms.ColumnHeader columnHeader14;
        private System.Windows.Forms.ColumnHeader columnHeader15;
        private System.Windows.Forms.ColumnHeader columnHeader16;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView positionsListView;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Two arrow images. Quotes rows use index 0 for a rising value and 1 for a falling one,
        /// position rows use 0 for a positive lot and 1 otherwise, and alert rows use 0 for field A
        /// or L and 1 otherwise.
        /// </summary>
        private System.Windows.Forms.ImageList UpDownArrowsImageList;
        private System.Windows.Forms.ColumnHeader columnHeader17;
        /// <summary>
        /// Eight order icons; UpdateForm picks an index from 0 to 7 from the order type, its
        /// linked-order ids and the lot sign.
        /// </summary>
        private System.Windows.Forms.ImageList OrdersImageList;
        private System.Windows.Forms.ColumnHeader columnHeader18;
        private System.Windows.Forms.ColumnHeader columnHeader19;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ImageList ConnectionStatusImageList;
        private System.Windows.Forms.ListView newsListView;
        private System.Windows.Forms.ColumnHeader columnHeader21;
        private System.Windows.Forms.ColumnHeader columnHeader20;
        private System.Windows.Forms.ColumnHeader columnHeader22;
        /// <summary>
        /// Larger counterparts of MainToolBarImageList, UpDownArrowsImageList and OrdersImageList.
        /// CreateForm assigns these instead when CurrentAutoScaleDimensions reports a width of 192
        /// or more.
        /// </summary>
        private System.Windows.Forms.ImageList MainToolBarImageList1;
        private System.Windows.Forms.ImageList UpDownArrowsImageList1;
        private System.Windows.Forms.ImageList OrdersImageList1;
        private System.Windows.Forms.ContextMenu contextMenuColumns;
        private System.Windows.Forms.ColumnHeader FullProfitColumnHeader;
        private System.Windows.Forms.ColumnHeader columnHeader24;
        private System.Windows.Forms.ColumnHeader columnHeader25;
        private System.Windows.Forms.ColumnHeader columnHeader26;
        private System.Windows.Forms.ColumnHeader columnHeader27;
        private System.Windows.Forms.ColumnHeader columnHeader28;
        private System.Windows.Forms.ColumnHeader columnHeader29;
        private System.Windows.Forms.ColumnHeader columnHeader30;
        private System.Windows.Forms.ColumnHeader columnHeader31;
        private System.Windows.Forms.ContextMenu ordersContextMenu;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItemRate;
        private System.Windows.Forms.MenuItem menuItemPreviousValue1;
        public System.Windows.Forms.ColumnHeader columnHeader13;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.ComboBox InstrComboBox;
        private System.Windows.Forms.Button RemoveAlertButton;
        private System.Windows.Forms.Button AddAlertButton;
        private System.Windows.Forms.ListView AlertsListView;
        private System.Windows.Forms.ColumnHeader columnHeader32;
        private System.Windows.Forms.ColumnHeader columnHeader33;
        private System.Windows.Forms.ColumnHeader columnHeader34;
        private System.Windows.Forms.ColumnHeader columnHeader35;
        private System.Windows.Forms.ColumnHeader columnHeader36;
        /// <summary>
        /// CreateForm removes some of these pages from tabControl when the config disables dealing,
        /// news, alerts or graphics; a removed page still exists as an object but is no longer
        /// shown.
        /// </summary>
        public System.Windows.Forms.TabPage DealingPage;
        public System.Windows.Forms.TabPage QuotesPage;
        public System.Windows.Forms.TabPage GraphPage;
        public System.Windows.Forms.TabPage NewsPage;
        public System.Windows.Forms.TabPage AlertsPage;
        private System.Windows.Forms.ContextMenu InfoContextMenu;
        private System.Windows.Forms.MenuItem menuItemSwapInfo;
        private System.Windows.Forms.MenuItem menuItemAnalitics;
        private System.Windows.Forms.MenuItem menuItemReports;
        private System.Windows.Forms.MenuItem menuItemProperties;
        private System.Windows.Forms.Button ChangeAlertButton;
        private System.Windows.Forms.ToolBar toolBar1;
        public System.Windows.Forms.ToolBarButton NewPositionToolBarButton;
        public System.Windows.Forms.ToolBarButton OrdersToolBarButton;
        public System.Windows.Forms.ToolBarButton Separator1ToolBarButton;
        public System.Windows.Forms.ToolBarButton QuotesInstrumentsToolBarButton;
        public System.Windows.Forms.ToolBarButton InformationToolBarButton;
        public System.Windows.Forms.ToolBarButton Separator2ToolBarButton;
        public System.Windows.Forms.ToolBarButton ZoomInToolBarButton;
        public System.Windows.Forms.ToolBarButton ZoomOutToolBarButton;
        public System.Windows.Forms.ToolBarButton GraphicsPropertiesToolBarButton;
        public System.Windows.Forms.ToolBarButton Separator3ToolBarButton;
        public System.Windows.Forms.ToolBarButton QuitToolBarButton;

        /// <summary>
        /// Static, so the timer callback and CreateForm share one instance. HistoryTicker disposes
        /// it and sets it to null once the queued subscriptions go through.
        /// </summary>
        private static System.Threading.Timer mHistoryTickTimer;
        /// <summary>
        /// Queue of instrument name and field pairs still to be subscribed on the quotes server.
        /// UpdateForm appends the A and B fields of each position's instrument, and CreateForm may
        /// add the default tick-chart instrument. Both CreateForm and HistoryTicker send and clear
        /// it.
        /// </summary>
        private List<CInstr> marInstrForsubscription;

        /// <summary>
        /// Stays null when graphics are disabled in the config; each paint, mouse, zoom and update
        /// handler here tests it before use.
        /// </summary>
        public CGraphic m_oGraphic;
        /// <summary>
        /// Created only when TickGraphicsEnable is set, and drawn in the lower half of QuotesPage
        /// through OnGraphTickPaint. UpdateTickData uses it without a null test; its callers run
        /// only after the chart has been created.
        /// </summary>
        public CTickGraphics mTickGraphic;

        /// <summary>
        /// Created empty in CreateForm and attached to GraphPage; this class adds no items to it.
        /// </summary>
        public ContextMenu m_oGraphicContextMenu;
        public ContextMenu m_oAlertContextMenu;

        //quotes
        public ContextMenu mQuotesContextMenu;

        //deal
        public ContextMenu mDealContextMenu;

        //order
        public ContextMenu mOrderContextMenu;

        /// <summary>
        /// Bid and Ask choice menu for the tick chart, built by fillTickContextMenu only when the
        /// chart is enabled.
        /// </summary>
        public ContextMenu mTickContextMenu;

        /// <summary>
        /// Set when the quotes columns must be rebuilt from the config: at start-up when saved
        /// columns exist, and after each column toggle. UpdateSubscribedInstrument consumes it by
        /// rebuilding the columns and dropping the rows, then clears it.
        /// </summary>
        private bool mbCreateQuotesList;

        /// <summary>
        /// Template entries for the column-choice menu, one per optional column. C_INSTRUMENT has
        /// no entry, so the instrument column cannot be switched off from that menu.
        /// </summary>
        private List<CMenuItem> mMenuItems;

        /// <summary>
        /// Standard disposal of the designer component container before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout read from the form's resources. Column headers 13 to 16, 19 and 24 to 31
        /// are created here but added to no list; createQuotesList later adds the ones the config
        /// selects to ticksListView. InfoContextMenu starts with only the settings item, and
        /// CreateForm appends the rest.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.InfoContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemProperties = new System.Windows.Forms.MenuItem();
            this.menuItemSwapInfo = new System.Windows.Forms.MenuItem();
            this.menuItemAnalitics = new System.Windows.Forms.MenuItem();
            this.menuItemReports = new System.Windows.Forms.MenuItem();
            this.positionsListView = new System.Windows.Forms.ListView();
            this.columnHeader18 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader22 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.FullProfitColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.columnHeader24 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader25 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader26 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader27 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader28 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader29 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader30 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader31 = new System.Windows.Forms.ColumnHeader();
            this.UpDownArrowsImageList = new System.Windows.Forms.ImageList();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.DealingPage = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ordersListView = new System.Windows.Forms.ListView();
            this.columnHeader17 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.QuotesPage = new System.Windows.Forms.TabPage();
            this.InstrComboBox = new System.Windows.Forms.ComboBox();
            this.ticksListView = new System.Windows.Forms.ListView();
            this.GraphPage = new System.Windows.Forms.TabPage();
            this.NewsPage = new System.Windows.Forms.TabPage();
            this.newsListView = new System.Windows.Forms.ListView();
            this.columnHeader21 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader20 = new System.Windows.Forms.ColumnHeader();
            this.AlertsPage = new System.Windows.Forms.TabPage();
            this.RemoveAlertButton = new System.Windows.Forms.Button();
            this.ChangeAlertButton = new System.Windows.Forms.Button();
            this.AddAlertButton = new System.Windows.Forms.Button();
            this.AlertsListView = new System.Windows.Forms.ListView();
            this.columnHeader32 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader33 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader34 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader35 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader36 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader19 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader13 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader15 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader16 = new System.Windows.Forms.ColumnHeader();
            this.OrdersImageList = new System.Windows.Forms.ImageList();
            this.ordersContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.MainToolBarImageList = new System.Windows.Forms.ImageList();
            this.menuItemRate = new System.Windows.Forms.MenuItem();
            this.menuItemPreviousValue1 = new System.Windows.Forms.MenuItem();
            this.contextMenuColumns = new System.Windows.Forms.ContextMenu();
            this.ConnectionStatusImageList = new System.Windows.Forms.ImageList();
            this.MainToolBarImageList1 = new System.Windows.Forms.ImageList();
            this.UpDownArrowsImageList1 = new System.Windows.Forms.ImageList();
            this.OrdersImageList1 = new System.Windows.Forms.ImageList();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.NewPositionToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.OrdersToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.Separator1ToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.QuotesInstrumentsToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.InformationToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.Separator2ToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.ZoomInToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.ZoomOutToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.GraphicsPropertiesToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.Separator3ToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.QuitToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.tabControl.SuspendLayout();
            this.DealingPage.SuspendLayout();
            this.QuotesPage.SuspendLayout();
            this.NewsPage.SuspendLayout();
            this.AlertsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // InfoContextMenu
            // 
            this.InfoContextMenu.MenuItems.Add(this.menuItemProperties);
            // 
            // menuItemProperties
            // 
            resources.ApplyResources(this.menuItemProperties, "menuItemProperties");
            this.menuItemProperties.Click += new System.EventHandler(this.menuItemProperties_Click);
            // 
            // menuItemSwapInfo
            // 
            resources.ApplyResources(this.menuItemSwapInfo, "menuItemSwapInfo");
            this.menuItemSwapInfo.Click += new System.EventHandler(this.menuItemSwapInfo_Click);
            // 
            // menuItemAnalitics
            // 
            resources.ApplyResources(this.menuItemAnalitics, "menuItemAnalitics");
            // 
            // menuItemReports
            // 
            resources.ApplyResources(this.menuItemReports, "menuItemReports");
            this.menuItemReports.Click += new System.EventHandler(this.menuItemReports_Click);
            // 
            // positionsListView
            // 
            resources.ApplyResources(this.positionsListView, "positionsListView");
            this.positionsListView.Columns.Add(this.columnHeader18);
            this.positionsListView.Columns.Add(this.columnHeader1);
            this.positionsListView.Columns.Add(this.columnHeader2);
            this.positionsListView.Columns.Add(this.columnHeader3);
            this.positionsListView.Columns.Add(this.columnHeader4);
            this.positionsListView.Columns.Add(this.columnHeader22);
            this.positionsListView.Columns.Add(this.columnHeader5);
            this.positionsListView.Columns.Add(this.FullProfitColumnHeader);
            this.positionsListView.FullRowSelect = true;
            this.positionsListView.Name = "positionsListView";
            this.positionsListView.View = System.Windows.Forms.View.Details;
            this.positionsListView.ItemActivate += new System.EventHandler(this.positionListViewItemActivate);
            // 
            // columns
            // 
            resources.ApplyResources(this.columnHeader18, "columnHeader18");
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            resources.ApplyResources(this.columnHeader22, "columnHeader22");
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            resources.ApplyResources(this.FullProfitColumnHeader, "FullProfitColumnHeader");
            resources.ApplyResources(this.columnHeader24, "columnHeader24");
            resources.ApplyResources(this.columnHeader25, "columnHeader25");
            resources.ApplyResources(this.columnHeader26, "columnHeader26");
            resources.ApplyResources(this.columnHeader27, "columnHeader27");
            resources.ApplyResources(this.columnHeader28, "columnHeader28");
            resources.ApplyResources(this.columnHeader29, "columnHeader29");
            resources.ApplyResources(this.columnHeader30, "columnHeader30");
            resources.ApplyResources(this.columnHeader31, "columnHeader31");
            // 
            // UpDownArrowsImageList
            // 
            resources.ApplyResources(this.UpDownArrowsImageList, "UpDownArrowsImageList");
            this.UpDownArrowsImageList.Images.Clear();
            this.UpDownArrowsImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
            this.UpDownArrowsImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.DealingPage);
            this.tabControl.Controls.Add(this.QuotesPage);
            this.tabControl.Controls.Add(this.GraphPage);
            this.tabControl.Controls.Add(this.NewsPage);
            this.tabControl.Controls.Add(this.AlertsPage);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // DealingPage
            // 
            this.DealingPage.Controls.Add(this.label4);
            this.DealingPage.Controls.Add(this.label1);
            this.DealingPage.Controls.Add(this.ordersListView);
            this.DealingPage.Controls.Add(this.label5);
            this.DealingPage.Controls.Add(this.label2);
            this.DealingPage.Controls.Add(this.label3);
            this.DealingPage.Controls.Add(this.positionsListView);
            resources.ApplyResources(this.DealingPage, "DealingPage");
            this.DealingPage.Name = "DealingPage";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ordersListView
            // 
            resources.ApplyResources(this.ordersListView, "ordersListView");
            this.ordersListView.Columns.Add(this.columnHeader17);
            this.ordersListView.Columns.Add(this.columnHeader6);
            this.ordersListView.Columns.Add(this.columnHeader7);
            this.ordersListView.Columns.Add(this.columnHeader8);
            this.ordersListView.Columns.Add(this.columnHeader9);
            this.ordersListView.Columns.Add(this.columnHeader10);
            this.ordersListView.Columns.Add(this.columnHeader12);
            this.ordersListView.Columns.Add(this.columnHeader11);
            this.ordersListView.FullRowSelect = true;
            this.ordersListView.Name = "ordersListView";
            this.ordersListView.View = System.Windows.Forms.View.Details;
            this.ordersListView.ItemActivate += new System.EventHandler(this.orderListViewItemActivate);
            resources.ApplyResources(this.columnHeader17, "columnHeader17");
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            resources.ApplyResources(this.columnHeader8, "columnHeader8");
            resources.ApplyResources(this.columnHeader9, "columnHeader9");
            resources.ApplyResources(this.columnHeader10, "columnHeader10");
            resources.ApplyResources(this.columnHeader12, "columnHeader12");
            resources.ApplyResources(this.columnHeader11, "columnHeader11");
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // QuotesPage
            // 
            this.QuotesPage.Controls.Add(this.InstrComboBox);
            this.QuotesPage.Controls.Add(this.ticksListView);
            resources.ApplyResources(this.QuotesPage, "QuotesPage");
            this.QuotesPage.Name = "QuotesPage";
            this.QuotesPage.Paint += new System.Windows.Forms.PaintEventHandler(this.OnGraphTickPaint);
            // 
            // InstrComboBox
            // 
            resources.ApplyResources(this.InstrComboBox, "InstrComboBox");
            this.InstrComboBox.Name = "InstrComboBox";
            // 
            // ticksListView
            // 
            resources.ApplyResources(this.ticksListView, "ticksListView");
            this.ticksListView.FullRowSelect = true;
            this.ticksListView.Name = "ticksListView";
            this.ticksListView.View = System.Windows.Forms.View.Details;
            this.ticksListView.ItemActivate += new System.EventHandler(this.tickListItemActive);
            this.ticksListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ticksListView_ColumnClick);
            // 
            // GraphPage
            // 
            this.GraphPage.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.GraphPage, "GraphPage");
            this.GraphPage.Name = "GraphPage";
            this.GraphPage.Paint += new System.Windows.Forms.PaintEventHandler(this.OnGraphTabPaint);
            this.GraphPage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.GraphPage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.GraphPage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // NewsPage
            // 
            this.NewsPage.Controls.Add(this.newsListView);
            resources.ApplyResources(this.NewsPage, "NewsPage");
            this.NewsPage.Name = "NewsPage";
            // 
            // newsListView
            // 
            this.newsListView.Columns.Add(this.columnHeader21);
            this.newsListView.Columns.Add(this.columnHeader20);
            this.newsListView.FullRowSelect = true;
            this.newsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.newsListView, "newsListView");
            this.newsListView.Name = "newsListView";
            this.newsListView.View = System.Windows.Forms.View.Details;
            this.newsListView.SelectedIndexChanged += new System.EventHandler(this.OnNewsListSelectedIndexChanged);
            resources.ApplyResources(this.columnHeader21, "columnHeader21");
            resources.ApplyResources(this.columnHeader20, "columnHeader20");
            // 
            // AlertsPage
            // 
            this.AlertsPage.Controls.Add(this.RemoveAlertButton);
            this.AlertsPage.Controls.Add(this.ChangeAlertButton);
            this.AlertsPage.Controls.Add(this.AddAlertButton);
            this.AlertsPage.Controls.Add(this.AlertsListView);
            resources.ApplyResources(this.AlertsPage, "AlertsPage");
            this.AlertsPage.Name = "AlertsPage";
            // 
            // RemoveAlertButton
            // 
            resources.ApplyResources(this.RemoveAlertButton, "RemoveAlertButton");
            this.RemoveAlertButton.Name = "RemoveAlertButton";
            this.RemoveAlertButton.Click += new System.EventHandler(this.RemoveAlertButton_Click);
            // 
            // ChangeAlertButton
            // 
            resources.ApplyResources(this.ChangeAlertButton, "ChangeAlertButton");
            this.ChangeAlertButton.Name = "ChangeAlertButton";
            this.ChangeAlertButton.Click += new System.EventHandler(this.ChangeAlertButton_Click);
            // 
            // AddAlertButton
            // 
            resources.ApplyResources(this.AddAlertButton, "AddAlertButton");
            this.AddAlertButton.Name = "AddAlertButton";
            this.AddAlertButton.Click += new System.EventHandler(this.AddAlertButton_Click);
            // 
            // AlertsListView
            // 
            resources.ApplyResources(this.AlertsListView, "AlertsListView");
            this.AlertsListView.Columns.Add(this.columnHeader32);
            this.AlertsListView.Columns.Add(this.columnHeader33);
            this.AlertsListView.Columns.Add(this.columnHeader34);
            this.AlertsListView.Columns.Add(this.columnHeader35);
            this.AlertsListView.Columns.Add(this.columnHeader36);
            this.AlertsListView.FullRowSelect = true;
            this.AlertsListView.Name = "AlertsListView";
            this.AlertsListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.columnHeader32, "columnHeader32");
            resources.ApplyResources(this.columnHeader33, "columnHeader33");
            resources.ApplyResources(this.columnHeader34, "columnHeader34");
            resources.ApplyResources(this.columnHeader35, "columnHeader35");
            resources.ApplyResources(this.columnHeader36, "columnHeader36");
            resources.ApplyResources(this.columnHeader19, "columnHeader19");
            resources.ApplyResources(this.columnHeader13, "columnHeader13");
            resources.ApplyResources(this.columnHeader14, "columnHeader14");
            resources.ApplyResources(this.columnHeader15, "columnHeader15");
            resources.ApplyResources(this.columnHeader16, "columnHeader16");
            // 
            // OrdersImageList
            // 
            resources.ApplyResources(this.OrdersImageList, "OrdersImageList");
            this.OrdersImageList.Images.Clear();
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource6"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource7"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource8"));
            this.OrdersImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource9"));
            // 
            // ordersContextMenu
            // 
            this.ordersContextMenu.MenuItems.Add(this.menuItem1);
            this.ordersContextMenu.MenuItems.Add(this.menuItem2);
            this.ordersContextMenu.MenuItems.Add(this.menuItem3);
            resources.ApplyResources(this.menuItem1, "menuItem1");
            this.menuItem1.Click += new System.EventHandler(this.OnOrderMenuItemClick);
            resources.ApplyResources(this.menuItem2, "menuItem2");
            this.menuItem2.Click += new System.EventHandler(this.OnOCOOrderMenuItemClick);
            resources.ApplyResources(this.menuItem3, "menuItem3");
            this.menuItem3.Click += new System.EventHandler(this.OnIfDoneOrderMenuItemClick);
            // 
            // MainToolBarImageList
            // 
            this.MainToolBarImageList.Images.Clear();
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource10"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource11"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource12"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource13"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource14"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource15"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource16"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource17"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource18"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource19"));
            this.MainToolBarImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource20"));
            // 
            // menuItemRate, menuItemPreviousValue1
            // 
            resources.ApplyResources(this.menuItemRate, "menuItemRate");
            resources.ApplyResources(this.menuItemPreviousValue1, "menuItemPreviousValue1");
            // 
            // contextMenuColumns
            // 
            this.contextMenuColumns.MenuItems.Add(this.menuItemRate);
            this.contextMenuColumns.MenuItems.Add(this.menuItemPreviousValue1);
            // 
            // ConnectionStatusImageList
            // 
            resources.ApplyResources(this.ConnectionStatusImageList, "ConnectionStatusImageList");
            this.ConnectionStatusImageList.Images.Clear();
            this.ConnectionStatusImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource21"));
            this.ConnectionStatusImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource22"));
            this.ConnectionStatusImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource23"));
            // 
            // MainToolBarImageList1
            // 
            resources.ApplyResources(this.MainToolBarImageList1, "MainToolBarImageList1");
            this.MainToolBarImageList1.Images.Clear();
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource24"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource25"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource26"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource27"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource28"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource29"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource30"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource31"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource32"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource33"));
            this.MainToolBarImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource34"));
            // 
            // UpDownArrowsImageList1
            // 
            resources.ApplyResources(this.UpDownArrowsImageList1, "UpDownArrowsImageList1");
            this.UpDownArrowsImageList1.Images.Clear();
            this.UpDownArrowsImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource35"));
            this.UpDownArrowsImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource36"));
            // 
            // OrdersImageList1
            // 
            resources.ApplyResources(this.OrdersImageList1, "OrdersImageList1");
            this.OrdersImageList1.Images.Clear();
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource37"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource38"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource39"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource40"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource41"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource42"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource43"));
            this.OrdersImageList1.Images.Add((System.Drawing.Image)resources.GetObject("resource44"));
            // 
            // toolBar1
            // 
            this.toolBar1.Buttons.Add(this.NewPositionToolBarButton);
            this.toolBar1.Buttons.Add(this.OrdersToolBarButton);
            this.toolBar1.Buttons.Add(this.Separator1ToolBarButton);
            this.toolBar1.Buttons.Add(this.QuotesInstrumentsToolBarButton);
            this.toolBar1.Buttons.Add(this.InformationToolBarButton);
            this.toolBar1.Buttons.Add(this.Separator2ToolBarButton);
            this.toolBar1.Buttons.Add(this.ZoomInToolBarButton);
            this.toolBar1.Buttons.Add(this.ZoomOutToolBarButton);
            this.toolBar1.Buttons.Add(this.GraphicsPropertiesToolBarButton);
            this.toolBar1.Buttons.Add(this.Separator3ToolBarButton);
            this.toolBar1.Buttons.Add(this.QuitToolBarButton);
            this.toolBar1.ImageList = this.MainToolBarImageList;
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolbar buttons
            // 
            resources.ApplyResources(this.NewPositionToolBarButton, "NewPositionToolBarButton");
            resources.ApplyResources(this.OrdersToolBarButton, "OrdersToolBarButton");
            this.Separator1ToolBarButton.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            resources.ApplyResources(this.QuotesInstrumentsToolBarButton, "QuotesInstrumentsToolBarButton");
            resources.ApplyResources(this.InformationToolBarButton, "InformationToolBarButton");
            this.Separator2ToolBarButton.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            resources.ApplyResources(this.ZoomInToolBarButton, "ZoomInToolBarButton");
            resources.ApplyResources(this.ZoomOutToolBarButton, "ZoomOutToolBarButton");
            resources.ApplyResources(this.GraphicsPropertiesToolBarButton, "GraphicsPropertiesToolBarButton");
            this.Separator3ToolBarButton.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            resources.ApplyResources(this.QuitToolBarButton, "QuitToolBarButton");
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.toolBar1);
            this.Name = "MainForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.tabControl.ResumeLayout(false);
            this.DealingPage.ResumeLayout(false);
            this.QuotesPage.ResumeLayout(false);
            this.NewsPage.ResumeLayout(false);
            this.AlertsPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The subscription queue is created before InitializeComponent because later start-up code
        /// in UpdateForm and CreateForm appends to it.
        /// </summary>
        public MainForm()
        {
            marInstrForsubscription = new List<CInstr>();
            InitializeComponent();
        }

        /// <summary>
        /// Fixed culture for the price, lot and percent strings that pass it, and for parsing alert
        /// prices. A value of 1.2345 formatted with F4 prints as "1.2345" whatever the device's
        /// regional settings.
        /// </summary>
        CultureInfo m_oCulture = new CultureInfo("en-US");

        /// <summary>
        /// Finishes building the window once the config, localization and server objects in Program
        /// exist. Any exception inside, including one raised while connecting in CheckUpdate, goes
        /// to Program.ExceptionMessage, and the steps after the failing one are skipped.
        /// </summary>
        public void CreateForm()
        {
            try
            {
                tabControl.Dock = DockStyle.Fill;
                ticksListView.Width = QuotesPage.Width;
                // Splits DealingPage between the positions list on top and the orders list docked
                // at the bottom. Each list gets half the page less 1.35 label heights: a 300-pixel
                // page and a 20-pixel label give 150 - 27 = 123 pixels.
                ordersListView.Height = DealingPage.Height / 2 - (int)(1.35 * label2.Height);
                positionsListView.Height = DealingPage.Height / 2 - (int)(1.35 * label2.Height);
                ordersListView.Dock = DockStyle.Bottom;
                // Places the orders caption and the group-name label a tenth of a label height
                // below the middle of the page, at y = 150 + 2 for the numbers above.
                label2.Location = new Point(label2.Location.X, DealingPage.Height / 2 + label2.Height / 10);
                label4.Location = new Point(label4.Location.X, DealingPage.Height / 2 + label2.Height / 10);
                // Leaves room under the alerts list for the button row. The list height is the
                // page height minus 1.35 button heights, and the buttons sit 1.25 button heights
                // above the bottom edge.
                AlertsListView.Height = AlertsPage.Height - (int)(1.35 * AddAlertButton.Height);
                AddAlertButton.Location = new Point(AddAlertButton.Location.X, AlertsPage.Height - (int)(1.25 * AddAlertButton.Height));
                RemoveAlertButton.Location = new Point(RemoveAlertButton.Location.X, AlertsPage.Height - (int)(1.25 * AddAlertButton.Height));
                // Puts the instrument selector three pixels below the middle of QuotesPage, at the
                // top edge of the tick-chart area.
                InstrComboBox.Location = new Point(InstrComboBox.Location.X, QuotesPage.Height / 2 + 3);
                // With AutoScaleMode.Dpi this holds the current screen DPI. It is read once here
                // and reused below to choose between the normal and the large image lists.
                SizeF sizeF = this.CurrentAutoScaleDimensions;
                DealingPage.Text = Program.m_oLocalization.sDealing;
                QuotesPage.Text = Program.m_oLocalization.sQuotes;
                GraphPage.Text = Program.m_oLocalization.sGraphics;
                NewsPage.Text = Program.m_oLocalization.sNews;
                AlertsPage.Text = Program.m_oLocalization.sAlerts;

                menuItemAnalitics.Text = Program.m_oLocalization.sAnalysis;
                menuItemProperties.Text = Program.m_oLocalization.sSettings;
                menuItemReports.Text = Program.m_oLocalization.sReports;
                menuItemSwapInfo.Text = Program.m_oLocalization.sInformation;

                // The menus are created before the fill methods run, because fillAlertContextMenu
                // adds its items to m_oAlertContextMenu and expects it to exist.
                m_oGraphicContextMenu = new ContextMenu();
                GraphPage.ContextMenu = m_oGraphicContextMenu;
                m_oAlertContextMenu = new ContextMenu();
                AlertsPage.ContextMenu = m_oAlertContextMenu;
                AlertsListView.ContextMenu = m_oAlertContextMenu;
                //Context menu for Quotes
                fillQuotesContextMenu();
                // Each fill method creates its menu, attaches it to its list and hooks a Popup
                // handler that enables entries according to the current selection.
                fillDealContextMenu();
                fillOrderContextMenu();
                fillQuotesColumnsContextMenu();
                fillAlertContextMenu();

                // With no saved column choice, the four default columns are written into the
                // config and built at once with equal widths.
                if (Program.m_config.arTickListViewColumns.Count == 0)
                {
                    setDefaultQuotesColumns();
                    createQuotesList(true);
                }
                else
                {
                    // Saved columns are built later by the first UpdateSubscribedInstrument call,
                    // which does not reset the widths.
                    mbCreateQuotesList = true;
                }

                // The tick chart shares QuotesPage with the quotes table: the table keeps the
                // upper half and the chart gets the lower half.
                if (Program.m_config.TickGraphicsEnable)
                {
                    ticksListView.Height = QuotesPage.Height - QuotesPage.Height / 2;
                    // For a 269-pixel page the chart starts at y = 134 and is 135 pixels high, the
                    // same height the table was given just above.
                    mTickGraphic = new CTickGraphics(new Rectangle(0, QuotesPage.Height / 2,
                                QuotesPage.Width, QuotesPage.Height - QuotesPage.Height / 2), this);
                    InstrComboBox.Visible = true;
                    mTickGraphic.ClearArea();
                    // The chart needs at least one price field. With none saved, "A" is chosen so
                    // that fillTickContextMenu below shows the ask entry checked.
                    if (Program.m_config.arTickGraphField.Count == 0)
                    {
                        Program.m_config.arTickGraphField.Add("A");
                    }
                    // Without a saved instrument the chart falls back to the literal "CHF", and
                    // both its A and B fields are queued for subscription.
                    if (string.IsNullOrEmpty(Program.m_config.msTickGraphInstrument))
                    {
                        Program.m_config.msTickGraphInstrument = "CHF";
                        marInstrForsubscription.Add(new CInstr("CHF", 'A'));
                        marInstrForsubscription.Add(new CInstr("CHF", 'B'));
                    }
                    // The selector is filled before the tick menu is built and the table is
                    // refreshed, and its change handler is attached only after the initial
                    // selection.
                    BuildInstrComboBox();
                    fillTickContextMenu();
                    UpdateSubscribedInstrument();
                    // Retries the queued subscriptions every five seconds, starting five seconds
                    // from now, on a thread-pool thread.
                    mHistoryTickTimer = new System.Threading.Timer(new System.Threading.TimerCallback(HistoryTicker), null, 5000, 5000);
                }
                else
                {
                    // Without a tick chart the table takes the whole page and the selector is
                    // hidden.
                    ticksListView.Height = QuotesPage.Height;
                    InstrComboBox.Visible = false;
                }

                // In dealing mode this block localizes captions, restores saved widths, fills
                // positions, orders, quotes and news, and adds the information and reports entries
                // to the information menu.
                if (Program.m_config.DealingEnable)
                {
                    label5.Text = Program.m_oLocalization.sPositions;
                    label2.Text = Program.m_oLocalization.sOrders;
                    label3.Text = Program.m_oLocalization.sDeposit;

                    // Column 0 in each list is the blank image column, so the localized headers
                    // start at index 1.
                    positionsListView.Columns[1].Text = Program.m_oLocalization.sInstrument;
                    positionsListView.Columns[2].Text = Program.m_oLocalization.sLot;
                    positionsListView.Columns[3].Text = Program.m_oLocalization.sProfit;
                    positionsListView.Columns[4].Text = Program.m_oLocalization.sPPS;
                    positionsListView.Columns[5].Text = Program.m_oLocalization.sPrice;
                    positionsListView.Columns[6].Text = Program.m_oLocalization.sOpening;
                    // The eighth column exists only until UpdateForm drops it for account types
                    // other than REAL and BUKA, so its header is localized only while it is
                    // present.
                    if (positionsListView.Columns.Count > 7)
                    {
                        FullProfitColumnHeader.Text = Program.m_oLocalization.sFullProfit;
                    }

                    ordersListView.Columns[1].Text = Program.m_oLocalization.sInstrument;
                    ordersListView.Columns[2].Text = Program.m_oLocalization.sPrice;
                    ordersListView.Columns[3].Text = Program.m_oLocalization.sLot;
                    ordersListView.Columns[4].Text = Program.m_oLocalization.sStatus;
                    ordersListView.Columns[5].Text = Program.m_oLocalization.sType;
                    ordersListView.Columns[6].Text = Program.m_oLocalization.sDate;
                    ordersListView.Columns[7].Text = Program.m_oLocalization.sTime;

                    // menuItem1 to menuItem3 were added in this order, so indices 0 to 2 match the
                    // handlers that open the order, OCO and if-done forms.
                    ordersContextMenu.MenuItems[0].Text = Program.m_oLocalization.sOrder;
                    ordersContextMenu.MenuItems[1].Text = Program.m_oLocalization.sOCO;
                    ordersContextMenu.MenuItems[2].Text = Program.m_oLocalization.sIfDone;

                    //ширина колонок позиций
                    for (int i = 0; i < Program.m_config.arPositionsListViewColumnsWidth.Count; i++)
                    {
                        // Widths saved by OnClosing are restored by position, so index i refers to
                        // the same column it was measured on.
                        positionsListView.Columns[i].Width = Program.m_config.arPositionsListViewColumnsWidth[i];
                    }

                    //ширина колонок ордеров
                    for (int i = 0; i < Program.m_config.arOrdersListViewColumnsWidth.Count; i++)
                    {
                        ordersListView.Columns[i].Width = Program.m_config.arOrdersListViewColumnsWidth[i];
                    }

                    //обновление формы
                    UpdateForm();
                    // UpdateForm has just queued the A and B fields of each position's instrument;
                    // they are subscribed here directly.
                    foreach (CInstr oInstr in marInstrForsubscription)
                    {
                        Program.m_oQuotesServer.SubscribeInstrument(oInstr.msName, oInstr.mcField);
                    }
                    // Clearing the queue leaves HistoryTicker nothing to retry on its later ticks.
                    marInstrForsubscription.Clear();
                    // Sends the accumulated subscriptions. The table refresh that follows adds
                    // rows for the newly subscribed instruments.
                    Program.m_oQuotesServer.UpdateInstrumentsData();
                    UpdateSubscribedInstrument();
                    // The tick widths are restored after the refresh, because the rebuild
                    // triggered by mbCreateQuotesList may have replaced the columns.
                    for (int i = 0; i < Program.m_config.arTickListViewColumnsWidth.Count; i++)
                    {
                        ticksListView.Columns[i].Width = Program.m_config.arTickListViewColumnsWidth[i];
                    }

                    //новости
                    UpdateNewsList();
                    // The news list is filled before the tab may be removed, so its items exist
                    // even when the tab is hidden.
                    if (!Program.m_config.NewsEnable)
                    {
                        tabControl.Controls.Remove(NewsPage);
                    }

                    // These two entries exist only in dealing mode; the contacts entry below is
                    // added in both modes.
                    InfoContextMenu.MenuItems.Add(menuItemSwapInfo);
                    InfoContextMenu.MenuItems.Add(menuItemReports);
                }
                else
                {
                    // Without dealing, the dealing, quotes and news tabs go away, and the toolbar
                    // loses the new-position, orders and instruments buttons and the first
                    // separator.
                    tabControl.Controls.Remove(DealingPage);
                    tabControl.Controls.Remove(QuotesPage);
                    tabControl.Controls.Remove(NewsPage);
                    NewPositionToolBarButton.Visible = false;
                    OrdersToolBarButton.Visible = false;
                    Separator1ToolBarButton.Visible = false;
                    QuotesInstrumentsToolBarButton.Visible = false;
                }
                // Built in code so that its text comes from the localization and it follows the
                // dealing-only entries in the menu.
                MenuItem menuItemContacts = new MenuItem();
                menuItemContacts.Text = Program.m_oLocalization.sContacts;
                menuItemContacts.Click += new EventHandler(menuItemContacts_Click);
                InfoContextMenu.MenuItems.Add(menuItemContacts);

                if (Program.m_config.AlertsEnable)
                {
                    // Alerts use the same up and down arrow images as the quotes table, at the
                    // size that fits the DPI read above.
                    if (sizeF.Width >= 192F)
                        AlertsListView.SmallImageList = UpDownArrowsImageList1;
                    else
                        AlertsListView.SmallImageList = UpDownArrowsImageList;

                    AddAlertButton.Text = Program.m_oLocalization.sAddAlert;
                    RemoveAlertButton.Text = Program.m_oLocalization.sRemoveAlert;
                    AlertsListView.Columns[1].Text = Program.m_oLocalization.sInstrument;
                    AlertsListView.Columns[2].Text = Program.m_oLocalization.sPrice;
                    AlertsListView.Columns[3].Text = Program.m_oLocalization.sStatus;
                    AlertsListView.Columns[4].Text = Program.m_oLocalization.sSignal;

                    // Loads the saved alerts into the list and sets the button states.
                    UpdateAlerts();
                }
                else
                {
                    tabControl.Controls.Remove(AlertsPage);
                }

                //графики
                if (Program.m_config.GraphicsEnable)
                {
                    // The chart covers the whole GraphPage. Indicators are computed before the
                    // first Update so that the initial drawing includes them.
                    m_oGraphic = new CGraphic(new Rectangle(0, 0,
                                                            GraphPage.Width, GraphPage.Height), this);
                    m_oGraphic.CalculateIndicators();
                    m_oGraphic.Update();
                }
                else
                {
                    // Selects the first remaining tab and hides the zoom and properties buttons
                    // together with their separator.
                    tabControl.Controls.Remove(GraphPage);
                    tabControl.SelectedIndex = 0;
                    ZoomInToolBarButton.Visible = false;
                    ZoomOutToolBarButton.Visible = false;
                    GraphicsPropertiesToolBarButton.Visible = false;
                    Separator3ToolBarButton.Visible = false;
                }

                // 192 DPI is twice the 96 DPI baseline, so the doubled icon sets are used from
                // that density up.
                if (sizeF.Width >= 192F)
                {
                    toolBar1.ImageList = MainToolBarImageList1;
                    ticksListView.SmallImageList = UpDownArrowsImageList1;
                    positionsListView.SmallImageList = UpDownArrowsImageList1;
                    ordersListView.SmallImageList = OrdersImageList1;
                }
                else
                {
                    toolBar1.ImageList = MainToolBarImageList;
                    ticksListView.SmallImageList = UpDownArrowsImageList;
                    positionsListView.SmallImageList = UpDownArrowsImageList;
                    ordersListView.SmallImageList = OrdersImageList;
                }
                // First full fill of positions and orders. It also queues their instruments and
                // redraws the chart.
                UpdateForm();

                // Blocks this thread in half-second steps as long as Program.m_oSpecialForm is not
                // null, and only then shows the window.
                while (Program.m_oSpecialForm != null)
                {
                    Thread.Sleep(500);
                }

                Show();
                // Account data and a history reply that came before the window had its handle
                // could not redraw it.
                UpdateForm();
                HistoryDataReceived();

                if (Program.m_config.DealingEnable)
                {
                    // Both dialogs are modal and come after Show. ShowDealerMessage sets
                    // Program.m_bDealerMessageShown, so a second call shows nothing while that
                    // flag stays set.
                    ShowAccountRestrictsForm();

                    ShowDealerMessage();
                }

                if (Program.m_config.TickGraphicsEnable)
                {
                    // Asks the quotes server for the tick history of the chart instrument, so that
                    // the chart is filled after the window is visible.
                    UpdateTickData();
                }

                // Runs on this thread and waits for the version file. An error while connecting
                // ends CreateForm through the catch below and skips the two lines that follow.
                CheckUpdate();
                tabControl.SelectedIndex = 0;
                if (Program.m_oSpecialForm != null)
                {
                    this.Visible = false;
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Opens the contacts dialog modally, with a new form on each click.
        /// </summary>
        private void menuItemContacts_Click(object sender, EventArgs e)
        {
            ContactsForm newForm = new ContactsForm();
            newForm.ShowDialog();
        }

        ~MainForm() { }


        //check update
        public void CheckUpdate()
        {
            //Проверка обновления
            WebRequest request = WebRequest.Create(Program.m_config.ServerVersionFile);
            // Fetches the first line of the version file named in the config and compares it with
            // the version stored in the resources. Errors while connecting leave this method as
            // exceptions; errors while reading or parsing are ignored, and then no update prompt
            // appears.
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            // The version file is read as windows-1251 text.
            StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("windows-1251"));
            try
            {
                // Only the first line counts; the response is closed right after reading it.
                string line = reader.ReadLine();
                response.Close();

                // CVersion's comparison operator decides. The update is offered only when the
                // server's version is strictly greater, so equal versions show nothing.
                Servers.CVersion vServVersion = new Servers.CVersion(line);//версия на сервере
                Servers.CVersion vMobileVersion = new Servers.CVersion(BrameRo.Properties.Resources.Version);//версия данного устройства
                if (vServVersion > vMobileVersion)
                {
                    if (MessageBox.Show(Program.m_oLocalization.sNeedUpdate,
                            "BrameRo",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The progress form is shown before the download thread starts, so
                        // DownloadUpdateThread finds it set and forwards progress to it.
                        m_DownloadForm = new UpdateDownloadForm();
                        m_DownloadForm.Show();
                        m_oUpdateThread = new Thread(new ThreadStart(DownloadUpdateThread));
                        m_oUpdateThread.Start();
                    }
                }
            }
            catch (System.Exception)
            {
                //ошибка при считовании информации из файла
            }
        }

        /// <summary>
        /// Background thread running DownloadUpdateThread; CheckUpdate starts it after the user
        /// answers Yes.
        /// </summary>
        private Thread m_oUpdateThread;

        /// <summary>
        /// Progress window for the download; the worker thread reaches it only through Invoke.
        /// </summary>
        UpdateDownloadForm m_DownloadForm;

        /// <summary>
        /// Downloads the installer for the configured language into a CAB file in the working
        /// directory, then starts that file and ends this process. Any failure during the download
        /// returns quietly and leaves the application running.
        /// </summary>
        public void DownloadUpdateThread()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Custumisation.AllLang[Config.LanguageID].DistribNetAddressToDownloadNewVersion);
            request.Method = WebRequestMethods.Http.Get;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fileStream = new FileStream("BrameRo.CAB", FileMode.Create))
                {
                    // Copies in 4096-byte chunks until Read returns 0, which marks the end of the
                    // response stream.
                    byte[] buffer = new byte[4096];
                    // The total for the progress bar comes from the Content-Length header, and
                    // progress is accumulated in static Program fields rather than passed to the
                    // form.
                    Program.m_nProgressMaximum = (int)response.ContentLength;
                    int nRead = stream.Read(buffer, 0, buffer.Length);
                    while (nRead > 0)
                    {
                        fileStream.Write(buffer, 0, nRead);
                        nRead = stream.Read(buffer, 0, buffer.Length);

                        Program.m_nProgressPos += nRead;
                        // The worker thread does not touch the form's controls directly: Invoke
                        // runs SetProgressMinMax, which takes no arguments, on the form's own
                        // thread.
                        if (m_DownloadForm != null && m_DownloadForm.InvokeRequired)
                        {
                            m_DownloadForm.Invoke(new SetProgressMinMaxDelegate(m_DownloadForm.SetProgressMinMax));
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                //ошибка при загрузке обновления
                return;
            }
            // The file is started only after the using blocks have closed it. Kill then ends this
            // process at once, without the form's Closing handler, so column widths are not saved
            // on this path.
            Process proc = new Process();
            proc.StartInfo.FileName = "BrameRo.CAB";
            proc.Start();
            Process.GetCurrentProcess().Kill();
        }

        //delegates
        private delegate void SetProgressMinMaxDelegate();

        //quotes
        private ListViewItem GetTickListViewItem(string sName)
        {
            // Finds a quotes row by the text of its first data column. That column holds the
            // instrument's full name only while C_INSTRUMENT is among the chosen columns, since it
            // sorts first. The first match wins, and null means there is no row.
            foreach (ListViewItem item in ticksListView.Items)
            {
                if (item.SubItems[1].Text == sName)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Brings the quotes table in line with the subscribed instruments. It rebuilds the columns
        /// when flagged, recreates all rows when their count differs from the number of subscribed
        /// A or L instruments, and then writes current values into each row. Errors go to
        /// Program.ExceptionMessage.
        /// </summary>
        public void UpdateSubscribedInstrument()
        {
            try
            {
                // createQuotesList(false) reuses the same header objects, so each column keeps the
                // width it already had.
                if (mbCreateQuotesList)
                {
                    createQuotesList(false);
                    // the rows are rebuilt below with the new columns
                    ticksListView.Items.Clear();
                    mbCreateQuotesList = false;
                }
                List<ListViewItem> ItemToDelete = new List<ListViewItem>();
                // There is one row per subscribed instrument entry with field A or L; B and P
                // entries have no row of their own. Three rows with a fourth A entry just
                // subscribed give 3 != 4, so every row is recreated and filled again below.
                if (ticksListView.Items.Count != Program.m_arQuotesInstruments.FindAll(o => o.bIsSubscribed && (o.cField == 'A' || o.cField == 'L')).Count)
                {
                    //в списке котировок отсутствует инструмент. необходимо добавить
                    ticksListView.Items.Clear();
                    for (int i = 0; i < ticksListView.Items.Count; i++)
                    {
                        ItemToDelete.Add(ticksListView.Items[i]);
                    }

                    foreach (CQuotesInstrument oInstr in Program.m_arQuotesInstruments)
                    {
                        if (oInstr.bIsSubscribed)
                        {
                            if ((oInstr.cField == 'A') || (oInstr.cField == 'L'))
                            {
                                // Sub-item 0 is the image column, and each chosen column then gets
                                // one sub-item in config order, so config position i becomes
                                // sub-item i + 1.
                                ListViewItem oItem = new ListViewItem("");
                                oItem.Checked = true;
                                for (int j = 0; j < Program.m_config.arTickListViewColumns.Count; j++)
                                {
                                    int TickIndex = Program.m_config.arTickListViewColumns[j];
                                    switch (TickIndex)
                                    {
                                        case C_INSTRUMENT:
                                            // Only the instrument column gets text now. The others
                                            // start empty and are filled by the value pass below
                                            // once the entry has a valid value.
                                            oItem.SubItems.Add(Program.getFullName(oInstr.sName));
                                            break;
                                        case C_TIME:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_BIDLAST:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_ASK:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_PERCENT:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_PREVRATE1:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_PREVRATE2:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_MAXRATETIME:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_MINRATETIME:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_MAXRATE:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_MINRATE:
                                            oItem.SubItems.Add("");
                                            break;
                                        case C_OPENRATE:
                                            oItem.SubItems.Add("");
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                ticksListView.Items.Add(oItem);
                            }
                        }
                    }
                }
                if (ItemToDelete.Count != 0)
                {
                    for (int i = 0; i < ItemToDelete.Count; i++)
                    {
                        ticksListView.Items.Remove(ItemToDelete[i]);
                    }
                }
                // The value pass runs on every call. The A and the B entries of an instrument both
                // reach the same row through its full name, so one row collects both sides.
                foreach (CQuotesInstrument oInstr in Program.m_arQuotesInstruments)
                {
                    //если инструмент подписан, то есть в списке на подписку, то надо отображать
                    if (oInstr.bIsSubscribed && oInstr.bValidValue)
                    {
                        ListViewItem oItemToRefresh = GetTickListViewItem(Program.getFullName(oInstr.sName));
                        if (oItemToRefresh != null)
                        {
                            // Compares the previous and current value: up gives arrow 0 in green,
                            // down gives arrow 1 in red, and unchanged gives no image in black.
                            // When two entries update the same row, the one later in
                            // Program.m_arQuotesInstruments sets the final icon and colour.
                            if (oInstr.fLastValue < oInstr.fValue)
                            {
                                oItemToRefresh.ImageIndex = 0;
                                oItemToRefresh.ForeColor = System.Drawing.Color.Green;
                            }
                            else
                                if (oInstr.fLastValue > oInstr.fValue)
                                {
                                    oItemToRefresh.ImageIndex = 1;
                                    oItemToRefresh.ForeColor = System.Drawing.Color.Red;
                                }
                                else
                                {
                                    oItemToRefresh.ImageIndex = -1;
                                    oItemToRefresh.ForeColor = System.Drawing.Color.Black;
                                }
                            // j walks the sub-items in step with i, starting at 1 to skip the
                            // image column.
                            int j = 1;
                            for (int i = 0; i < Program.m_config.arTickListViewColumns.Count; ++i, ++j)
                            {
                                int TickIndex = Program.m_config.arTickListViewColumns[i];
                                switch (TickIndex)
                                {
                                    case C_TIME:
                                        oItemToRefresh.SubItems[j].Text = oInstr.dtValueTime.ToString("HH':'mm':'ss"); //Time
                                        break;
                                    case C_BIDLAST:
                                        // An entry with field B or L writes into the bid/last
                                        // column itself. An A entry writes one column to the
                                        // right, which is the ask column when C_ASK is chosen,
                                        // because ids are sorted and C_ASK is C_BIDLAST + 1. With
                                        // columns [1, 2, 3, 4], bid/last is sub-item 3 and ask is
                                        // sub-item 4.
                                        if (oInstr.cField == 'B' || oInstr.cField == 'L')
                                        {
                                            oItemToRefresh.SubItems[j].Text = oInstr.fValue.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        }
                                        else
                                        {
                                            if (Program.m_config.arTickListViewColumns.Contains(TickIndex + 1))
                                            {
                                                oItemToRefresh.SubItems[j + 1].Text = oInstr.fValue.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                            }
                                        }
                                        break;
                                    case C_ASK:
                                        // The ask column takes only A entries; a B entry leaves it
                                        // as it is.
                                        if (oInstr.cField == 'A')
                                        {
                                            oItemToRefresh.SubItems[j].Text = oInstr.fValue.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        }
                                        break;
                                    case C_PERCENT:
                                        // Percent change against the opening value: a value of
                                        // 1.0150 and an open of 1.0000 give (1.015 - 1) × 100 =
                                        // 1.50.
                                        float fPercent = (oInstr.fValue / oInstr.fOpen - 1) * 100;
                                        oItemToRefresh.SubItems[j].Text = fPercent.ToString("F2", m_oCulture); //Value
                                        break;
                                    case C_PREVRATE1:
                                        // The previous values and the high, low and open come from
                                        // the same entry as the current value and use that entry's
                                        // precision.
                                        oItemToRefresh.SubItems[j].Text = oInstr.fLastValue.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        break;
                                    case C_PREVRATE2:
                                        oItemToRefresh.SubItems[j].Text = oInstr.fLastValue2.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        break;
                                    case C_MAXRATETIME:
                                        oItemToRefresh.SubItems[j].Text = oInstr.dtHighValueTime.ToString("HH':'mm':'ss"); //Time
                                        break;
                                    case C_MINRATETIME:
                                        oItemToRefresh.SubItems[j].Text = oInstr.dtLowValueTime.ToString("HH':'mm':'ss"); //Time
                                        break;
                                    case C_MAXRATE:
                                        oItemToRefresh.SubItems[j].Text = oInstr.fHigh.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        break;
                                    case C_MINRATE:
                                        oItemToRefresh.SubItems[j].Text = oInstr.fLow.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        break;
                                    case C_OPENRATE:
                                        oItemToRefresh.SubItems[j].Text = oInstr.fOpen.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture); //Value
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Refreshes profit, pips and current price of the existing position rows in place, then
        /// evaluates the alerts. The in-place path runs only when the row count equals the position
        /// count; otherwise the rows stay as they are until UpdateForm rebuilds them. CheckAlerts
        /// still runs as long as a client exists.
        /// </summary>
        public void UpdatePositions()
        {
            try
            {
                if (Program.m_oClient == null)
                    return;

                CAccount oAccount = Program.m_oClient.oAccount;
                if (oAccount.m_arPositions.Count > 0)
                {
                    if (positionsListView.Items.Count == oAccount.m_arPositions.Count)
                    {
                        int i = 0;
                        foreach (CPosition oPosition in oAccount.m_arPositions)
                        {
                            // These defaults are shown when the quote is missing or not yet valid.
                            string strProfit = "n/a";
                            string strInstrValue = "n/a";
                            string strPipsProfit = "n/a";
                            string sFullProfit = "n/a";
                            ListViewItem oItemToRefresh = positionsListView.Items[i];
                            oItemToRefresh.ForeColor = System.Drawing.Color.Black;
                            if (oPosition.oInstrument != null)
                            {
                                // The quote is looked up by the position's instrument name and its
                                // own request letter, not a fixed A or B.
                                CQuotesInstrument oInstrument = Program.GetInstrument(oPosition.oInstrument.sName,
                                                                                      oPosition.cInstrumentRequestLetter);

                                if ((oInstrument != null) && oInstrument.bValidValue)
                                {
                                    // The colour follows the pips result: positive is green,
                                    // negative is red, and zero stays black.
                                    int nCount = oPosition.GetPipsProfit();
                                    float fProfit = oPosition.GetProfit();
                                    strInstrValue = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
                                    strProfit = fProfit.ToString("F2", m_oCulture);
                                    strPipsProfit = nCount.ToString(m_oCulture);
                                    if (nCount > 0)
                                        oItemToRefresh.ForeColor = System.Drawing.Color.Green;
                                    else
                                        if (nCount < 0)
                                            oItemToRefresh.ForeColor = System.Drawing.Color.Red;

                                    // The full-profit figure adds the position's stored
                                    // fFullProfit to the current profit, so 12.50 + 3.25 shows
                                    // "15.75". Only REAL and BUKA accounts have this column.
                                    if ((oAccount.nType == ACCOUNT_TYPE.REAL) ||
                                        (oAccount.nType == ACCOUNT_TYPE.BUKA))
                                    {
                                        float fFinalResult = oPosition.fFullProfit + fProfit;
                                        sFullProfit = fFinalResult.ToString("F2", m_oCulture);
                                    }
                                }
                            }
                            // Sub-items 3 to 5 are profit, pips and current price, and 7 is full
                            // profit, the same layout UpdateForm builds.
                            oItemToRefresh.SubItems[3].Text = strProfit;
                            oItemToRefresh.SubItems[4].Text = strPipsProfit;
                            oItemToRefresh.SubItems[5].Text = strInstrValue;
                            if ((oAccount.nType == ACCOUNT_TYPE.REAL) ||
                                (oAccount.nType == ACCOUNT_TYPE.BUKA))
                            {
                                oItemToRefresh.SubItems[7].Text = sFullProfit;
                            }
                            ++i;
                        }
                    }
                }
                // Alerts are tested here after each refresh attempt, even when no position rows
                // changed.
                CheckAlerts();
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Rebuilds the deposit label, group name, positions list and orders list from the account,
        /// then redraws the chart. Rows are added in collection order, which the selection handlers
        /// rely on. Each call also queues the position instruments for subscription.
        /// </summary>
        public void UpdateForm()
        {
            try
            {
                if (Program.m_oClient == null)
                    return;

                CAccount oAccount = Program.m_oClient.oAccount;

                // Drops the full-profit column for other account types. The check on eight columns
                // stops a second removal on later calls.
                if ((oAccount.nType != ACCOUNT_TYPE.REAL) &&
                    (oAccount.nType != ACCOUNT_TYPE.BUKA) &&
                    (positionsListView.Columns.Count == 8))
                {
                    positionsListView.Columns.Remove(FullProfitColumnHeader);
                }

                //обновление аккаунта
                if (oAccount.fDeposit >= 0)
                {
                    // The deposit is shown rounded to cents, so 1234.567 becomes 1234.57. A
                    // negative deposit leaves the previous text.
                    label1.Text = Math.Round(oAccount.fDeposit, 2).ToString();//окргуляем до сотых.
                }
                label4.Text = oAccount.sGroupName;

                positionsListView.Items.Clear();
                if (oAccount.m_arPositions.Count > 0)
                {
                    foreach (CPosition oPosition in oAccount.m_arPositions)
                    {
                        string strProfit = "n/a";
                        string strInstrValue = "n/a";
                        string strPipsProfit = "n/a";
                        string sFullProfit = "n/a";
                        // The empty text fills sub-item 0, the image column; the other values
                        // follow in header order.
                        ListViewItem oItem = new ListViewItem("");
                        oItem.ForeColor = System.Drawing.Color.Black;
                        if (oPosition.oInstrument != null)
                        {
                            CQuotesInstrument oInstrument = Program.GetInstrument(oPosition.oInstrument.sName,
                                                                                  oPosition.cInstrumentRequestLetter);

                            if ((oInstrument != null) && oInstrument.bValidValue)
                            {
                                int nCount = oPosition.GetPipsProfit();
                                float fProfit = oPosition.GetProfit();
                                strInstrValue = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
                                strProfit = fProfit.ToString("F2", m_oCulture);
                                strPipsProfit = nCount.ToString(m_oCulture);
                                if (nCount > 0)
                                    oItem.ForeColor = System.Drawing.Color.Green;
                                else
                                    if (nCount < 0)
                                        oItem.ForeColor = System.Drawing.Color.Red;

                                if ((oAccount.nType == ACCOUNT_TYPE.REAL) ||
                                    (oAccount.nType == ACCOUNT_TYPE.BUKA))
                                {
                                    float fFinalResult = oPosition.fFullProfit + fProfit;
                                    sFullProfit = fFinalResult.ToString("F2", m_oCulture);
                                }
                            }
                            oItem.Checked = true;
                            // A positive lot takes arrow 0, and a zero or negative lot takes arrow
                            // 1.
                            if (oPosition.fLot > 0)
                            {
                                oItem.ImageIndex = 0;
                            }
                            else
                            {
                                oItem.ImageIndex = 1;
                            }
                            // These lines run only when oInstrument is set, so a position whose
                            // instrument is null adds no row.
                            oItem.SubItems.Add(oPosition.oInstrument.sName);
                            oItem.SubItems.Add(oPosition.fLot.ToString("F3", m_oCulture));
                            oItem.SubItems.Add(strProfit);
                            oItem.SubItems.Add(strPipsProfit);
                            oItem.SubItems.Add(strInstrValue);
                            // The opening price uses the instrument's precision, so 5 digits give
                            // the format "F5".
                            oItem.SubItems.Add(oPosition.fCorrectRate.ToString("F" + oPosition.oInstrument.nPrecisionDigits.ToString(), m_oCulture));
                            if ((oAccount.nType == ACCOUNT_TYPE.REAL) ||
                                (oAccount.nType == ACCOUNT_TYPE.BUKA))
                            {
                                oItem.SubItems.Add(sFullProfit);
                            }
                            positionsListView.Items.Add(oItem);

                            //подписка на текущие ...
                            marInstrForsubscription.Add(new CInstr(oPosition.oInstrument.sName, 'A'));
                            // Both fields of each position's instrument are queued; CreateForm or
                            // HistoryTicker sends them to the quotes server.
                            marInstrForsubscription.Add(new CInstr(oPosition.oInstrument.sName, 'B'));
                        }
                    }
                }

                // Orders are rebuilt from scratch on each call. Icons come from the order type,
                // the linked-order ids and the lot sign.
                ordersListView.Items.Clear();
                if (oAccount.m_arOrders.Count > 0)
                {
                    foreach (COrder oOrder in oAccount.m_arOrders)
                    {
                        ListViewItem oItem = new ListViewItem("");
                        switch (oOrder.nTypeID)
                        {
                            case 0:
                                // Type 0 with both linked ids equal to 0 gets 6 for a positive lot
                                // or 7 otherwise; with a link it gets 1 or 4.
                                if ((oOrder.nLinkedOrder1ID == oOrder.nLinkedOrder2ID) && (oOrder.nLinkedOrder2ID == 0))
                                {
                                    if (oOrder.fLot > 0)
                                    {
                                        oItem.ImageIndex = 6;
                                    }
                                    else
                                    {
                                        oItem.ImageIndex = 7;
                                    }
                                }
                                else
                                {
                                    if (oOrder.fLot > 0)
                                    {
                                        oItem.ImageIndex = 1;
                                    }
                                    else
                                    {
                                        oItem.ImageIndex = 4;
                                    }
                                }
                                break;
                            case 1:
                                // For type 1, when nID is below nLinkedOrder1ID the icon is 0 or
                                // 3, otherwise 1 or 4. Orders 10 and 11 linked to each other give
                                // 10 the first pair and 11 the second.
                                if (oOrder.nID < oOrder.nLinkedOrder1ID)
                                {
                                    if (oOrder.fLot > 0)
                                    {
                                        oItem.ImageIndex = 0;
                                    }
                                    else
                                    {
                                        oItem.ImageIndex = 3;
                                    }
                                }
                                else
                                {
                                    if (oOrder.fLot > 0)
                                    {
                                        oItem.ImageIndex = 1;
                                    }
                                    else
                                    {
                                        oItem.ImageIndex = 4;
                                    }
                                }
                                break;
                            case 2:
                                // Type 2 gets 2 or 5. Other type values leave ImageIndex unset,
                                // and the row shows no icon.
                                if (oOrder.fLot > 0)
                                {
                                    oItem.ImageIndex = 2;
                                }
                                else
                                {
                                    oItem.ImageIndex = 5;
                                }
                                break;
                        }

                        oItem.ForeColor = System.Drawing.Color.Black;
                        // DONE orders get a light blue background; other states keep the default.
                        if (oOrder.nState == ORDER_STATE.DONE)
                        {
                            oItem.BackColor = System.Drawing.Color.LightBlue;
                        }

                        if (oOrder.oInstrument != null)
                        {
                            oItem.SubItems.Add(oOrder.oInstrument.sName);
                            oItem.SubItems.Add(oOrder.fCorrectPrice.ToString("F" + oOrder.oInstrument.nPrecisionDigits.ToString(), m_oCulture));
                        }

                        oItem.SubItems.Add(oOrder.fLot.ToString("F3", m_oCulture));
                        oItem.SubItems.Add(oOrder.sStatus);
                        oItem.SubItems.Add(oOrder.sType);
                        // The date uses the device's short date format, and the time is the text
                        // of the TimeOfDay span.
                        oItem.SubItems.Add(oOrder.dtDateTime.Date.ToShortDateString());
                        oItem.SubItems.Add(oOrder.dtDateTime.TimeOfDay.ToString());

                        ordersListView.Items.Add(oItem);
                    }
                }

                // Redraws the chart with the refreshed account data.
                UpdateGraphic();
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Dispatches toolbar clicks by comparing e.Button with each button field; the menus open
        /// under the toolbar at fixed offsets.
        /// </summary>
        private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button == NewPositionToolBarButton)
            {
                //новая позиция
                System.Windows.Forms.ListView.SelectedIndexCollection indices = positionsListView.SelectedIndices;
                // A new form is made on each click. With exactly one selected position it is
                // preset from that position, found at the same index in m_arPositions.
                Program.m_oNewPositionForm = new NewPositionForm();
                if (indices.Count == 1)
                {
                    Program.m_oNewPositionForm.SetPositionAsDefault(Program.m_oClient.oAccount.m_arPositions[indices[0]]);
                }
                Program.m_oNewPositionForm.Show();
            }
            else
                if (e.Button == OrdersToolBarButton)
                {
                    //ордера
                    ordersContextMenu.Show(toolBar1, new System.Drawing.Point(25, 0));
                }
                else
                {
                    // The instrument menu is rebuilt on each click, with one entry per A or L
                    // instrument, checked when the quotes table already has a row for it.
                    if (e.Button == QuotesInstrumentsToolBarButton)
                    {
                        //инструменты
                        contextMenu1.MenuItems.Clear();
                        foreach (CQuotesInstrument oInstr in Program.m_arQuotesInstruments)
                        {
                            if ((oInstr.cField == 'A') || (oInstr.cField == 'L'))
                            {
                                MenuItem item = new MenuItem();
                                item.Click += new EventHandler(menu_item_Click);
                                item.Text = Program.getFullName(oInstr.sName);
                                if (GetTickListViewItem(Program.getFullName(oInstr.sName)) != null)
                                {
                                    item.Checked = true;
                                }
                                contextMenu1.MenuItems.Add(item);
                            }
                        }
                        contextMenu1.Show(toolBar1, new System.Drawing.Point(45, 0));
                    }
                    else
                    {
                        if (e.Button == InformationToolBarButton)
                        {
                            //Information
                            InfoContextMenu.Show(toolBar1, new System.Drawing.Point(30, 0));
                        }
                        else
                        {
                            if (e.Button == QuitToolBarButton)
                            {
                                //quit
                                if (MessageBox.Show(Program.m_oLocalization.sExit + " ?",
                                        "BrameRo",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    // Close runs OnClosing, which saves the column widths, before
                                    // Program.m_bExit is set.
                                    Close();
                                    Program.m_bExit = true;
                                }
                            }
                            else
                                if (e.Button == ZoomInToolBarButton)
                                {
                                    // Zoom and properties act only when a chart exists.
                                    if (m_oGraphic != null)
                                    {
                                        m_oGraphic.ZoomIn();
                                    }
                                }
                                else
                                    if (e.Button == ZoomOutToolBarButton)
                                    {
                                        if (m_oGraphic != null)
                                        {
                                            m_oGraphic.ZoomOut();
                                        }
                                    }
                                    else
                                        if (e.Button == GraphicsPropertiesToolBarButton)
                                        {
                                            if (m_oGraphic != null)
                                            {
                                                m_oGraphic.ShowProperties();
                                            }
                                        }
                        }
                    }
                }
        }

        /// <summary>
        /// Toggles the clicked instrument: it subscribes the instrument when the quotes table has
        /// no row for it and unsubscribes it otherwise, then sends the change and refreshes the
        /// table.
        /// </summary>
        private void menu_item_Click(object sender, EventArgs e)
        {
            MenuItem selectedItem = (MenuItem)sender;
            bool bLastOnly = false;
            // The menu shows full names, so the text is converted back before the lookup.
            string sInstrName = Program.getShortName(selectedItem.Text);
            //получение инструмента
            CQuotesInstrument oInstr = Program.GetInstrument(sInstrName, 'A');
            // A is tried first. An instrument that only has an L entry is handled through its L
            // and P fields instead of A and B.
            if (oInstr == null)
            {
                oInstr = Program.GetInstrument(sInstrName, 'L');
                bLastOnly = true;
            }
            if (oInstr == null)
            {
                return;
            }
            if (GetTickListViewItem(selectedItem.Text) != null)
            {
                //если уже есть подписка, при клике отписка, если не задувать инструменты, которые
                //необходимы для правильной оценки позиций и вывода в закладку тиков
                if (bLastOnly)
                {
                    //футурсово
                    Program.m_oQuotesServer.UnsubscribeInstrument(sInstrName, 'L');
                    Program.m_oQuotesServer.UnsubscribeInstrument(sInstrName, 'P');
                }
                else
                {
                    // The chart instrument stays subscribed while the tick chart is on; clicking
                    // it changes nothing.
                    if ((sInstrName == Program.m_config.msTickGraphInstrument) &&
                         Program.m_config.TickGraphicsEnable)
                    {
                        return;
                    }
                    // The instrument is also kept when any open position uses it by name or as its
                    // non-blank sXQuote.
                    foreach (CPosition Pos in Program.m_oClient.oAccount.m_arPositions)
                    {
                        if ((Pos.oInstrument.sName == sInstrName) ||
                            ((Pos.oInstrument.sXQuote.Trim() != "") && (Pos.oInstrument.sXQuote == sInstrName)))
                            return;
                    }
                    Program.m_oQuotesServer.UnsubscribeInstrument(sInstrName, 'A');
                    Program.m_oQuotesServer.UnsubscribeInstrument(sInstrName, 'B');
                }
            }
            else
            {
                // New subscriptions use the same field pairs as the removals above.
                if (bLastOnly)
                {
                    //футурсово
                    Program.m_oQuotesServer.SubscribeInstrument(sInstrName, 'L');
                    Program.m_oQuotesServer.SubscribeInstrument(sInstrName, 'P');
                }
                else
                {
                    Program.m_oQuotesServer.SubscribeInstrument(sInstrName, 'A');
                    Program.m_oQuotesServer.SubscribeInstrument(sInstrName, 'B');
                }
            }
            // The subscription changes are sent in one request, then the table refresh adds or
            // drops the row.
            Program.m_oQuotesServer.UpdateInstrumentsData();
            UpdateSubscribedInstrument();
        }

        /// <summary>
        /// Adds each news item not yet published to the list once and marks it published, then
        /// widens the time column when needed. Errors go to Program.ExceptionMessage.
        /// </summary>
        public void UpdateNewsList()
        {
            try
            {
                if ((Program.m_oNewsServer != null) && (Program.m_oNewsServer.m_arNews != null))
                {
                    foreach (CNews oNews in Program.m_oNewsServer.m_arNews)
                    {
                        if (!oNews.bIsPublished)
                        {
                            ListViewItem item = new ListViewItem(oNews.dtDateTime.ToShortTimeString());
                            item.SubItems.Add(oNews.sText);
                            item.SubItems.Add(oNews.dtDateTime.ToString());
                            item.Tag = oNews;
                            if (oNews.bRed)
                            {
                                item.ForeColor = System.Drawing.Color.Red;
                            }
                            if (!oNews.m_bReaded)
                            {
                                item.BackColor = System.Drawing.Color.LightBlue;
                            }
                            else
                            {
                                item.BackColor = System.Drawing.Color.White;
                            }
                            // An item newer than the current top row goes to the top; otherwise it
                            // is appended. The top row's full timestamp sits in sub-item 2, which
                            // has no column, and is parsed back with the current culture. With a
                            // top row at 10:00, a new 10:05 goes first and a new 09:55 goes last.
                            if ((newsListView.Items.Count != 0) && (oNews.dtDateTime > DateTime.Parse(newsListView.Items[0].SubItems[2].Text)))
                            {
                                newsListView.Items.Insert(0, item);
                            }
                            else
                            {
                                newsListView.Items.Add(item);
                            }
                            // Once marked, an item is skipped by later calls and is not added
                            // again.
                            oNews.bIsPublished = true;
                        }
                        //корректировка ширины колонки времени
                        Bitmap oBitmap = new Bitmap(300, 200);
                        // Runs for every news entry, published or not: the short time is measured
                        // in 11-point Tahoma on a scratch bitmap, and column 0 only ever grows to
                        // fit it.
                        Graphics oGraphics = Graphics.FromImage(oBitmap);
                        SizeF oSizeF = oGraphics.MeasureString(oNews.dtDateTime.ToShortTimeString(),
                                                               new System.Drawing.Font("Tahoma", 11F,
                                                               FontStyle.Regular));
                        if (newsListView.Columns[0].Width < oSizeF.Width)
                        {
                            newsListView.Columns[0].Width = (int)(oSizeF.Width);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Opening an item marks it read and clears its highlight. Extended items are shown through
        /// the news server, and short ones through ShowNewsForm.
        /// </summary>
        private void OnNewsListSelectedIndexChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = newsListView.SelectedIndices;
            if (indices.Count == 1)
            {
                newsListView.Items[indices[0]].BackColor = System.Drawing.Color.White;
                CNews oNews = (CNews)newsListView.Items[indices[0]].Tag;
                oNews.m_bReaded = true;
                if (oNews.bExtended)
                {
                    Program.m_oNewsServer.ShowExtendedNews(oNews);
                }
                else
                {
                    Program.m_oNewsServer.m_sExtendedNews = oNews.sText;
                    ShowNewsForm();
                }
                // Repaints the list so that the cleared background shows at once.
                newsListView.Update();
            }
        }

        /// <summary>
        /// In dealing mode and with exactly one row selected, opens a new-position form for that
        /// row's instrument. The quotes context menu uses it too.
        /// </summary>
        private void tickListItemActive(object sender, EventArgs e)
        {
            if (Program.m_config.DealingEnable)
            {
                System.Windows.Forms.ListView.SelectedIndexCollection indices = ticksListView.SelectedIndices;
                if (indices.Count == 1)
                {
                    ListViewItem item = ticksListView.Items[indices[0]];
                    Program.m_oNewPositionForm = new NewPositionForm();
                    // Passes the text of sub-item 1, which is the full name while the instrument
                    // column is shown.
                    Program.m_oNewPositionForm.sCurrentInstrumentName = item.SubItems[1].Text;
                    Program.m_oNewPositionForm.Show();
                }
            }
        }

        /// <summary>
        /// Opens a new-position form, preset from the selected position when exactly one row is
        /// selected. Both entries of the positions context menu land here as well.
        /// </summary>
        private void positionListViewItemActivate(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = positionsListView.SelectedIndices;
            Program.m_oNewPositionForm = new NewPositionForm();
            if (indices.Count == 1)
            {
                Program.m_oNewPositionForm.SetPositionAsDefault(Program.m_oClient.oAccount.m_arPositions[indices[0]]);
            }
            Program.m_oNewPositionForm.Show();
        }

        /// <summary>
        /// Activating an order row opens the order form, except for DONE or CANCELLED orders, where
        /// it asks whether to remove the order instead. With no single selection an empty order
        /// form opens.
        /// </summary>
        private void orderListViewItemActivate(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            if (oOrder != null)
            {
                if (oOrder.nState == ORDER_STATE.DONE ||
                    oOrder.nState == ORDER_STATE.CANCELLED)
                {
                    string sAdd;
                    if (oOrder.nState == ORDER_STATE.DONE)
                    {
                        sAdd = Program.m_oLocalization.sDeleteDoneOrder;
                    }
                    else
                    {
                        sAdd = Program.m_oLocalization.sDeleteCancelledOrder;
                    }
                    if (MessageBox.Show(sAdd + " ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // Removal goes through the dealer server; this method does not touch the
                        // list itself.
                        Program.m_oDealerServer.RemoveDoneOrder(oOrder);
                    }
                }
                else
                {
                    Program.m_oNewOrderForm.Show();
                }
            }
            else
            {
                Program.m_oNewOrderForm.Show();
            }
        }

        /// <summary>
        /// Saves every column width of the three lists into the config in column order, for
        /// CreateForm to restore by index.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            Program.m_config.arPositionsListViewColumnsWidth.Clear();
            foreach (ColumnHeader oColumn in positionsListView.Columns)
            {
                Program.m_config.arPositionsListViewColumnsWidth.Add(oColumn.Width);
            }

            Program.m_config.arOrdersListViewColumnsWidth.Clear();
            foreach (ColumnHeader oColumn in ordersListView.Columns)
            {
                Program.m_config.arOrdersListViewColumnsWidth.Add(oColumn.Width);
            }

            Program.m_config.arTickListViewColumnsWidth.Clear();
            foreach (ColumnHeader oColumn in ticksListView.Columns)
            {
                Program.m_config.arTickListViewColumnsWidth.Add(oColumn.Width);
            }
        }

        /// <summary>
        /// Opens the order form, preset from the selected order when exactly one is selected and
        /// empty otherwise.
        /// </summary>
        private void OnOrderMenuItemClick(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            Program.m_oNewOrderForm.Show();
        }

        /// <summary>
        /// The OCO and if-done forms open empty; they do not look at the current selection.
        /// </summary>
        private void OnOCOOrderMenuItemClick(object sender, EventArgs e)
        {
            Program.m_oNewOCOOrderForm = new NewOCOOrderForm();
            Program.m_oNewOCOOrderForm.Show();
        }

        private void OnIfDoneOrderMenuItemClick(object sender, EventArgs e)
        {
            Program.m_oNewIDOrderForm = new NewIDOrderForm();
            Program.m_oNewIDOrderForm.Show();
        }

        /// <summary>
        /// Updates the chart from current data without recalculating indicators, then repaints the
        /// graph tab.
        /// </summary>
        public void UpdateGraphic()
        {
            try
            {
                if (m_oGraphic != null)
                {
                    m_oGraphic.Update();
                    GraphPage.Refresh();
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Like UpdateGraphic, but recalculates the indicators first, since new history changes
        /// their input.
        /// </summary>
        public void HistoryDataReceived()
        {
            try
            {
                if (m_oGraphic != null)
                {
                    m_oGraphic.CalculateIndicators();
                    m_oGraphic.Update();
                    GraphPage.Refresh();
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Graph-tab painting and mouse events are forwarded to the chart object only when it
        /// exists.
        /// </summary>
        private void OnGraphTabPaint(object sender, PaintEventArgs e)
        {
            if (m_oGraphic != null)
                m_oGraphic.OnPaint(sender, e);
        }

        private void OnGraphTickPaint(object sender, PaintEventArgs e)
        {
            if (mTickGraphic != null)
                mTickGraphic.OnPaint(sender, e);
        }

        /// <summary>
        /// Updates the tick chart and repaints QuotesPage, so that OnGraphTickPaint draws the
        /// result.
        /// </summary>
        public void UpdateTickGraphic()
        {
            if (mTickGraphic != null)
            {
                try
                {
                    mTickGraphic.Update();
                    QuotesPage.Refresh();
                }
                catch (System.Exception ex)
                {
                    Program.ExceptionMessage(ex);
                }
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_oGraphic != null)
                m_oGraphic.OnMouseMove(sender, e);
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (m_oGraphic != null)
                m_oGraphic.OnMouseDown(sender, e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (m_oGraphic != null)
                m_oGraphic.OnMouseUp(sender, e);
        }

        /// <summary>
        /// Flag bits for the PlaySound call. PlayMusic combines SND_FILENAME and SND_ASYNC, and
        /// adds SND_LOOP for repeating alerts.
        /// </summary>
        enum FlagsForSound
        {
            SND_SYNC = 0x0000,  /* play synchronously (default) */
            SND_ASYNC = 0x0001,  /* play asynchronously */
            SND_NODEFAULT = 0x0002,  /* silence (!default) if sound not found */
            SND_MEMORY = 0x0004,  /* pszSound points to a memory file */
            SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
            SND_NOSTOP = 0x0010,  /* don't stop any currently playing sound */
            SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
            SND_ALIAS = 0x00010000, /* name is a registry alias */
            SND_ALIAS_ID = 0x00110000, /* alias is a predefined ID */
            SND_FILENAME = 0x00020000, /* name is file name */
            SND_RESOURCE = 0x00040004  /* name is resource name or atom */
        }

        /// <summary>
        /// PlaySound from the Windows CE core library CoreDll.DLL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        static extern int WCE_PlaySound(string szSound, IntPtr hMod, int flags);

        /// <summary>
        /// Sub-item indices in AlertsListView rows. Index 0 is the image column, so the enum starts
        /// at 1.
        /// </summary>
        enum AlertsListViewColumns
        {
            Instrument = 1,
            Price,
            Status,
            Signal
        }

        /// <summary>
        /// Index values used to reach entries of m_oAlertContextMenu in CheckItemsInContextMenu.
        /// </summary>
        enum ALERT_CONTEXT_MENU
        {
            PauseAlert,
            ResumeAlert,
            ChangeAlert,
            PauseAll,
            ResumeAll
        }

        /// <summary>
        /// MenuItem carrying an id that the Popup handlers match, an order number, and a string
        /// value used by the tick-field menu. The parameterless constructor sets the defaults -1,
        /// -1 and ""; the other constructor leaves SValue null.
        /// </summary>
        class CMenuItem : System.Windows.Forms.MenuItem
        {
            int miId;
            int miOrder;
            string msValue;

            public CMenuItem()
            {
                miId = -1;
                miOrder = -1;
                this.Text = "";
                msValue = "";
            }

            public CMenuItem(int aiId, int aiOrder, string asName)
            {
                miId = aiId;
                miOrder = aiOrder;
                this.Text = asName;
            }

            public int Id
            {
                set { miId = value; }
                get { return miId; }
            }

            public int IOrder
            {
                set { miOrder = value; }
                get { return miOrder; }
            }

            public string SValue
            {
                set { msValue = value; }
                get { return msValue; }
            }
        }

        /// <summary>
        /// One queued subscription request: an instrument name and a field letter.
        /// </summary>
        class CInstr
        {
            public string msName;
            public char mcField;

            public CInstr(string asName, char acField)
            {
                msName = asName;
                mcField = acField;
            }
        }

        /// <summary>
        /// After the question, removes the selected alert from both the config and the list at the
        /// same index, which keeps them aligned, and refreshes the button states. Nothing is
        /// removed unless exactly one alert is selected.
        /// </summary>
        private void RemoveAlertButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Program.m_oLocalization.sRemoveAlertQuestion + " ?",
                    "BrameRo",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                System.Windows.Forms.ListView.SelectedIndexCollection indices = AlertsListView.SelectedIndices;
                if (indices.Count == 1)
                {
                    Program.m_config.arAlerts.RemoveAt(indices[0]);
                    AlertsListView.Items.RemoveAt(indices[0]);
                    UpdateAlerts();
                }
            }
        }

        /// <summary>
        /// Shows the account restrictions dialog only when the account lists at least one
        /// restriction.
        /// </summary>
        public void ShowAccountRestrictsForm()
        {
            if ((Program.m_oClient != null) && (Program.m_oClient.oAccount.m_arRestricts.Count != 0))
            {
                AccountRestrictsForm form = new AccountRestrictsForm();
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the dealer's message modally when Program.m_sDealerMessage is non-empty and has
        /// not been shown yet.
        /// </summary>
        public void ShowDealerMessage()
        {
            if (!Program.m_bDealerMessageShown)
            {
                string sDealerMessage = Program.m_sDealerMessage;
                // An empty message leaves the flag unset, so a message that arrives later can
                // still be shown by a later call.
                if (sDealerMessage.Length > 0)
                {
                    // set first: the other server's message comes while this one is shown
                    Program.m_bDealerMessageShown = true;
                    MessageForm form = new MessageForm();
                    form.SetText(sDealerMessage);
                    form.ShowDialog();
                }
            }
        }

        private void menuItemSwapInfo_Click(object sender, EventArgs e)
        {
            ShowSwapInfoForm();
        }

        public void ShowSwapInfoForm()
        {
            InformationForm oForm = new InformationForm();
            oForm.ShowDialog();
        }

        private void menuItemReports_Click(object sender, EventArgs e)
        {
            Program.m_oRequestReportForm = new RequestReportForm();
            Program.m_oRequestReportForm.ShowForm();
        }

        private void menuItemProperties_Click(object sender, EventArgs e)
        {
            PropertiesForm oForm = new PropertiesForm();
            oForm.ShowDialog();
        }

        /// <summary>
        /// Shows Program.m_oNewsServer.m_sExtendedNews in a plain modal window filled by a
        /// read-only, scrollable text box, then returns focus to the news list. An empty text shows
        /// nothing.
        /// </summary>
        public void ShowNewsForm()
        {
            if ((Program.m_oNewsServer != null) && (Program.m_oNewsServer.m_sExtendedNews.Length > 0))
            {
                Form form = new Form();
                TextBox textBox = new TextBox();
                textBox.BackColor = System.Drawing.Color.White;
                textBox.AcceptsReturn = true;
                textBox.Multiline = true;
                textBox.ReadOnly = true;
                textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                textBox.Size = new System.Drawing.Size(233, 207);
                textBox.Dock = DockStyle.Fill;
                textBox.Text = Program.m_oNewsServer.m_sExtendedNews;
                form.Controls.Add(textBox);
                form.ShowDialog();
                newsListView.Focus();
            }
        }

        /// <summary>
        /// Handles a new chart instrument: stores it in the config, subscribes its A and B fields
        /// when the config lists none of its chart fields as subscribed, and reloads the tick
        /// history.
        /// </summary>
        private void InstrComboBoxChange(object sender, EventArgs e)
        {
            Program.m_config.msTickGraphInstrument = InstrComboBox.SelectedItem.ToString();
            bool bIsSubscribed = false;
            // Config entries have the form name, space, field, such as "CHF A". With chart fields
            // A and B, a match on either one counts as subscribed.
            for (var i = 0; i < Program.m_config.arSubscribedInstruments.Count; ++i)
            {
                foreach (string sTickGraphField in Program.m_config.arTickGraphField)
                {
                    string sCurInstr = Program.m_config.msTickGraphInstrument + " " + sTickGraphField;
                    if (Program.m_config.arSubscribedInstruments[i] == sCurInstr)
                    {
                        bIsSubscribed = true;
                        break;
                    }
                }
                if (bIsSubscribed)
                {
                    break;
                }
            }
            if (!bIsSubscribed)
            {
                //Для корректировки котировок
                Program.m_oQuotesServer.SubscribeInstrument(Program.m_config.msTickGraphInstrument, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(Program.m_config.msTickGraphInstrument, 'B');
                // An instrument the quotes server has requested before brings no LIST reply,
                // which would update the tick chart.
                bool bRequested = Program.m_config.arSubscribedInstruments.TrueForAll(Program.m_oQuotesServer.m_arSubscribedInstruments.Contains);
                Program.m_oQuotesServer.UpdateInstrumentsData();
                if (bRequested)
                    UpdateTickData();
                UpdateSubscribedInstrument();
            }
            else
            {
                // The instrument is already subscribed, so only the tick history is requested
                // again.
                UpdateTickData();
            }

        }

        /// <summary>
        /// Points the tick chart at the configured instrument and field list, then asks the quotes
        /// server for that instrument's tick history. Errors go to Program.ExceptionMessage.
        /// </summary>
        private void UpdateTickData()
        {
            try
            {
                mTickGraphic.msName = Program.m_config.msTickGraphInstrument;
                mTickGraphic.marTickGraphField = Program.m_config.arTickGraphField;
                Program.m_oQuotesServer.UpdateTickHistory(mTickGraphic.msName);
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        //Контекстное меню тиков
        private void fillTickContextMenu()
        {
            // Two checkable entries, bid then ask, tied to the config list arTickGraphField
            // through their SValue letters "B" and "A".
            mTickContextMenu = new ContextMenu();
            QuotesPage.ContextMenu = mTickContextMenu;
            //Для Bid
            CMenuItem itemTickB = new CMenuItem();
            itemTickB.Text = Program.m_oLocalization.sBid;
            itemTickB.SValue = "B";
            if (Program.m_config.arTickGraphField.Contains(itemTickB.SValue))
            {
                itemTickB.Checked = true;
            }
            itemTickB.Click += new EventHandler(contextMenuTickGraphItem_Click);
            mTickContextMenu.MenuItems.Add(itemTickB);
            //Для Аск
            CMenuItem itemTickA = new CMenuItem();
            itemTickA.Text = Program.m_oLocalization.sAsk;
            itemTickA.SValue = "A";
            if (Program.m_config.arTickGraphField.Contains(itemTickA.SValue))
            {
                itemTickA.Checked = true;
            }
            itemTickA.Click += new EventHandler(contextMenuTickGraphItem_Click);
            mTickContextMenu.MenuItems.Add(itemTickA);
        }

        //Контекстное меню тик
        private void contextMenuTickGraphItem_Click(object sender, EventArgs e)
        {
            // Checking an entry adds its letter to the config and subscribes both fields of the
            // chart instrument. Unchecking removes it only while another entry stays checked, so
            // at least one field remains selected.
            CMenuItem selMenuItem = (CMenuItem)sender;
            if (selMenuItem.Checked == false)
            {
                selMenuItem.Checked = true;
                //Добавить в конфиг
                Program.m_config.arTickGraphField.Add(selMenuItem.SValue);
                Program.m_oQuotesServer.SubscribeInstrument(Program.m_config.msTickGraphInstrument, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(Program.m_config.msTickGraphInstrument, 'B');
            }
            else
            {
                // Every item in this menu is a CMenuItem built by fillTickContextMenu, so the cast
                // in the loop holds.
                foreach (CMenuItem item in mTickContextMenu.MenuItems)
                {
                    if (item != selMenuItem)
                        if (item.Checked)
                        {
                            selMenuItem.Checked = false;
                            //Удалить из конфига
                            Program.m_config.arTickGraphField.Remove(selMenuItem.SValue);
                        }
                }
            }
        }

        /// <summary>
        /// Lists each A or L instrument by its sName, leaving out names that start with '.', and
        /// preselects the configured chart instrument. The change handler is attached last, so the
        /// preselection does not trigger InstrComboBoxChange.
        /// </summary>
        private void BuildInstrComboBox()
        {
            foreach (CQuotesInstrument oInstr in Program.m_arQuotesInstruments)
            {
                if ((oInstr.cField == 'A') || (oInstr.cField == 'L'))
                    if (!oInstr.sName.StartsWith("."))
                    {
                        InstrComboBox.Items.Add(oInstr.sName);
                        if (Program.m_config.msTickGraphInstrument == oInstr.sName)
                        {
                            InstrComboBox.SelectedItem = oInstr.sName;
                        }
                    }
            }

            InstrComboBox.SelectedValueChanged += new System.EventHandler(InstrComboBoxChange);
        }

        /// <summary>
        /// Timer callback: subscribes the queued instruments and, when UpdateInstrumentsData
        /// reports success, clears the queue and stops the timer. Otherwise the queue stays for the
        /// next tick, five seconds later.
        /// </summary>
        public void HistoryTicker(object stateInfo)
        {
            try
            {
                if (marInstrForsubscription.Count > 0)
                {
                    foreach (CInstr oInstr in marInstrForsubscription)
                    {
                        Program.m_oQuotesServer.SubscribeInstrument(oInstr.msName, oInstr.mcField);
                    }
                    bool bSubscribed = Program.m_oQuotesServer.UpdateInstrumentsData();
                    if (bSubscribed)
                    {
                        marInstrForsubscription.Clear();
                        if (mHistoryTickTimer != null)
                        {
                            mHistoryTickTimer.Dispose();
                            mHistoryTickTimer = null;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        //Quotes
        private void fillQuotesContextMenu()
        {
            // Context menu of the quotes table; its Popup handler enables both entries only when
            // exactly one row is selected.
            mQuotesContextMenu = new ContextMenu();
            ticksListView.ContextMenu = mQuotesContextMenu;
            mQuotesContextMenu.Popup += new EventHandler(setQuotesEnabledItems);
            //Добавить позицию
            CMenuItem itemQuotesAddDeal = new CMenuItem();
            itemQuotesAddDeal.Id = CM_QUOTES_ADDDEAL;
            itemQuotesAddDeal.Text = Program.m_oLocalization.sQuotesAddDeal;
            // Adding a position from this menu reuses the row-activation handler.
            itemQuotesAddDeal.Click += new EventHandler(this.tickListItemActive);
            mQuotesContextMenu.MenuItems.Add(itemQuotesAddDeal);
            //Добавить ордер
            CMenuItem itemQuotesAddOrder = new CMenuItem();
            itemQuotesAddOrder.Id = CM_QUOTES_ADDORDER;
            itemQuotesAddOrder.Text = Program.m_oLocalization.sQuotesAddOrder;
            itemQuotesAddOrder.Click += new EventHandler(this.OnOrderQuotes);
            mQuotesContextMenu.MenuItems.Add(itemQuotesAddOrder);
        }

        /// <summary>
        /// Both entries get the same state: enabled for exactly one selected row, disabled for none
        /// or several.
        /// </summary>
        private void setQuotesEnabledItems(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ticksListView.SelectedIndices;
            bool bSelected = false;
            if (indices.Count == 1)
            {
                bSelected = true;
            }
            foreach (CMenuItem item in mQuotesContextMenu.MenuItems)
            {
                switch (item.Id)
                {
                    case CM_QUOTES_ADDDEAL:
                        if (bSelected)
                        {
                            item.Enabled = true;
                        }
                        else
                        {
                            item.Enabled = false;
                        }
                        break;
                    case CM_QUOTES_ADDORDER:
                        if (bSelected)
                        {
                            item.Enabled = true;
                        }
                        else
                        {
                            item.Enabled = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the order form for the selected quote row's instrument, and does nothing unless
        /// exactly one row is selected.
        /// </summary>
        private void OnOrderQuotes(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ticksListView.SelectedIndices;
            if (indices.Count == 1)
            {
                ListViewItem item = ticksListView.Items[indices[0]];
                Program.m_oNewOrderForm = new NewOrderForm();
                Program.m_oNewOrderForm.sCurrentInstrumentName = item.SubItems[1].Text;
                Program.m_oNewOrderForm.Show();
            }
        }

        //Deal_Position
        private void fillDealContextMenu()
        {
            // Context menu of the positions list: add is always enabled, and change only with
            // exactly one selected position.
            mDealContextMenu = new ContextMenu();
            positionsListView.ContextMenu = mDealContextMenu;
            mDealContextMenu.Popup += new EventHandler(setDealEnabledItems);
            //Добавить позицию
            CMenuItem itemDealAdd = new CMenuItem();
            itemDealAdd.Id = CM_ADDDEAL;
            itemDealAdd.Text = Program.m_oLocalization.sDealAdd;
            itemDealAdd.Click += new EventHandler(this.positionListViewItemActivate);
            mDealContextMenu.MenuItems.Add(itemDealAdd);
            //Изменить позицию
            CMenuItem itemDealChange = new CMenuItem();
            itemDealChange.Id = CM_CHANGEDEAL;
            itemDealChange.Text = Program.m_oLocalization.sDealChange;
            itemDealChange.Click += new EventHandler(this.positionListViewItemActivate);
            mDealContextMenu.MenuItems.Add(itemDealChange);
        }

        /// <summary>
        /// Only the change entry is switched; CM_ADDDEAL has no case and keeps its state.
        /// </summary>
        private void setDealEnabledItems(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = positionsListView.SelectedIndices;
            CPosition oPosition = null;
            if (indices.Count == 1)
            {
                oPosition = Program.m_oClient.oAccount.m_arPositions[indices[0]];
            }
            foreach (CMenuItem item in mDealContextMenu.MenuItems)
            {
                switch (item.Id)
                {
                    case CM_CHANGEDEAL:
                        if (oPosition != null)
                        {
                            item.Enabled = true;
                        }
                        else
                        {
                            item.Enabled = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Alert menu entries in the order change, pause, resume, pause all, resume all. The Popup
        /// handler enables the first three only while an alert is selected.
        /// </summary>
        private void fillAlertContextMenu()
        {
            CMenuItem itemAlertChange = new CMenuItem();
            itemAlertChange.Text = Program.m_oLocalization.sChange;
            itemAlertChange.Click += new EventHandler(onChangeAlertByContextMenu);
            m_oAlertContextMenu.MenuItems.Add(itemAlertChange);

            CMenuItem itemAlertPause = new CMenuItem();
            itemAlertPause.Text = Program.m_oLocalization.sPause;
            itemAlertPause.Click += new EventHandler(onPauseAlertByContextMenu);
            m_oAlertContextMenu.MenuItems.Add(itemAlertPause);

            CMenuItem itemAlertResume = new CMenuItem();
            itemAlertResume.Text = Program.m_oLocalization.sResume;
            itemAlertResume.Click += new EventHandler(onResumeAlertByContextMenu);
            m_oAlertContextMenu.MenuItems.Add(itemAlertResume);

            CMenuItem itemAlertPauseAll = new CMenuItem();
            itemAlertPauseAll.Text = Program.m_oLocalization.sPauseAll;
            itemAlertPauseAll.Click += new EventHandler(onPauseAll);
            m_oAlertContextMenu.MenuItems.Add(itemAlertPauseAll);

            CMenuItem itemAlertResumeAll = new CMenuItem();
            itemAlertResumeAll.Text = Program.m_oLocalization.sResumeAll;
            itemAlertResumeAll.Click += new EventHandler(onResumeAll);
            m_oAlertContextMenu.MenuItems.Add(itemAlertResumeAll);

            m_oAlertContextMenu.Popup += new EventHandler(CheckItemsInContextMenu);
        }

        // Order
        private void fillOrderContextMenu()
        {
            // Context menu of the orders list with add, cancel, change and remove-executed
            // entries, tagged with the CM_ ids.
            mOrderContextMenu = new ContextMenu();
            ordersListView.ContextMenu = mOrderContextMenu;
            mOrderContextMenu.Popup += new EventHandler(setOrderEnabledItems);
            //Добавить ордер
            CMenuItem itemOrderAdd = new CMenuItem();
            itemOrderAdd.Id = CM_ADDORDER;
            itemOrderAdd.Text = Program.m_oLocalization.sOrderAdd;
            itemOrderAdd.Click += new EventHandler(this.onOrderAdd);
            mOrderContextMenu.MenuItems.Add(itemOrderAdd);
            //Удалить ордер
            CMenuItem itemOrderCancel = new CMenuItem();
            itemOrderCancel.Id = CM_DELORDER;
            itemOrderCancel.Text = Program.m_oLocalization.sOrderCancel;
            itemOrderCancel.Click += new EventHandler(this.onOrderCancel);
            mOrderContextMenu.MenuItems.Add(itemOrderCancel);
            //Изменить ордер
            CMenuItem itemOrderChange = new CMenuItem();
            itemOrderChange.Id = CM_CHANGEORDER;
            itemOrderChange.Text = Program.m_oLocalization.sOrderChange;
            itemOrderChange.Click += new EventHandler(this.onOrderChange);
            mOrderContextMenu.MenuItems.Add(itemOrderChange);
            //Удалить исполненный
            CMenuItem itemOrderRemoveExecuted = new CMenuItem();
            itemOrderRemoveExecuted.Id = CM_DELEXECUTED;
            itemOrderRemoveExecuted.Text = Program.m_oLocalization.sOrderRemoveExecuted;
            itemOrderRemoveExecuted.Click += new EventHandler(this.OnOrderRemoveExecuted);
            mOrderContextMenu.MenuItems.Add(itemOrderRemoveExecuted);
        }

        /// <summary>
        /// Enables entries by the single selected order: remove-executed only for DONE or
        /// CANCELLED, cancel and change only for other states. Add has no case and stays enabled.
        /// </summary>
        private void setOrderEnabledItems(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            foreach (CMenuItem item in mOrderContextMenu.MenuItems)
            {
                switch (item.Id)
                {
                    case CM_DELEXECUTED:
                        if ((oOrder != null) &&
                            (oOrder.nState == ORDER_STATE.DONE ||
                            oOrder.nState == ORDER_STATE.CANCELLED))
                        {
                            item.Enabled = true;
                        }
                        else
                        {
                            item.Enabled = false;
                        }
                        break;
                    case CM_DELORDER:
                        if ((oOrder != null) &&
                            (oOrder.nState == ORDER_STATE.DONE ||
                            oOrder.nState == ORDER_STATE.CANCELLED))
                        {
                            item.Enabled = false;
                        }
                        else
                            if (oOrder == null)
                            {
                                item.Enabled = false;
                            }
                            else
                            {
                                item.Enabled = true;
                            }
                        break;

                    case CM_CHANGEORDER:
                        if ((oOrder != null) &&
                            (oOrder.nState == ORDER_STATE.DONE ||
                            oOrder.nState == ORDER_STATE.CANCELLED))
                        {
                            item.Enabled = false;
                        }
                        else
                            if (oOrder == null)
                            {
                                item.Enabled = false;
                            }
                            else
                            {
                                item.Enabled = true;
                            }
                        break;
                }
            }
        }

        #region Alerts
        /// <summary>
        /// Pauses every alert that has not reached Done, then refreshes the status texts.
        /// </summary>
        private void onPauseAll(object sender, EventArgs e)
        {
            foreach (CAlert oAlert in Program.m_config.arAlerts)
            {
                if (oAlert.m_CurrentState != CAlert.AlertState.Done)
                {
                    oAlert.m_CurrentState = CAlert.AlertState.Pause;
                }
            }
            UpdateAlerts();
            AlertsListView.Refresh();
        }

        /// <summary>
        /// Puts every alert not in Done back to InWork, including ones that had not been paused.
        /// </summary>
        private void onResumeAll(object sender, EventArgs e)
        {
            foreach (CAlert oAlert in Program.m_config.arAlerts)
            {
                if (oAlert.m_CurrentState != CAlert.AlertState.Done)
                {
                    oAlert.m_CurrentState = CAlert.AlertState.InWork;
                }
            }
            UpdateAlerts();
            AlertsListView.Refresh();
        }

        /// <summary>
        /// Edits an alert by opening the add form preset with it. On OK the edited copy is appended
        /// and the old entry removed, so it moves to the end: editing index 0 of [a, b, c] gives
        /// [b, c, edited]. The list is cleared and rebuilt because its rows no longer match the
        /// config order.
        /// </summary>
        private void onChangeAlert(CAlert oAlert, int oldAlertIndex)
        {
            AddAlertForm oForm = new AddAlertForm(oAlert);
            if (TryAddNewAlert(oForm))
            {
                Program.m_config.arAlerts.RemoveAt(oldAlertIndex);
            }
            AlertsListView.Items.Clear();
            UpdateAlerts();
            AlertsListView.Refresh();
        }

        /// <summary>
        /// Edits the first selected alert. With nothing selected, indices[0] throws and the empty
        /// catch ends the click quietly.
        /// </summary>
        private void onChangeAlertByContextMenu(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = AlertsListView.SelectedIndices;
            CAlert oAlert = null;
            if (indices.Count != 0)
                oAlert = Program.m_config.arAlerts[indices[0]];

            try
            {
                onChangeAlert(oAlert, indices[0]);
            }
            catch { }
        }

        /// <summary>
        /// Pauses the first selected alert, whatever its current state.
        /// </summary>
        private void onPauseAlertByContextMenu(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = AlertsListView.SelectedIndices;
            CAlert oAlert = null;
            if (indices.Count != 0)
                oAlert = Program.m_config.arAlerts[indices[0]];
            oAlert.m_CurrentState = CAlert.AlertState.Pause;
        }

        /// <summary>
        /// Resumes the first selected alert only if it is paused. Neither this handler nor the
        /// pause handler refreshes the list, so the status text changes on the next UpdateAlerts.
        /// </summary>
        private void onResumeAlertByContextMenu(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = AlertsListView.SelectedIndices;
            CAlert oAlert = null;
            if (indices.Count != 0)
                oAlert = Program.m_config.arAlerts[indices[0]];
            if (oAlert.m_CurrentState == CAlert.AlertState.Pause)
            {
                oAlert.m_CurrentState = CAlert.AlertState.InWork;
            }
        }

        /// <summary>
        /// The three enum values 0 to 2 are always set together, and fillAlertContextMenu adds its
        /// three single-alert entries first. Those three entries therefore follow the selection,
        /// while pause all and resume all stay enabled.
        /// </summary>
        private void CheckItemsInContextMenu(object sender, EventArgs e)
        {
            if (AlertsListView.SelectedIndices.Count != 0)
            {
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.ResumeAlert].Enabled = true;
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.ChangeAlert].Enabled = true;
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.PauseAlert].Enabled = true;
            }
            else
            {
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.ResumeAlert].Enabled = false;
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.ChangeAlert].Enabled = false;
                m_oAlertContextMenu.MenuItems[(int)ALERT_CONTEXT_MENU.PauseAlert].Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Opens an empty order form.
        /// </summary>
        private void onOrderAdd(object sender, EventArgs e)
        {
            COrder oOrder = null;
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            Program.m_oNewOrderForm.Show();
        }

        /// <summary>
        /// Asks before cancelling the selected order through the dealer server; with no selection
        /// nothing happens. The order form is prepared here but not shown.
        /// </summary>
        private void onOrderCancel(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            if (oOrder != null)
            {
                if (MessageBox.Show(Program.m_oLocalization.sDeleteOrder + " ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    Program.m_oDealerServer.DelOrder(oOrder);
                }
            }
        }

        private void onOrderChange(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            Program.m_oNewOrderForm.Show();
        }

        /// <summary>
        /// The same confirmation and removal as the DONE and CANCELLED path of
        /// orderListViewItemActivate, started from the context menu.
        /// </summary>
        private void OnOrderRemoveExecuted(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = ordersListView.SelectedIndices;
            COrder oOrder = null;
            if (indices.Count == 1)
            {
                oOrder = Program.m_oClient.oAccount.m_arOrders[indices[0]];
            }
            Program.m_oNewOrderForm = new NewOrderForm();
            Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
            if (oOrder != null)
            {
                if (oOrder.nState == ORDER_STATE.DONE ||
                    oOrder.nState == ORDER_STATE.CANCELLED)
                {
                    string sAdd;
                    if (oOrder.nState == ORDER_STATE.DONE)
                    {
                        sAdd = Program.m_oLocalization.sDeleteDoneOrder;
                    }
                    else
                    {
                        sAdd = Program.m_oLocalization.sDeleteCancelledOrder;
                    }
                    if (MessageBox.Show(sAdd + " ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        Program.m_oDealerServer.RemoveDoneOrder(oOrder);
                    }
                }
            }
        }

        /// <summary>
        /// One template per optional quotes column: id, order number and localized caption.
        /// </summary>
        private void fillQuotesColumnsContextMenu()
        {
            mMenuItems = new List<CMenuItem>();
            mMenuItems.Add(new CMenuItem(C_TIME, 1, Program.m_oLocalization.sTime));
            mMenuItems.Add(new CMenuItem(C_BIDLAST, 2, Program.m_oLocalization.sBidLast));
            mMenuItems.Add(new CMenuItem(C_ASK, 3, Program.m_oLocalization.sAsk));
            mMenuItems.Add(new CMenuItem(C_PERCENT, 4, Program.m_oLocalization.sPercent));
            mMenuItems.Add(new CMenuItem(C_PREVRATE1, 5, Program.m_oLocalization.sPrevRate1));
            mMenuItems.Add(new CMenuItem(C_PREVRATE2, 6, Program.m_oLocalization.sPrevRate2));
            mMenuItems.Add(new CMenuItem(C_MAXRATETIME, 7, Program.m_oLocalization.sMaxRateTime));
            mMenuItems.Add(new CMenuItem(C_MINRATETIME, 8, Program.m_oLocalization.sMinRateTime));
            mMenuItems.Add(new CMenuItem(C_MAXRATE, 9, Program.m_oLocalization.sMaxRate));
            mMenuItems.Add(new CMenuItem(C_MINRATE, 10, Program.m_oLocalization.sMinRate));
            mMenuItems.Add(new CMenuItem(C_OPENRATE, 11, Program.m_oLocalization.sOpenRate));
        }

        /// <summary>
        /// Clicking any column header opens the column-choice menu, rebuilt from the templates with
        /// the chosen columns checked.
        /// </summary>
        private void ticksListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            contextMenuColumns.MenuItems.Clear();
            foreach (CMenuItem itemMenu in mMenuItems)
            {
                // New items are made from the templates on each click, so the templates themselves
                // never join a menu.
                CMenuItem itemColumn = new CMenuItem(itemMenu.Id, itemMenu.IOrder, itemMenu.Text);
                itemColumn.Click += new EventHandler(this.menuItemRate_Click);
                if (Program.m_config.arTickListViewColumns.Contains(itemMenu.Id))
                    itemColumn.Checked = true;
                contextMenuColumns.MenuItems.Add(itemColumn);
            }
            contextMenuColumns.Show(ticksListView, new System.Drawing.Point(45, 0));
        }

        /// <summary>
        /// Toggles a column in the config and forces a full table rebuild through
        /// mbCreateQuotesList.
        /// </summary>
        private void menuItemRate_Click(object sender, EventArgs e)
        {
            CMenuItem menItem = (CMenuItem)sender;
            if (Program.m_config.arTickListViewColumns.Contains(menItem.Id))
            {
                Program.m_config.arTickListViewColumns.Remove(menItem.Id);
            }
            else
            {
                Program.m_config.arTickListViewColumns.Add(menItem.Id);
                // Sorting keeps display order equal to id order: adding 10 and then 5 to [1, 2, 3,
                // 4] gives [1, 2, 3, 4, 5, 10].
                Program.m_config.arTickListViewColumns.Sort();
            }
            mbCreateQuotesList = true;
            UpdateSubscribedInstrument();
        }

        /// <summary>
        /// Default columns in ascending id order: instrument, time, bid/last, ask.
        /// </summary>
        private void setDefaultQuotesColumns()
        {
            Program.m_config.arTickListViewColumns.Add(C_INSTRUMENT);
            Program.m_config.arTickListViewColumns.Add(C_TIME);
            Program.m_config.arTickListViewColumns.Add(C_BIDLAST);
            Program.m_config.arTickListViewColumns.Add(C_ASK);
        }

        /// <summary>
        /// Rebuilds the table's columns from the config: the blank image column first, then one
        /// reused header per chosen id. With abSetWidth the data columns share the form width
        /// equally.
        /// </summary>
        private void createQuotesList(bool abSetWidth)
        {
            ticksListView.Columns.Clear();
            ticksListView.Columns.Add(columnHeader19);
            int i;
            for (i = 0; i < Program.m_config.arTickListViewColumns.Count; ++i)
            {
                int TickIndex = Program.m_config.arTickListViewColumns[i];
                switch (TickIndex)
                {
                    case C_INSTRUMENT:
                        columnHeader13.Text = Program.m_oLocalization.sInstrument;
                        ticksListView.Columns.Add(columnHeader13);
                        break;
                    case C_TIME:
                        columnHeader14.Text = Program.m_oLocalization.sTime;
                        ticksListView.Columns.Add(columnHeader14);
                        break;
                    case C_BIDLAST:
                        columnHeader15.Text = Program.m_oLocalization.sBidLast;
                        ticksListView.Columns.Add(columnHeader15);
                        break;
                    case C_ASK:
                        columnHeader16.Text = Program.m_oLocalization.sAsk;
                        ticksListView.Columns.Add(columnHeader16);
                        break;
                    case C_PERCENT:
                        columnHeader29.Text = Program.m_oLocalization.sPercent;
                        ticksListView.Columns.Add(columnHeader29);
                        break;
                    case C_PREVRATE1:
                        columnHeader30.Text = Program.m_oLocalization.sPrevRate1;
                        ticksListView.Columns.Add(columnHeader30);
                        break;
                    case C_PREVRATE2:
                        columnHeader31.Text = Program.m_oLocalization.sPrevRate2;
                        ticksListView.Columns.Add(columnHeader31);
                        break;
                    case C_MAXRATETIME:
                        columnHeader27.Text = Program.m_oLocalization.sMaxRateTime;
                        ticksListView.Columns.Add(columnHeader27);
                        break;
                    case C_MINRATETIME:
                        columnHeader28.Text = Program.m_oLocalization.sMinRateTime;
                        ticksListView.Columns.Add(columnHeader28);
                        break;
                    case C_MAXRATE:
                        columnHeader24.Text = Program.m_oLocalization.sMaxRate;
                        ticksListView.Columns.Add(columnHeader24);
                        break;
                    case C_MINRATE:
                        columnHeader25.Text = Program.m_oLocalization.sMinRate;
                        ticksListView.Columns.Add(columnHeader25);
                        break;
                    case C_OPENRATE:
                        columnHeader26.Text = Program.m_oLocalization.sOpenRate;
                        ticksListView.Columns.Add(columnHeader26);
                        break;
                }
            }
            //Установить значение в ширину для столбцов
            if (abSetWidth)
            {
                int wsizeCol;
                // Divides by the number of data columns, leaving out the image column: a 240-pixel
                // form with four data columns gives 60 pixels each. CreateForm passes true only
                // right after the four defaults are set, so the divisor there is four.
                wsizeCol = this.Width / (ticksListView.Columns.Count - 1);
                for (i = 1; i < (ticksListView.Columns.Count); ++i)
                {
                    ticksListView.Columns[i].Width = wsizeCol;
                }
            }
        }

        /// <summary>
        /// Opens an empty alert form and adds the alert on OK.
        /// </summary>
        private void AddAlertButton_Click(object sender, EventArgs e)
        {
            AddAlertForm oForm = new AddAlertForm();

            TryAddNewAlert(oForm);

            AlertsListView.Refresh();
        }

        /// <summary>
        /// Shows the alert form modally. On OK it builds a CAlert from the form's fields, appends
        /// it to the config, subscribes its instrument if needed and refreshes the list. It returns
        /// true only when an alert was added.
        /// </summary>
        private bool TryAddNewAlert(AddAlertForm form)
        {
            try
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The price is parsed with the en-US culture: "1.2345" is accepted, while
                    // "1,2345" throws FormatException and shows the input-error message.
                    float fPrice = float.Parse(form.PriceTextBox.Text, NumberStyles.Float, m_oCulture);
                    // The field letter is the first character of the type selection text; an empty
                    // text throws and ends in Program.ExceptionMessage.
                    CAlert oAlert = new CAlert(form.InstrumentCombo.Text, form.TypeCombo.Text[0], fPrice, form.SignalTextBox.Text,
                                               form.GetRule(), form.GetFutureState(), form.GetMusicCount());
                    Program.m_config.arAlerts.Add(oAlert);
                    CQuotesInstrument oInstr = Program.GetInstrument(oAlert.m_sInstrumentName, oAlert.m_cInstrumentField);
                    // Only an instrument not yet subscribed is subscribed. A name starting with
                    // '.' uses fields L and P, and any other name uses A and B.
                    if ((oInstr != null) && (!oInstr.bIsSubscribed))
                    {
                        //если это футурсы делаем следующее..
                        if (oInstr.sName[0] == '.')
                        {
                            Program.m_oQuotesServer.SubscribeInstrument(oInstr.sName, 'L');
                            Program.m_oQuotesServer.SubscribeInstrument(oInstr.sName, 'P');
                        }
                        else
                        {
                            Program.m_oQuotesServer.SubscribeInstrument(oInstr.sName, 'A');
                            Program.m_oQuotesServer.SubscribeInstrument(oInstr.sName, 'B');
                        }
                    }
                    // Sent even when nothing new was subscribed.
                    Program.m_oQuotesServer.UpdateInstrumentsData();
                    UpdateAlerts();
                    return true;
                }
            }
            catch (System.FormatException)
            {
                MessageBox.Show(Program.m_oLocalization.sErrorInputData);
            }
            catch (System.Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
            return false;
        }

        /// <summary>
        /// Appends one row for an alert: name, price at the instrument's precision (four digits
        /// when the instrument is unknown), state text and signal file name. Alerts on field A or L
        /// get arrow 0, others arrow 1.
        /// </summary>
        private void AppNewAlertToList(CAlert oAlert)
        {
            CQuotesInstrument oInstr = Program.GetInstrument(oAlert.m_sInstrumentName, oAlert.m_cInstrumentField);
            ListViewItem oItem = new ListViewItem("");
            oItem.SubItems.Add(oAlert.m_sInstrumentName);
            if (oInstr != null)
            {
                oItem.SubItems.Add(oAlert.m_fValue.ToString("F" + oInstr.nPrecisionDigits.ToString(), m_oCulture));
            }
            else
            {
                oItem.SubItems.Add(oAlert.m_fValue.ToString("F4", m_oCulture));
            }
            oItem.SubItems.Add(oAlert.m_CurrentState.ToString());
            // Shows only the part after the last backslash, so "\Sounds\alarm.wav" becomes
            // "alarm.wav"; a name without a backslash stays whole.
            oItem.SubItems.Add(oAlert.m_sSignalFileName.Substring(oAlert.m_sSignalFileName.LastIndexOf('\\') + 1));
            if (oAlert.m_cInstrumentField == 'A' || oAlert.m_cInstrumentField == 'L')
            {
                oItem.ImageIndex = 0;
            }
            else
            {
                oItem.ImageIndex = 1;
            }
            this.AlertsListView.Items.Add(oItem);
        }

        /// <summary>
        /// Keeps AlertsListView in step with the config. While the config has more alerts than
        /// rows, it appends the alert at the next index and calls itself again; otherwise it syncs
        /// each row's status text. Three alerts and one row lead to two recursive calls.
        /// </summary>
        public void UpdateAlerts()
        {
            if (Program.m_config.AlertsEnable)
            {
                if (Program.m_config.arAlerts.Count > AlertsListView.Items.Count)
                {
                    AppNewAlertToList(Program.m_config.arAlerts[AlertsListView.Items.Count]);
                    UpdateAlerts();
                }
                else
                {
                    // Relies on one row per alert at the same index; onChangeAlert clears the list
                    // before the rebuild so this still holds after reordering.
                    for (int i = 0; i < Program.m_config.arAlerts.Count; ++i)
                    {
                        if (Program.m_config.arAlerts[i].m_CurrentState.ToString() != AlertsListView.Items[i].SubItems[(int)AlertsListViewColumns.Status].Text)
                            this.AlertsListView.Items[i].SubItems[(int)AlertsListViewColumns.Status].Text = Program.m_config.arAlerts[i].m_CurrentState.ToString();
                    }
                }
                // Remove and change are disabled while the list is empty.
                if (AlertsListView.Items.Count == 0)
                {
                    RemoveAlertButton.Enabled = false;
                    ChangeAlertButton.Enabled = false;
                }
                else
                {
                    RemoveAlertButton.Enabled = true;
                    ChangeAlertButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Plays the alert's signal file without blocking. PlayAlways loops with flags 0x20000 | 1
        /// | 8 = 0x20009, PlayOne plays once with 0x20001, and PlayNone plays nothing.
        /// </summary>
        private void PlayMusic(CAlert oAlert)
        {
            switch (oAlert.m_MusicState)
            {
                case CAlert.MusicState.PlayAlways:
                    WCE_PlaySound(oAlert.m_sSignalFileName, IntPtr.Zero, (int)(FlagsForSound.SND_FILENAME | FlagsForSound.SND_ASYNC | FlagsForSound.SND_LOOP));
                    break;
                case CAlert.MusicState.PlayOne:
                    WCE_PlaySound(oAlert.m_sSignalFileName, IntPtr.Zero, (int)(FlagsForSound.SND_FILENAME | FlagsForSound.SND_ASYNC));
                    break;
                case CAlert.MusicState.PlayNone:
                    break;
            }
        }

        /// <summary>
        /// Tests each InWork alert against the current value of its instrument field. A triggered
        /// alert moves to its m_GoingToState and plays its signal; alerts in other states are
        /// skipped. With rule More, a threshold of 1.2000 and a value of 1.2003, the alert
        /// triggers.
        /// </summary>
        private void CheckAlerts()
        {
            if (Program.m_config.AlertsEnable)
            {
                foreach (CAlert oAlert in Program.m_config.arAlerts)
                {
                    if (oAlert.m_CurrentState == CAlert.AlertState.InWork)
                    {
                        CQuotesInstrument oInstr = Program.GetInstrument(oAlert.m_sInstrumentName, oAlert.m_cInstrumentField);
                        // Any rule other than More is treated as a lower-bound test with <=.
                        if (oAlert.m_UpAlert == CAlert.AlertRule.More)
                        {
                            if (oInstr.fValue >= oAlert.m_fValue)
                            {
                                // If the target state is InWork again, the alert fires on each
                                // later check while the condition holds.
                                oAlert.m_CurrentState = oAlert.m_GoingToState;
                                PlayMusic(oAlert);
                            }
                        }
                        else
                        {
                            if (oInstr.fValue <= oAlert.m_fValue)
                            {
                                oAlert.m_CurrentState = oAlert.m_GoingToState;
                                PlayMusic(oAlert);
                            }
                        }
                    }
                }
            }
            // UpdateAlerts makes its own AlertsEnable check, so with alerts off this call changes
            // nothing.
            UpdateAlerts();
        }

        /// <summary>
        /// Edits the first selected alert, and does nothing without a selection.
        /// </summary>
        private void ChangeAlertButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indices = AlertsListView.SelectedIndices;
            if (indices.Count != 0)
            {
                onChangeAlert(Program.m_config.arAlerts[indices[0]], indices[0]);
            }
        }
    }
}
