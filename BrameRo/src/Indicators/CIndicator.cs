/*
 * Base class for chart indicators. It holds one or more CIndicatorLine series, builds a properties
 * tab with Apply and Delete buttons, and draws a value scale and the lines into its pane. Derived
 * classes add their own controls in an overridden Create and fill each line in CalculateData with
 * one value per candle, where float.MinValue marks a slot that has no value. Apply recalculates
 * and asks the form to redraw. Draw lets DrawDataScale measure the scale widths first and then
 * draws the lines inside the rectangle that remains.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Lets XmlSerializer read and write these derived types wherever a CIndicator is declared,
    /// such as in a saved indicator list; a subclass saved this way needs its own entry here.
    /// </summary>
    [XmlInclude(typeof(CZigzagIndicator))]
    [XmlInclude(typeof(CVolumeIndicator))]
    [XmlInclude(typeof(CBollingerIndicator))]
    [XmlInclude(typeof(CAlligatorIndicator))]
    [XmlInclude(typeof(CFractalIndicator))]
    [XmlInclude(typeof(CIchimokuIndicator))]
    [XmlInclude(typeof(CMACDHistoIndicator))]
    [XmlInclude(typeof(CMomentumIndicator))]
    [XmlInclude(typeof(CMACDIndicator))]
    [XmlInclude(typeof(CPriceChannelIndicator))]
    [XmlInclude(typeof(CMAIndicator))]
    [XmlInclude(typeof(CPriceOscillatorIndicator))]
    [XmlInclude(typeof(CRAVIIndicator))]
    [XmlInclude(typeof(CRSIIndicator))]
    [XmlInclude(typeof(CStochasticIndicator))]
    public class CIndicator
    {
        /// <summary>
        /// Not serialized, so a deserialized indicator starts with null here; CalculateData or
        /// ShowProperties then call Create, which takes the main form's graphic.
        /// </summary>
        [XmlIgnore]
        public CGraphic m_oGraphic;
        [XmlIgnore]
        public TabPage Page;
        Button oButtonApply;
        Button oButtonDelete;
        /// <summary>
        /// Pixel height of the areas rectangle, shared by all instances; the height property
        /// converts between pixels and m_fIndicatorAreaPath through it.
        /// </summary>
        [XmlIgnore]
        public static int AreaHeight;
        /// <summary>
        /// Panel height as a fraction of AreaHeight, so a saved layout keeps its proportion when the
        /// window size changes.
        /// </summary>
        public float m_fIndicatorAreaPath;
        [XmlIgnore]
        public int m_nIndicatorAreaHeight
        {
            get
            {
                // Example: a fraction of 0.25 with AreaHeight 400 gives 100 pixels.
                float fHeight = (float)System.Math.Round(m_fIndicatorAreaPath * AreaHeight);
                return (int)fHeight;
            }
            set
            {
                // While AreaHeight is 0 the assignment is ignored, which avoids a division by zero.
                if (AreaHeight != 0)
                    m_fIndicatorAreaPath = (float)value / AreaHeight;
            }
        }
        [XmlIgnore]
        public bool m_bNewArea = false;
        public string m_sName;
        public List<CIndicatorLine> m_arIndicatorLines = new List<CIndicatorLine>();
        /// <summary>
        /// Index of the chart area this indicator draws in; Create gives indicators outside the
        /// symbol area the graphic's next area index.
        /// </summary>
        public int m_nArea;
        [XmlIgnore]
        public int m_nRightScaleWidth;
        [XmlIgnore]
        public int m_nLeftScaleWidth;
        /// <summary>
        /// Decimal places for scale labels and value text; it also sets the smallest scale step, 10
        /// to the power of minus this value.
        /// </summary>
        public int m_nPrecisionDigits;
        /// <summary>
        /// When true the indicator shares the symbol area: Create takes the instrument's precision
        /// and does not reserve a new area.
        /// </summary>
        public bool m_bSymbolArea;

        /// <summary>
        /// Fixed culture so values are formatted with a dot decimal separator whatever the user's
        /// locale.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");

        /// <summary>
        /// Sentinel start values: MaxValue and MinValue mean no data has been seen, and
        /// UpdateLocalMinMax resets to them on every call.
        /// </summary>
        [XmlIgnore]
        public float m_fLocalMin = float.MaxValue;
        [XmlIgnore]
        public float m_fLocalMax = float.MinValue;

        /// <summary>
        /// Needed by XmlSerializer; it leaves m_oGraphic null, so the UI is built later by Create.
        /// </summary>
        public CIndicator() { }

        static CIndicator()
        {
        }

        public CIndicator(string sName, CGraphic oGraphic, bool bSymbolArea)
        {
            this.m_nPrecisionDigits = 4;
            this.m_sName = sName;
            this.m_bSymbolArea = bSymbolArea;
            this.m_oGraphic = oGraphic;

            // AreaHeight is shared by all indicators and must be set before Create, because the
            // height property reads it.
            AreaHeight = Program.m_oMainForm.m_oGraphic.rAreasRect.Height;

            // Create is virtual, so a derived override runs here, before the derived constructor
            // body; values that body sets, such as precision, replace what Create set.
            Create();
        }

        /// <summary>
        /// Builds the tab page with Apply and Delete buttons on the properties form and, for a new
        /// indicator, reserves its pane. Overrides call this first and then add their own controls.
        /// Layout of the properties form is suspended here and resumed by the override, as
        /// CMomentumIndicator does. Exceptions go to Program.ExceptionMessage.
        /// </summary>
        public virtual void Create()
        {
            try
            {
                if (m_oGraphic == null)
                    m_oGraphic = Program.m_oMainForm.m_oGraphic;

                if (m_bSymbolArea == true)
                    m_nPrecisionDigits = m_oGraphic.m_oSymbol.oInstrument.nPrecisionDigits;

                TabControl oPropertyTab = m_oGraphic.m_oPropertiesForm.tabControl1;
                Page = new TabPage();
                oButtonApply = new Button();
                oButtonDelete = new Button();

                oPropertyTab.Controls.Add(Page);
                Page.Controls.Add(oButtonApply);
                Page.Controls.Add(oButtonDelete);

                m_oGraphic.m_oPropertiesForm.SuspendLayout();
                m_oGraphic.m_oPropertiesForm.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                m_oGraphic.m_oPropertiesForm.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                m_oGraphic.m_oPropertiesForm.AutoScroll = true;
                m_oGraphic.m_oPropertiesForm.ClientSize = new System.Drawing.Size(240, 268);

                Page.Location = new Point(0, 0);
                Page.Size = new System.Drawing.Size(240, 245);
                Page.Text = m_sName;

                oButtonApply.Location = new System.Drawing.Point(130, 211);
                oButtonApply.Size = new Size(78, 20);
                oButtonApply.TabIndex = 7;
                oButtonApply.Text = Program.m_oLocalization.sApply;

                oButtonDelete.Location = new System.Drawing.Point(34, 211);
                oButtonDelete.Size = new Size(72, 20);
                oButtonDelete.TabIndex = 8;
                oButtonDelete.Text = Program.m_oLocalization.sDelete;

                oButtonDelete.Click += new EventHandler(this.OnDeleteIndicator);
                oButtonApply.Click += new EventHandler(this.OnApplyProperties);

                // A fraction of 0 means the indicator has no area yet; a loaded indicator keeps its
                // saved fraction and area and skips this.
                if (m_fIndicatorAreaPath == 0)
                {
                    // Symbol-area indicators skip this, keep m_nArea at 0 and take the full
                    // configured height.
                    if (m_bSymbolArea == false)
                    {
                        // The configured symbol area height is halved and the new pane takes that
                        // value; e.g. 400 becomes 200, and this indicator's height is set to 200
                        // pixels below.
                        Program.m_config.m_nSymbolAreaHeight = Program.m_config.m_nSymbolAreaHeight / 2;

                        m_nArea = m_oGraphic.m_nAreaCount;
                        m_oGraphic.m_nAreaCount++;
                    }

                    m_nIndicatorAreaHeight = Program.m_config.m_nSymbolAreaHeight;
                }

                m_oGraphic.m_oPropertiesForm.Hide();
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Merges the range of every line into one min and max, skipping lines that report no data,
        /// then pads it. Example: min 10, max 20 gives max 20.5, then min 10 - 10.5 * 0.05 = 9.475,
        /// since the lower pad uses the already widened range. With no data both keep their
        /// sentinels.
        /// </summary>
        public void UpdateLocalMinMax()
        {
            m_fLocalMin = float.MaxValue;
            m_fLocalMax = float.MinValue;

            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                oIndicatorLine.UpdateLocalMinMax(this);

                if (oIndicatorLine.m_fLocalMin != float.MaxValue && oIndicatorLine.m_fLocalMax != float.MinValue)
                {
                    if (oIndicatorLine.m_fLocalMin < m_fLocalMin)
                        m_fLocalMin = oIndicatorLine.m_fLocalMin;
                    if (oIndicatorLine.m_fLocalMax > m_fLocalMax)
                        m_fLocalMax = oIndicatorLine.m_fLocalMax;
                }
            }

            if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
            {
                m_fLocalMax = m_fLocalMax + (m_fLocalMax - m_fLocalMin) * 0.05f;
                m_fLocalMin = m_fLocalMin - (m_fLocalMax - m_fLocalMin) * 0.05f;
            }
        }

        public virtual void Draw(Graphics g, Rectangle r, bool bDrawDataScale)
        {
            // Zeroed so that, when no scale is drawn, the lines use the full rectangle.
            m_nRightScaleWidth = m_nLeftScaleWidth = 0;

            if (bDrawDataScale)
                DrawDataScale(g, r);

            // Leaves 3 pixels on each side beside the scales; e.g. r at x 0 and width 500, with a
            // right scale of 50 and no left scale, gives x 3 and width 444.
            Rectangle drawRect = new Rectangle(r.Left + m_nLeftScaleWidth + 3, r.Top, r.Width - m_nRightScaleWidth - m_nLeftScaleWidth - 6, r.Height);

            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
                oIndicatorLine.Draw(g, drawRect, this);
        }

        /// <summary>
        /// Recomputes the range, picks a rounded label step and draws horizontal grid lines with
        /// labels on the enabled sides. It records the widest label as the scale width. The clip is
        /// narrowed to rect while drawing and restored afterwards.
        /// </summary>
        public void DrawDataScale(Graphics g, Rectangle rect)
        {
            UpdateLocalMinMax();

            Region clip = g.Clip.Clone();
            g.Clip = new Region(rect);

            /// x coord
            int nWidth = 0;

            Font font = new Font("Tahoma", Program.m_config.FontSize, FontStyle.Regular);
            SizeF size = g.MeasureString("00", font);

            /// y coord
            int nHeight = rect.Height;
            // Smallest step allowed; precision 4 gives 0.0001.
            float fMinStep = (float)System.Math.Pow(10, -m_nPrecisionDigits);
            // Number of label rows that fit, allowing 4 pixels between rows.
            int nSteps = (int)(nHeight / (size.Height + 4));
            float fInset = (float)((m_fLocalMax - m_fLocalMin) * 0.02);
            float fMin = m_fLocalMin + fInset;
            float fMax = m_fLocalMax - fInset;
            float fStep = (fMax - fMin) / nSteps;
            // Rounds the step up to a power of ten, then halves it at most twice while it stays
            // above the raw step. Example: 0.3 gives 1, then 0.5, since 0.25 would be too small;
            // 30 gives 100, then 50.
            if (fStep > fMinStep)
            {
                float fStep1 = (float)System.Math.Pow(10, (int)System.Math.Log10(fStep));
                if (fStep1 < fStep)
                    fStep1 = fStep1 * 10;

                if (fStep1 / 2d > fStep)
                    fStep1 = fStep1 / 2;
                if (fStep1 / 2d > fStep)
                    fStep1 = fStep1 / 2;
                fStep = fStep1;
            }
            else
                fStep = fMinStep;

            // Snaps both ends to multiples of fStep at or below their value; e.g. fMin 10.3 with
            // step 0.5 gives 10.0.
            fMin = ((int)((fMin / fStep) + (fMin < 0 ? -0.5 : 1) - 1)) * fStep;
            fMax = ((int)((fMax / fStep) - (fMax < 0 ? 2 : 1) + 1)) * fStep;

            // The added 0.2 absorbs float error, so a range of exactly n steps counts as n.
            int nSteps1 = (int)(((fMax - fMin) / fStep) + 0.2);

            // Maps values to pixels over the full padded local range, not over the snapped tick
            // ends.
            float fScale = (float)rect.Height / (m_fLocalMax - m_fLocalMin);

            Color oGridColor = Program.m_config.m_cGridColor;
            // Darker variant of the grid colour, each channel reduced by 40 and clamped at 0, used
            // for major grid lines; the font colour gets the same treatment below.
            int R = oGridColor.R - 40;
            int G = oGridColor.G - 40;
            int B = oGridColor.B - 40;
            if (R < 0) R = 0;
            if (G < 0) G = 0;
            if (B < 0) B = 0;
            Color oGridColor1 = Color.FromArgb(R, G, B);

            Pen oGridPen = new Pen(oGridColor);
            Pen oGridPen1 = new Pen(oGridColor1);

            Color oFontColor = Program.m_config.m_cFontColor;
            R = oFontColor.R - 40;
            G = oFontColor.G - 40;
            B = oFontColor.B - 40;
            if (R < 0) R = 0;
            if (G < 0) G = 0;
            if (B < 0) B = 0;
            Color oFontColor1 = Color.FromArgb(R, G, B);

            if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
            {
                float fTick = fMin;

                // The first tick is one step above the snapped minimum; only ticks strictly inside
                // rect are drawn.
                for (int i = 0; i < nSteps1; i++)
                {
                    fTick = fTick + fStep;

                    int y = (int)(rect.Bottom - (fScale * (fTick - m_fLocalMin))) + 1;
                    if (y > rect.Top && y < rect.Bottom)
                    {
                        string yLabel = fTick.ToString("F" + m_nPrecisionDigits.ToString(), m_oCulture);
                        size = g.MeasureString(yLabel, font);

                        // nWidth only grows, so each label is placed against the widest width
                        // measured so far, and the final value becomes the scale width.
                        if (nWidth < size.Width + 2)
                            nWidth = (int)(size.Width + 2F);

                        // Major tick test: true when fTick lies within 0.9 of fMinStep of a
                        // multiple of 100 times fMinStep. With precision 2 that is every whole
                        // number, drawn with the darker pen and font.
                        if (System.Math.Abs(100d * fMinStep * ((int)((System.Math.Abs(fTick) / (100d * fMinStep)) + 0.5)) - System.Math.Abs(fTick)) < fMinStep - fMinStep / 10)
                        {
                            g.DrawLine(oGridPen1, rect.Right - 3, y, rect.Left, y);
                            if (Program.m_config.GraphicRightScaleEnable == true)
                                g.DrawString(yLabel, font, new SolidBrush(oFontColor1), rect.Right - nWidth + 1, y + 2);
                            if (Program.m_config.GraphicLeftScaleEnable == true)
                                g.DrawString(yLabel, font, new SolidBrush(oFontColor1), rect.Left + 1, y + 2);
                        }
                        else
                        {
                            g.DrawLine(oGridPen, rect.Right - 3, y, rect.Left, y);
                            if (Program.m_config.GraphicRightScaleEnable == true)
                                g.DrawString(yLabel, font, new SolidBrush(oFontColor), rect.Right - nWidth + 1, y + 2);
                            if (Program.m_config.GraphicLeftScaleEnable == true)
                                g.DrawString(yLabel, font, new SolidBrush(oFontColor), rect.Left + 1, y + 2);
                        }
                    }
                }
            }
            // Top border of the pane in the darker grid colour.
            g.DrawLine(oGridPen1, rect.Left, rect.Top, rect.Right, rect.Top);

            g.Clip = clip;
            font.Dispose();

            // Each enabled side takes the wider of the graphic's scale width and the widest label
            // here; a disabled side keeps the 0 set by Draw.
            if (Program.m_config.GraphicRightScaleEnable == true)
            {
                if (m_oGraphic.m_nRightScaleWidth > nWidth)
                    m_nRightScaleWidth = m_oGraphic.m_nRightScaleWidth;
                else
                    m_nRightScaleWidth = nWidth;
            }
            if (Program.m_config.GraphicLeftScaleEnable == true)
            {
                if (m_oGraphic.m_nLeftScaleWidth > nWidth)
                    m_nLeftScaleWidth = m_oGraphic.m_nLeftScaleWidth;
                else
                    m_nLeftScaleWidth = nWidth;
            }
        }

        /// <summary>
        /// Delete button handler; removal is left to the graphic.
        /// </summary>
        public void OnDeleteIndicator(object sender, EventArgs e)
        {
            m_oGraphic.DeleteIndicator(this);
        }

        /// <summary>
        /// Apply handler: derived overrides copy their controls into fields first, then call this
        /// to recalculate, redraw and hide the properties form.
        /// </summary>
        public virtual void OnApplyProperties(object sender, EventArgs e)
        {
            CalculateData();

            m_oGraphic.m_oForm.UpdateGraphic();
            m_oGraphic.m_oPropertiesForm.Hide();
        }

        /// <summary>
        /// Base step of every recalculation: creates the UI if it is missing, then empties each
        /// line so an override can append one value per candle from index 0.
        /// </summary>
        public virtual void CalculateData()
        {
            if (m_oGraphic == null)
                Create();

            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
                oIndicatorLine.m_arData.Clear();
        }

        /// <summary>
        /// Empties the lines of every indicator in the configuration list without recalculating
        /// them.
        /// </summary>
        public static void ClearLinesData()
        {
            foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
            {
                foreach (CIndicatorLine oIndicatorLine in oIndicator.m_arIndicatorLines)
                    oIndicatorLine.m_arData.Clear();
            }
        }

        /// <summary>
        /// Drops trailing float.MinValue entries from each line, stopping at the last real value;
        /// e.g. [5, 6, Min, Min] becomes [5, 6]. Overrides then append the newest value.
        /// </summary>
        public virtual void CalculateLastValue()
        {
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                for (int i = oIndicatorLine.m_arData.Count - 1; i >= 0; i--)
                {
                    if ((float)oIndicatorLine.m_arData[i] != float.MinValue)
                        break;

                    oIndicatorLine.m_arData.RemoveAt(i);
                }
            }
        }

        public virtual void ShowProperties()
        {
            if (m_oGraphic == null)
                Create();
        }

        /// <summary>
        /// Returns one row per line that has a value at nIndex: a space, the value at fixed
        /// precision, then CRLF. Out-of-range indices and float.MinValue are skipped, so the result
        /// is empty when nothing applies.
        /// </summary>
        public virtual string GetIndicatorString(int nIndex)
        {
            string str = "";
            float fValue;
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                if (nIndex < oIndicatorLine.m_arData.Count && nIndex >= 0)
                {
                    fValue = (float)oIndicatorLine.m_arData[nIndex];

                    if (fValue != float.MinValue)
                        str = str + " " + fValue.ToString("F" + m_nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
                }
            }
            return str;
        }

        /// <summary>
        /// Writes one text row per value of the first line only, paired with the candle at the same
        /// index, so arIndicatorLines must not be empty and the symbol needs at least as many
        /// candles. The last ToText argument is false for the first row and true for the rest.
        /// Candle fields use the current culture, not m_oCulture.
        /// </summary>
        public static void IndicatorInFile(CGraphic oGraphic, List<CIndicatorLine> arIndicatorLines, string name)
        {
            for (int k = 0; k < arIndicatorLines[0].m_arData.Count; k++)
            {
                if (k == 0)
                {
                    FileOut.ToText("Candle: " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).dtDateTime.ToString() + ",O " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fOpen.ToString() + ",H " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fHigh.ToString() + ",L " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fLow.ToString() + ",C " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fClose.ToString() + "; Value    " + (float)arIndicatorLines[0].m_arData[k], name, false);
                }
                else
                {
                    FileOut.ToText("Candle: " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).dtDateTime.ToString() + ",O " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fOpen.ToString() + ",H " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fHigh.ToString() + ",L " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fLow.ToString() + ",C " + ((CCandle)oGraphic.m_oSymbol.m_arData[k]).fClose.ToString() + "; Value    " + (float)arIndicatorLines[0].m_arData[k], name, true);
                }
            }
        }
    }
}
