/*
 * Hosts an animated vote chart and hands all drawing and hit testing to a pluggable
 * IGraphRenderer. Setting Answers does three things: it rebuilds the answer keys in sorted order,
 * lets the renderer snapshot the bar heights it is currently showing, and starts a timer of about
 * 30 ticks per second. That timer raises perc from 0 to 1 over 0.8 seconds, and each tick redraws
 * through OnRender, which passes perc to the renderer. Mouse handlers ask the renderer which bar
 * is under the pointer; the renderer writes HoverIndex back, and a press and release on the same
 * bar raises ClickOption. A bar position always means an index into the sorted keys, which
 * ToggleAnswer also uses to edit CorrectAnswers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Reef.Graph
{
    public class GraphClickEventArgs : EventArgs
    {
        /// <summary>
        /// Position of the clicked bar among the answer keys sorted by name, not in the
        /// dictionary's own order.
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// Interaction logic for GraphControl.xaml
    /// </summary>
    public partial class GraphControl : UserControl
    {
        public static DependencyProperty AllowSelectionProperty = DependencyProperty.Register("AllowSelection", typeof(bool), typeof(GraphControl), new UIPropertyMetadata(false));
        /// <summary>
        /// Maps each answer label to its vote count; only assigning a new dictionary restarts the
        /// animation, because editing the current one in place raises no property change.
        /// </summary>
        public static DependencyProperty AnswersProperty = DependencyProperty.Register("Answers", typeof(Dictionary<string, int>), typeof(GraphControl), new UIPropertyMetadata(null));
        public static DependencyProperty RendererProperty = DependencyProperty.Register("Renderer", typeof(IGraphRenderer), typeof(GraphControl), new UIPropertyMetadata(null));
        public static DependencyProperty CorrectAnswersProperty = DependencyProperty.Register("CorrectAnswers", typeof(List<string>), typeof(GraphControl), new UIPropertyMetadata(null));
        public static DependencyProperty IsGraphEnabledProperty = DependencyProperty.Register("IsGraphEnabled", typeof(bool), typeof(GraphControl), new UIPropertyMetadata(false));

        /// <summary>
        /// -1 means no bar is hovered; mouseDownIndex holds the bar hovered when the button went
        /// down, or -1 when no press is pending.
        /// </summary>
        private int _hoverIndex = -1;
        private int mouseDownIndex = -1;
        /// <summary>
        /// Animation clock in seconds and progress from 0 to 1; with an interval of 0.8 seconds, a
        /// tick 0.4 seconds after the start gives perc 0.5.
        /// </summary>
        private double lastTime;
        private double perc = 0;
        private double interval = .8;
        private System.Timers.Timer timer;

        public bool IsGraphEnabled
        {
            get { return (bool)GetValue(IsGraphEnabledProperty); }
            set { SetValue(IsGraphEnabledProperty, value); }
        }

        public bool AllowSelection
        {
            get { return (bool)GetValue(AllowSelectionProperty); }
            set { SetValue(AllowSelectionProperty, value); }
        }

        public Dictionary<string, int> Answers
        {
            get { return (Dictionary<string, int>)GetValue(AnswersProperty); }
            set { SetValue(AnswersProperty, value); }
        }

        public IGraphRenderer Renderer
        {
            get { return (IGraphRenderer)GetValue(RendererProperty); }
            set { SetValue(RendererProperty, value); }
        }

        public List<string> CorrectAnswers
        {
            get { return GetValue(CorrectAnswersProperty) as List<string>; }
            set { SetValue(CorrectAnswersProperty, value); }
        }

        public int HoverIndex
        {
            get { return _hoverIndex; }
            set
            {
                // Redraws and changes the cursor only on a real change; the hand cursor marks a
                // clickable bar, and null clears the local cursor.
                if (value != _hoverIndex)
                {
                    _hoverIndex = value;

                    if (_hoverIndex >= 0)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                    else
                    {
                        this.Cursor = null;
                    }

                    this.InvalidateVisual();
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == GraphControl.AnswersProperty)
            {
                if (e.NewValue != null)
                {
                    // Keys are sorted with the default string comparison, which gives the
                    // left-to-right bar order; a null value keeps the previous keys.
                    this.sortedAnswers = new List<string>( ((Dictionary<string, int>)e.NewValue).Keys);
                    sortedAnswers.Sort();
                }

                // Called before the timer restarts so the renderer can keep the heights it is
                // showing right now; the old dictionary is passed along.
                Renderer?.OnBeforeUpdateWithNewData((Dictionary<string, int>)e.OldValue, this);

                this.perc = 0;
                // DateTime ticks are 100 ns, so dividing by 10^7 gives seconds; starting the clock
                // here makes the first tick measure from this change.
                this.lastTime = DateTime.Now.Ticks / 10000000.0;

                // A running timer is stopped before a new one replaces it, so only the newest
                // animation keeps ticking.
                if (timer != null)
                {
                    this.timer.Stop();
                }
                // 1000 / 30 gives about 33.3 ms between ticks; AutoReset keeps it firing until the
                // tick that reaches perc 1 stops it.
                this.timer = new System.Timers.Timer(1000.0 / 30.0);
                this.timer.AutoReset = true;
                this.timer.Elapsed += this.timer_Elapsed;
                timer.Start();

                this.InvalidateVisual();
            }
            if (e.Property == GraphControl.RendererProperty)
            {
                this.InvalidateVisual();
            }

            if (e.Property == GraphControl.CorrectAnswersProperty)
            {
                this.InvalidateVisual();
            }

            if (e.Property == GraphControl.AllowSelectionProperty)
            {
                // Turning selection off drops any highlight, so no bar stays marked as clickable.
                if (!AllowSelection)
                {
                    this.HoverIndex = -1;
                }
            }

            base.OnPropertyChanged(e);
        }

        public event EventHandler<GraphClickEventArgs> ClickOption;

        public GraphControl()
        {
            // Given a fresh list per instance so that HasCorrectAnswer and the renderer never see
            // null, since the metadata default is null.
            CorrectAnswers = new List<string>();
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Without a renderer or data there is nothing to lay out, so the plain user control
            // rendering is used.
            if (Renderer != null && Answers != null)
            {
                Renderer.OnDraw(drawingContext, this.ActualWidth, this.ActualHeight, perc, this);
            }
            else
            {
                base.OnRender(drawingContext);
            }
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the update is posted
            // to the UI dispatcher, where perc, the timer field and InvalidateVisual can be
            // touched.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var curTime = DateTime.Now.Ticks / 10000000.0;
                var deltaTime = curTime - this.lastTime;
                this.lastTime = curTime;

                // Progress grows with elapsed time rather than with the tick count, so late ticks
                // still end the animation 0.8 seconds after it started; for example, a 0.1 second
                // gap adds 0.125.
                this.perc += deltaTime / interval;

                // Keeps perc within 0 to 1; a clock set backwards would give a negative step.
                if (this.perc < 0)
                {
                    this.perc = 0;
                }

                if (this.perc > 1)
                {
                    this.perc = 1;
                    // A tick already queued on the dispatcher can run after another tick or
                    // FlushAnimation has stopped and cleared the timer, so the field may be null
                    // here.
                    if (this.timer != null)
                    {
                        this.timer.Stop();
                        this.timer = null;
                    }
                }

                this.InvalidateVisual();
            }));
        }

        /// <summary>
        /// Answer keys in sorted order, rebuilt whenever Answers is set; the renderer draws bars in
        /// this order, so bar index i is sortedAnswers[i].
        /// </summary>
        public List<string> sortedAnswers = new List<string>();

        /// <summary>
        /// Jumps straight to the final bar heights and stops the timer.
        /// </summary>
        public void FlushAnimation()
        {
            perc = 1;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            this.InvalidateVisual();
        }

        #region Mouse events
        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the button is held, hover stays fixed on the pressed bar so the release can be
            // compared against it.
            if (mouseDownIndex != -1)
            {
                return;
            }

            if (AllowSelection)
            {
                if (Renderer.IsMouseInChart(e.GetPosition(this), this.ActualWidth, this.ActualHeight, this))
                {
                    Renderer.OnMouseMoved(e.GetPosition(this), this.ActualWidth, this.ActualHeight,this);
                }
            }
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mouseDownIndex != -1)
            {
                return;
            }

            if (AllowSelection)
            {
                if (Renderer.IsMouseInChart(e.GetPosition(this), this.ActualWidth, this.ActualHeight, this))
                {
                    // Cleared first because the renderer only sets HoverIndex when it hits a bar,
                    // so moving into a gap or padding inside the chart removes the highlight.
                    this.HoverIndex = -1;
                    Renderer.OnMouseMoved(e.GetPosition(this), this.ActualWidth, this.ActualHeight, this);
                }
            }
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.HoverIndex = -1;
        }

        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AllowSelection)
            {
                // The hit test is rerun at the press point, so mouseDownIndex matches where the
                // button went down even if no move came before.
                Renderer.OnMouseMoved(e.GetPosition(this), this.ActualWidth, this.ActualHeight, this);
                mouseDownIndex = this.HoverIndex;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AllowSelection)
            {
                if (mouseDownIndex != -1)
                {
                    // Hover is cleared and recomputed at the release point; the click fires only
                    // when the result is the pressed bar, so dragging off to another bar or off
                    // all bars cancels it.
                    this.HoverIndex = -1;
                    Renderer.OnMouseMoved(e.GetPosition(this), this.ActualWidth, this.ActualHeight, this);

                    if (mouseDownIndex == HoverIndex && mouseDownIndex != -1)
                    {
                        if (ClickOption != null)
                        {
                            ClickOption(this, new GraphClickEventArgs()

                            {
                                Index = this.HoverIndex
                            });
                        }
                    }
                }
            }

            // Reset even when selection is off, so a press can never leave hover tracking frozen.
            mouseDownIndex = -1;
        }
        #endregion

        /// <summary>
        /// Bounds are checked here because ToggleAnswer uses its index without checking it.
        /// </summary>
        public void ToggleAnswerAtHoverIndex()
        {
            if (HoverIndex > -1 && HoverIndex < this.Answers.Count)
            {
                ToggleAnswer(HoverIndex);
            }
        }

        public void ToggleAnswer(int index)
        {
            // A copy is edited and assigned back because only a new list reference raises the
            // property change that redraws the chart; changing the current list in place would
            // leave the colours stale.
            var list = new List<string>(this.CorrectAnswers);

            // Sorted the same way as sortedAnswers, so index 0 is the first bar drawn; with keys
            // c, a and b, index 1 toggles b.
            var idxList = new List<string>(this.Answers.Keys);
            idxList.Sort();

            var answer = idxList.ElementAt(index);

            // Adding only when absent keeps each answer at most once, so toggling the same index
            // twice restores the former set.
            if (this.CorrectAnswers.Contains(answer))
            {
                list.Remove(answer);
            }
            else
            {
                if (!list.Contains(answer))
                {
                    list.Add(answer);
                }
            }
            this.CorrectAnswers = list;
        }

        /// <summary>
        /// Marking any answer switches the renderer from the single bar colour to green for correct
        /// bars and red for all the others.
        /// </summary>
        public bool HasCorrectAnswer
        {
            get
            {
                return (this.CorrectAnswers.Count > 0);
            }
        }
    }
}
