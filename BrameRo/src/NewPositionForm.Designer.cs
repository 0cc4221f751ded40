namespace BrameRo
{
    partial class NewPositionForm
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button oRequestButton;
        private System.Windows.Forms.Button oBuyButton;
        private System.Windows.Forms.Button oSellButton;
        private System.Windows.Forms.Button oCancelButton;
        private System.Windows.Forms.Timer m_oRequestValidTimer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label CurrentAskLabel;
        private System.Windows.Forms.Label CurrentBidLabel;
        private System.Windows.Forms.Timer timer1;

        /// 
        /// Clean up any resources being used.
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// 
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// 
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewPositionForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.oRequestButton = new System.Windows.Forms.Button();
            this.oBuyButton = new System.Windows.Forms.Button();
            this.oSellButton = new System.Windows.Forms.Button();
            this.oCancelButton = new System.Windows.Forms.Button();
            this.m_oRequestValidTimer = new System.Windows.Forms.Timer();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.CurrentAskLabel = new System.Windows.Forms.Label();
            this.CurrentBidLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(32, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 20);
            this.label1.Text = "Валюта";
            // 
            // comboBox1
            // 
            this.comboBox1.Location = new System.Drawing.Point(114, 55);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(86, 22);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.TextChanged += new System.EventHandler(this.OnInstrumentComboTextChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(32, 83);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 20);
            this.label2.Text = "Лот";
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.comboBox2.Items.Add("0.001");
            this.comboBox2.Items.Add("0.002");
            this.comboBox2.Items.Add("0.003");
            this.comboBox2.Items.Add("0.004");
            this.comboBox2.Items.Add("0.005");
            this.comboBox2.Items.Add("0.006");
            this.comboBox2.Items.Add("0.007");
            this.comboBox2.Items.Add("0.008");
            this.comboBox2.Items.Add("0.009");
            this.comboBox2.Items.Add("0.010");
            this.comboBox2.Items.Add("0.020");
            this.comboBox2.Items.Add("0.030");
            this.comboBox2.Items.Add("0.040");
            this.comboBox2.Items.Add("0.050");
            this.comboBox2.Items.Add("0.060");
            this.comboBox2.Items.Add("0.070");
            this.comboBox2.Items.Add("0.080");
            this.comboBox2.Items.Add("0.090");
            this.comboBox2.Items.Add("0.100");
            this.comboBox2.Items.Add("0.200");
            this.comboBox2.Items.Add("0.300");
            this.comboBox2.Items.Add("0.400");
            this.comboBox2.Items.Add("0.500");
            this.comboBox2.Items.Add("0.600");
            this.comboBox2.Items.Add("0.700");
            this.comboBox2.Items.Add("0.800");
            this.comboBox2.Items.Add("0.900");
            this.comboBox2.Items.Add("1.000");
            this.comboBox2.Items.Add("2.000");
            this.comboBox2.Items.Add("3.000");
            this.comboBox2.Items.Add("4.000");
            this.comboBox2.Items.Add("5.000");
            this.comboBox2.Items.Add("6.000");
            this.comboBox2.Items.Add("7.000");
            this.comboBox2.Items.Add("8.000");
            this.comboBox2.Items.Add("9.000");
            this.comboBox2.Items.Add("10.000");
            this.comboBox2.Location = new System.Drawing.Point(114, 83);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(86, 22);
            this.comboBox2.TabIndex = 1;
            this.comboBox2.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
            this.comboBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.comboBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            // 
            // oRequestButton
            // 
            this.oRequestButton.Location = new System.Drawing.Point(32, 139);
            this.oRequestButton.Name = "oRequestButton";
            this.oRequestButton.Size = new System.Drawing.Size(168, 20);
            this.oRequestButton.TabIndex = 3;
            this.oRequestButton.Text = "Запрос";
            this.oRequestButton.Click += new System.EventHandler(this.oRequestButton_Click);
            // 
            // oBuyButton
            // 
            this.oBuyButton.Enabled = false;
            this.oBuyButton.Location = new System.Drawing.Point(32, 165);
            this.oBuyButton.Name = "oBuyButton";
            this.oBuyButton.Size = new System.Drawing.Size(168, 20);
            this.oBuyButton.TabIndex = 3;
            this.oBuyButton.Text = "Купить";
            this.oBuyButton.Click += new System.EventHandler(this.oBuyButton_Click);
            // 
            // oSellButton
            // 
            this.oSellButton.Enabled = false;
            this.oSellButton.Location = new System.Drawing.Point(32, 191);
            this.oSellButton.Name = "oSellButton";
            this.oSellButton.Size = new System.Drawing.Size(168, 20);
            this.oSellButton.TabIndex = 3;
            this.oSellButton.Text = "Продать";
            this.oSellButton.Click += new System.EventHandler(this.oSellButton_Click);
            // 
            // oCancelButton
            // 
            this.oCancelButton.Enabled = false;
            this.oCancelButton.Location = new System.Drawing.Point(32, 217);
            this.oCancelButton.Name = "oCancelButton";
            this.oCancelButton.Size = new System.Drawing.Size(168, 20);
            this.oCancelButton.TabIndex = 3;
            this.oCancelButton.Text = "Отмена";
            this.oCancelButton.Click += new System.EventHandler(this.oCancelButton_Click);
            // 
            // m_oRequestValidTimer
            // 
            this.m_oRequestValidTimer.Tick += new System.EventHandler(this.RequestValidCallback);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(40, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(160, 21);
            this.label3.Text = "Сделка";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(40, 172);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(15, 9);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(40, 197);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(15, 9);
            // 
            // CurrentAskLabel
            // 
            this.CurrentAskLabel.Location = new System.Drawing.Point(125, 112);
            this.CurrentAskLabel.Name = "CurrentAskLabel";
            this.CurrentAskLabel.Size = new System.Drawing.Size(75, 20);
            // 
            // CurrentBidLabel
            // 
            this.CurrentBidLabel.Location = new System.Drawing.Point(32, 112);
            this.CurrentBidLabel.Name = "CurrentBidLabel";
            this.CurrentBidLabel.Size = new System.Drawing.Size(75, 20);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.OnChangeDefaultInstrumentTimer);
            // 
            // NewPositionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.CurrentBidLabel);
            this.Controls.Add(this.CurrentAskLabel);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.oCancelButton);
            this.Controls.Add(this.oSellButton);
            this.Controls.Add(this.oBuyButton);
            this.Controls.Add(this.oRequestButton);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "NewPositionForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
