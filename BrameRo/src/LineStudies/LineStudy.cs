/*
 * Defines the base chart drawing tool and a vertical-line tool, with the settings each one edits
 * and how it draws itself. Each tool keeps its own tab page on its graphic's shared properties
 * form. Settings reach that page through ShowProperties, and OnApplyProperties copies them back
 * and redraws the chart. Runtime links and controls are excluded from XML, so a study loaded by
 * XmlSerializer has a null m_oGraphic. It builds its tab lazily when Draw, ShowProperties or
 * OnApplyProperties next calls Create. CVerticalLineLS draws one line at its first control point's
 * bar index, with a date label under the plot.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;

namespace BrameRo.LineStudies
{
	/// <summary>
	/// XmlSerializer writes and reads a subclass in place of a declared CLineStudy only if it is
	/// listed here, so a new tool type must be added to this list.
	/// </summary>
	[XmlInclude(typeof(CFibonacciExpancionLS)), XmlInclude(typeof(CVerticalLineLS)), XmlInclude(typeof(CRectangleLS)),
	 XmlInclude(typeof(CChannelLS)), XmlInclude(typeof(CFibonacciLevelsLS)), XmlInclude(typeof(CTextLS)),
	 XmlInclude(typeof(CFibonacciFanLS)), XmlInclude(typeof(CLineLS)), XmlInclude(typeof(CHorizontalLineLS))]
	public class CLineStudy
	{
		/// <summary>
		/// After deserialization this is null, and the methods below test it to decide whether
		/// Create still has to run.
		/// </summary>
		[XmlIgnore] public CGraphic m_oGraphic = null;
		[XmlIgnore] public Indicators.CIndicator m_oIndicator = null;

		public int m_nArea;
		[XmlIgnore] public TabPage Page;
		public string m_sName;
		private Button oButtonApply;
		private Button oButtonDelete;
		[XmlIgnore] protected CultureInfo m_oCulture = new CultureInfo("en-US");

		[XmlIgnore] public Color m_nColor = Color.Blue;

		/// <summary>
		/// This property carries the colour through XML as an ARGB integer, because m_nColor itself
		/// is ignored by the serializer.
		/// </summary>
		public int nColor
		{
			get { return m_nColor.ToArgb(); }
			set { m_nColor = Color.FromArgb(value); }
		}

		public int m_nWidth = 1;

		/// <summary>
		/// CVerticalLineLS creates exactly one point here and reads only index 0.
		/// </summary>
		public List<CControlPoint> m_arControlPoints = new List<CControlPoint>();

		/// <summary>
		/// This constructor is for XmlSerializer and builds no UI, which leaves m_oGraphic null
		/// until Create runs lazily.
		/// </summary>
		public CLineStudy()
		{
		}

		public CLineStudy(string sName, CGraphic oGraphic, int nArea)
		{
			m_sName = sName;
			m_nArea = nArea;
			m_oGraphic = oGraphic;
			Create();
		}

		[XmlIgnore]
		protected int nPrecisionDigits
		{
			get
			{
				if (m_oIndicator != null)
					return m_oIndicator.m_nPrecisionDigits;
				return 4; // default
			}
		}

		/// <summary>
		/// When no graphic was given, this uses the main form's chart. Each call adds a new tab
		/// page and buttons to the shared tab control and ends by hiding the form.
		/// </summary>
		public virtual void Create()
		{
			if (m_oGraphic == null)
				m_oGraphic = Program.m_oMainForm.m_oGraphic;

			TabControl oTabControl = m_oGraphic.m_oPropertiesForm.tabControl1;
			Page = new TabPage();
			oButtonApply = new Button();
			oButtonDelete = new Button();

			oTabControl.Controls.Add(Page);

			Page.Controls.Add(oButtonApply);
			Page.Controls.Add(oButtonDelete);

			// Layout stays suspended here; the override resumes it only after adding its own
			// controls.
			m_oGraphic.m_oPropertiesForm.SuspendLayout();
			m_oGraphic.m_oPropertiesForm.AutoScaleDimensions = new SizeF(96F, 96F);
			m_oGraphic.m_oPropertiesForm.AutoScaleMode = AutoScaleMode.Dpi;
			m_oGraphic.m_oPropertiesForm.AutoScroll = true;
			m_oGraphic.m_oPropertiesForm.ClientSize = new Size(240, 268);
			Page.Location = new Point(0, 0);
			Page.Size = new Size(240, 245);
			Page.Text = m_sName;
			oButtonApply.Location = new Point(130, 211);
			oButtonApply.Size = new Size(78, 20);
			oButtonApply.TabIndex = 7;
			oButtonApply.Text = Program.m_oLocalization.sApply;

			oButtonDelete.Location = new Point(34, 211);
			oButtonDelete.Size = new Size(72, 20);
			oButtonDelete.TabIndex = 8;
			oButtonDelete.Text = Program.m_oLocalization.sDelete;
			oButtonDelete.Click += OnDeleteLineStudy;
			oButtonApply.Click += OnApplyProperties;

			m_oGraphic.m_oPropertiesForm.Hide();
		}

		/// <summary>
		/// This creates the UI on the first draw of a deserialized study.
		/// </summary>
		public virtual void Draw(Graphics g, Rectangle r)
		{
			if (m_oGraphic == null)
				Create();
			// Заглушка
		}

		/// <summary>Удаление текущего инструмента.</summary>
		public void OnDeleteLineStudy(object sender, EventArgs e)
		{
			m_oGraphic.DeleteLineStudy(this);
		}

		public virtual void OnApplyProperties(object sender, EventArgs e)
		{
			if (m_oGraphic == null)
				Create();
			// The chart is redrawn before the properties form is hidden.
			m_oGraphic.m_oForm.UpdateGraphic();
			m_oGraphic.m_oPropertiesForm.Hide();
		}

		public virtual void ShowProperties()
		{
			if (m_oGraphic == null)
				Create();
		}
	}



	public class CVerticalLineLS : CLineStudy
	{
		/// <summary>
		/// This counter is static, so every vertical line shares it, and the constructor uses it to
		/// number new names.
		/// </summary>
		private static int m_nCount;
		private Label label4;
		private Label label5;
		private Label label2;
		private NumericUpDown oLineWidthUpDown;
		private PictureBox oColorBox;
		private DateTimePicker oCPDateTime;

		/// <summary>
		/// An instance property over the static field lets XmlSerializer save the counter and
		/// restore it on load, so numbering continues from the saved value.
		/// </summary>
		public int Count
		{
			get { return m_nCount; }
			set { m_nCount = value; }
		}

		/// <summary>
		/// The pre-increment runs before the name is built, so the first line is named with 1.
		/// </summary>
		public CVerticalLineLS(CGraphic oGraphic)
		    : base(Program.m_oLocalization.sVerticalLineLS + " " + (++m_nCount), oGraphic, 0)
		{
			m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
		}

		public CVerticalLineLS()
		{
		}

		public override void Create()
		{
			base.Create();
			label4 = new Label();
			label5 = new Label();
			label2 = new Label();
			oLineWidthUpDown = new NumericUpDown();
			oColorBox = new PictureBox();
			oCPDateTime = new DateTimePicker();

			Page.Controls.Add(label4);
			Page.Controls.Add(label5);
			Page.Controls.Add(label2);
			Page.Controls.Add(oLineWidthUpDown);
			Page.Controls.Add(oColorBox);
			Page.Controls.Add(oCPDateTime);

			label2.Location = new Point(17, 26);
			label2.Size = new Size(50, 20);
			label2.Text = Program.m_oLocalization.sTime;
			label4.Location = new Point(17, 126);
			label4.Size = new Size(110, 20);
			label4.Text = Program.m_oLocalization.sColor;
			label5.Location = new Point(17, 155);
			label5.Size = new Size(110, 20);
			label5.Text = Program.m_oLocalization.sLineWidth;
			oCPDateTime.Location = new Point(93, 25);
			oCPDateTime.Size = new Size(121, 22);
			oCPDateTime.Format = DateTimePickerFormat.Custom;
			// This is the same format that Draw uses for the time label.
			oCPDateTime.CustomFormat = "dd.MM.yyyy HH:mm";
			oLineWidthUpDown.Location = new Point(133, 153);
			oLineWidthUpDown.Size = new Size(81, 22);
			// Because the range is 1 to 5, ShowProperties throws if m_nWidth is outside it.
			oLineWidthUpDown.Minimum = 1;
			oLineWidthUpDown.Maximum = 5;
			oColorBox.Location = new Point(134, 124);
			oColorBox.Size = new Size(80, 22);
			// A colour picked in the dialog stays only in BackColor until Apply copies it.
			oColorBox.Click += oColorBox_Click;

			m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}

		private void oColorBox_Click(object sender, EventArgs e)
		{
			ColorDialog oDlg = new ColorDialog();
			oDlg.Color = oColorBox.BackColor;
			if (oDlg.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
				oColorBox.BackColor = oDlg.Color;
		}

		/// <summary>Отрисовка VLine.</summary>
		public override void Draw(Graphics g, Rectangle r)
		{
			base.Draw(g, r);
			// This is the plot area, without the left and right scales, the caption, the scroll
			// bar and the time scale.
			Rectangle rSubWindow = new Rectangle(m_oGraphic.m_rect.Left + m_oGraphic.m_nLeftScaleWidth,
			                                     m_oGraphic.m_rect.Top + m_oGraphic.m_nCaptionHeight,
			                                     m_oGraphic.m_rect.Width - m_oGraphic.m_nRightScaleWidth -
			                                     m_oGraphic.m_nLeftScaleWidth + 3,
			                                     m_oGraphic.m_rect.Height - m_oGraphic.m_nCaptionHeight -
			                                     m_oGraphic.m_nScrollBarHeight - m_oGraphic.m_nTimeScaleHeight);
			// Half of this 90% bar-slot width is added to nX, which centres the line inside its
			// slot.
			float fScaleX = ((float)(0.9) * rSubWindow.Width) / m_oGraphic.m_nScreenDataPoints;
			CControlPoint oPoint = m_arControlPoints[0];
			// A point whose m_fValue equals Single.MinValue is skipped. So is any index outside
			// the visible window [m_nStartIndex, m_nStartIndex + m_nScreenDataPoints).
			if ((oPoint.m_fValue != Single.MinValue) && (oPoint.m_nIndex >= m_oGraphic.m_nStartIndex)
			    && (oPoint.m_nIndex < m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints))
			{
				// Example: with X 50, Width 900, 100 points, start 200 and index 230, fScaleX is
				// 8.1. That gives 4 + 50 + 900*30/100 = 324; multiplying before the integer
				// division keeps the precision.
				int nX = (int)(fScaleX / 2) + rSubWindow.X +
						 rSubWindow.Width * (oPoint.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
				Pen oPen = new Pen(m_nColor, m_nWidth);
				SolidBrush oBrush = new SolidBrush(m_nColor);
				SolidBrush oWhiteBrush = new SolidBrush(Color.White);
				g.DrawLine(oPen, nX, rSubWindow.Top, nX, rSubWindow.Bottom);
				Font fntTime = new Font("Tahoma", 7, FontStyle.Regular);
				string sTime = oPoint.DateTime.ToString("dd.MM.yyyy HH:mm");
				SizeF oSizeText = g.MeasureString(sTime, fntTime);
				// The filled box sits just below the plot, centred on nX, 2 px wider on the left
				// than the text.
				g.FillRectangle(oBrush, nX - (int)oSizeText.Width / 2 - 2, rSubWindow.Bottom,
				                (int)oSizeText.Width + 1, (int)oSizeText.Height + 2);
				g.DrawString(sTime, fntTime, oWhiteBrush, nX - oSizeText.Width / 2,
				             (float)(rSubWindow.Bottom + 2));
				oPen.Dispose();
				fntTime.Dispose();
				oBrush.Dispose();
				oWhiteBrush.Dispose();
			}
		}

		/// <summary>
		/// Unlike the base method, this never calls Create, so it expects the controls to exist
		/// already.
		/// </summary>
		public override void ShowProperties()
		{
			oColorBox.BackColor = m_nColor;
			oLineWidthUpDown.Value = m_nWidth;
			oCPDateTime.Value = m_arControlPoints[0].DateTime;
		}

		public override void OnApplyProperties(object sender, EventArgs e)
		{
			try
			{
				m_nWidth = (int)oLineWidthUpDown.Value;
				m_nColor = oColorBox.BackColor;
				m_arControlPoints[0].DateTime = oCPDateTime.Value;
				m_oGraphic.m_oForm.UpdateGraphic();
				base.OnApplyProperties(sender, e);
			}
			catch (Exception ex)
			{
				// Errors are reported in a message rather than escaping the button click handler.
				Program.ExceptionMessage(ex);
			}
		}
	}
}
