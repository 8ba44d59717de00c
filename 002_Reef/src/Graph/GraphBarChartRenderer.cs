/*
 * Draws the votes as vertical bars, one per answer in GraphControl.sortedAnswers, each as tall as
 * that answer's share of all votes, and hit-tests the mouse against the same bar layout. Brushes,
 * pens and the two fixed percentage labels are built and frozen once in the constructor; count and
 * answer labels are made on every draw. Animation state lives between calls: OnDraw records each
 * bar's current height in lastPercs, and OnBeforeUpdateWithNewData copies that into
 * animateFromPercs. The next animation then eases each bar from its shown height to its new share,
 * with the control supplying perc and easeout shaping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Reef.Graph
{
    class GraphBarChartRenderer : IGraphRenderer
    {
        //two bar chart metrics
        private const float H_LEFT_PADDING = 40; //distance from left to y axis
        private const float H_RIGHT_PADDING = 35; //distance from right to y axis
        private const float TOP_PADDING = 30; //distance from top to 100% level
        private const float BOTTOM_PADDING = 35; //distance from bottom to 0% level
        /// <summary>
        /// Bars start BAR_OUTSIDE_PADDING inside the left axis, and the bar width is shared out
        /// from whatever space the paddings leave.
        /// </summary>
        private const float BAR_OUTSIDE_PADDING = 17; //x offset for start of bars
        private const float BAR_BETWEEN_PADDING = 10; //padding between bar
        private const float MIDLINES = 3; //number of lines in the center
        private const float TEXT_HEIGHT = 20; //height above to draw text label
        private const float PERCENT_LABEL_PADDING = 10; //10px padding to the left of the y axis
        private const float DATA_LABEL_PADDING = 9; //9px from the top of the bar
        private const float LABEL_PADDING = 10; //10px from the bottom of the bar
        private const float LABEL_HIGHLIGHT_PADDING = 7; //7px below the bottom of the bar
        private const float LABEL_HIGHLIGHT_WIDTH = 34; //34px wide around the label
        private const float LABEL_HIGHLIGHT_HEIGHT = 22; //22px high around the label
        private const float LABEL_HIGHLIGHT_BORDER_RADIUS = 14; //14px corner radius around the label

        //default colors
        private Color backgroundColor = Colors.White;
        private Color labelColor = Color.FromRgb(0, 0, 0);
        /// <summary>
        /// Alpha 0x4d is about 30% opacity, which keeps the dashed grid faint behind the bars.
        /// </summary>
        private Color gridColor = Color.FromArgb(0x4d, 0x12, 0x12, 0x12);
        private Color barColor = Color.FromRgb(0x16, 0x8b, 0xcb);
        private Color correctBarColor = Color.FromRgb(0x69, 0xaa, 0x12);
        private Color incorrectBarColor = Color.FromRgb(0xcc, 0x11, 0x00);
        private Color hoverHighlightColor = Color.FromRgb(0xEE, 0xEE, 0xEE);

        //animation state
        private double[] lastPercs = null;
        /// <summary>
        /// Both arrays hold height fractions indexed by sorted answer position: lastPercs is what
        /// the latest frame drew, and animateFromPercs is the snapshot the running animation starts
        /// from.
        /// </summary>
        private double[] animateFromPercs = null;

        //drawing resources
        private System.Windows.Media.Pen borderPen;
        private System.Windows.Media.Pen gridPen;

        private System.Windows.Media.Brush backgroundBrush;
        private System.Windows.Media.Brush labelBrush;
        private System.Windows.Media.Brush gridBrush;
        private System.Windows.Media.Brush barBrush;
        private System.Windows.Media.Brush correctBarBrush;
        private System.Windows.Media.Brush incorrectBarBrush;
        private System.Windows.Media.Brush hoverHighlightBrush;

        private System.Windows.Media.Typeface segoe = new System.Windows.Media.Typeface("Segoe UI");
        private System.Windows.Media.Typeface segoeBold = new System.Windows.Media.Typeface("Segoe UI Bold");

        private System.Windows.Media.FormattedText percentLabel1;
        private System.Windows.Media.FormattedText percentLabel2;

        //when animating, easeout makes bar chart rise quickly and slow down toward the end
        private static double easeout(double perc)
        {
            // The slope 2 - 2p falls to 0 at p = 1, so bars settle smoothly; easeout(0.5) = 0.75
            // and easeout(1) = 1.
            return -perc * perc + 2 * perc;
        }

        /// <summary>
        /// Brushes and pens are frozen so they become immutable and can be reused on every frame
        /// without change tracking.
        /// </summary>
        public GraphBarChartRenderer()
        {
            backgroundBrush = new System.Windows.Media.SolidColorBrush(backgroundColor);
            backgroundBrush.Freeze();

            labelBrush = new System.Windows.Media.SolidColorBrush(labelColor);
            labelBrush.Freeze();

            gridBrush = new System.Windows.Media.SolidColorBrush(gridColor);
            gridBrush.Freeze();

            borderPen = new System.Windows.Media.Pen(labelBrush, 1);
            borderPen.Freeze();

            // The dashed grid pen uses MIDLINES (3) as its dash pattern value, with a dash offset
            // of 2.
            this.gridPen = new System.Windows.Media.Pen(gridBrush, 1)
                {
                    DashStyle = new System.Windows.Media.DashStyle(
                        new double[] { MIDLINES }, 2)
                };
            gridPen.Freeze();

            barBrush = new System.Windows.Media.SolidColorBrush(barColor);
            barBrush.Freeze();

            correctBarBrush = new System.Windows.Media.SolidColorBrush(correctBarColor);
            correctBarBrush.Freeze();

            incorrectBarBrush = new System.Windows.Media.SolidColorBrush(incorrectBarColor);
            incorrectBarBrush.Freeze();

            hoverHighlightBrush = new System.Windows.Media.SolidColorBrush(hoverHighlightColor);
            hoverHighlightBrush.Freeze();

            // Right-aligned text ends at its origin, so drawing at leftAxis minus
            // PERCENT_LABEL_PADDING ends each label 10 units short of the axis.
            percentLabel1 = new System.Windows.Media.FormattedText("100%", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, segoe, 10, gridBrush)
            {
                TextAlignment = TextAlignment.Right
            };
            percentLabel2 = new System.Windows.Media.FormattedText("50%", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, segoe, 10, gridBrush)
            {
                TextAlignment = TextAlignment.Right
            };
        }

        /// <summary>
        /// The new data is not needed here: lastPercs already holds what the bars show right now,
        /// even mid-animation, and it is cloned so that OnDraw's later writes cannot change the
        /// starting heights. Before the first draw lastPercs is null, so bars start from 0.
        /// </summary>
        public void OnBeforeUpdateWithNewData(Dictionary<string, int> value, GraphControl graphControl)
        {
            if (lastPercs != null)
            {
                animateFromPercs = (double[])lastPercs.Clone();
            }
        }

        public void OnDraw(System.Windows.Media.DrawingContext drawingContext, double width, double height, double perc, GraphControl graphControl)
        {
            // A disabled graph draws nothing at all, not even the background.
            if (!graphControl.IsGraphEnabled)
            {
                return;
            }

            //fill background
            drawingContext.DrawRectangle(backgroundBrush, null,
                new Rect(0, 0, width, height));

            //x bounds
            double leftX = H_LEFT_PADDING;
            // For a 600 by 300 control the plot spans x from 40 to 565, with y running from 30 at
            // the 100% level down to 265 at 0%.
            double rightX = width - H_RIGHT_PADDING;
            //y bounds
            double topY = TOP_PADDING;
            double bottomY = height - BOTTOM_PADDING;

            double leftAxis = leftX;
            double rightAxis = rightX;

            double rangeX = rightAxis - leftAxis;
            double rangeY = bottomY - topY;

            //draw percentage labels
            drawingContext.DrawText(percentLabel1, new Point(leftAxis - PERCENT_LABEL_PADDING, topY));
            // The 50% label sits halfway between the 100% and 0% levels; both labels have their
            // top at their level's y.
            drawingContext.DrawText(percentLabel2, new Point(leftAxis - PERCENT_LABEL_PADDING, topY + (bottomY - topY) / 2));

            //get count of answer keys
            int countAnswers = graphControl.Answers.Count;

            // Ranges are floored at 1 so a control smaller than its paddings still gets positive
            // sizes.
            double flooredRangeX = Math.Max(1, rangeX);
            double flooredRangeY = Math.Max(1, rangeY);



            // The width left after the outer and between-bar paddings is split evenly, with a
            // floor of 1; for example, rangeX 525 and 4 answers give (525 - 34 - 30) / 4 = 115.25.
            double barWidth = Math.Max(1, (flooredRangeX - (2 * BAR_OUTSIDE_PADDING) - ((countAnswers - 1) * BAR_BETWEEN_PADDING)) / countAnswers);

            //total number of answers, used to scale bar heights
            int total = graphControl.Answers.Values.ToArray().Sum();
            double left = H_LEFT_PADDING + BAR_OUTSIDE_PADDING;



            //animate the graph - see timer_Elapsed

            int idx = 0;

            // Bars follow sortedAnswers so that idx matches HoverIndex, ToggleAnswer and the hit
            // test; each key is looked up in Answers, whose indexer throws for a missing key.
            foreach (var answerLabel in graphControl.sortedAnswers)
            {

                var ct = graphControl.Answers[answerLabel];
                bool isCorrect = graphControl.CorrectAnswers.Contains(answerLabel);

                //calculate bar height
                double pct = (total != 0) ? (((double)ct) / total) : 0;

                //if we haven't stored animatation values for these bars before, use 0 to start
                if (lastPercs == null || lastPercs.Length != graphControl.Answers.Count)
                {
                    // A new array starts every stored height at 0; it is made at most once per
                    // draw, because after that the length matches.
                    lastPercs = new double[graphControl.Answers.Count];
                }
                // Each bar's start height comes from the snapshot at the same position; a bar
                // beyond the snapshot's length, such as a newly added answer, starts from 0.
                double fromPerc = 0;
                if (animateFromPercs != null)
                {
                    if (animateFromPercs.Length > idx)
                    {
                        fromPerc = animateFromPercs[idx];
                    }
                }


                double intialBarLeft = left;
                double barBottom = bottomY;
                // Moving from 0.2 to a share of 0.6 at perc 0.5 gives 0.2 + 0.4 × 0.75 = 0.5 of
                // the plot height, because the share is relative to all votes and 100% reaches the
                // top level.
                double computedPerc = (fromPerc + (pct - fromPerc) * easeout(perc));
                // Stored so that a data change mid-animation can restart from exactly this height.
                lastPercs[idx] = computedPerc;

                //compute current bar height
                double barHeight = flooredRangeY * computedPerc;
                System.Windows.Media.Brush barBrush;

                //assume bar fill
                if (graphControl.HasCorrectAnswer)
                {
                    //if correctAnswer is not empty, then use correct/incorrect colors
                    if (isCorrect)
                    {
                        barBrush = this.correctBarBrush;
                    }
                    else
                    {
                        barBrush = this.incorrectBarBrush;
                    }
                }
                else
                {
                    barBrush = this.barBrush;
                }


                // draw hover highlight panel
                if (graphControl.HoverIndex == idx)
                {
                    // The highlight spans the full plot height and reaches 5 units past each side
                    // of the bar, the same margin OnMouseMoved uses; it is drawn first so the bar
                    // stays on top.
                    Rect hoverRect = new Rect(intialBarLeft - 5, topY, barWidth + 10, flooredRangeY);
                    drawingContext.DrawRectangle(hoverHighlightBrush, null, hoverRect);
                }

                //draw the bar itself
                if (barHeight > 1)
                {
                    // Bars of 1 unit or less are skipped, so a zero count draws no bar, though its
                    // count label still sits just above the x axis.
                    Rect barRect = new Rect(left, barBottom - barHeight, barWidth, barHeight);
                    drawingContext.DrawRectangle(barBrush, borderPen, barRect);
                }

                //draw count above the bar
                FormattedText numLabel = new FormattedText(ct.ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, segoe, 12, labelBrush)
                {
                    TextAlignment = TextAlignment.Center
                };
                // Centred text is centred on its origin's x; the y places the label's bottom
                // DATA_LABEL_PADDING above the bar top, so the label rises with the animated bar.
                drawingContext.DrawText(numLabel, new Point(left + (barWidth / 2), barBottom - barHeight - numLabel.Height - DATA_LABEL_PADDING));

                //draw the bar hightlight background
                if (isCorrect)
                {
                    // A 34 by 22 pill with a corner radius of 14, centred under the bar and
                    // starting 7 units below the axis, so the answer letter drawn 10 units below
                    // the axis sits inside it.
                    Rect highlightRect = new Rect(
                        new Point(left + (barWidth / 2) - (LABEL_HIGHLIGHT_WIDTH / 2), barBottom + LABEL_HIGHLIGHT_PADDING),
                        new Size(LABEL_HIGHLIGHT_WIDTH, LABEL_HIGHLIGHT_HEIGHT));
                    drawingContext.DrawRoundedRectangle(correctBarBrush, null, highlightRect, LABEL_HIGHLIGHT_BORDER_RADIUS, LABEL_HIGHLIGHT_BORDER_RADIUS);
                }

                //draw label below the bar
                FormattedText letterLabel = new FormattedText(answerLabel.ToUpper(), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, segoeBold, 12, labelBrush)
                {
                    TextAlignment = TextAlignment.Center
                };
                if (isCorrect)
                {
                    // Correct answers take the background colour, so their letter shows white on
                    // the green pill.
                    letterLabel.SetForegroundBrush(backgroundBrush);
                }
                drawingContext.DrawText(letterLabel, new Point(left + (barWidth / 2), barBottom + LABEL_PADDING));

                left += barWidth + BAR_BETWEEN_PADDING;
                idx += 1;
            }

            //draw x axis
            drawingContext.DrawLine(borderPen, new Point(leftAxis, bottomY), new Point(rightAxis, bottomY));

            //draw top and side grid lines
            drawingContext.DrawLine(gridPen,
                new Point(leftAxis, topY),
                new Point(rightAxis, topY));

            drawingContext.DrawLine(gridPen,
                new Point(leftAxis, topY),
                new Point(leftAxis, bottomY));

            drawingContext.DrawLine(gridPen,
                new Point(rightAxis, topY),
                new Point(rightAxis, bottomY));

            //draw centerline grid
            double sepY = (bottomY - topY) / (MIDLINES + 1);

            // MIDLINES + 1 equal gaps place the three dashed lines at the 75%, 50% and 25% levels,
            // so the middle one lines up with the 50% label.
            double centY = topY + sepY;
            for (int i = 0; i < MIDLINES; i++)
            {
                drawingContext.DrawLine(gridPen,
                    new Point(leftAxis, centY),
                    new Point(rightAxis, centY));
                centY += sepY;
            }
        }

        //hover highlight and selection logic
        public void OnMouseMoved(System.Windows.Point mouseLocation, double width, double height, GraphControl graphControl)
        {
            // Recomputes the bar positions from the control size and writes into HoverIndex the
            // index of the first bar whose zone contains the pointer's x; when no bar matches,
            // HoverIndex keeps its value, which is why the mouse-move handler clears it first.
            double leftX = H_LEFT_PADDING;
            double rightX = width - H_RIGHT_PADDING;

            double leftAxis = leftX;
            double rightAxis = rightX;

            double rangeX = rightAxis - leftAxis;

            int countAnswers = graphControl.Answers.Count;

            double barWidth = (rangeX - (2 * BAR_OUTSIDE_PADDING) - ((countAnswers - 1) * BAR_BETWEEN_PADDING)) / countAnswers;

            double barInitialLeft = leftAxis + BAR_OUTSIDE_PADDING;
            // With no answers the loop does not run and hover is left alone.
            for (int idx = 0; idx < countAnswers; idx++)
            {
                // Each zone reaches 5 units past both bar edges, so with a 10 unit gap
                // neighbouring zones meet exactly; a point on the shared edge matches neither,
                // because both tests are strict.
                if (mouseLocation.X > barInitialLeft - 5 && mouseLocation.X < barInitialLeft + barWidth + 5)
                {
                    graphControl.HoverIndex = idx;
                    break;
                }
                barInitialLeft += barWidth + BAR_BETWEEN_PADDING;
            }
        }


        /// <summary>
        /// Only x is tested, so any height inside the control counts as in the chart once the
        /// pointer is more than 40 units from either side.
        /// </summary>
        public bool IsMouseInChart(System.Windows.Point mouseLocation, double width, double height, GraphControl graphControl)
        {
            double leftX = H_LEFT_PADDING;
            double rightX = width - H_LEFT_PADDING;

            double leftAxis = leftX;
            double rightAxis = rightX;

            if (mouseLocation.X > leftAxis && mouseLocation.X < rightAxis)
            {
                return true;
            }
            return false;
        }
    }
}
