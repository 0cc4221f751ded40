using System.Windows.Forms;

namespace BrameRo
{
    partial class AuthenticationForm
    {
        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lWebAdress = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lFullProductName = new System.Windows.Forms.Label();
            this.lCompanyName = new System.Windows.Forms.Label();
            this.lNotes = new System.Windows.Forms.Label();
            this.lProductName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ChangeLanguageCombo = new System.Windows.Forms.ComboBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(28, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 20);
            this.label1.Text = "Логин";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(28, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 20);
            this.label2.Text = "Пароль";
            // 
            // OKButton
            // 
            this.OKButton.Enabled = false;
            this.OKButton.Location = new System.Drawing.Point(21, 103);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(72, 20);
            this.OKButton.TabIndex = 20;
            this.OKButton.Text = "ОК";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(102, 103);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(72, 20);
            this.CancelButton.TabIndex = 21;
            this.CancelButton.Text = "Отмена";
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(112, 25);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 21);
            this.textBox1.TabIndex = 11;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(112, 50);
            this.textBox2.MaxLength = 20;
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(100, 21);
            this.textBox2.TabIndex = 12;
            this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(58, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(125, 14);
            this.label3.Text = "Идет подключение...";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lWebAdress);
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.lFullProductName);
            this.panel1.Controls.Add(this.lCompanyName);
            this.panel1.Controls.Add(this.lNotes);
            this.panel1.Controls.Add(this.lProductName);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(0, 129);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 139);
            // 
            // lWebAdress
            // 
            this.lWebAdress.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Underline);
            this.lWebAdress.Location = new System.Drawing.Point(142, 51);
            this.lWebAdress.Name = "lWebAdress";
            this.lWebAdress.Size = new System.Drawing.Size(95, 21);
            this.lWebAdress.TabIndex = 30;
            this.lWebAdress.Text = "lWebAdress";
            this.lWebAdress.Click += new System.EventHandler(this.lWebAdress_Click_1);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(187, 1);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(46, 42);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lFullProductName
            // 
            this.lFullProductName.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.lFullProductName.Location = new System.Drawing.Point(0, 46);
            this.lFullProductName.Name = "lFullProductName";
            this.lFullProductName.Size = new System.Drawing.Size(143, 26);
            this.lFullProductName.Text = "some usefull note";
            // 
            // lCompanyName
            // 
            this.lCompanyName.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lCompanyName.Location = new System.Drawing.Point(78, 24);
            this.lCompanyName.Name = "lCompanyName";
            this.lCompanyName.Size = new System.Drawing.Size(105, 19);
            this.lCompanyName.Text = "CompanyName";
            // 
            // lNotes
            // 
            this.lNotes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lNotes.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lNotes.Location = new System.Drawing.Point(0, 77);
            this.lNotes.Name = "lNotes";
            this.lNotes.Size = new System.Drawing.Size(240, 62);
            this.lNotes.Text = "some";
            // 
            // lProductName
            // 
            this.lProductName.Font = new System.Drawing.Font("Courier New", 16F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.lProductName.Location = new System.Drawing.Point(47, -2);
            this.lProductName.Name = "lProductName";
            this.lProductName.Size = new System.Drawing.Size(179, 30);
            this.lProductName.Text = "BrameRo";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(44, 42);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(3, 4);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(237, 16);
            this.linkLabel1.TabIndex = 10;
            this.linkLabel1.Text = "Зарегистрировать учебный счет";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.linkLabel1.Click += new System.EventHandler(this.linkLabel1_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(175, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 21);
            this.label4.Text = "ver";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(28, 78);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(66, 20);
            this.label5.Text = "Language";
            // 
            // ChangeLanguageCombo
            // 
            this.ChangeLanguageCombo.Items.Add("English");
            this.ChangeLanguageCombo.Items.Add("Russian");
            this.ChangeLanguageCombo.Items.Add("Chinese");
            this.ChangeLanguageCombo.Location = new System.Drawing.Point(112, 75);
            this.ChangeLanguageCombo.Name = "ChangeLanguageCombo";
            this.ChangeLanguageCombo.Size = new System.Drawing.Size(100, 22);
            this.ChangeLanguageCombo.TabIndex = 13;
            this.ChangeLanguageCombo.SelectedIndexChanged += new System.EventHandler(this.OnGUILangChange);
            // 
            // AuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.ChangeLanguageCombo);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);;
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "AuthenticationForm";
            this.Text = "BrameRo";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AuthenticationForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
