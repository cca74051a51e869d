/*
 * Draws a bar, line or pie chart directly onto the drawing context of a WPF Canvas from a list of
 * header/value/colour columns. Callers add columns with _AddColumn and pick a chart with
 * _chartType; both, like a resize, call InvalidateVisual, so WPF later calls OnRender to repaint.
 * OnRender recomputes all layout from ActualWidth, ActualHeight and the column list on every pass,
 * so no geometry is cached between renders. Bar and line charts share the same margin, axis and
 * label math. Bar and pie charts fill uncoloured columns from a rotating set of default brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privemex.Framework;

namespace Privemex.Framework
{
    /// <summary>
    /// Draws with DrawingContext calls in OnRender instead of adding child elements, so every
    /// column, label and axis is repainted from scratch whenever the visual is invalidated.
    /// </summary>
    public class IdeaCharts : Canvas
    {


        /// <summary>
        /// Chooses which branch of OnRender's switch runs; any value without a case draws nothing.
        /// </summary>
        private ChartsTypesEnum chartType;
        /// <summary>
        /// OnRender overwrites chartsWidth and chartsHeight before it uses them: with the plot's
        /// right and bottom limits for bar and line, and with the full actual size for pie.
        /// </summary>
        private double chartsWidth;
        private double chartsHeight;
        /// <summary>
        /// The four offsets are margins in device-independent pixels around the bar and line plots.
        /// OnRender widens the left and bottom margins by the measured label sizes and raises the
        /// top limit the same way.
        /// </summary>
        private double leftOffset;
        private double bottomOffset;
        private double rightOffset;
        private double topOffset;
        /// <summary>
        /// Fallback fills for columns added without a brush. OnRender compares them by reference
        /// against lastColor to decide which one comes next.
        /// </summary>
        private Brush firstDefaultColor;
        private Brush secondDefaultColor;
        private Brush thirdDefaultColor;
        /// <summary>
        /// Horizontal gap in pixels between bars or line points. It is subtracted from each
        /// column's share of the width and added between neighbours.
        /// </summary>
        private int betweenColumns;

        /// <summary>
        /// Unlike _chartType, setting this does not invalidate the visual, so a new gap appears
        /// only at the next render triggered by something else.
        /// </summary>
        public int _betweenColumns { get { return betweenColumns; } set { betweenColumns = value; } }
        /// <summary>
        /// the type of the chart you wanna see on your screen...
        /// </summary>
        public ChartsTypesEnum _chartType
        {
            get
            {
                return chartType;
            }
            set
            {
                chartType = value;
                // Schedules a new OnRender pass so the chart switches type without any other call.
                InvalidateVisual();
            }
        }

        /// <summary>
        /// the conatiner of the columns you wanna display
        /// </summary>
        private List<Column> ListColumn = new List<Column>();



        /// <summary>
        /// Sets the defaults that OnRender relies on. The three fallback brushes must be distinct,
        /// because the colour cycle tells them apart by reference.
        /// </summary>
        public IdeaCharts()
        {
            //THE DEFAULT COLORS
            firstDefaultColor = Brushes.OrangeRed;
            secondDefaultColor = Brushes.LimeGreen;
            thirdDefaultColor = Brushes.LightYellow;


            //FUNCTIONS
            this.SizeChanged += new SizeChangedEventHandler(CanvasOnSizeChanged);
            // Rotated headers and value labels can extend past the control's edges; clipping keeps
            // them inside the canvas area.
            this.ClipToBounds = true;
            // A non-null background makes the whole canvas area hit-testable, while the
            // transparent brush leaves content behind it visible.
            this.Background = Brushes.Transparent;


            //GENERAL INITIALISATION
            this.betweenColumns = 10;
            // A 30-pixel margin on every side, before OnRender adds the measured label widths to
            // the left and bottom.
            this.leftOffset = 30;
            this.bottomOffset = 30;
            this.rightOffset = 30;
            this.topOffset = 30;
        }
        /// <summary>
        /// OnRender recomputes both sizes from ActualWidth and ActualHeight, so the values stored
        /// here are replaced. What matters is the InvalidateVisual call, which repaints the chart
        /// at the new size.
        /// </summary>
        void CanvasOnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            this.chartsWidth = this.ActualWidth;
            this.chartsHeight = this.ActualHeight;
            //Draw Stuff
            InvalidateVisual();
        }
        /// <summary>
        /// The base call lets the Canvas paint its background first, so everything drawn after it
        /// appears on top. Each case works only on ListColumn and the margin fields and draws
        /// nothing for an empty list.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            switch (chartType)
            {
                case ChartsTypesEnum.Bar:
                    int counterBar = ListColumn.Count;
                    // if no columns where provided then just do nothing
                    if (ListColumn.Count != 0)
                    {
                        // Finds the longest value string to size the axis labels: for 5, 120.5 and
                        // 42 it picks "120.5". Because of >=, a later value of equal length
                        // replaces an earlier one. That text measured in 18-point Arial sets both
                        // the left margin and the top limit.
                        FormattedText maxFormatted = new FormattedText(ListColumn.Aggregate("", (max, cur) => cur.Value.ToString().Length >= max.Length ? cur.Value.ToString() : max),System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft,new Typeface("Arial"), 18, Brushes.Black);
                        // Value labels are drawn rotated upright above each bar, so the widest
                        // value string's width becomes vertical space. Example: topOffset 30 plus
                        // a label width of 40 plus 5 gives 75, the highest y a full-height bar may
                        // reach.
                        double chartsHeightLimit = topOffset + maxFormatted.Width + 5;
                        // Headers are drawn rotated below the axis, so the widest header's width
                        // is added to the bottom margin. Every column from _AddColumn has a
                        // non-null FormattedHeader, which Max needs.
                        double bottomOffsetWtDAleem = bottomOffset + ListColumn.Max(fmat => fmat.FormattedHeader.Width);
                        // Moves the plot's left edge past the widest axis label. Example: 30 + 40
                        // = 70.
                        double leftOffsetWtDaleem = leftOffset + maxFormatted.Width;
                        chartsWidth = this.ActualWidth - rightOffset;
                        // chartsHeight is now the y of the x axis (the baseline). Example:
                        // ActualHeight 400, bottomOffset 30 and widest header 50 give 400 - 80 =
                        // 320.
                        chartsHeight = this.ActualHeight - bottomOffsetWtDAleem;

                        // The largest value scales every bar, so a column equal to it reaches
                        // chartsHeightLimit. The absolute value only matters when that largest
                        // value is negative.
                        double maximuemValue = Math.Abs(ListColumn.Max(c => c.Value));
                        double summationValue = ListColumn.Sum(c => c.Value);

                        // Step between the six axis labels, which run from 0 up to maximuemValue.
                        // Example: a maximum of 50 gives labels 0, 10, 20, 30, 40 and 50.
                        double axeMartoah = maximuemValue / 5;
                        // Start y for the axis labels: the baseline, or chartsHeightLimit when the
                        // plot is shorter than the space reserved for labels.
                        int axeMartoahRes = Convert.ToInt32(chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight);
                        double axeMartoahCounter = 0;

                        // Frames the whole chart, starting 10 pixels inside the top-left corner.
                        // With ActualWidth 600, the size 570 by (ActualHeight - bottomOffset) puts
                        // the right and bottom edges 10 pixels inside too. Sizes that come out as
                        // negative infinity fall back to rightOffset or bottomOffset.
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 2), new Rect(new Point(leftOffset - 10, topOffset - 10), new Size(Double.IsNegativeInfinity(chartsWidth) ? rightOffset : chartsWidth, Double.IsNegativeInfinity(chartsHeight + bottomOffsetWtDAleem - bottomOffset) ? bottomOffset : chartsHeight + bottomOffsetWtDAleem - bottomOffset)));

                        // Six iterations draw labels 0 through maximuemValue, moving up one step
                        // each time.
                        for (int i = 0; i <= 5; i++)
                        {
                            // Vertical pixel step between labels. Convert.ToInt32 rounds first,
                            // then integer division truncates. Example: (320 - 75) = 245 gives 49,
                            // so labels sit at y 320, 271, 222, 173, 124 and 75. When the plot is
                            // too short the step is 0 and all labels stack on the baseline.
                            int alaaleem = Convert.ToInt32(chartsHeight < chartsHeightLimit ? 0 : chartsHeight - chartsHeightLimit) / 5;
                            FormattedText axeNumerique = new FormattedText(Convert.ToString(axeMartoahCounter), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft, new Typeface("Arial"), 18, Brushes.Black);
                            // Subtracting half the text height centres each label vertically on
                            // its tick. The label is laid out right-to-left from
                            // leftOffsetWtDaleem, so it ends left of the ticks.
                            dc.DrawText(axeNumerique, new Point(leftOffsetWtDaleem, Math.Abs(axeMartoahRes - axeNumerique.Height / 2)));
                            // Ticks go at the next label's height, giving five ticks above the
                            // baseline; the baseline itself is marked by the x axis drawn after
                            // the bars.
                            if (i != 5)
                                dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleem + 5, axeMartoahRes - alaaleem), new Point(leftOffsetWtDaleem + 10, axeMartoahRes - alaaleem));
                            axeMartoahRes -= alaaleem;
                            axeMartoahCounter += axeMartoah;
                        }
                        double displayableWidth = chartsWidth - betweenColumns - 5;
                        // Each column's width is its integer share of the usable width minus the
                        // gap. Example: chartsWidth 570 gives displayable 555; 555 - 70 = 485; 485
                        // / 4 = 121 in integer division; 121 - 10 = 111. Bars then span 85–196,
                        // 206–317, 327–438 and 448–559.
                        double columnWidth = Convert.ToInt32(Math.Abs(displayableWidth < leftOffsetWtDaleem ? 0 : displayableWidth - leftOffsetWtDaleem)) / counterBar - betweenColumns;
                        Brush lastColor = null;
                        // The first bar starts 5 pixels past the y axis plus one gap: 70 + 5 + 10
                        // = 85 in the example.
                        int lastColumnLeftPosition = Convert.ToInt32((leftOffsetWtDaleem + 5 + betweenColumns));
                        for (int xTict = 0; xTict < counterBar; xTict++)
                        {
                            // Each query picks the element whose index equals xTict, so it yields
                            // the same result as ListColumn[xTict] but scans the list once per
                            // property.
                            var currentColumnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Header)).SingleOrDefault();
                            var currentColumnColor = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Color)).SingleOrDefault();
                            var currentColumnValueToPrint = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Value)).SingleOrDefault();
                            var currentColumnFormattedHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.FormattedHeader)).SingleOrDefault();

                            // we should take default color if no one color it provided to the current column
                            if (currentColumnColor == null)
                            {
                                // all column are have the same color one time or another
                                if (counterBar % 2 == 0)
                                {
                                    // With an even column count, uncoloured columns alternate
                                    // between the first two fallbacks; four uncoloured columns get
                                    // OrangeRed, LimeGreen, OrangeRed, LimeGreen. lastColor
                                    // changes only when a fallback is assigned, so columns with
                                    // their own brush do not break the alternation.
                                    if (lastColor != firstDefaultColor)
                                    {
                                        currentColumnColor = firstDefaultColor;
                                        lastColor = firstDefaultColor;
                                    }
                                    else
                                    {
                                        currentColumnColor = secondDefaultColor;
                                        lastColor = secondDefaultColor;
                                    }
                                }
                                //all column have 3 combination for the color => first secnod third and it's repeating
                                else
                                {
                                    // we should be on the two first color
                                    if (lastColor == thirdDefaultColor || lastColor == null)
                                    {
                                        // With an odd count, fallbacks cycle through all three
                                        // brushes, starting again after the third; five uncoloured
                                        // columns get OrangeRed, LimeGreen, LightYellow,
                                        // OrangeRed, LimeGreen.
                                        currentColumnColor = firstDefaultColor;
                                        lastColor = firstDefaultColor;
                                    }
                                    else if (lastColor == firstDefaultColor)
                                    {
                                        currentColumnColor = secondDefaultColor;
                                        lastColor = secondDefaultColor;
                                    }
                                    else
                                    {
                                        currentColumnColor = thirdDefaultColor;
                                        lastColor = thirdDefaultColor;
                                    }
                                }

                            }

                            // Each bar is a polyline from bottom-left up, across and down to
                            // bottom-right, filled with the column's brush.
                            PathFigure pathFigure_Column = new PathFigure();
                            PathGeometry pathGeometry_Column = new PathGeometry();
                            PolyLineSegment polyLineSegment_Column = new PolyLineSegment();
                            pathFigure_Column.Segments.Add(polyLineSegment_Column);

                            //Math
                            double hauteur_1 = chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight - chartsHeightLimit;
                            double hauteur_2 = hauteur_1 / 5;
                            double longeurPetrole= hauteur_2 / 2;
                            // longeurPetrole times incrementedLongeurPetrole reduces to
                            // (chartsHeight - chartsHeightLimit) × value / maximuemValue. Example:
                            // 245 / 10 = 24.5 and a value at the maximum gives 10, so the height
                            // is 245 and the top lands at 75, level with the top label; half the
                            // maximum gives a top at 197.5.
                            double incrementedLongeurPetrole = (currentColumnValueToPrint / maximuemValue) * 10;
                            // Every y in the bar uses the same guard: when the plot is shorter
                            // than chartsHeightLimit, all points collapse onto that limit and the
                            // bar is a flat line.
                            pathFigure_Column.StartPoint = new Point(lastColumnLeftPosition, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight);
                            
                                // A zero value adds no top corners, so the figure is just a
                                // baseline segment and no value label is drawn for it.
                                if (currentColumnValueToPrint != 0)
                                {
                                polyLineSegment_Column.Points.Add(new Point(lastColumnLeftPosition, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight - longeurPetrole * incrementedLongeurPetrole ));
                                polyLineSegment_Column.Points.Add(new Point(lastColumnLeftPosition + columnWidth, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight - longeurPetrole * incrementedLongeurPetrole));
                            }
                            // The figure is left open, so its stroke skips the bottom edge; the
                            // fill still covers the closed shape, and the x axis drawn after the
                            // loop covers the baseline.
                            polyLineSegment_Column.Points.Add(new Point(lastColumnLeftPosition + columnWidth, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight));
                            pathGeometry_Column.Figures.Add(pathFigure_Column);
                            dc.DrawGeometry(currentColumnColor, new Pen(Brushes.Black, 1), pathGeometry_Column);

                            // Rounded right edge of this bar; the next bar starts one gap further
                            // right, so rounding cannot build up across columns.
                            int newLastColumnLeftPosition = Convert.ToInt32(lastColumnLeftPosition + columnWidth);

                            //Begin Drawing Column's header
                            double headerOffSet = 0;
                            if (currentColumnFormattedHeader != null)
                            {
                                // Equals the rounded bar width. Half of it finds the bar's centre
                                // for the header and value labels; it stays 0 when a column has no
                                // formatted header.
                                headerOffSet = Math.Abs(lastColumnLeftPosition - newLastColumnLeftPosition);
                                RotateTransform rotatedColumnHeader = new RotateTransform();
                                rotatedColumnHeader.CenterY = chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight + 5;
                                rotatedColumnHeader.CenterX = lastColumnLeftPosition + headerOffSet / 2 - currentColumnFormattedHeader.Height / 2;
                                // Rotating by 270 degrees about the draw point turns the
                                // right-to-left header so it runs downward from just below the
                                // axis, with its line height spreading to the right. Shifting the
                                // centre by half that height centres the header under the bar.
                                rotatedColumnHeader.Angle = 270;
                                dc.PushTransform(rotatedColumnHeader);

                                // The text origin matches the rotation centre, so the header
                                // pivots about its own anchor point 5 pixels below the baseline.
                                dc.DrawText(currentColumnFormattedHeader, new Point(lastColumnLeftPosition + headerOffSet / 2 - currentColumnFormattedHeader.Height / 2, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight + 5));
                                dc.Pop();
                            }
                            //End Drwaing the column Header
                            //Begin Drawing the column value
                            if (currentColumnValueToPrint != 0)
                            {

                                // Value text is laid out left-to-right, so after the same
                                // 270-degree turn it runs upward from the bar's top. That is the
                                // space chartsHeightLimit keeps clear for the widest value.
                                FormattedText columnValue = new FormattedText(Convert.ToString(currentColumnValueToPrint), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                                RotateTransform rotatedColumnValue = new RotateTransform();
                                // Rotation centre is the top of the bar computed above; the draw
                                // point is 5 pixels further right than the centre.
                                rotatedColumnValue.CenterY = chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight - longeurPetrole * incrementedLongeurPetrole;
                                rotatedColumnValue.CenterX = lastColumnLeftPosition + headerOffSet / 2 - columnValue.Height / 2;
                                rotatedColumnValue.Angle = 270;
                                dc.PushTransform(rotatedColumnValue);
                                dc.DrawText(columnValue, new Point(lastColumnLeftPosition + headerOffSet / 2 - columnValue.Height / 2 + 5, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight - longeurPetrole * incrementedLongeurPetrole));
                                dc.Pop();
                            }
                            //End Drawing Column Value

                            lastColumnLeftPosition = newLastColumnLeftPosition + betweenColumns;
                        }
                        // The x axis runs along the baseline from just right of the y axis to
                        // chartsWidth. Its end is clamped so it never runs leftward on a narrow
                        // control.
                        dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleem + 5, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight), new Point(chartsWidth < leftOffsetWtDaleem + 5 ? leftOffsetWtDaleem + 5 : chartsWidth, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight));
                        // The y axis rises from the baseline to chartsHeightLimit, where the top
                        // label sits.
                        dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleem + 5, chartsHeight < chartsHeightLimit ? chartsHeightLimit : chartsHeight), new Point(leftOffsetWtDaleem + 5, chartsHeightLimit));

                    }

                    break;
                case ChartsTypesEnum.Line:
                    int counterLine = ListColumn.Count;
                    // if no columns where provided then just do nothing
                    if (ListColumn.Count != 0)
                    {
                        // The line chart reuses the bar chart's margin, axis, label and height
                        // math with "Line"-suffixed names. Each point sits at the horizontal
                        // centre of the slot a bar would take.
                        FormattedText maxFormattedLine = new FormattedText(ListColumn.Aggregate("", (max, cur) => cur.Value.ToString().Length >= max.Length ? cur.Value.ToString() : max), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft, new Typeface("Arial"), 18, Brushes.Black);
                        double chartsHeightLimitLine = topOffset + maxFormattedLine.Width + 5;
                        double bottomOffsetWtDAleemLine = bottomOffset + ListColumn.Max(fmat => fmat.FormattedHeader.Width);
                        double leftOffsetWtDaleemLine = leftOffset + maxFormattedLine.Width;
                        chartsWidth = this.ActualWidth - rightOffset;
                        chartsHeight = this.ActualHeight - bottomOffsetWtDAleemLine;

                        double maximuemValueLine = Math.Abs(ListColumn.Max(c => c.Value));
                        double summationValueLine = ListColumn.Sum(c => c.Value);

                        double axeMartoahLine = maximuemValueLine / 5;
                        int axeMartoahResLine = Convert.ToInt32(chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight);
                        double axeMartoahCounterLine = 0;

                        dc.DrawRectangle(null, new Pen(Brushes.Black, 2), new Rect(new Point(leftOffset - 10, topOffset - 10), new Size(Double.IsNegativeInfinity(chartsWidth) ? rightOffset : chartsWidth, Double.IsNegativeInfinity(chartsHeight + bottomOffsetWtDAleemLine - bottomOffset) ? bottomOffset : chartsHeight + bottomOffsetWtDAleemLine - bottomOffset)));

                        for (int i = 0; i <= 5; i++)
                        {
                            int alaaleemLine = Convert.ToInt32(chartsHeight < chartsHeightLimitLine ? 0 : chartsHeight - chartsHeightLimitLine) / 5;
                            FormattedText axeNumeriqueLine = new FormattedText(Convert.ToString(axeMartoahCounterLine), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft, new Typeface("Arial"), 18, Brushes.Black);
                            dc.DrawText(axeNumeriqueLine, new Point(leftOffsetWtDaleemLine, Math.Abs(axeMartoahResLine - axeNumeriqueLine.Height / 2)));
                            if (i != 5)
                                dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleemLine + 5, axeMartoahResLine - alaaleemLine), new Point(leftOffsetWtDaleemLine + 10, axeMartoahResLine - alaaleemLine));
                            axeMartoahResLine -= alaaleemLine;
                            axeMartoahCounterLine += axeMartoahLine;
                        }


                        // One open polyline joins every non-zero value. Its figure is attached to
                        // the geometry now and filled with points during the loop below.
                        PathGeometry pathGeometry_Line = new PathGeometry();
                        PathFigure pathFigure_Line = new PathFigure();
                        PolyLineSegment polyLineSegment_Line = new PolyLineSegment();
                        pathFigure_Line.Segments.Add(polyLineSegment_Line);
                        pathGeometry_Line.Figures.Add(pathFigure_Line);

                        double displayableWidthLine = chartsWidth - betweenColumns - 5;
                        double columnWidthLine = Convert.ToInt32(Math.Abs(displayableWidthLine < leftOffsetWtDaleemLine ? 0 : displayableWidthLine - leftOffsetWtDaleemLine)) / counterLine - betweenColumns;
                        // Start at the centre of the first bar slot, then step one column width
                        // plus one gap per column. Example: 70 + 5 + 10 + 55.5 = 140.5, which
                        // Convert.ToInt32 rounds to even, giving 140, then 261, 382 and 503.
                        int lastColumnLeftPositionLine = Convert.ToInt32((leftOffsetWtDaleemLine + 5 + betweenColumns + columnWidthLine / 2));
                        for (int xTict = 0; xTict < counterLine; xTict++)
                        {
                            var currentColumnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Header)).SingleOrDefault();
                            var currentColumnColor = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Color)).SingleOrDefault();
                            var currentColumnValueToPrint = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.Value)).SingleOrDefault();
                            var currentColumnFormattedHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == xTict).Select(x => (x.value.FormattedHeader)).SingleOrDefault();

                            //Math
                            double hauteur_1 = chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - chartsHeightLimitLine;
                            double hauteur_2 = hauteur_1 / 5;
                            double longeurPetrole = hauteur_2 / 2;
                            // Same scaling as the bar chart: the point's height above the baseline
                            // is (chartsHeight - chartsHeightLimitLine) × value /
                            // maximuemValueLine.
                            double incrementedLongeurPetrole = (currentColumnValueToPrint / maximuemValueLine) * 10;

                            //Now let's start drawing the line
                            if (currentColumnValueToPrint != 0)
                            {
                                /*if first point then we should declare the path of the figure*/
                                if (polyLineSegment_Line.Points.Count == 0)
                                {
                                    // The figure's start point is set from the first non-zero
                                    // value, so a leading zero does not pin the line to the
                                    // origin.
                                    pathFigure_Line.StartPoint = new Point(lastColumnLeftPositionLine, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - longeurPetrole * incrementedLongeurPetrole);
                                }

                                // Zero values are skipped, so the line joins the neighbours on
                                // either side of them. This branch never substitutes fallback
                                // brushes, so the marker's pen takes the column's own brush, which
                                // is null when none was given.
                                polyLineSegment_Line.Points.Add(new Point(lastColumnLeftPositionLine, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - longeurPetrole * incrementedLongeurPetrole));
                                //Draw circle on point
                                dc.DrawEllipse(Brushes.Blue, new Pen(currentColumnColor, 3), new Point(lastColumnLeftPositionLine, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - longeurPetrole * incrementedLongeurPetrole), 1, 1);
                            }
                            //Begin Drawing the Line's header
                            if (currentColumnFormattedHeader != null)
                            {
                                RotateTransform rotatedColumnHeader = new RotateTransform();
                                rotatedColumnHeader.CenterY = chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight + 5;
                                // Without a bar width, the header is centred on the point's x by
                                // subtracting half its line height before the 270-degree turn.
                                rotatedColumnHeader.CenterX = lastColumnLeftPositionLine - currentColumnFormattedHeader.Height / 2;
                                rotatedColumnHeader.Angle = 270;
                                dc.PushTransform(rotatedColumnHeader);

                                dc.DrawText(currentColumnFormattedHeader, new Point(lastColumnLeftPositionLine - currentColumnFormattedHeader.Height / 2, this.Height < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight + 5));
                                dc.Pop();
                            }
                            //End Drwaing the Line Header
                            //Begin Drawing the Line value
                            if (currentColumnValueToPrint != 0)
                            {

                                // As in the bar chart, the value runs upward from the point after
                                // the 270-degree rotation.
                                FormattedText columnValue = new FormattedText(Convert.ToString(currentColumnValueToPrint), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                                RotateTransform rotatedColumnValues = new RotateTransform();
                                rotatedColumnValues.CenterY = chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - longeurPetrole * incrementedLongeurPetrole;
                                rotatedColumnValues.CenterX = lastColumnLeftPositionLine - columnValue.Height / 2;
                                rotatedColumnValues.Angle = 270;
                                dc.PushTransform(rotatedColumnValues);
                                dc.DrawText(columnValue, new Point(lastColumnLeftPositionLine - columnValue.Height / 2 + 5, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight - longeurPetrole * incrementedLongeurPetrole));
                                dc.Pop();
                            }
                            //End Drawing Line Value

                            lastColumnLeftPositionLine = Convert.ToInt32(lastColumnLeftPositionLine + columnWidthLine + betweenColumns);
                        }
                        //Finally adding the path to the pathGeometry/draw the path

                        dc.DrawGeometry(null, new Pen(Brushes.Black, 1), pathGeometry_Line);
                        // Axes are drawn after the polyline with the same clamps as the bar chart.
                        dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleemLine + 5, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight), new Point(chartsWidth < leftOffsetWtDaleemLine + 5 ? leftOffsetWtDaleemLine + 5 : chartsWidth, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight));
                        dc.DrawLine(new Pen(Brushes.Black, 2), new Point(leftOffsetWtDaleemLine + 5, chartsHeight < chartsHeightLimitLine ? chartsHeightLimitLine : chartsHeight), new Point(leftOffsetWtDaleemLine + 5, chartsHeightLimitLine));
                    }
                    break;
                case ChartsTypesEnum.Pie:
                    // The pie uses the whole control with no margins or axes; chartsWidth and
                    // chartsHeight are reset to the full actual size.
                    chartsWidth = this.ActualWidth;
                    chartsHeight = this.ActualHeight;
                    int counterPie = ListColumn.Count;
                    // if no columns where provided then just do nothing
                    if (ListColumn.Count != 0)
                    {
                        int sliceDegrees = 0;
                        double sumOfValues = 0;
                        // The pie is centred in the control. Example: 600 by 400 gives a centre at
                        // (300, 200).
                        double PieCenterX = chartsWidth / 2;
                        double PieCenterY = chartsHeight / 2;
                        double Radius;

                        // The radius follows the smaller half so the circle fits both ways,
                        // divided by 1.1 to leave a margin; 400 high gives 200 / 1.1 ≈ 181.8.
                        if (PieCenterX < PieCenterY)
                        {
                            Radius = PieCenterX / 1.1;
                        }
								else {
                            Radius = PieCenterY / 1.1;
                        }
                        Brush lastColor = null;

                        // First pass: total all values so each slice can take its share.
                        for (int i = 0; i < counterPie; i++)
                        {
                            var currentColumnValue = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Value)).SingleOrDefault();
                            if (currentColumnValue != 0)
                            {
                                sumOfValues = sumOfValues + currentColumnValue;
                            }
                        }

                        // Angles are in radians and grow clockwise because WPF's y axis points
                        // down, so -π/2 puts the first slice's edge at twelve o'clock.
                        double initialAngle = -Math.PI / 2;
                        double spaceBarAngle = 0;
                        for (int i = 0; i < counterPie; i++)
                        {
                            var currentColumnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Header)).SingleOrDefault();
                            var currentColumnColor = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Color)).SingleOrDefault();
                            var currentColumnValue = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Value)).SingleOrDefault();

                            // A total below 1 treats each value as a fraction of a full turn: 0.25
                            // and 0.5 sweep 90° and 180° and leave a quarter of the circle empty.
                            // The previous slice's sweep is added to initialAngle before this
                            // slice's sweep is computed.
                            if (sumOfValues < 1)
                            {
                                initialAngle = initialAngle + spaceBarAngle;
                                spaceBarAngle = 0;
                                if (currentColumnValue != 0)
                                {
                                    sliceDegrees = Convert.ToInt32(currentColumnValue * 360);
                                    spaceBarAngle = 2 * Math.PI * currentColumnValue;
                                }
                            }
                            else if (sumOfValues >= 1)
                            {
                                // Otherwise each slice is proportional to the total. Example: 30,
                                // 10 and 20 (total 60) sweep 180°, 60° and 120°; the first runs
                                // from twelve to six o'clock.
                                initialAngle = initialAngle + spaceBarAngle;
                                spaceBarAngle = 0;
                                if (currentColumnValue != 0)
                                {
                                    sliceDegrees = Convert.ToInt32(currentColumnValue / sumOfValues * 360);
                                    spaceBarAngle = 2 * Math.PI * currentColumnValue / sumOfValues;
                                }
                            }

                            // we should take default color if no one color it provided to the current column
                            if (currentColumnColor == null)
                            {
                                // all column are have the same color one time or another
                                if (counterPie % 2 == 0)
                                {
                                    // Same fallback colour cycle as the bar chart: two brushes
                                    // alternate for an even count, three cycle for an odd one.
                                    if (lastColor != firstDefaultColor)
                                    {
                                        currentColumnColor = firstDefaultColor;
                                        lastColor = firstDefaultColor;
                                    }
                                    else
                                    {
                                        currentColumnColor = secondDefaultColor;
                                        lastColor = secondDefaultColor;
                                    }
                                }
                                //all column have 3 combination for the color => first secnod third and it's repeating
                                else
                                {
                                    // we should be on the two first color
                                    if (lastColor == thirdDefaultColor || lastColor == null)
                                    {
                                        currentColumnColor = firstDefaultColor;
                                        lastColor = firstDefaultColor;
                                    }
                                    else if (lastColor == firstDefaultColor)
                                    {
                                        currentColumnColor = secondDefaultColor;
                                        lastColor = secondDefaultColor;
                                    }
                                    else
                                    {
                                        currentColumnColor = thirdDefaultColor;
                                        lastColor = thirdDefaultColor;
                                    }
                                }

                            }

                            // The end angle of the slice becomes the arc's end point; a zero value
                            // leaves the start and end angles equal.
                            double finalAngle = initialAngle + spaceBarAngle;

                            PathGeometry pathGeometry_PieBar = new PathGeometry();
                            PathGeometry pathGeometry_PieValues = new PathGeometry();
                            PathFigure pathFigure_PieBar = new PathFigure();
                            LineSegment lifeSegment1_PieBar = new LineSegment();
                            LineSegment lifeSegment2_PieBar = new LineSegment();
                            ArcSegment arcSegment = new ArcSegment();

                            // A closed figure from the centre, out along one edge, around the arc
                            // and back along the other edge forms the wedge.
                            pathFigure_PieBar.IsClosed = true;
                            pathFigure_PieBar.StartPoint = new Point(PieCenterX, PieCenterY);
                            pathFigure_PieBar.Segments.Add(lifeSegment1_PieBar);
                            pathFigure_PieBar.Segments.Add(arcSegment);
                            pathFigure_PieBar.Segments.Add(lifeSegment2_PieBar);
                            pathGeometry_PieValues.Figures.Add(pathFigure_PieBar);
                            pathGeometry_PieBar.Figures.Add(pathFigure_PieBar);

                            // The first edge reaches the rim at the start angle: (cx + R·cos a, cy
                            // + R·sin a).
                            lifeSegment1_PieBar.Point = new Point(PieCenterX + Radius * Math.Cos(initialAngle), PieCenterY + Radius * Math.Sin(initialAngle));
                            arcSegment.SweepDirection = SweepDirection.Clockwise;
                            // The large-arc flag is needed for sweeps over 180°, because otherwise
                            // two points on a circle join by the shorter arc. At exactly 180°
                            // either arc covers the same half circle.
                            if (sliceDegrees > 180)
                            {
                                arcSegment.IsLargeArc = true;
                            }
                            arcSegment.Point = new Point(PieCenterX + Radius * Math.Cos(finalAngle), PieCenterY + Radius * Math.Sin(finalAngle));
                            arcSegment.IsStroked = true;
                            arcSegment.Size = new Size(Radius, Radius);
                            lifeSegment2_PieBar.Point = new Point(PieCenterX + Radius * Math.Cos(finalAngle), PieCenterY + Radius * Math.Sin(finalAngle));

                            // Slices are filled in list order, so each slice's black outline is
                            // drawn over the edge of the slice before it.
                            dc.DrawGeometry(currentColumnColor, new Pen(Brushes.Black, 1), pathGeometry_PieBar);
                        }

                        // Second pass: labels are drawn after all slices so no later slice paints
                        // over them.
                        for (int i = 0; i < counterPie; i++)
                        {
                            var currentColumnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Header)).SingleOrDefault();
                            var currentColumnColor = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Color)).SingleOrDefault();
                            var currentColumnValue = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.Value)).SingleOrDefault();

                            if (sumOfValues < 1)
                            {
                                // initialAngle and spaceBarAngle continue from the drawing pass,
                                // so the first iteration adds the last slice's sweep. When the
                                // values are proportioned to their total, that brings the angle
                                // back to -π/2 + 2π, and every label angle matches its slice.
                                initialAngle = initialAngle + spaceBarAngle;
                                spaceBarAngle = 0;
                                if (currentColumnValue != 0)
                                {
                                    spaceBarAngle = 2 * Math.PI * currentColumnValue;
                                }
                            }
                            else if (sumOfValues >= 1)
                            {
                                initialAngle = initialAngle + spaceBarAngle;
                                spaceBarAngle = 0;
                                if (currentColumnValue != 0)
                                {
                                    sliceDegrees = Convert.ToInt32(currentColumnValue / sumOfValues * 360);
                                    spaceBarAngle = 2 * Math.PI * currentColumnValue / sumOfValues;
                                }
                            }

                            double finalAngle = initialAngle + spaceBarAngle;
                            // Labels sit along the bisector of their slice: 0 to π gives π/2,
                            // straight down from the centre.
                            double midAngle = (initialAngle + finalAngle) / 2;
                            // Labels are anchored at two-thirds of the radius (Radius / 1.5) along
                            // the bisector, inside the slice.
                            double midX = PieCenterX + Radius / 1.5 * Math.Cos(midAngle);
                            double midY = PieCenterY + Radius / 1.5 * Math.Sin(midAngle);
                            // The rim point only serves to test which side of the centre the
                            // bisector points to, choosing the label's tilt.
                            double correctionX = PieCenterX + Radius * Math.Cos(midAngle);
                            double correctionY = PieCenterY + Radius * Math.Sin(midAngle);

                            // Four cases by quadrant: lower-right and upper-left tilt the text
                            // 50°, upper-right and lower-left tilt it -50°. A bisector exactly at
                            // three o'clock has sin 0, so correctionY equals the centre and takes
                            // the upper-right case.
                            if (correctionX > PieCenterX)
                            {
                                FormattedText columnHeaderPathGeometry = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.FormattedHeader)).SingleOrDefault();
                                if (correctionY > PieCenterY)
                                {
                                    if (columnHeaderPathGeometry != null)
                                    {
                                        RotateTransform rotateTransformColumnHeader = new RotateTransform();
                                        rotateTransformColumnHeader.CenterY = midY;
                                        rotateTransformColumnHeader.CenterX = midX;
                                        // Rotation is about the label's anchor, so the tilt keeps
                                        // the text near the slice's bisector.
                                        rotateTransformColumnHeader.Angle = 50;
                                        dc.PushTransform(rotateTransformColumnHeader);

                                        dc.DrawText(columnHeaderPathGeometry, new Point(midX + columnHeaderPathGeometry.Width / 2, midY - columnHeaderPathGeometry.Height / 2));
                                        dc.Pop();
                                    }
                                    if (currentColumnValue != 0)
                                    {
                                        FormattedText columnValues = new FormattedText(Convert.ToString(currentColumnValue), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);

                                        RotateTransform rotateTransformColumnValues = new RotateTransform();
                                        rotateTransformColumnValues.CenterY = midY;
                                        rotateTransformColumnValues.CenterX = midX;
                                        rotateTransformColumnValues.Angle = 50;
                                        dc.PushTransform(rotateTransformColumnValues);
                                        dc.DrawText(columnValues, new Point(midX - columnValues.Width / 2, midY + columnValues.Height / 2));
                                        dc.Pop();
                                    }
                                }
                                else
                                {
                                    if (columnHeaderPathGeometry != null)
                                    {
                                        RotateTransform rotateTransformColumnHeader = new RotateTransform();
                                        rotateTransformColumnHeader.CenterY = midY;
                                        rotateTransformColumnHeader.CenterX = midX;
                                        // Upper-right quadrant: the text is tilted the other way
                                        // (-50°) about the same anchor.
                                        rotateTransformColumnHeader.Angle = -50;
                                        dc.PushTransform(rotateTransformColumnHeader);

                                        dc.DrawText(columnHeaderPathGeometry, new Point(midX + columnHeaderPathGeometry.Width / 2, midY - columnHeaderPathGeometry.Height / 2));
                                        dc.Pop();
                                    }
                                    if (currentColumnValue != 0)
                                    {
                                        FormattedText columnValues = new FormattedText(Convert.ToString(currentColumnValue), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);

                                        RotateTransform rotateTransformColumnValues = new RotateTransform();
                                        rotateTransformColumnValues.CenterY = midY;
                                        rotateTransformColumnValues.CenterX = midX;
                                        rotateTransformColumnValues.Angle = -50;
                                        dc.PushTransform(rotateTransformColumnValues);
                                        dc.DrawText(columnValues, new Point(midX - columnValues.Width / 2, midY + columnValues.Height / 2));
                                        dc.Pop();
                                    }
                                }
                            }
                            else
                            {
                                if (correctionY > PieCenterY)
                                {
                                    FormattedText columnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.FormattedHeader)).SingleOrDefault();
                                    if (columnHeader != null)
                                    {
                                        RotateTransform rotateTransform = new RotateTransform();
                                        rotateTransform.CenterY = midY;
                                        rotateTransform.CenterX = midX;
                                        // Lower-left quadrant: also -50°; the header is drawn at
                                        // the same offsets from the anchor as in the other
                                        // quadrants.
                                        rotateTransform.Angle = -50;
                                        dc.PushTransform(rotateTransform);

                                        dc.DrawText(columnHeader, new Point(midX + columnHeader.Width / 2, midY - columnHeader.Height / 2));
                                        dc.Pop();
                                    }
                                    if (currentColumnValue != 0)
                                    {
                                        FormattedText columnValues = new FormattedText(Convert.ToString(currentColumnValue), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                                        RotateTransform rotateTransformColumnValues = new RotateTransform();
                                        rotateTransformColumnValues.CenterY = midY;
                                        rotateTransformColumnValues.CenterX = midX;
                                        rotateTransformColumnValues.Angle = -50;
                                        dc.PushTransform(rotateTransformColumnValues);
                                        dc.DrawText(columnValues, new Point(midX - columnValues.Width / 2, midY + columnValues.Height / 2));
                                        dc.Pop();
                                    }
                                }
                                else
                                {
                                    FormattedText columnHeader = ListColumn.Select((value, index) => new { value, index }).Where(x => x.index == i).Select(x => (x.value.FormattedHeader)).SingleOrDefault();
                                    columnHeader.FlowDirection = FlowDirection.RightToLeft;
                                    if (columnHeader != null)
                                    {
                                        RotateTransform rotateTransform = new RotateTransform();
                                        rotateTransform.CenterY = midY;
                                        rotateTransform.CenterX = midX;
                                        // Upper-left quadrant: 50°, like the lower-right case.
                                        rotateTransform.Angle = 50;
                                        dc.PushTransform(rotateTransform);

                                        dc.DrawText(columnHeader, new Point(midX + columnHeader.Width / 2, midY - columnHeader.Height / 2));
                                        dc.Pop();
                                    }
                                    if (currentColumnValue != 0)
                                    {
                                        FormattedText columnValues = new FormattedText(Convert.ToString(currentColumnValue), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                                        RotateTransform rotateTransformColumnValues = new RotateTransform();
                                        rotateTransformColumnValues.CenterY = midY;
                                        rotateTransformColumnValues.CenterX = midX;
                                        rotateTransformColumnValues.Angle = 50;
                                        dc.PushTransform(rotateTransformColumnValues);
                                        dc.DrawText(columnValues, new Point(midX - columnValues.Width / 2, midY + columnValues.Height / 2));
                                        dc.Pop();
                                    }
                                }
                            }

                        }
                    }
                    break;
                    default:
                    break;
            }


        }

        /// <summary>
        /// To clear the all list from all columns
        /// </summary>
        public void _Clear()
        {
            // The list is emptied without invalidating the visual, so the old chart stays on
            // screen until a resize, a type change or an _AddColumn triggers a new render.
            ListColumn.Clear();
        }
        /// <summary>
        /// To Add a new Column with header & value & color and cause render
        /// </summary>
        /// <param name="BarHeader">the column's header</param>
        /// <param name="BarValue">the column's value</param>
        public void _AddColumn(String BarHeader, double BarValue,Brush BarColor)
        {

            // The header is measured once here in 18-point Arial, right-to-left; OnRender uses its
            // width for the bottom margin and its height to centre it. BarHeader must not be null,
            // because the FormattedText constructor throws on null text. Duplicate headers are
            // kept as separate columns.
            ListColumn.Add(new Column { Header = BarHeader, Value = BarValue, Color = BarColor, FormattedHeader = new FormattedText(BarHeader,System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft, new Typeface("Arial"), 18, Brushes.Black) });
            InvalidateVisual();
        }
        /// <summary>
        /// To Add a new Column with header & value and cause render
        /// </summary>
        /// <param name="BarHeader">the column's header</param>
        /// <param name="BarValue">the column's value</param>
        public void _AddColumn(String BarHeader, double BarValue)
        {

            // Stores a null Color, so bar and pie charts give this column the next fallback brush
            // at render time.
            ListColumn.Add(new Column { Header = BarHeader, Value = BarValue, Color = null, FormattedHeader = new FormattedText(BarHeader, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), FlowDirection.RightToLeft, new Typeface("Arial"), 18, Brushes.Black) });
            InvalidateVisual();
        }

    }
}
