/*
 * Holds the view state for grading target-style answers in a results window: a window title looked
 * up from the parent models, four image tool modes, pan and draw-region tracking, and the pending
 * correct-answer regions. Setting any one tool mode to true switches the other three off, and
 * every mode can be false at once. When regions or target points are assigned, each answer point
 * is marked correct if it lies inside a region. Every change notification goes through
 * PropertyChangedNotificationInterceptor before the event is raised.
 */
namespace Reef
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Reef;
    using Reef.Utilities;


    public class TargetResultsViewModel : ViewModelBase, INotifyPropertyChanged
    {

        #region Properties

        public string TargetGradeWindowTitle
        {
            get
            {
                // All four links must be non-null. Otherwise the generic title is returned rather
                // than throwing.
                if ((ParentModel != null) &&
                    (ParentModel.ParentModel != null) &&
                    (ParentModel.ParentModel.SortedQuestions != null) &&
                    (ParentModel.SelectedQuestionAnswerAdapter != null))
                {
                    // Finds the first sorted question whose Identifier matches the selected
                    // adapter's QuestionId. For question number 3 the title becomes "Question 3 -
                    // Grade Responses".
                    QuestionV5 foundQuestion = ParentModel.ParentModel.SortedQuestions.FirstOrDefault(x => x.Identifier == ParentModel.SelectedQuestionAnswerAdapter.QuestionId);

                    if (foundQuestion != null)
                    {
                        return @"Question " + foundQuestion.QuestionNumber + @" - Grade Responses";
                    }
                }

                return @"Question # - Grade Responses";
            }
        }
        public ResultsWindowViewModel ParentModel
        {
            get { return _parentModel; }
            set
            {
                if (Equals(_parentModel, value)) return;
                _parentModel = value;
                // In this class, the title notification is raised only here, so the title is
                // re-read when the parent changes.
                OnPropertyChanged("TargetGradeWindowTitle");
                OnPropertyChanged("ParentModel");
            }
        }
        public Cursor AnswerImageCursor
        {
            get
            {
                // The cross cursor appears only in square-select mode. Every other mode, including
                // all modes off, shows the arrow.
                if (SquareSelectMode)
                    return Cursors.Cross;

                return Cursors.Arrow;
            }
        }
        public bool PanMode
        {
            get { return _panMode; }
            set
            {
                if (_panMode == value) return;

                _panMode = value;

                // Setting true clears the other modes. Each cleared setter returns early or runs
                // its own handler with false, which does nothing, so the chain stops after one
                // level.
                OnPanModeChanged();
                OnPropertyChanged("PanMode");
            }
        }
        public bool SquareSelectMode
        {
            get { return _squareSelectMode; }
            set
            {
                if (_squareSelectMode == value) return;

                _squareSelectMode = value;
                // Raised before the exclusivity handler, so the cursor binding sees the new mode
                // even if the handler changes other modes.
                OnPropertyChanged("AnswerImageCursor");
                OnSquareSelectModeChanged();
                OnPropertyChanged("SquareSelectMode");
            }
        }
        public bool ZoomInMode
        {
            get { return _zoomInMode; }
            set
            {
                if (_zoomInMode == value) return;

                _zoomInMode = value;

                OnZoomInModeChanged();
                OnPropertyChanged("ZoomInMode");
            }
        }
        public bool ZoomOutMode
        {
            get { return _zoomOutMode; }
            set
            {
                if (_zoomOutMode == value) return;

                _zoomOutMode = value;

                OnZoomOutModeChanged();
                OnPropertyChanged("ZoomOutMode");
            }
        }
        public bool PanInProgress
        {
            get { return _panInProgress; }
            set
            {
                if (_panInProgress == value) return;

                _panInProgress = value;
                OnPropertyChanged("PanInProgress");
            }
        }
        public Point StartPanPoint
        {
            get { return _startPanPoint; }
            set
            {
                // Point equality compares X and Y, so setting the same coordinates raises no
                // notification.
                if (EqualityComparer<Point>.Default.Equals(_startPanPoint, value)) return;

                _startPanPoint = value;
                OnPropertyChanged("StartPanPoint");
            }
        }
        public bool DrawRegionInProgress
        {
            get { return _drawRegionInProgress; }
            set
            {
                if (_drawRegionInProgress == value) return;

                _drawRegionInProgress = value;
                OnPropertyChanged("DrawRegionInProgress");
            }
        }
        public Point StartDrawPoint
        {
            get { return _startDrawPoint; }
            set
            {
                if (EqualityComparer<Point>.Default.Equals(_startDrawPoint, value)) return;

                _startDrawPoint = value;
                OnPropertyChanged("StartDrawPoint");
            }
        }
        public List<REEF_Geometry> PendingCorrectAnswerRegions
        {
            get { return _pendingCorrectAnswerRegions; }
            set
            {
                // There is no equality check: assigning the same list again still recomputes point
                // correctness and notifies.
                _pendingCorrectAnswerRegions = value;

                OnPendingCorrectAnswerRegionsChanged();
                OnPropertyChanged("PendingCorrectAnswerRegions");
            }
        }
        /// <summary>
        /// Write-only. It wraps each TargetGradedAnswerDataV1 in a TargetGradedPointAdapter, in
        /// order. A null value produces an empty adapter list, not null.
        /// </summary>
        public List<TargetGradedAnswerDataV1> PendingTargetPoints
        {
            set
            {
                List<TargetGradedPointAdapter> resultList = new List<TargetGradedPointAdapter>();

                if (value != null)
                {
                    foreach (TargetGradedAnswerDataV1 point in value)
                    {
                        resultList.Add(new TargetGradedPointAdapter(point));
                    }
                }

                PendingTargetPointAdapterList = resultList;
                // Runs after the adapter list is stored, because the recalculation iterates that
                // list.
                RecalculateCorrectPoints();
            }
        }
        public List<TargetGradedPointAdapter> PendingTargetPointAdapterList
        {
            get { return _pendingTargetPointAdapterList; }
            set
            {
                // Has no equality check, so RecalculateCorrectPoints can assign the same list back
                // to itself to force a refresh.
                _pendingTargetPointAdapterList = value;
                OnPropertyChanged("PendingTargetPointAdapterList");
            }
        }

        #endregion

        #region Constructors

        public TargetResultsViewModel()
        {
            // Square-select is the initial tool, and its handler clears the other modes, which are
            // already false.
            SquareSelectMode = true;
            // Creates an empty adapter list, so PendingTargetPointAdapterList is non-null before
            // any recalculation runs.
            PendingTargetPoints = new List<TargetGradedAnswerDataV1>();
        }
        /// <summary>
        /// Chains to the default constructor first, so the mode and the empty point list are set
        /// before the parent is attached.
        /// </summary>
        public TargetResultsViewModel(ResultsWindowViewModel parent) : this()
        {
            ParentModel = parent;
        }

        #endregion

        #region Methods

        public void OnPanModeChanged()
        {
            if (PanMode)
            {
                SquareSelectMode = false;
                ZoomInMode = false;
                ZoomOutMode = false;
            }
        }
        public void OnSquareSelectModeChanged()
        {
            if (SquareSelectMode)
            {
                PanMode = false;
                ZoomInMode = false;
                ZoomOutMode = false;
            }
        }
        public void OnZoomInModeChanged()
        {
            if (ZoomInMode)
            {
                PanMode = false;
                SquareSelectMode = false;
                ZoomOutMode = false;
            }
        }
        public void OnZoomOutModeChanged()
        {
            if (ZoomOutMode)
            {
                PanMode = false;
                SquareSelectMode = false;
                ZoomInMode = false;
            }
        }
        /// <summary>
        /// Keeps point correctness in step with each assignment of the region list.
        /// </summary>
        public void OnPendingCorrectAnswerRegionsChanged()
        {
            RecalculateCorrectPoints();
        }

        private void RecalculateCorrectPoints()
        {
            // A null or empty region list counts as no pending grade. Each adapter's PendingGraded
            // is then false, and every one of its points stays not correct.
            bool hasPendingCorrect = PendingCorrectAnswerRegions != null && PendingCorrectAnswerRegions.Count > 0;

            foreach (TargetGradedPointAdapter tpa in PendingTargetPointAdapterList)
            {
                tpa.PendingGraded = hasPendingCorrect;

                // Clearing all flags first means points that were inside an earlier region set do
                // not stay marked.
                foreach (TargetGradedAnswerPointAdapter pt in tpa.AnswerLocationAdpaterList)
                {
                    pt.PendingAnswerCorrect = false;
                }

                foreach (TargetGradedAnswerPointAdapter pt in tpa.AnswerLocationAdpaterList)
                {
                    if (PendingCorrectAnswerRegions != null)
                    {
                        // A point is correct if any region contains it. With two regions and a
                        // point inside only the second, the first test fails, the second sets
                        // true, and the loop stops.
                        foreach (REEF_Geometry r in PendingCorrectAnswerRegions)
                        {
                            if (r.ContainsPoint(pt.X, pt.Y))
                            {
                                pt.PendingAnswerCorrect = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Assigning the list to itself raises PropertyChanged for the list, so bindings
            // re-read the changed adapter flags.
            PendingTargetPointAdapterList = PendingTargetPointAdapterList;
        }

        /// <summary>
        /// Turns every tool off. No setter here turns a mode on, so the handlers leave the others
        /// untouched.
        /// </summary>
        private void ResetAllModes()
        {
            PanMode = false;
            SquareSelectMode = false;
            ZoomInMode = false;
            ZoomOutMode = false;
        }

        /// <summary>
        /// Raises the event directly. The null check skips the raise when there are no subscribers.
        /// </summary>
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Passes the raise as a delegate with the property name, so whether and when the event
            // fires is decided by the interceptor.
            PropertyChangedNotificationInterceptor.Intercept(
                this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }

        #endregion

        #region Members

        public event PropertyChangedEventHandler PropertyChanged;

        private ResultsWindowViewModel _parentModel;
        private bool _panMode;
        private bool _squareSelectMode;
        private bool _zoomInMode;
        private bool _zoomOutMode;
        private bool _panInProgress;
        private Point _startPanPoint;
        private bool _drawRegionInProgress;
        private Point _startDrawPoint;
        private List<REEF_Geometry> _pendingCorrectAnswerRegions;
        /// <summary>
        /// Set by the constructor and replaced whenever PendingTargetPoints is assigned.
        /// RecalculateCorrectPoints iterates it without a null check.
        /// </summary>
        private List<TargetGradedPointAdapter> _pendingTargetPointAdapterList;

        #endregion

    }
}
