/*
 * Runs the login dialog. The constructor fills the form with the saved login, the version, the
 * selected language and the localized texts, then adds screen-rotation items to the main menu. OK,
 * Cancel and closing the form each set bOKStatus and signal
 * Program.m_oAuthenticationFormEndDialogEvent. OK also copies the typed login and password into
 * the fields behind sLogin and sPassword before signalling, and locks the inputs while label3
 * shows the connecting text. Changing the language combo stores the index in Config.LanguageID,
 * reloads the localization, and reapplies the texts and branding through InitializeCustumisation.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CustumisationsM;

namespace BrameRo
{
	public partial class AuthenticationForm : Form
	{
        /// <summary>
        /// Set true only by OKButton_Click; Cancel and Closing reset it to false before signalling.
        /// </summary>
        private bool m_bOKStatus;
        /// <summary>
        /// Filled from the text boxes only when OK is clicked, or through the setters; typing alone
        /// does not change these fields.
        /// </summary>
        private string m_sLogin;
        private string m_sPassword;

        private ContextMenu ScreenMenu;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Button OKButton;
        private Button CancelButton;
        private TextBox textBox1;
        private TextBox textBox2;
        private MainMenu mainMenu1;
        private Label label3;
        private Panel panel1;
        private Label label4;
        private Label label5;
        private ComboBox ChangeLanguageCombo;
        private LinkLabel linkLabel1;
        private LinkLabel lWebAdress;
        private PictureBox pictureBox2;
        private Label lFullProductName;
        private Label lCompanyName;
        private Label lNotes;
        private Label lProductName;
        private PictureBox pictureBox1;

        public AuthenticationForm()
		{
			m_bOKStatus = false;
			
			// InitializeComponent must run before any control is touched, since the sLogin setter
			// below writes into textBox1.
			InitializeComponent();
            InitializeCustumisation();

            label3.Hide();
			sLogin = Program.m_config.Login;
			// With a saved login, focus goes straight to the password box.
			if (sLogin.Length > 0)
				textBox2.Focus();

			label4.Text = BrameRo.Properties.Resources.Version;
			// The items are English, Russian and Chinese, so LanguageID 0, 1 and 2 map to them.
			// When this moves the index off its initial -1, SelectedIndexChanged fires, so
			// OnGUILangChange also runs during construction.
			ChangeLanguageCombo.SelectedIndex = Config.LanguageID;

			linkLabel1.Visible = true;
			label1.Text = Program.m_oLocalization.sAccount;
			label2.Text = Program.m_oLocalization.sPassword;
			CancelButton.Text = Program.m_oLocalization.sCancel;
			label3.Text = Program.m_oLocalization.sConnecting;
			linkLabel1.Text = Program.m_oLocalization.sCreateNewDemoAccount;
            AddMenu();
		}
        /// <summary>
        /// Adds four items to the form's main menu (mainMenu1), one per angle; each hands its
        /// degrees to CScreenRotate.ChangeMode.
        /// </summary>
        private void AddMenu()
        {
            ScreenMenu = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem item_0 = new System.Windows.Forms.MenuItem();
            item_0.Text = "0*";
            item_0.Click += new System.EventHandler(Rotate_0);

            System.Windows.Forms.MenuItem item_90 = new System.Windows.Forms.MenuItem();
            item_90.Text = "90*";
            item_90.Click += new System.EventHandler(Rotate_90);

            System.Windows.Forms.MenuItem item_180 = new System.Windows.Forms.MenuItem();
            item_180.Text = "180*";
            item_180.Click += new System.EventHandler(Rotate_180);

            System.Windows.Forms.MenuItem item_270 = new System.Windows.Forms.MenuItem();
            item_270.Text = "270*";
            item_270.Click += new System.EventHandler(Rotate_270);

            this.Menu.MenuItems.Add(item_0);
            this.Menu.MenuItems.Add(item_90);
            this.Menu.MenuItems.Add(item_180);
            this.Menu.MenuItems.Add(item_270);
        }

        void Rotate_0(object sender, System.EventArgs e)
        {
            CScreenRotate.ChangeMode(0);
        }
        void Rotate_90(object sender, System.EventArgs e)
        {
            CScreenRotate.ChangeMode(90);
        }
        void Rotate_180(object sender, System.EventArgs e)
        {
            CScreenRotate.ChangeMode(180);
        }
        void Rotate_270(object sender, System.EventArgs e)
        {
            CScreenRotate.ChangeMode(270);
        }

        private void InitializeCustumisation()
        {
            // Each call creates new Bitmaps and frees the old ones. This runs at start-up and again
            // on every language change.
            if (pictureBox1.Image != null)
                pictureBox1.Image.Dispose();
            if (pictureBox2.Image != null)
                pictureBox2.Image.Dispose();
            pictureBox1.Image = new Bitmap(Program.ApplicationCustumisation.GetPict(Custumisation.PictName.BigLogo));
            pictureBox2.Image = new Bitmap(Program.ApplicationCustumisation.GetPict(Custumisation.PictName.Lightning));
            // Branding text comes from the Custumisation.AllLang entry indexed by
            // Config.LanguageID, so it follows the combo selection.
            lCompanyName.Text = Custumisation.AllLang[BrameRo.Config.LanguageID].qsNameCompany;
            lProductName.Text = Custumisation.AllLang[BrameRo.Config.LanguageID].qsShortNameProduct;
            lFullProductName.Text = Custumisation.AllLang[BrameRo.Config.LanguageID].qsNameProductCompany;
            lWebAdress.Text = Custumisation.AllLang[BrameRo.Config.LanguageID].qsNameSite;

            lNotes.Text = "This program is distributed \"as is\".No warranty of any kind is expressed or implied. You use at your own risk. The author will not be liable for data loss, damages, loss of profits or any other kind of loss while using or misusing this softwares.";
        }

		public bool bOKStatus
		{
			get { return m_bOKStatus; }
			set { m_bOKStatus = value; }
		}

        public string sLogin
		{
			get { return m_sLogin; }
			// The setter also writes textBox1, keeping the field and the box in step when the
			// login is set from code.
			set 
			{ 
				m_sLogin = value;
				textBox1.Text = value;
			}
		}

		public string sPassword
		{
			get { return m_sPassword; }
			set 
			{
				// Writing textBox2 raises TextChanged, so a non-empty value also enables OK.
				m_sPassword = value;
				textBox2.Text = value;
			}
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// Status and credentials are stored before the event is set, so they are already in
			// place once the signal is seen.
			bOKStatus = true;
			m_sLogin = textBox1.Text;
			m_sPassword = textBox2.Text;

			// Inputs are locked, and label3, hidden since the constructor, now shows the
			// connecting text.
			textBox1.Enabled = false;
			textBox2.Enabled = false;
			OKButton.Enabled = false;
			ChangeLanguageCombo.Enabled = false;
			CancelButton.Enabled = false;
			linkLabel1.Hide();
			label3.Show();

			Program.m_oAuthenticationFormEndDialogEvent.Set();
			// Clearing the menu removes the rotation items added by AddMenu.
			mainMenu1.MenuItems.Clear();
		}

		/// <summary>
		/// Cancel reports failure through the same event as OK.
		/// </summary>
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			bOKStatus = false;
			Program.m_oAuthenticationFormEndDialogEvent.Set();
		}

		private void OnGUILangChange(object sender, System.EventArgs e)
		{
			// The combo index is used directly as the language ID.
			Config.LanguageID = ChangeLanguageCombo.SelectedIndex;
			CLocalization.Reload();
			// Reload runs before Instance is read, so Program.m_oLocalization holds the new
			// language's strings used below.
			Program.m_oLocalization = CLocalization.Instance;

			label1.Text = Program.m_oLocalization.sAccount;
			label2.Text = Program.m_oLocalization.sPassword;
			CancelButton.Text = Program.m_oLocalization.sCancel;
			label3.Text = Program.m_oLocalization.sConnecting;
			linkLabel1.Text = Program.m_oLocalization.sCreateNewDemoAccount;

            InitializeCustumisation();

			Refresh();
		}

		/// <summary>
		/// Opens the demo-account address for the current language through Process.Start, with no
		/// arguments.
		/// </summary>
		private void linkLabel1_Click(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start(Custumisation.AllLang[BrameRo.Config.LanguageID].RegisterDemoAccountUrl, null);
		}

        /// <summary>
        /// Closing reports failure the same way as Cancel; the close itself is not cancelled.
        /// </summary>
        private void AuthenticationForm_Closing(object sender, CancelEventArgs e)
        {
            bOKStatus = false;
            Program.m_oAuthenticationFormEndDialogEvent.Set();
        }

        /// <summary>
        /// Shows the site for the current language in a new modal form filled by a docked
        /// WebBrowser; ShowDialog blocks until that form closes.
        /// </summary>
        private void lWebAdress_Click_1(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Form webBrowserForm = new Form();
            System.Windows.Forms.WebBrowser webbrowser = new WebBrowser();
            webBrowserForm.Controls.Add(webbrowser);
            webbrowser.Dock = DockStyle.Fill;
            webbrowser.Url = new System.Uri(Custumisation.AllLang[BrameRo.Config.LanguageID].qsNameSiteForexAddress);
            webBrowserForm.ShowDialog();
        }

        /// <summary>
        /// OK is enabled only while the password is non-empty; the designer starts it disabled.
        /// </summary>
        private void textBox2_TextChanged(object sender, System.EventArgs e)
        {
            if (textBox2.Text.Length == 0) OKButton.Enabled = false;
            else OKButton.Enabled = true;
        }
	}
}
