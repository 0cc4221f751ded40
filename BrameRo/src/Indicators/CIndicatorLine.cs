/*
 * Draws one indicator series inside a chart rectangle and keeps its vertical range.
 * UpdateLocalMinMax starts from a shared min/max owned either by the graphic, when the indicator
 * sits on the symbol area, or by the indicator itself. It widens that range with the visible data
 * points and the horizontal levels, then writes it back to the same owner. Draw reads that shared
 * range back to scale values to pixels, so updates should run before drawing for the window to
 * fit. Data entries equal to float.MinValue mark missing points and are skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Класс отвечает за оболочку графической линии индикаторов
    /// </summary>
    public class CIndicatorLine
    {
        /// <summary>
        /// XmlSerializer skips the Color fields; nColor and nHorisontalLinesColor carry them as
        /// ARGB ints instead.
        /// </summary>
        [XmlIgnore]
        public Color m_nColor;
        [XmlIgnore]
        public Color m_nHorisontalLinesColor;

        public int m_nHorisontalLinesWidth;
        public int m_nWidth;
        public System.Drawing.Drawing2D.DashStyle m_nLineStyle;
        /// <summary>
        /// Тип линии
        /// </summary>
        public LINE_TYPE m_nLineType;
        /// <summary>
        /// Данные, выводимые линией индикатора
        /// </summary>
        [XmlIgnore]
        public ArrayList m_arData = new ArrayList();
        /// <summary>
        /// Unlike m_arData, the levels are serialized. Every entry is unboxed with a float cast, so
        /// only floats may be stored here; AddHorisontalLine guarantees that.
        /// </summary>
        public ArrayList m_arHorisontalLines = new ArrayList();

        /// <summary>
        /// Starts as an empty range, with min above max; Draw and UpdateLocalMinMax overwrite both
        /// from the owner before use.
        /// </summary>
        [XmlIgnore]
        public float m_fLocalMin = float.MaxValue;
        [XmlIgnore]
        public float m_fLocalMax = float.MinValue;

        /// <summary>
        /// Round-trips through ARGB; for example, Color.Red becomes -65536 (0xFFFF0000) and
        /// converts back to the same colour.
        /// </summary>
        public int nColor
        {
            get { return m_nColor.ToArgb(); }
            set { m_nColor = Color.FromArgb(value); }
        }

        public int nHorisontalLinesColor
        {
            get { return m_nHorisontalLinesColor.ToArgb(); }
            set { m_nHorisontalLinesColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// The flag is never read; this overload just applies the defaults: red, width 1, solid,
        /// LINE type.
        /// </summary>
        public CIndicatorLine(bool bCreateNew)
        {
            m_nColor = Color.Red;
            m_nHorisontalLinesColor = Color.Red;
            m_nHorisontalLinesWidth = 1;
            m_nWidth = 1;
            m_nLineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            m_nLineType = LINE_TYPE.LINE;
        }
        /// <summary>
        /// Leaves both colours as Color.Empty and both widths at zero until the fields are
        /// assigned, for example by deserialization.
        /// </summary>
        public CIndicatorLine()
        {
        }

        /// <summary>
        /// Отображает линию
        /// </summary>
        /// <param name="g"></param>
        /// <param name="r"></param>
        public void Draw(Graphics g, Rectangle r, CIndicator oIndicator)
        {
            // With no data nothing is drawn, not even the horizontal levels.
            if (m_arData.Count > 0)
            {
                int nStart = oIndicator.m_oGraphic.m_nStartIndex;
                int nLength = oIndicator.m_oGraphic.m_nScreenDataPoints;
                if (oIndicator.m_bSymbolArea)
                {
                    m_fLocalMin = oIndicator.m_oGraphic.m_fLocalMin;
                    m_fLocalMax = oIndicator.m_oGraphic.m_fLocalMax;
                }
                else
                {
                    m_fLocalMin = oIndicator.m_fLocalMin;
                    m_fLocalMax = oIndicator.m_fLocalMax;
                }
                float fScale = 1f;
                // A flat range keeps the scale at 1 to avoid dividing by zero.
                if (m_fLocalMax != m_fLocalMin)
                {
                    // For example, a height of 200 with min 10 and max 20 gives 20 px per unit, so
                    // the value 15 lands at r.Bottom - 100.
                    fScale = ((float)r.Height) / (m_fLocalMax - m_fLocalMin);
                }
                Pen oPen = new Pen(m_nColor);
                oPen.Width = m_nWidth;
                oPen.DashStyle = m_nLineStyle;
                // Each point gets a slot of r.Width / nLength pixels, and X is shifted by half of
                // 90% of that slot. For example, a width of 500 with 100 points gives fDataSize
                // 4.5 and an offset of (int)2.25 = 2.
                float fDataSize = 0.9f * ((float)r.Width) / nLength;

                for (int i = nStart; i < nLength + nStart; i++)
                {
                    try
                    {
                        switch (m_nLineType)
                        {
                            case LINE_TYPE.LINE:
                                {
                                    // Starts at index 1 because each segment needs a predecessor;
                                    // indices past the end of the data are skipped.
                                    if (i >= 1 && i <= m_arData.Count - 1)
                                    {
                                        float fData = ((float)m_arData[i]);
                                        float fDataPrev = ((float)m_arData[i - 1]);
                                        int nPrevIndex = i - 1;

                                        if (fData != float.MinValue)
                                        {
                                            // Searches back for the last present value, even
                                            // before the visible window, so the line bridges gaps.
                                            // If none exists, fDataPrev stays float.MinValue and
                                            // no segment is drawn.
                                            if (fDataPrev == float.MinValue)
                                            {
                                                for (int j = i - 1; j >= 0; j--)
                                                {
                                                    fDataPrev = (float)m_arData[j];
                                                    if (fDataPrev != float.MinValue)
                                                    {
                                                        nPrevIndex = j;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (fDataPrev != float.MinValue)
                                            {
                                                int nX = ((int)(fDataSize / 2f)) + r.X + r.Width * (i - nStart) / nLength;
                                                // When the predecessor lies before nStart, this X
                                                // falls left of r.X.
                                                int nXPrev = ((int)(fDataSize / 2f)) + r.X + r.Width * (nPrevIndex - nStart) / nLength;
                                                int nY = r.Bottom - (int)(fScale * (fData - m_fLocalMin));
                                                int nYPrev = r.Bottom - (int)(fScale * (fDataPrev - m_fLocalMin));
                                                g.DrawLine(oPen, nX, nY, nXPrev, nYPrev);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case LINE_TYPE.HISTOGRAM:
                                {
                                    if (i >= 0 && i <= m_arData.Count - 1)
                                    {
                                        float fData = ((float)m_arData[i]);

                                        if (fData != float.MinValue)
                                        {
                                            int nX = ((int)(fDataSize / 2f)) + r.X + r.Width * (i - nStart) / nLength;
                                            int nY = r.Bottom - (int)(fScale * (fData - m_fLocalMin));
                                            // This is the Y of the value 0, since r.Bottom -
                                            // fScale*(0 - min) equals it, so each bar runs from
                                            // the zero level to the value.
                                            int nY2 = r.Bottom + (int)(fScale * m_fLocalMin);

                                            g.DrawLine(oPen, nX, nY, nX, nY2);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                    catch (KeyNotFoundException) { }
                    catch (Exception ex)
                    {
                        Program.ExceptionMessage(ex);
                    }
                }
                oPen.Dispose();
                // The levels span the full width with their own pen and the same scale as the
                // data.
                Pen oPen2 = new Pen(m_nHorisontalLinesColor);
                oPen2.Width = m_nHorisontalLinesWidth;
                foreach (float fLevel in m_arHorisontalLines)
                {
                    int nY = r.Bottom - (int)(fScale * (fLevel - m_fLocalMin));
                    g.DrawLine(oPen2, r.Left, nY, r.Right, nY);
                }
                oPen2.Dispose();
            }
        }
        /// <summary>
        /// Добавить горизонатльную линию
        /// </summary>
        /// <param name="fData"></param>
        public void AddHorisontalLine(float fData)
        {
            m_arHorisontalLines.Add(fData);
        }

        /// <summary>
        /// The range is seeded from the owner and only ever widened here, never shrunk. Several
        /// lines sharing one owner therefore build a combined range.
        /// </summary>
        public void UpdateLocalMinMax(Indicators.CIndicator oIndicator)
        {
            if (m_arData.Count != 0)
            {
                int nStart = oIndicator.m_oGraphic.m_nStartIndex;
                int nLength = oIndicator.m_oGraphic.m_nScreenDataPoints;
                if (oIndicator.m_bSymbolArea)
                {
                    m_fLocalMin = oIndicator.m_oGraphic.m_fLocalMin;
                    m_fLocalMax = oIndicator.m_oGraphic.m_fLocalMax;
                }
                else
                {
                    m_fLocalMin = oIndicator.m_fLocalMin;
                    m_fLocalMax = oIndicator.m_fLocalMax;
                }
                // Only indices in the visible window [nStart, nStart + nLength) that also exist in
                // the data count.
                for (int i = nStart; i < nLength + nStart; i++)
                {
                    try
                    {
                        if (i >= 0 && i <= m_arData.Count - 1)
                        {
                            float fData = ((float)m_arData[i]);
                            if (fData != float.MinValue)
                            {
                                if (fData < m_fLocalMin)
                                {
                                    m_fLocalMin = fData;
                                }
                                if (fData > m_fLocalMax)
                                {
                                    m_fLocalMax = fData;
                                }
                            }
                        }
                    }
                    catch (KeyNotFoundException) { }
                    catch (Exception ex)
                    {
                        Program.ExceptionMessage(ex);
                    }
                }
                // Levels are included so that they always fall inside the drawn range.
                foreach (float fLevel in m_arHorisontalLines)
                {
                    if (fLevel < m_fLocalMin)
                    {
                        m_fLocalMin = fLevel;
                    }
                    if (fLevel > m_fLocalMax)
                    {
                        m_fLocalMax = fLevel;
                    }
                }
                // Writing back to the same owner lets later lines and Draw use the combined range.
                if (oIndicator.m_bSymbolArea)
                {
                    oIndicator.m_oGraphic.m_fLocalMin = m_fLocalMin;
                    oIndicator.m_oGraphic.m_fLocalMax = m_fLocalMax;
                }
                else
                {
                    oIndicator.m_fLocalMin = m_fLocalMin;
                    oIndicator.m_fLocalMax = m_fLocalMax;
                }
            }
        }
    }
}
