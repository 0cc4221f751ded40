/*
 * Draws a tick chart of the ask and bid prices for one instrument into an off-screen bitmap and
 * paints that bitmap onto a form. Update is the entry point: it looks up the series named by
 * msName and the field list, merges their tick histories, computes a padded price range, and draws
 * the price grid and the minute time scale. It then joins consecutive ticks of each series with
 * green (ask) or red (bid) lines. UpdateLocalMinMax must run before DrawDataScale and the Y
 * mapping, which read mfLocalMin and mfLocalMax, and DrawTimeScale must run before the line loops
 * because it writes each tick's X. OnPaint copies the finished bitmap to the screen, and ClearArea
 * replaces it with a loading message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo
{
    public class CTickGraphics
    {
        /// <summary>
        /// Plot rectangle in which the grid and tick lines are drawn. It is inset from the left by
        /// the width of a sample price label, and its Y is the caption margin from the bitmap's
        /// top.
        /// </summary>
        public Rectangle mArea;
        /// <summary>
        /// Buffer sized to the whole area passed to the constructor; Update and ClearArea draw into
        /// it and OnPaint copies it out.
        /// </summary>
        Bitmap mBitmap;
        public MainForm mForm;
        /// <summary>
        /// Padded price range mapped onto the plot height; both stay -1 when there are no ticks,
        /// which DrawDataScale tests for.
        /// </summary>
        public float mfLocalMin;
        public float mfLocalMax;
        /// <summary>
        /// Fixed culture so scale labels use a dot as decimal separator whatever the user's locale.
        /// </summary>
        System.Globalization.CultureInfo mCulture = new System.Globalization.CultureInfo("en-US");
        Color mColorGrid;
        Color mColorAsk;
        Color mColorBid;

        Pen mGridPen;
        Pen mAskPen;
        Pen mBidPen;
        SolidBrush mBrushBlack;

        int miScrollBarHeight;
        int miCaptionHeight;
        int miTimeScaleHeight;
        /// <summary>
        /// Top of the constructor's area, used as the Y at which the bitmap is painted, since
        /// drawing inside the bitmap starts at Y 0.
        /// </summary>
        int miYLocation;

        public String msName;
        public CQuotesInstrument mQuotesInstrumentAsk;
        public CQuotesInstrument mQuotesInstrumentBid;
        List<CTickHistory> mTickHistory;

        /// <summary>
        /// Field names to plot; the first character of each is the series key, and "A" selects the
        /// ask series while any other name selects the bid.
        /// </summary>
        public List<string> marTickGraphField = new List<string>();
        /// <summary>
        /// Number of minute slots the time scale spreads across the plot width; Update resets it to
        /// 4 and DrawTimeScale lowers it to the tick count of a shorter non-empty series.
        /// </summary>
        public int m_nScreenDataPoints;
        //-------------------------------------------------------------------------
        public CTickGraphics(Rectangle aArea, MainForm aForm)
        {
            mForm = aForm;

            miScrollBarHeight = 0;
            miCaptionHeight = 9;
            miTimeScaleHeight = 0;

            mBitmap = new Bitmap(aArea.Width, aArea.Height);
            miYLocation = aArea.Top;

            Font lFont = new Font("Tahoma", 8, FontStyle.Bold);
            Graphics lGraphics = Graphics.FromImage(mBitmap);
            SizeF lSize = new SizeF();
            // The width of a sample price label reserves the left margin for the price scale.
            lSize = lGraphics.MeasureString("0.0000", lFont);

            SizeF lSizeDot = new SizeF();
            lSizeDot = lGraphics.MeasureString(".", lFont);

            // The top offset of the plot area: about 2.2 text lines leave room for the caption
            // above the grid.
            int lnTopMargin = (int)(lSize.Height * 2.2);
            // 3.7 lines come off the height in total: the 2.2 above the grid plus about 1.5 below
            // it for the time labels.
            int lnVerticalMargin = (int)(lSize.Height * 3.7);

            // Example: with a label 40 wide, a dot 3 wide and an area 500 wide at X 0, the plot
            // starts at X 40 and is 457 wide, leaving the dot's width free on the right.
            mArea = new Rectangle((int)(aArea.X + lSize.Width), lnTopMargin, aArea.Width - (int)(lSize.Width) - (int)lSizeDot.Width, aArea.Height - lnVerticalMargin);

            mColorGrid = Color.Black;
            mColorAsk = Color.Green;
            mColorBid = Color.Red;

            mGridPen = new Pen(mColorGrid);
            mGridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            mAskPen = new Pen(mColorAsk);
            mBidPen = new Pen(mColorBid);

            mBrushBlack = new SolidBrush(Color.Black);

            mTickHistory = new List<CTickHistory>();
        }
        //-------------------------------------------------------------------------
        public void Update()
        {
            try
            {
                // Both series are cleared first so that a field no longer listed draws nothing;
                // series are looked up again on every call.
                mQuotesInstrumentAsk = null;
                mQuotesInstrumentBid = null;

                m_nScreenDataPoints = 4;
                String lsCaptionName = msName + " ";
                foreach(String lsField in marTickGraphField)
                {
                    // The first character of the field name is the series key. The caption gains
                    // the field name and the latest value when that series has ticks.
                    CQuotesInstrument lQuotesInstrument = Program.GetInstrument(msName, lsField[0]);
                    List<CTickHistory> lTickhistory = lQuotesInstrument.mTickHistory;

                    if (lTickhistory.Count > 0)
                        lsCaptionName += " " + lsField + " " + lTickhistory[lTickhistory.Count - 1].fValue;

                    // Any field other than "A" is taken as bid, so with several such fields the
                    // last one listed wins.
                    if (lsField == "A")
                        mQuotesInstrumentAsk = lQuotesInstrument;
                    else
                        mQuotesInstrumentBid = lQuotesInstrument;
                }

                // Merges the chosen series into mTickHistory, which the scales and the line
                // drawing below read.
                BuildTickHistory();
                Graphics lGraphics = Graphics.FromImage(mBitmap);

                Color lColorBackground = mForm.BackColor; ;
                lGraphics.FillRectangle(new SolidBrush(lColorBackground), 0, 0, mBitmap.Width, mBitmap.Height);
                Font lCaptionFont = new Font("Tahoma", 8, FontStyle.Bold);

                SizeF lSizeCaption = new SizeF();
                lSizeCaption = lGraphics.MeasureString(lsCaptionName, lCaptionFont);

                SizeF lSizeDot = new SizeF();
                lSizeDot = lGraphics.MeasureString(".", lCaptionFont);


                // The caption height is the measured caption plus 4 pixels, and the time scale
                // height is set to the same value.
                miCaptionHeight = (int)lSizeCaption.Height + 4;

                miTimeScaleHeight = miCaptionHeight;

                lGraphics.DrawString(lsCaptionName, lCaptionFont, mBrushBlack, (int)lSizeDot.Width, (int)lSizeDot.Height / 2);

                Pen lPenArea = new Pen(mColorGrid);
                lGraphics.DrawRectangle(lPenArea, mArea);
                // The white fill starts one pixel inside the border so the black frame stays
                // visible.
                lGraphics.FillRectangle(new SolidBrush(Color.White), mArea.X + 1, mArea.Y + 1, mArea.Width - 1, mArea.Height - 1);
                // Range, price scale and time scale are computed only when at least one series was
                // found; DrawTimeScale also sets each tick's X, which the loops below use.
                if ((mQuotesInstrumentAsk != null) || (mQuotesInstrumentBid != null))
                {

                    UpdateLocalMinMax();
                    DrawDataScale(lGraphics);


                    DrawTimeScale(lGraphics, mArea);
                }
                // Pixels per price unit over the padded range, which UpdateLocalMinMax never leaves
                // flat while there are ticks.
                float lfScaleY = mArea.Height / (mfLocalMax - mfLocalMin);

                try
                {
                    List<CTickHistory> lTickHistoryAsk = new List<CTickHistory>();
                    List<CTickHistory> lTickHistoryBid = new List<CTickHistory>();

                    // Ticks are split by their own cField, so each series becomes a separate
                    // polyline even though the merged list interleaves them.
                    foreach (CTickHistory lTick in mTickHistory)
                    {
                        if (lTick.cField == 'A')
                            lTickHistoryAsk.Add(lTick);
                        else
                            lTickHistoryBid.Add(lTick);
                    }
                    // Each segment joins a tick to the previous tick of the same series, so a
                    // series with fewer than two ticks draws nothing.
                    for (int i = 1; i < lTickHistoryAsk.Count; i++)
                    {
                        CTickHistory lCurrentTick = lTickHistoryAsk[i];
                        CTickHistory lPreviousTick = lTickHistoryAsk[i - 1];
                        int lnTickX1 = lPreviousTick.X;
                        int lnTickX2 = lCurrentTick.X;
                        // Example: with mfLocalMin 1.00, mfLocalMax 1.10 and a plot 100 high,
                        // lfScaleY is 1000 and a tick at 1.05 is drawn 50 pixels above
                        // mArea.Bottom.
                        int lnTickY1 = (int)(mArea.Bottom - lfScaleY * (lPreviousTick.fValue - mfLocalMin));
                        int lnTickY2 = (int)(mArea.Bottom - lfScaleY * (lCurrentTick.fValue - mfLocalMin));

                        // X values from slots past the plot's right edge are pinned to it, so late
                        // ticks gather on the border instead of running outside the frame.
                        if (lnTickX1 > mArea.Right)
                            lnTickX1 = mArea.Right;

                        if (lnTickX2 > mArea.Right)
                            lnTickX2 = mArea.Right;

                        lGraphics.DrawLine(mAskPen, lnTickX1, lnTickY1, lnTickX2, lnTickY2);
                    }
                    //drew Bid Line
                    for (int i = 1; i < lTickHistoryBid.Count; i++)
                    {
                        CTickHistory lCurrentTick = lTickHistoryBid[i];
                        CTickHistory lPreviousTick = lTickHistoryBid[i - 1];
                        int lnTickX1 = lPreviousTick.X;
                        int lnTickX2 = lCurrentTick.X;
                        // Same value-to-Y mapping and right-edge pinning as the ask loop, drawn
                        // with the red pen.
                        int lnTickY1 = (int)(mArea.Bottom - lfScaleY * (lPreviousTick.fValue - mfLocalMin));
                        int lnTickY2 = (int)(mArea.Bottom - lfScaleY * (lCurrentTick.fValue - mfLocalMin));

                        if (lnTickX1 > mArea.Right)
                            lnTickX1 = mArea.Right;

                        if (lnTickX2 > mArea.Right)
                            lnTickX2 = mArea.Right;

                        lGraphics.DrawLine(mBidPen, lnTickX1, lnTickY1, lnTickX2, lnTickY2);

                    }
                }
                catch (Exception lException)
                {
                    // A drawing error is reported here, so execution still reaches the Dispose
                    // call below.
                    Program.ExceptionMessage(lException);
                }
                lGraphics.Dispose();
            }
            catch (System.Exception lException)
            {
                Program.ExceptionMessage(lException);
            }

        }
        //-------------------------------------------------------------------------
        public void OnPaint(object sender, PaintEventArgs e)
        {
            try
            {
                // No redrawing happens here; changes appear only after Update or ClearArea has
                // rebuilt the bitmap.
                e.Graphics.DrawImage(mBitmap, 0, miYLocation);

            }
            catch (Exception lException)
            {
                Program.ExceptionMessage(lException);
            }
        }
        //-------------------------------------------------------------------------
        public void OnPaintManual()
        {
            try
            {
                Graphics lGraphics = Graphics.FromImage(mBitmap);
                lGraphics.DrawImage(mBitmap, 0, miYLocation);

            }
            catch (Exception lException)
            {
                Program.ExceptionMessage(lException);
            }
        }
        //-------------------------------------------------------------------------
        int DrawDataScale(Graphics g)
        {
            int lnMax = 0;

            Font lFont = new Font("Tahoma", 7, FontStyle.Regular);
            SizeF measure = new SizeF();
            measure = g.MeasureString("00", lFont);

            int lnScreenHeight = mArea.Height;
            int lnPrecision;
            if (mQuotesInstrumentAsk != null)
            {
                lnPrecision = mQuotesInstrumentAsk.nPrecisionDigits;
            }
            else
            {
                lnPrecision = mQuotesInstrumentBid.nPrecisionDigits;
            }

            // One pip is the smallest price step at the instrument's precision, e.g. 0.0001 for 4
            // digits.
            float lfpips = (float)Math.Pow(10, -lnPrecision);
            // How many labels fit vertically, each needing a label height plus 4 pixels.
            int lnVPoints = (int)((float)lnScreenHeight / (measure.Height + 4));
            // Labels start and end 5% of the range inside the padded bounds.
            float lfVStep = (float)((mfLocalMax - mfLocalMin) * 0.05);
            float lfStart = mfLocalMin + lfVStep;
            float lfFinish = mfLocalMax - lfVStep;
            float lfStep = (lfFinish - lfStart) / lnVPoints;
            // A raw step above one pip is rounded to the power of ten at or above it, then halved
            // once or twice while half still exceeds it. Example: raw 0.003 gives (int)Log10 = -2,
            // so 0.01; half, 0.005, exceeds 0.003, so the step becomes 0.005, and 0.0025 does not,
            // so it stays there. Smaller raw steps are raised to one pip.
            if (lfStep > lfpips)
            {
                float lfNearestStep = (float)(Math.Pow(10, (int)Math.Log10(lfStep)));
                if (lfNearestStep < lfStep) lfNearestStep = lfNearestStep * 10;
                if ((lfNearestStep / 2) > lfStep)
                    lfNearestStep = lfNearestStep / 2;
                if ((lfNearestStep / 2) > lfStep)
                    lfNearestStep = lfNearestStep / 2;
                lfStep = lfNearestStep;
            }
            else
            {
                lfStep = lfpips;
            }
            // Whole steps between start and finish; a remainder of 0.8 step or more counts as a
            // full step, so a float result like 4.9999 still gives 5.
            int lnDivision = (int)(((lfFinish - lfStart) / lfStep) + 0.2);
            float lfScaleY = ((float)lnScreenHeight) / (mfLocalMax - mfLocalMin);

            // -1 in both bounds means UpdateLocalMinMax saw no ticks, so no labels are drawn.
            if ((mfLocalMax != -1) && (mfLocalMin != -1))
            {
                float lfPoint = lfStart;
                for (int i = 0; i < lnDivision + 1; i++)
                {
                    miTimeScaleHeight = 0;
                    // miTimeScaleHeight is zeroed just above and miScrollBarHeight is 0 from the
                    // constructor, so this is the same value-to-Y mapping Update uses for the tick
                    // lines.
                    int lnPointScreenY = (int)(mArea.Bottom - miTimeScaleHeight - miScrollBarHeight - lfScaleY * (lfPoint - mfLocalMin));
                    CQuotesInstrument lQuotesInstrument;
                    if (mQuotesInstrumentAsk != null)
                    {
                        lQuotesInstrument = mQuotesInstrumentAsk;
                    }
                    else
                    {
                        lQuotesInstrument = mQuotesInstrumentBid;
                    }
                    String lsData = lfPoint.ToString("F" + lQuotesInstrument.nPrecisionDigits, mCulture);
                    measure = g.MeasureString(lsData, lFont);

                    // Labels are placed at mArea.Left - lnMax, and lnMax only grows during the
                    // loop, so a wider label is drawn further left than the labels before it.
                    if (lnMax < (measure.Width + 2)) lnMax = (int)(measure.Width + 2);
                    //draw grid
                    if (Math.Abs(100 * lfpips * (int)(Math.Abs(lfPoint) / (100 * lfpips) + 0.5) - Math.Abs(lfPoint)) < (lfpips - lfpips / 10))
                    {
                        // The test above checks whether the point lies within 0.9 pip of a
                        // multiple of 100 pips (for 1.2300 at 4 digits, 123.5 truncates to 123,
                        // giving 1.23 and a difference of 0); both branches draw the same dashed
                        // line and label.
                        g.DrawLine(mGridPen, mArea.Right - 3, lnPointScreenY, mArea.Left, lnPointScreenY);
                        g.DrawString(lsData, lFont,
                            new SolidBrush((mColorGrid)), mArea.Left - lnMax, lnPointScreenY - (int)(measure.Height / 3));
                    }
                    else
                    {
                        g.DrawLine(mGridPen, mArea.Right - 3, lnPointScreenY, mArea.Left, lnPointScreenY);
                        g.DrawString(lsData, lFont,
                            new SolidBrush((mColorGrid)), mArea.Left - lnMax, lnPointScreenY - (int)(measure.Height / 3));
                    }
                    // Points are built by repeated addition, so they can carry float error, but
                    // labels are formatted to the instrument's digit count.
                    lfPoint += lfStep;
                }
            }
            return lnMax;
        }

        /// <summary>
        /// Scans the merged ticks for the lowest and highest value, using -1 as the unset marker,
        /// then pads the range; with no ticks both bounds stay -1.
        /// </summary>
        void UpdateLocalMinMax()
        {
            mfLocalMin = -1;
            mfLocalMax = -1;

            foreach (CTickHistory lTickHistory in mTickHistory)
            {
                if (mfLocalMin == -1)
                    mfLocalMin = lTickHistory.fValue;
                if (mfLocalMax == -1)
                    mfLocalMax = lTickHistory.fValue;

                if (lTickHistory.fValue < mfLocalMin) mfLocalMin = lTickHistory.fValue;
                if (lTickHistory.fValue > mfLocalMax) mfLocalMax = lTickHistory.fValue;
            }
            if ((mfLocalMax != -1) && (mfLocalMin != -1))
            {
                // Ticks all at one price are given a range of 5% of that price on each side.
                if (mfLocalMax == mfLocalMin)
                {
                    // Example: ticks all at 2.0 give 2.1 and 1.9 here, then 2.11 and 1.8895 after
                    // the padding below.
                    mfLocalMax = mfLocalMax + mfLocalMax * 0.05f;
                    mfLocalMin = mfLocalMin - mfLocalMin * 0.05f;
                }
                // The top gains 5% of the range, then the bottom loses 5% of the already widened
                // range. Example: 1.00 to 1.10 becomes max 1.105 and min 1.00 - 0.00525 = 0.99475.
                mfLocalMax = mfLocalMax + ((mfLocalMax - mfLocalMin) * 0.05f);
                mfLocalMin = mfLocalMin - ((mfLocalMax - mfLocalMin) * 0.05f);
            }
        }

        /// <summary>
        /// Places ticks horizontally by time and draws a dashed vertical line with an HH:mm label
        /// for each new minute. Each minute gets a slot lnWstep wide, starting at the plot's left
        /// edge, and ticks inside it are spaced by their second. It writes X into every tick of
        /// mTickHistory, so it must run after BuildTickHistory.
        /// </summary>
        void DrawTimeScale(Graphics g, Rectangle r)
        {
            bool lbSkip = false;

            Font lFont = new Font("Tahoma", 7, FontStyle.Regular);
            if (mQuotesInstrumentAsk != null)
            {

                // An empty ask series marks the scale as skippable; a non-empty one caps the slot
                // count at its tick count.
                if (mQuotesInstrumentAsk.mTickHistory.Count == 0)
                {
                    lbSkip = true;

                }

                // Example: 4 slots with an ask series of 2 ticks gives 2 slots.
                if (m_nScreenDataPoints > mQuotesInstrumentAsk.mTickHistory.Count && mQuotesInstrumentAsk.mTickHistory.Count != 0)
                    m_nScreenDataPoints = mQuotesInstrumentAsk.mTickHistory.Count;
            }
            if (mQuotesInstrumentBid != null)
            {

                // With a bid instrument set, the scale is skipped only when the ask series is
                // missing or empty as well.
                if (mQuotesInstrumentBid.mTickHistory.Count == 0 && (mQuotesInstrumentAsk == null || lbSkip))
                {
                    lbSkip = true;

                }
                else
                {
                    lbSkip = false;
                }
                if (m_nScreenDataPoints > mQuotesInstrumentBid.mTickHistory.Count && mQuotesInstrumentBid.mTickHistory.Count != 0)
                    m_nScreenDataPoints = mQuotesInstrumentBid.mTickHistory.Count;
            }
            // Update calls this only with a series set, so when not skipped at least one chosen
            // series has ticks and mTickHistory[0] below exists.
            if (lbSkip)
                return;
            DateTime lPrevDate;
            // a minute before the first tick, which so opens the first slot
            lPrevDate = mTickHistory[0].dtValueTime.AddMinutes(-1);

            // A tenth of the width, rounded down to a multiple of 10, is held back from the slots
            // and used to offset each minute line by half that distance. Example: width 437 gives
            // 40, leaving 397 pixels, so 4 slots are 99 wide each.
            int lnOffsetStep = (mArea.Width / 10) / 10 * 10;
            int lnW = mArea.Width - lnOffsetStep;
            int lnWstep = lnW / m_nScreenDataPoints;

            DateTime lDateTime = mTickHistory[0].dtValueTime;


            int lnPreviousX = r.Left;
            int lnLastTickX = -1;
            int lnSlotX = lnPreviousX;
            for (int i = 0; i < mTickHistory.Count; i++)
            {
                CTickHistory lTickHistory = mTickHistory[i];
                lDateTime = lTickHistory.dtValueTime;
                // A new minute starts a new slot.
                if (lDateTime.Minute != lPrevDate.Minute)
                {
                    // The first minute starts at the left edge, and each later one starts where
                    // the previous slot ended.
                    if (lnLastTickX == -1)
                    {
                        lnLastTickX = r.Left;
                    }
                    else
                    {
                        lnLastTickX = lnPreviousX;
                    }
                    lTickHistory.X = lnLastTickX;
                    // The line runs 5 pixels below the plot, and the time label is drawn under the
                    // plot at the slot's left.
                    g.DrawLine(mGridPen, lnPreviousX + lnOffsetStep / 2, r.Top, lnPreviousX + lnOffsetStep / 2, r.Bottom + 5);
                    String lsData = mTickHistory[i].dtValueTime.ToString("HH:mm");
                    SizeF lSize = g.MeasureString(lsData, lFont);
                    g.DrawString(lsData, lFont,
                             new SolidBrush(mColorGrid), lnPreviousX, (int)(r.Bottom + lSize.Height / 2));
                    lnSlotX = lnPreviousX;
                    // Slots advance once per change of minute, not by elapsed time, so a minute
                    // with no ticks takes no slot.
                    lnPreviousX += lnWstep;

                }
                else
                {
                    // Within a minute, the tick is placed by its second inside the slot started at
                    // lnSlotX; ticks in the same second share one X.
                    float lfStep = lnWstep / 60f;
                    // Example: a 99-pixel slot gives 1.65 pixels per second, so a tick at second
                    // 30 lands 49 pixels into the slot.
                    if (lDateTime.Second != lPrevDate.Second)
                    {
                        lnLastTickX = lnSlotX + (int)(lfStep * lDateTime.Second);


                    }
                    lTickHistory.X = lnLastTickX;
                }
                // Keeps lnLastTickX at the tick just placed, so a following tick in the same
                // second reuses it.
                lnLastTickX = lTickHistory.X;
                lPrevDate = lDateTime;

            }
        }
        //-------------------------------------------------------------------------
        void BuildTickHistory()
        {
            mTickHistory.Clear();
            if (mQuotesInstrumentAsk != null)
            {
                foreach (CTickHistory lTickHistory in mQuotesInstrumentAsk.mTickHistory)
                {
                    mTickHistory.Add(lTickHistory);
                }
            }

            if (mQuotesInstrumentBid != null)
            {
                foreach (CTickHistory lTickHistory in mQuotesInstrumentBid.mTickHistory)
                {
                    mTickHistory.Add(lTickHistory);
                }
            }
            //sort ticks in times order
            if (mQuotesInstrumentAsk != null && mQuotesInstrumentBid != null)
            {
                // The merged list is copied to an array, sorted by Array.Sort with CTickHistory's
                // own comparison, and copied back; a single series keeps its source order without
                // sorting.
                CTickHistory[] laTickHistory = new CTickHistory[mTickHistory.Count];
                for (int i = 0; i < mTickHistory.Count; i++)
                {
                    laTickHistory[i] = mTickHistory[i];
                }

                Array.Sort(laTickHistory);
                mTickHistory.Clear();
                for (int i = 0; i < laTickHistory.Length; i++)
                {
                    mTickHistory.Add(laTickHistory[i]);
                }
            }
        }
        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void ClearArea()
        {
            Graphics lGraphics = Graphics.FromImage(mBitmap);

            Color lColorBackground = mForm.BackColor;
            lGraphics.FillRectangle(new SolidBrush(lColorBackground), 0, 0, mBitmap.Width, mBitmap.Height);

            Font lFont = new Font("Tahoma", 8, FontStyle.Bold);
            String lsText = "Loading...";

            SizeF lSize = new SizeF();
            lSize = lGraphics.MeasureString(lsText, lFont);

            // The text's right end sits 30 pixels right of the bitmap's centre and its bottom 10
            // pixels below the centre.
            lGraphics.DrawString(lsText, lFont, mBrushBlack, 30 + mBitmap.Width / 2 - (int)lSize.Width, 10 + (int)(mBitmap.Height / 2 - lSize.Height));

        }


    }

}
