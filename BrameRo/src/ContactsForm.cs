/*
 * Shows an about and contacts screen whose branding comes from Custumisation: two logos, company
 * and product names, a website link, a fixed disclaimer and contact text, plus a version string
 * from resources. The constructor builds the designer layout, then overwrites its placeholder
 * texts and images in that order. Clicking the website link opens a modal window with a WebBrowser
 * pointed at the site address from the same language entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustumisationsM;

namespace BrameRo
{
	public class ContactsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label ContactsInfoLabel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.LinkLabel lWebAdress;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label lFullProductName;
		private System.Windows.Forms.Label lCompanyName;
		private System.Windows.Forms.Label lNotes;
		private System.Windows.Forms.Label lProductName;
		private System.Windows.Forms.PictureBox pictureBox1;
	
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Releases the designer container only on an explicit dispose, then lets the base form
		/// release the window.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
        
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label4 = new System.Windows.Forms.Label();
            this.ContactsInfoLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lWebAdress = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lFullProductName = new System.Windows.Forms.Label();
            this.lCompanyName = new System.Windows.Forms.Label();
            this.lNotes = new System.Windows.Forms.Label();
            this.lProductName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(153, 157);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(74, 17);
            this.label4.Text = "ver";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ContactsInfoLabel
            // 
            this.ContactsInfoLabel.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.ContactsInfoLabel.Location = new System.Drawing.Point(3, 174);
            this.ContactsInfoLabel.Name = "ContactsInfoLabel";
            this.ContactsInfoLabel.Size = new System.Drawing.Size(224, 142);
            this.ContactsInfoLabel.Text = "Contacts";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.lWebAdress);
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.lFullProductName);
            this.panel1.Controls.Add(this.lCompanyName);
            this.panel1.Controls.Add(this.lNotes);
            this.panel1.Controls.Add(this.lProductName);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(227, 171);
            // 
            // lWebAdress
            // 
            this.lWebAdress.Font = new System.Drawing.Font("Arial", 6F, System.Drawing.FontStyle.Underline);
            this.lWebAdress.Location = new System.Drawing.Point(53, 43);
            this.lWebAdress.Name = "lWebAdress";
            this.lWebAdress.Size = new System.Drawing.Size(126, 17);
            this.lWebAdress.TabIndex = 6;
            this.lWebAdress.Text = "lWebAdress";
            this.lWebAdress.Click += new System.EventHandler(this.lWebAdress_Click); 
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(173, 26);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(54, 48);
            // 
            // lFullProductName
            // 
            this.lFullProductName.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lFullProductName.Location = new System.Drawing.Point(53, 19);
            this.lFullProductName.Name = "lFullProductName";
            this.lFullProductName.Size = new System.Drawing.Size(126, 24);
            this.lFullProductName.Text = "some usefull note";
            // 
            // lCompanyName
            // 
            this.lCompanyName.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lCompanyName.Location = new System.Drawing.Point(3, 63);
            this.lCompanyName.Name = "lCompanyName";
            this.lCompanyName.Size = new System.Drawing.Size(105, 19);
            this.lCompanyName.Text = "CompanyName";
            // 
            // lNotes
            // 
            this.lNotes.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lNotes.Location = new System.Drawing.Point(0, 83);
            this.lNotes.Name = "lNotes";
            this.lNotes.Size = new System.Drawing.Size(227, 91);
            this.lNotes.Text = "Notes";
            // 
            // lProductName
            // 
            this.lProductName.Font = new System.Drawing.Font("Courier New", 16F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.lProductName.Location = new System.Drawing.Point(66, 0);
            this.lProductName.Name = "lProductName";
            this.lProductName.Size = new System.Drawing.Size(179, 30);
            this.lProductName.Text = "BrameRo";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(43, 43);
            // 
            // ContactsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ContactsInfoLabel);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "ContactsForm";
            this.Text = "Contacts";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		public ContactsForm()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the branding text and images replace the designer
			// placeholders.
			InitializeCustumisation();
			// Set last, so the version label shows the resource value and not the designer's "ver"
			// placeholder.
			label4.Text = Properties.Resources.Version;
		}

		private void InitializeCustumisation()
		{
			// Each logo becomes a new Bitmap built from the GetPict result for its PictName, the
			// small one in the top-left box and the big one on the right.
			this.pictureBox1.Image = new Bitmap(Program.ApplicationCustumisation.GetPict(Custumisation.PictName.SmallLogo));
			this.pictureBox2.Image =  new Bitmap(Program.ApplicationCustumisation.GetPict(Custumisation.PictName.BigLogo));

			// Every text lookup indexes AllLang by Config.LanguageID, so that ID must be a valid
			// index before this form is built.
			lCompanyName.Text = Custumisation.AllLang[Config.LanguageID].qsNameCompany;
			lProductName.Text = Custumisation.AllLang[Config.LanguageID].qsShortNameProduct;
			lFullProductName.Text = Custumisation.AllLang[Config.LanguageID].qsNameProductCompany;
			lWebAdress.Text = Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress;	

			// The disclaimer is a fixed English string, so unlike the other texts it does not
			// change with Config.LanguageID.
			this.lNotes.Text = "This program is distributed \"as is\".\n" +
				"no warranty of any kind is expressed or implied. You use at your own risk. \n" +
				"The author will not be liable for data loss, damages, loss of profits or any other kind of loss while using or misusing this software.";

			// Contact text goes into the label below the docked top panel.
			this.ContactsInfoLabel.Text = Custumisation.AllLang[Config.LanguageID].qsConnectInfo;
		}

		
		private void lWebAdress_Click_1(object sender, System.EventArgs e)
		{
			Form webForm    = new Form();
			WebBrowser webB = new WebBrowser();
			webForm.Controls.Add(webB);
			webB.Dock = DockStyle.Fill;
			// The site text is parsed as an absolute Uri, so a value without a scheme throws here
			// rather than opening the page.
			webB.Url  = new Uri(Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
			// Shown modally, so the contacts form stays blocked until the browser window is
			// closed.
			webForm.ShowDialog();
			webForm.Dispose();
		}

		/// <summary>
		/// This is the handler the designer wires to the link label's Click event.
		/// </summary>
		private void lWebAdress_Click(object sender, System.EventArgs e)
		{
			// Each click builds a new plain window with a WebBrowser docked to fill it; nothing is
			// reused between clicks.
			Form webForm = new Form();
			WebBrowser webB = new WebBrowser();
			webForm.Controls.Add(webB);
			webB.Dock = DockStyle.Fill;
			webB.Url = new Uri(Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
			webForm.ShowDialog();
			// A form shown with ShowDialog is not disposed when closed, so it is disposed here
			// once the dialog returns, which also releases the browser control it holds.
			webForm.Dispose();
		}
	}
}
