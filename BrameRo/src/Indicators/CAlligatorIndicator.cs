using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using BrameRo.LogicMehanic;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Settings live in plain public fields and on the line objects; the WinForms controls declared
    /// below are only an editing copy that ShowProperties fills and OnApplyProperties reads back.
    /// </summary>
    public class CAlligatorIndicator : CIndicator
    {
        #region Fields
        /// <summary>
        /// Every control stays null until Create assigns it; ShowProperties and OnApplyProperties
        /// dereference these fields, so calling either before Create throws NullReferenceException.
        /// </summary>
        private System.Windows.Forms.ComboBox AlligatorSourceFieldCombo;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TabControl AlligatorTabControl;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.PictureBox AlligatorJawColorBox;
        private System.Windows.Forms.NumericUpDown AlligatorJawPeriodUpDown;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown AlligatorJawLineWidthUpDown;
        private System.Windows.Forms.NumericUpDown AlligatorJawShiftUpDown;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ComboBox AlligatorJawTypeCombo;
        private System.Windows.Forms.Label AlligatorJawTypeLabel;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PictureBox AlligatorTeethColorBox;
        private System.Windows.Forms.NumericUpDown AlligatorTeethPeriodUpDown;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.NumericUpDown AlligatorTeethLineWidthUpDown;
        private System.Windows.Forms.NumericUpDown AlligatorTeethShiftUpDown;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.ComboBox AlligatorTeethTypeCombo;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.PictureBox AlligatorLipsColorBox;
        private System.Windows.Forms.NumericUpDown AlligatorLipsPeriodUpDown;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.NumericUpDown AlligatorLipsLineWidthUpDown;
        private System.Windows.Forms.NumericUpDown AlligatorLipsShiftUpDown;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.ComboBox AlligatorLipsTypeCombo;
        private System.Windows.Forms.Label label27;

        /// <summary>
        /// Bar field that all three lines are averaged over. It is mapped to and from the source
        /// combo by its integer value, so SOURCE_FIELD values must follow the combo order Open,
        /// High, Low, Close.
        /// </summary>
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE; // Source field 

        public int m_nAverangingPeriod1 = 13; // Averanging period
        public int m_nTimeShift1 = 8; // Time shift
        public MA_TYPE m_nType1 = MA_TYPE.EXPONENTIAL; // Type

        public int m_nAverangingPeriod2 = 8; // Averanging period
        public int m_nTimeShift2 = 5; // Time shift
        public MA_TYPE m_nType2 = MA_TYPE.EXPONENTIAL; // Type

        public int m_nAverangingPeriod3 = 5; // Averanging period
        public int m_nTimeShift3 = 3; // Time shift
        public MA_TYPE m_nType3 = MA_TYPE.EXPONENTIAL; // Type

        #endregion Fields

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CAlligatorIndicator()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oGraphic">Graphic where indicator applied</param>
        public CAlligatorIndicator(CGraphic oGraphic)
            : base("Alligator", oGraphic, true)
        {
            // Lines are created in the fixed order jaw, teeth, lips, and every other method
            // indexes them 0 to 2 and pairs each index with the fields of the same number; the
            // parameterless constructor adds no lines at all.
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));

            // Initial colours; ShowProperties copies them into the colour boxes, and they change
            // only when OnApplyProperties reads the boxes back.
            m_arIndicatorLines[0].m_nColor = Color.Blue;
            m_arIndicatorLines[1].m_nColor = Color.Red;
            m_arIndicatorLines[2].m_nColor = Color.LightGreen;
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Create UI Form
        /// </summary>
        public override void Create()
        {
            // Runs the base setup before any control below is built or added to this.Page.
            base.Create();

            /*	*****************	*** Main controls ***	*****************		*/

            AlligatorTabControl = new System.Windows.Forms.TabControl();
            // All controls are instantiated before any is configured or nested, so none of the
            // Controls.Add calls that follow receives a null reference.
            tabPage4 = new System.Windows.Forms.TabPage();
            label27 = new System.Windows.Forms.Label();
            AlligatorLipsTypeCombo = new System.Windows.Forms.ComboBox();
            label26 = new System.Windows.Forms.Label();
            AlligatorLipsShiftUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorLipsLineWidthUpDown = new System.Windows.Forms.NumericUpDown();
            label25 = new System.Windows.Forms.Label();
            label24 = new System.Windows.Forms.Label();
            label23 = new System.Windows.Forms.Label();
            AlligatorLipsPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorLipsColorBox = new System.Windows.Forms.PictureBox();
            tabPage3 = new System.Windows.Forms.TabPage();
            label22 = new System.Windows.Forms.Label();
            AlligatorTeethTypeCombo = new System.Windows.Forms.ComboBox();
            label21 = new System.Windows.Forms.Label();
            AlligatorTeethShiftUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorTeethLineWidthUpDown = new System.Windows.Forms.NumericUpDown();
            label20 = new System.Windows.Forms.Label();
            label19 = new System.Windows.Forms.Label();
            label13 = new System.Windows.Forms.Label();
            AlligatorTeethPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorTeethColorBox = new System.Windows.Forms.PictureBox();
            tabPage2 = new System.Windows.Forms.TabPage();
            AlligatorJawTypeLabel = new System.Windows.Forms.Label();
            AlligatorJawTypeCombo = new System.Windows.Forms.ComboBox();
            label17 = new System.Windows.Forms.Label();
            AlligatorJawShiftUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorJawLineWidthUpDown = new System.Windows.Forms.NumericUpDown();
            label16 = new System.Windows.Forms.Label();
            label15 = new System.Windows.Forms.Label();
            label14 = new System.Windows.Forms.Label();
            AlligatorJawPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            AlligatorJawColorBox = new System.Windows.Forms.PictureBox();
            label18 = new System.Windows.Forms.Label();
            AlligatorSourceFieldCombo = new System.Windows.Forms.ComboBox();

            /*	*****************	*** Main container ***	*****************		*/

            this.Page.Controls.Add(this.AlligatorSourceFieldCombo);
            this.Page.Controls.Add(this.label18);
            this.Page.Controls.Add(this.AlligatorTabControl);

            /*	*****************	*** Alligator Tab ***	*****************		*/
            this.AlligatorTabControl.Controls.Add(this.tabPage2);
            this.AlligatorTabControl.Controls.Add(this.tabPage3);
            this.AlligatorTabControl.Controls.Add(this.tabPage4);
            this.AlligatorTabControl.Location = new System.Drawing.Point(0, 0);
            // Index 0 is tabPage2, the Jaw tab, because the pages were added in the order Jaw,
            // Teeth, Lips.
            this.AlligatorTabControl.SelectedIndex = 0;
            this.AlligatorTabControl.Size = new System.Drawing.Size(240, 174);
            this.AlligatorTabControl.TabIndex = 0;

            /*	*****************	*** Alligator Tab: Lips ***	*****************		*/
            this.tabPage4.Controls.Add(this.AlligatorLipsColorBox);
            // All three tabs share one layout: labels at x 12 and inputs at x 129 or 134, on rows
            // near y 6, 33, 61, 92 and 123 for type, period, shift, colour and line width.
            this.tabPage4.Controls.Add(this.AlligatorLipsPeriodUpDown);
            this.tabPage4.Controls.Add(this.label23);
            this.tabPage4.Controls.Add(this.label24);
            this.tabPage4.Controls.Add(this.label25);
            this.tabPage4.Controls.Add(this.AlligatorLipsLineWidthUpDown);
            this.tabPage4.Controls.Add(this.AlligatorLipsShiftUpDown);
            this.tabPage4.Controls.Add(this.label26);
            this.tabPage4.Controls.Add(this.AlligatorLipsTypeCombo);
            this.tabPage4.Controls.Add(this.label27);


            //
            // tabPage4
            //
            this.tabPage4.Location = new System.Drawing.Point(0, 0);
            this.tabPage4.Size = new System.Drawing.Size(232, 148);
            this.tabPage4.Text = "Lips";
            //
            // label27
            //
            this.label27.Location = new System.Drawing.Point(12, 6);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(110, 20);
            this.label27.Text = Program.m_oLocalization.sType;
            //
            // AlligatorLipsTypeCombo
            //
            this.AlligatorLipsTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Item order SMA, WMA, EMA is the index that is cast to and from MA_TYPE, so
            // reordering or inserting items changes which average a stored type selects.
            // DropDownList keeps the user to these items.
            this.AlligatorLipsTypeCombo.Items.Add("SMA");
            this.AlligatorLipsTypeCombo.Items.Add("WMA");
            this.AlligatorLipsTypeCombo.Items.Add("EMA");
            this.AlligatorLipsTypeCombo.Location = new System.Drawing.Point(129, 6);
            this.AlligatorLipsTypeCombo.Name = "AlligatorLipsTypeCombo";
            this.AlligatorLipsTypeCombo.Size = new System.Drawing.Size(100, 22);
            this.AlligatorLipsTypeCombo.TabIndex = 21;
            //
            // label26
            //
            this.label26.Location = new System.Drawing.Point(12, 63);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(110, 20);
            this.label26.Text = Program.m_oLocalization.sTimeShift;
            //
            // AlligatorLipsShiftUpDown
            //
            this.AlligatorLipsShiftUpDown.Location = new System.Drawing.Point(134, 61);
            this.AlligatorLipsShiftUpDown.Name = "AlligatorLipsShiftUpDown";
            this.AlligatorLipsShiftUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorLipsShiftUpDown.TabIndex = 22;            
            // Shift accepts 0 to 9999 bars; the largest of the three shift values is what
            // CalculateData reserves as free candles.
            this.AlligatorLipsShiftUpDown.Minimum = 0;
            this.AlligatorLipsShiftUpDown.Maximum = 9999;
            //
            // AlligatorLipsLineWidthUpDown
            //
            this.AlligatorLipsLineWidthUpDown.Location = new System.Drawing.Point(129, 123);
            this.AlligatorLipsLineWidthUpDown.Name = "AlligatorLipsLineWidthUpDown";
            this.AlligatorLipsLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorLipsLineWidthUpDown.TabIndex = 23;
            //
            // label25
            //
            this.label25.Location = new System.Drawing.Point(12, 35);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(110, 20);
            this.label25.Text = Program.m_oLocalization.sAverangingPeriod;
            //
            // label24
            //
            this.label24.Location = new System.Drawing.Point(12, 94);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(110, 20);
            this.label24.Text = Program.m_oLocalization.sColor;
            //
            // label23
            //
            this.label23.Location = new System.Drawing.Point(12, 125);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(110, 20);
            this.label23.Text = Program.m_oLocalization.sLineWidth;
            //
            // AlligatorLipsPeriodUpDown
            //
            this.AlligatorLipsPeriodUpDown.Location = new System.Drawing.Point(134, 33);
            this.AlligatorLipsPeriodUpDown.Name = "AlligatorLipsPeriodUpDown";
            this.AlligatorLipsPeriodUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorLipsPeriodUpDown.TabIndex = 24;            
            // Same 0 to 9999 range as the shift; ShowProperties writes m_nAverangingPeriod3 into
            // this control.
            this.AlligatorLipsPeriodUpDown.Minimum = 0;
            this.AlligatorLipsPeriodUpDown.Maximum = 9999;
            //
            // AlligatorLipsColorBox
            //
            this.AlligatorLipsColorBox.Location = new System.Drawing.Point(129, 92);
            this.AlligatorLipsColorBox.Name = "AlligatorLipsColorBox";
            this.AlligatorLipsColorBox.Size = new System.Drawing.Size(80, 22);
            this.AlligatorLipsColorBox.Click += new System.EventHandler(this.AlligatorLipsColorBox_Click);

            /*	*****************	*** Alligator Tab: Teeth ***	*****************		*/
            this.tabPage3.Controls.Add(this.AlligatorTeethColorBox);
            this.tabPage3.Controls.Add(this.AlligatorTeethPeriodUpDown);
            this.tabPage3.Controls.Add(this.label13);
            this.tabPage3.Controls.Add(this.label19);
            this.tabPage3.Controls.Add(this.label20);
            this.tabPage3.Controls.Add(this.AlligatorTeethLineWidthUpDown);
            this.tabPage3.Controls.Add(this.AlligatorTeethShiftUpDown);
            this.tabPage3.Controls.Add(this.label21);
            this.tabPage3.Controls.Add(this.AlligatorTeethTypeCombo);
            this.tabPage3.Controls.Add(this.label22);

            //
            // tabPage3
            //
            this.tabPage3.Location = new System.Drawing.Point(0, 0);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(232, 148);
            this.tabPage3.Text = "Teeth";
            //
            // label22
            //
            this.label22.Location = new System.Drawing.Point(12, 6);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(110, 20);
            this.label22.Text = Program.m_oLocalization.sType;
            //
            // AlligatorTeethTypeCombo
            //
            this.AlligatorTeethTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Same SMA, WMA, EMA index mapping as the Lips combo.
            this.AlligatorTeethTypeCombo.Items.Add("SMA");
            this.AlligatorTeethTypeCombo.Items.Add("WMA");
            this.AlligatorTeethTypeCombo.Items.Add("EMA");
            this.AlligatorTeethTypeCombo.Location = new System.Drawing.Point(129, 6);
            this.AlligatorTeethTypeCombo.Name = "AlligatorTeethTypeCombo";
            this.AlligatorTeethTypeCombo.Size = new System.Drawing.Size(100, 22);
            this.AlligatorTeethTypeCombo.TabIndex = 21;
            //
            // label21
            //
            this.label21.Location = new System.Drawing.Point(12, 63);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(110, 20);
            this.label21.Text = Program.m_oLocalization.sTimeShift;
            //
            // AlligatorTeethShiftUpDown
            //
            this.AlligatorTeethShiftUpDown.Location = new System.Drawing.Point(134, 61);
            this.AlligatorTeethShiftUpDown.Name = "AlligatorTeethShiftUpDown";
            this.AlligatorTeethShiftUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorTeethShiftUpDown.TabIndex = 22;
            this.AlligatorTeethShiftUpDown.Minimum = 0;
            this.AlligatorTeethShiftUpDown.Maximum = 9999;
            //
            // AlligatorTeethLineWidthUpDown
            //
            this.AlligatorTeethLineWidthUpDown.Location = new System.Drawing.Point(129, 123);
            this.AlligatorTeethLineWidthUpDown.Name = "AlligatorTeethLineWidthUpDown";
            this.AlligatorTeethLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorTeethLineWidthUpDown.TabIndex = 23;
            //
            // label20
            //
            this.label20.Location = new System.Drawing.Point(12, 35);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(110, 20);
            this.label20.Text = Program.m_oLocalization.sAverangingPeriod;
            //
            // label19
            //
            this.label19.Location = new System.Drawing.Point(12, 94);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(110, 20);
            this.label19.Text = Program.m_oLocalization.sColor;
            //
            // label13
            //
            this.label13.Location = new System.Drawing.Point(12, 125);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(110, 20);
            this.label13.Text = Program.m_oLocalization.sLineWidth;
            //
            // AlligatorTeethPeriodUpDown
            //
            this.AlligatorTeethPeriodUpDown.Location = new System.Drawing.Point(134, 33);
            this.AlligatorTeethPeriodUpDown.Name = "AlligatorTeethPeriodUpDown";
            this.AlligatorTeethPeriodUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorTeethPeriodUpDown.TabIndex = 24;
            this.AlligatorTeethPeriodUpDown.Minimum = 0;
            this.AlligatorTeethPeriodUpDown.Maximum = 9999;
            //
            // AlligatorTeethColorBox
            //
            this.AlligatorTeethColorBox.Location = new System.Drawing.Point(129, 92);
            this.AlligatorTeethColorBox.Name = "AlligatorTeethColorBox";
            this.AlligatorTeethColorBox.Size = new System.Drawing.Size(80, 22);
            // Each colour box gets its own handler, so a dialog changes only the box that was
            // clicked.
            this.AlligatorTeethColorBox.Click += new System.EventHandler(this.AlligatorTeethColorBox_Click);

            /*	*****************	*** Alligator Tab: Jaw ***	*****************		*/
            this.tabPage2.Controls.Add(this.AlligatorJawColorBox);
            this.tabPage2.Controls.Add(this.AlligatorJawPeriodUpDown);
            this.tabPage2.Controls.Add(this.label14);
            this.tabPage2.Controls.Add(this.label15);
            this.tabPage2.Controls.Add(this.label16);
            this.tabPage2.Controls.Add(this.AlligatorJawLineWidthUpDown);
            this.tabPage2.Controls.Add(this.AlligatorJawShiftUpDown);
            this.tabPage2.Controls.Add(this.label17);
            this.tabPage2.Controls.Add(this.AlligatorJawTypeCombo);
            this.tabPage2.Controls.Add(this.AlligatorJawTypeLabel);

            //
            // tabPage2
            //
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(240, 151);
            this.tabPage2.Text = "Jaw";
            //
            // AlligatorJawTypeLabel
            //
            this.AlligatorJawTypeLabel.Location = new System.Drawing.Point(12, 6);
            this.AlligatorJawTypeLabel.Name = "AlligatorJawTypeLabel";
            this.AlligatorJawTypeLabel.Size = new System.Drawing.Size(110, 20);
            this.AlligatorJawTypeLabel.Text = Program.m_oLocalization.sType;
            //
            // AlligatorJawTypeCombo
            //
            this.AlligatorJawTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Same SMA, WMA, EMA index mapping as the other type combos.
            this.AlligatorJawTypeCombo.Items.Add("SMA");
            this.AlligatorJawTypeCombo.Items.Add("WMA");
            this.AlligatorJawTypeCombo.Items.Add("EMA");
            this.AlligatorJawTypeCombo.Location = new System.Drawing.Point(129, 6);
            this.AlligatorJawTypeCombo.Name = "AlligatorJawTypeCombo";
            this.AlligatorJawTypeCombo.Size = new System.Drawing.Size(100, 22);
            this.AlligatorJawTypeCombo.TabIndex = 5;
            //
            // label17
            //
            this.label17.Location = new System.Drawing.Point(12, 63);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(110, 20);
            this.label17.Text = Program.m_oLocalization.sTimeShift;
            //
            // AlligatorJawShiftUpDown
            //
            this.AlligatorJawShiftUpDown.Location = new System.Drawing.Point(134, 61);
            this.AlligatorJawShiftUpDown.Name = "AlligatorJawShiftUpDown";
            this.AlligatorJawShiftUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorJawShiftUpDown.TabIndex = 12;
            this.AlligatorJawShiftUpDown.Minimum = 0;
            this.AlligatorJawShiftUpDown.Maximum = 9999;
            //
            // AlligatorJawLineWidthUpDown
            //
            this.AlligatorJawLineWidthUpDown.Location = new System.Drawing.Point(129, 123);
            this.AlligatorJawLineWidthUpDown.Name = "AlligatorJawLineWidthUpDown";
            this.AlligatorJawLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorJawLineWidthUpDown.TabIndex = 13;
            //
            // label16
            //
            this.label16.Location = new System.Drawing.Point(12, 35);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(110, 20);
            this.label16.Text = Program.m_oLocalization.sAverangingPeriod;
            //
            // label15
            //
            this.label15.Location = new System.Drawing.Point(12, 94);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(110, 20);
            this.label15.Text = Program.m_oLocalization.sColor;
            //
            // label14
            //
            this.label14.Location = new System.Drawing.Point(12, 125);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(110, 20);
            this.label14.Text = Program.m_oLocalization.sLineWidth;
            //
            // AlligatorJawPeriodUpDown
            //
            this.AlligatorJawPeriodUpDown.Location = new System.Drawing.Point(134, 33);
            this.AlligatorJawPeriodUpDown.Name = "AlligatorJawPeriodUpDown";
            this.AlligatorJawPeriodUpDown.Size = new System.Drawing.Size(81, 22);
            this.AlligatorJawPeriodUpDown.TabIndex = 14;
            this.AlligatorJawPeriodUpDown.Minimum = 0;
            this.AlligatorJawPeriodUpDown.Maximum = 9999;
            //
            // AlligatorJawColorBox
            //
            this.AlligatorJawColorBox.Location = new System.Drawing.Point(129, 92);
            this.AlligatorJawColorBox.Name = "AlligatorJawColorBox";
            this.AlligatorJawColorBox.Size = new System.Drawing.Size(80, 22);
            this.AlligatorJawColorBox.Click += new System.EventHandler(this.AlligatorJawColorBox_Click);

            //
            // label18
            //
            this.label18.Location = new System.Drawing.Point(16, 181);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(110, 20);
            this.label18.Text = Program.m_oLocalization.sSourceField;
            //
            // AlligatorSourceFieldCombo
            //
            this.AlligatorSourceFieldCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // The selected index here is cast straight to SOURCE_FIELD and back, as described at
            // m_nField.
            this.AlligatorSourceFieldCombo.Items.Add("Open");
            this.AlligatorSourceFieldCombo.Items.Add("High");
            this.AlligatorSourceFieldCombo.Items.Add("Low");
            this.AlligatorSourceFieldCombo.Items.Add("Close");
            this.AlligatorSourceFieldCombo.Location = new System.Drawing.Point(132, 179);
            this.AlligatorSourceFieldCombo.Name = "AlligatorSourceFieldCombo";
            this.AlligatorSourceFieldCombo.Size = new System.Drawing.Size(100, 22);
            this.AlligatorSourceFieldCombo.TabIndex = 5;

            // Passing false resumes layout on the properties form without forcing an immediate
            // layout pass after all these controls were added.
            this.m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        #region ColorsEvents
        private void AlligatorLipsColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = this.AlligatorLipsColorBox.BackColor;
            if (oColorDialog.ShowDialog(this.m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                this.AlligatorLipsColorBox.BackColor = oColorDialog.Color;
            }
        }

        private void AlligatorTeethColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = this.AlligatorTeethColorBox.BackColor;
            if (oColorDialog.ShowDialog(this.m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                this.AlligatorTeethColorBox.BackColor = oColorDialog.Color;
            }
        }

        private void AlligatorJawColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = this.AlligatorJawColorBox.BackColor;
            if (oColorDialog.ShowDialog(this.m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                this.AlligatorJawColorBox.BackColor = oColorDialog.Color;
            }
        }

        #endregion ColorsEvents

        /// <summary>
        /// Calculate all data for indicator on entire symbol
        /// </summary>
        public override void CalculateData()
        {
            // After the base call, each line's m_arData is filled for the entire symbol by
            // CMAIndicator.CalculateMAIndicator from the same source field, using that line's own
            // type, period and shift.
            base.CalculateData();

            //Расчитываем МА
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData, m_nType1, m_nAverangingPeriod1, m_nTimeShift1);
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[1].m_arData, m_nType2, m_nAverangingPeriod2, m_nTimeShift2);
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[2].m_arData, m_nType3, m_nAverangingPeriod3, m_nTimeShift3);

            //Высчитываем наибольшее смещение
            int nMaxTimeShift = m_nTimeShift1;
            // Largest of the three shifts: the defaults 8, 5 and 3 give 8, and shifts 2, 10 and 4
            // give 10, raised here and left unchanged by the third check.
            if (nMaxTimeShift < m_nTimeShift2) nMaxTimeShift = m_nTimeShift2;
            // Once nMaxTimeShift is final, the free space is only ever raised. Free space 5 with a
            // largest shift of 8 becomes 8, while free space 12 stays 12, so lowering a shift
            // later never shrinks space already reserved.
            if (nMaxTimeShift < m_nTimeShift3) nMaxTimeShift = m_nTimeShift3;

            //Добавляем отступ от края графика от расчитанного смещения
            if (m_oGraphic.m_oSymbol.nFreeSpaceCandles < nMaxTimeShift)
                m_oGraphic.m_oSymbol.nFreeSpaceCandles = nMaxTimeShift;
        }

        /// <summary>
        /// Calculate last value for indicator
        /// </summary>
        public override void CalculateLastValue()
        {
            // After the base call, the newest point of each line is either replaced or appended.
            base.CalculateLastValue();

            // Any exception in this block, such as RemoveAt on an empty line, is logged through
            // Program.Log and swallowed. The lines stay as they were at the point of failure,
            // including any removal already made.
            try
            {
                //Удаляем старую точку
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count - m_nTimeShift1)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                    m_arIndicatorLines[2].m_arData.RemoveAt(m_arIndicatorLines[2].m_arData.Count - 1);
                }

                // These start at zero but are assigned before use; if any MA call throws, none of
                // the three Add calls below runs.
                float fAlligator1 = 0.0f;  // значение МА для первой линии
                float fAlligator2 = 0.0f;  // значение МА для второй линии
                float fAlligator3 = 0.0f;  // значение МА для третьей линии

                // Each series holds the source field of every bar from index 0 to Count - 1. The
                // three lists are built identically and differ only in the MA settings later
                // applied to each.
                List<float> fSeries1;  // массив данных для первой линии
                List<float> fSeries2;  // массив данных для второй линии
                List<float> fSeries3;  // массив данных для третьей линии

                // заполняем массивы данных для каждой линии
                fSeries1 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData,
                    m_nField,
                    0,
                    m_oGraphic.m_oSymbol.m_arData.Count - 1);

                fSeries2 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData,
                 m_nField,
                 0,
                 m_oGraphic.m_oSymbol.m_arData.Count - 1);

                fSeries3 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData,
                 m_nField,
                 0,
                 m_oGraphic.m_oSymbol.m_arData.Count - 1);


                // The moving average is run over all bars, and just its final element is kept as
                // the newest value of the line. Index [Count - 1] assumes CalculateMA
                // returns one value per input element.
                fAlligator1 = CMathematics.CalculateMA(fSeries1, m_nType1, m_nAverangingPeriod1,
                                        0, fSeries1.Count - 1)
                                        [fSeries1.Count - 1];
                fAlligator2 = CMathematics.CalculateMA(fSeries2, m_nType2, m_nAverangingPeriod2,
                                        0, fSeries2.Count - 1)
                                        [fSeries2.Count - 1];
                fAlligator3 = CMathematics.CalculateMA(fSeries3, m_nType3, m_nAverangingPeriod3,
                                        0, fSeries3.Count - 1)
                                        [fSeries3.Count - 1];


                // Each line gains exactly one point here. The three lines therefore keep whatever
                // length difference they had before this update.
                m_arIndicatorLines[0].m_arData.Add(fAlligator1);
                m_arIndicatorLines[1].m_arData.Add(fAlligator2);
                m_arIndicatorLines[2].m_arData.Add(fAlligator3);
            }
            catch (Exception e)
            {
                Program.Log("Ошибка при попытке обнавления индикатора Aligator " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Show the properties form for indicator
        /// </summary>
        public override void ShowProperties()
        {
            // Controls are reloaded from the stored settings on every call, so unapplied edits
            // from an earlier showing are lost. The type combos need each enum value to be 0, 1 or
            // 2, and the source combo needs 0 to 3, or ComboBox throws
            // ArgumentOutOfRangeException.
            this.AlligatorJawTypeCombo.SelectedIndex = (int)m_nType1;
            this.AlligatorTeethTypeCombo.SelectedIndex = (int)m_nType2;
            this.AlligatorLipsTypeCombo.SelectedIndex = (int)m_nType3;

            // The decimal Value must lie within each up-down's Minimum and Maximum, 0 to 9999
            // here, or the assignment throws.
            this.AlligatorJawPeriodUpDown.Value = m_nAverangingPeriod1;
            this.AlligatorTeethPeriodUpDown.Value = m_nAverangingPeriod2;
            this.AlligatorLipsPeriodUpDown.Value = m_nAverangingPeriod3;

            this.AlligatorJawShiftUpDown.Value = m_nTimeShift1;
            this.AlligatorTeethShiftUpDown.Value = m_nTimeShift2;
            this.AlligatorLipsShiftUpDown.Value = m_nTimeShift3;

            // The boxes start from the line colours; the click handlers then change only the boxes
            // until OnApplyProperties copies them back.
            this.AlligatorJawColorBox.BackColor = m_arIndicatorLines[0].m_nColor;
            this.AlligatorTeethColorBox.BackColor = m_arIndicatorLines[1].m_nColor;
            this.AlligatorLipsColorBox.BackColor = m_arIndicatorLines[2].m_nColor;


            // Widths must fit the default 0 to 100 range of these up-downs.
            this.AlligatorJawLineWidthUpDown.Value = m_arIndicatorLines[0].m_nWidth;
            this.AlligatorTeethLineWidthUpDown.Value = m_arIndicatorLines[1].m_nWidth;
            this.AlligatorLipsLineWidthUpDown.Value = m_arIndicatorLines[2].m_nWidth;

            this.AlligatorSourceFieldCombo.SelectedIndex = (int)m_nField;
        }

        /// <summary>
        /// Event occurs when pressed OK button
        /// </summary>
        /// <param name="sender">who calls</param>
        /// <param name="e">arguments</param>
        public override void OnApplyProperties(System.Object sender, System.EventArgs e)
        {
            // Values are read back in the same jaw, teeth, lips order in which ShowProperties
            // wrote them. The (int) cast drops nothing, because these up-downs show no decimal
            // places.
            m_nAverangingPeriod1 = (int)this.AlligatorJawPeriodUpDown.Value;
            m_nAverangingPeriod2 = (int)this.AlligatorTeethPeriodUpDown.Value;
            m_nAverangingPeriod3 = (int)this.AlligatorLipsPeriodUpDown.Value;

            m_nTimeShift1 = (int)this.AlligatorJawShiftUpDown.Value;
            m_nTimeShift2 = (int)this.AlligatorTeethShiftUpDown.Value;
            m_nTimeShift3 = (int)this.AlligatorLipsShiftUpDown.Value;

            // The combos only offer their items, so each index is a picked item's value.
            m_nType1 = (MA_TYPE)this.AlligatorJawTypeCombo.SelectedIndex;
            m_nType2 = (MA_TYPE)this.AlligatorTeethTypeCombo.SelectedIndex;
            m_nType3 = (MA_TYPE)this.AlligatorLipsTypeCombo.SelectedIndex;

            // Width and colour are stored on the line objects themselves. Period, shift, type and
            // field are stored in this class and only reach m_arData when CalculateData or
            // CalculateLastValue runs again.
            m_arIndicatorLines[0].m_nWidth = (int)this.AlligatorJawLineWidthUpDown.Value;
            m_arIndicatorLines[1].m_nWidth = (int)this.AlligatorTeethLineWidthUpDown.Value;
            m_arIndicatorLines[2].m_nWidth = (int)this.AlligatorLipsLineWidthUpDown.Value;

            m_arIndicatorLines[0].m_nColor = this.AlligatorJawColorBox.BackColor;
            m_arIndicatorLines[1].m_nColor = this.AlligatorTeethColorBox.BackColor;
            m_arIndicatorLines[2].m_nColor = this.AlligatorLipsColorBox.BackColor;

            // One source field is shared by all three lines.
            m_nField = (SOURCE_FIELD)this.AlligatorSourceFieldCombo.SelectedIndex;

            // The base call comes last, so anything it does with this indicator already sees every
            // new setting.
            base.OnApplyProperties(sender, e);
        }


        #endregion Methods
    }
}
