/*
 * Holds the state a results view binds to for one selected poll question, drawn from a parent
 * polling session's sorted question list and its dictionary of answer adapters keyed by question
 * id. The selection moves by index, by assigning an adapter, or through the previous/next
 * commands. An in-range index change or any adapter assignment runs
 * OnSelectedQuestionAnswerAdapterChanged, which rebuilds the header, type flags, image, feedback,
 * navigation and delete flags from the parent. The index setter and the adapter setter call each
 * other, and that loop stops because the adapter handler writes the index back only when it
 * differs. Delete and target-grading commands pass the selected question id to the parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ReefUI.Utilities;

namespace Reef
{
    /// <summary>
    /// Declares its own PropertyChanged event, and every setter in this class raises that event
    /// through OnPropertyChanged rather than through any base-class mechanism.
    /// </summary>
    public class ResultsWindowViewModel : Utilities.ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one placeholder adapter is shared by every instance. It is the starting
        /// selection, so the many reads of SelectedQuestionAnswerAdapter.QuestionId have an object
        /// to read before a real question is chosen.
        /// </summary>
        private static readonly PollingQuestionAnswerAdapter EmptyQuestionAnswerAdapter = new PollingQuestionAnswerAdapter(new ScoreSettingsDataV1());

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot leave a null to be invoked.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Using a level of indirection so that interception can still occur when the level of indirection is removed.  Otherwise the call to OnPropertyChanged("MyProperty") and OnPropertyChanged("MyProperty2") would both return "OnPropertyChanged".
        public virtual void OnPropertyChanged(string propertyName)
        {
            // The interceptor receives both the name and a delegate that performs the actual
            // raise.
            Utilities.PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }

        private PollingSessionViewModel _parentModel;
        private TargetResultsViewModel _childTargetResultsModel;
        private int _selectedQuestionIndex;
        private bool _slidePanelOpen;
        private bool _selectedQuestionIsDonePolling;
        private List<TargetGroupDataGridAdapter> _selectedQuestionTargetGroupDataGridAdapterList;
        private string _questionHeaderString;
        private string _selectedQuestionTypeText;
        private ImageSource _selectedQuestionImage;
        private bool _selectedQuestionIsGraded;
        private bool _selectedQuestionIsMultipleChoice;
        private bool _selectedQuestionIsShortAnswer;
        private bool _selectedQuestionIsNumeric;
        private bool _selectedQuestionIsTarget;
        private PollingQuestionAnswerAdapter _selectedQuestionAnswerAdapter;
        private bool _prevQuestionSelectable;
        private bool _nextQuestionSelectable;
        private bool _canDeleteSelectedQuestion;
        private int _feedbackCurrentCharacterCount;
        private string _selectedQuestionFeedbackText;
        private bool _selectedQuestionScoringAvailable;
        private int _selectedQuestionHighlightedAnswerIndex;
        private PollingBucketedAnswerDataGridAdapter _selectedQuestionHighlightedAnswerItem;

        /// <summary>
        /// Parent session that supplies the questions, answer adapters, images and network-activity
        /// flags every derived property reads.
        /// </summary>
        public PollingSessionViewModel ParentModel
        {
            get { return _parentModel; }
            set
            {
                if (Equals(_parentModel, value))
                {
                    return;
                }

                // The field must be assigned before the recompute below, because
                // OnSelectedQuestionAnswerAdapterChanged reads everything through ParentModel.
                _parentModel = value;
                // SelectedQuestionGradingEnabled has no backing field, so a parent change must
                // announce it explicitly for bindings to reevaluate it.
                OnPropertyChanged("SelectedQuestionGradingEnabled");
                OnPropertyChanged("SelectedQuestionImage");
                OnSelectedQuestionAnswerAdapterChanged();
                OnPropertyChanged("SelectedQuestionAnswerAdapter");
                OnPropertyChanged("ParentModel");
            }
        }

        public TargetResultsViewModel ChildTargetResultsModel
        {
            get { return _childTargetResultsModel; }
            set
            {
                if (Equals(_childTargetResultsModel, value))
                {
                    return;
                }

                _childTargetResultsModel = value;
                OnPropertyChanged("ChildTargetResultsModel");
            }
        }

        public int SelectedQuestionIndex
        {
            get { return _selectedQuestionIndex; }
            set
            {
                // There is no equality guard, so assigning the same index still reloads the
                // adapter from the parent.
                _selectedQuestionIndex = value;
                // Runs before the notification so that bindings reading the index see the adapter
                // and flags that already match it.
                OnSelectedQuestionIndexChanged();
                OnPropertyChanged("SelectedQuestionIndex");
            }
        }

        public bool SlidePanelOpen
        {
            get { return _slidePanelOpen; }
            set
            {
                if (_slidePanelOpen == value)
                {
                    return;
                }

                _slidePanelOpen = value;
                OnPropertyChanged("SlidePanelOpen");
            }
        }

        public bool SelectedQuestionIsDonePolling
        {
            get { return _selectedQuestionIsDonePolling; }
            set
            {
                if (_selectedQuestionIsDonePolling == value)
                {
                    return;
                }

                _selectedQuestionIsDonePolling = value;
                OnPropertyChanged("SelectedQuestionIsDonePolling");
            }
        }

        public List<TargetGroupDataGridAdapter> SelectedQuestionTargetGroupDataGridAdapterList
        {
            get { return _selectedQuestionTargetGroupDataGridAdapterList; }
            set
            {
                if (Equals(_selectedQuestionTargetGroupDataGridAdapterList, value))
                {
                    return;
                }

                _selectedQuestionTargetGroupDataGridAdapterList = value;
                OnPropertyChanged("SelectedQuestionTargetGroupDataGridAdapterList");
            }
        }

        public string QuestionHeaderString
        {
            get { return _questionHeaderString; }
            set
            {
                if (string.Equals(_questionHeaderString, value))
                {
                    return;
                }

                _questionHeaderString = value;
                OnPropertyChanged("QuestionHeaderString");
            }
        }

        public string SelectedQuestionTypeText
        {
            get { return _selectedQuestionTypeText; }
            set
            {
                if (string.Equals(_selectedQuestionTypeText, value))
                {
                    return;
                }

                _selectedQuestionTypeText = value;
                OnPropertyChanged("SelectedQuestionTypeText");
            }
        }

        public ImageSource SelectedQuestionImage
        {
            get { return _selectedQuestionImage; }
            set
            {
                if (Equals(_selectedQuestionImage, value))
                {
                    return;
                }

                _selectedQuestionImage = value;
                OnPropertyChanged("SelectedQuestionImage");
            }
        }

        public bool SelectedQuestionIsGraded
        {
            get { return _selectedQuestionIsGraded; }
            set
            {
                if (_selectedQuestionIsGraded == value)
                {
                    return;
                }

                _selectedQuestionIsGraded = value;
                OnPropertyChanged("SelectedQuestionIsGraded");
            }
        }

        public bool SelectedQuestionIsMultipleChoice
        {
            get { return _selectedQuestionIsMultipleChoice; }
            set
            {
                if (_selectedQuestionIsMultipleChoice == value)
                {
                    return;
                }

                _selectedQuestionIsMultipleChoice = value;
                OnPropertyChanged("SelectedQuestionIsMultipleChoice");
            }
        }

        public bool SelectedQuestionIsShortAnswer
        {
            get { return _selectedQuestionIsShortAnswer; }
            set
            {
                if (_selectedQuestionIsShortAnswer == value)
                {
                    return;
                }

                _selectedQuestionIsShortAnswer = value;
                OnPropertyChanged("SelectedQuestionIsShortAnswer");
            }
        }

        public bool SelectedQuestionIsNumeric
        {
            get { return _selectedQuestionIsNumeric; }
            set
            {
                if (_selectedQuestionIsNumeric == value)
                {
                    return;
                }

                _selectedQuestionIsNumeric = value;
                OnPropertyChanged("SelectedQuestionIsNumeric");
            }
        }

        public bool SelectedQuestionIsTarget
        {
            get { return _selectedQuestionIsTarget; }
            set
            {
                if (_selectedQuestionIsTarget == value)
                {
                    return;
                }

                _selectedQuestionIsTarget = value;
                OnPropertyChanged("SelectedQuestionIsTarget");
            }
        }

        public PollingQuestionAnswerAdapter SelectedQuestionAnswerAdapter
        {
            get { return _selectedQuestionAnswerAdapter; }
            set
            {
                // There is no equality guard, so reassigning the current adapter is a way to force
                // every derived property to be recomputed.
                _selectedQuestionAnswerAdapter = value;
                OnPropertyChanged("SelectedQuestionGradingEnabled");
                // Grading-enabled is announced first because it depends only on the adapter and
                // the parent, not on anything this recompute sets.
                OnSelectedQuestionAnswerAdapterChanged();
                OnPropertyChanged("SelectedQuestionAnswerAdapter");
            }
        }

        public bool PrevQuestionSelectable
        {
            get { return _prevQuestionSelectable; }
            set
            {
                if (_prevQuestionSelectable == value)
                {
                    return;
                }

                _prevQuestionSelectable = value;
                OnPropertyChanged("PrevQuestionSelectable");
            }
        }

        public bool NextQuestionSelectable
        {
            get { return _nextQuestionSelectable; }
            set
            {
                if (_nextQuestionSelectable == value)
                {
                    return;
                }

                _nextQuestionSelectable = value;
                OnPropertyChanged("NextQuestionSelectable");
            }
        }

        public bool CanDeleteSelectedQuestion
        {
            get { return _canDeleteSelectedQuestion; }
            set
            {
                if (_canDeleteSelectedQuestion == value)
                {
                    return;
                }

                _canDeleteSelectedQuestion = value;
                OnPropertyChanged("CanDeleteSelectedQuestion");
            }
        }

        public bool FeedbackCharacterCountIsVisible
        {
            // This is derived, so it has no setter and is announced from
            // FeedbackCurrentCharacterCount. For example, 899 characters gives false and 900 gives
            // true.
            get { return FeedbackCurrentCharacterCount >= 900; }
        }

        public int FeedbackCurrentCharacterCount
        {
            get { return _feedbackCurrentCharacterCount; }
            set
            {
                if (_feedbackCurrentCharacterCount == value)
                {
                    return;
                }

                _feedbackCurrentCharacterCount = value;
                // The derived visibility flag is raised together with the count, since bindings
                // cannot detect on their own that it changed.
                OnPropertyChanged("FeedbackCharacterCountIsVisible");
                OnPropertyChanged("FeedbackCurrentCharacterCount");
            }
        }

        public string SelectedQuestionFeedbackText
        {
            get { return _selectedQuestionFeedbackText; }
            set
            {
                if (string.Equals(_selectedQuestionFeedbackText, value))
                {
                    return;
                }

                _selectedQuestionFeedbackText = value;
                OnPropertyChanged("SelectedQuestionFeedbackText");
            }
        }

        public bool SelectedQuestionGradingEnabled
        {
            get
            {
                // True only when there is a parent with a question list, a question matches the
                // selected adapter's id, no results network activity is in progress, the adapter
                // is set, and that question has an EndDate. If any of these fails, the result is
                // false.
                if (ParentModel != null)
                {
                    if (ParentModel.SortedQuestions != null)
                    {
                        var question = ParentModel.SortedQuestions.FirstOrDefault(x =>
                        { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });

                        if (question != null)
                        {
                            return (!ParentModel.ResultsNetworkActivityInProgress && SelectedQuestionAnswerAdapter != null && question.EndDate.HasValue);
                        }
                    }
                }
                return false;
            }
        }

        public bool SelectedQuestionScoringAvailable
        {
            get { return _selectedQuestionScoringAvailable; }
            set
            {
                if (_selectedQuestionScoringAvailable == value)
                {
                    return;
                }

                _selectedQuestionScoringAvailable = value;
                OnPropertyChanged("SelectedQuestionScoringAvailable");
            }
        }

        public int SelectedQuestionHighlightedAnswerIndex
        {
            get { return _selectedQuestionHighlightedAnswerIndex; }
            set
            {
                if (_selectedQuestionHighlightedAnswerIndex == value)
                {
                    return;
                }

                _selectedQuestionHighlightedAnswerIndex = value;
                OnPropertyChanged("SelectedQuestionHighlightedAnswerIndex");
            }
        }

        public PollingBucketedAnswerDataGridAdapter SelectedQuestionHighlightedAnswerItem
        {
            get { return _selectedQuestionHighlightedAnswerItem; }
            set
            {
                if (Equals(_selectedQuestionHighlightedAnswerItem, value))
                {
                    return;
                }

                _selectedQuestionHighlightedAnswerItem = value;
                OnPropertyChanged("SelectedQuestionHighlightedAnswerItem");
            }
        }


        public ResultsWindowViewModel()
        {
            InitializeCommands();
            // Strings start as empty rather than null, so that the string.Equals guards and any
            // bound text have a value from the start.
            QuestionHeaderString = "";
            SelectedQuestionTypeText = "";
            SelectedQuestionFeedbackText = "";
            // ParentModel is still null at this point, so the adapter setter's recompute does
            // nothing and the adapter alone is set.
            SelectedQuestionAnswerAdapter = EmptyQuestionAnswerAdapter;
            // Starts at -1, a value outside any zero-based answer list.
            SelectedQuestionHighlightedAnswerIndex = -1;
            // The child target-results model gets a reference to this instance, so it is created
            // after the other fields are set up.
            ChildTargetResultsModel = new TargetResultsViewModel(this);
        }

        public ResultsWindowViewModel(PollingSessionViewModel parentModel)
            : this()
        {
            // Assigning after the chained constructor makes the ParentModel setter run the full
            // recompute against the placeholder adapter.
            ParentModel = parentModel;
        }


        /// <summary>
        /// SaveTargetGrading passes this delegate's value to the parent. Delegates are immutable,
        /// so handlers added after that call are not included.
        /// </summary>
        public event Action<Exception> ResultsErrorEvent;

        private RelayCommand _selectPrevQuestionCommand;
        private RelayCommand _selectNextQuestionCommand;
        private RelayCommand _deleteSelectedQuestionCommand;
        private RelayCommand _saveTargetGradingCommand;

        public RelayCommand SelectPrevQuestionCommand
        {
            get { return _selectPrevQuestionCommand; }
            private set
            {
                if (Equals(_selectPrevQuestionCommand, value))
                {
                    return;
                }

                _selectPrevQuestionCommand = value;
                OnPropertyChanged("SelectPrevQuestionCommand");
            }
        }

        public RelayCommand SelectNextQuestionCommand
        {
            get { return _selectNextQuestionCommand; }
            private set
            {
                if (Equals(_selectNextQuestionCommand, value))
                {
                    return;
                }

                _selectNextQuestionCommand = value;
                OnPropertyChanged("SelectNextQuestionCommand");
            }
        }

        public RelayCommand DeleteSelectedQuestionCommand
        {
            get { return _deleteSelectedQuestionCommand; }
            private set
            {
                if (Equals(_deleteSelectedQuestionCommand, value))
                {
                    return;
                }

                _deleteSelectedQuestionCommand = value;
                OnPropertyChanged("DeleteSelectedQuestionCommand");
            }
        }

        public RelayCommand SaveTargetGradingCommand
        {
            get { return _saveTargetGradingCommand; }
            private set
            {
                if (Equals(_saveTargetGradingCommand, value))
                {
                    return;
                }

                _saveTargetGradingCommand = value;
                OnPropertyChanged("SaveTargetGradingCommand");
            }
        }


        /// <summary>
        /// Each command is created once here. The private setters keep the bound command instances
        /// from being replaced elsewhere.
        /// </summary>
        protected void InitializeCommands()
        {
            SelectPrevQuestionCommand = new RelayCommand(SelectPrevQuestion);
            SelectNextQuestionCommand = new RelayCommand(SelectNextQuestion);
            DeleteSelectedQuestionCommand = new RelayCommand(DeleteSelectedQuestion);
            SaveTargetGradingCommand = new RelayCommand(SaveTargetGrading);
        }


        public void SelectPrevQuestion(object ignore)
        {
            // The recompute sets PrevQuestionSelectable to true only when the selected question
            // sits at a position above 0, so the index - 1 lookup below stays in range.
            if (PrevQuestionSelectable == false)
            {
                return;
            }

            if (ParentModel != null)
            {
                var question = ParentModel.SortedQuestions.FirstOrDefault(x =>
                    { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });
                var index = ParentModel.SortedQuestions.IndexOf(question);
                // Assigning the adapter for the question one position earlier triggers the
                // recompute, which then moves SelectedQuestionIndex as well. For example, at
                // position 3 this selects position 2's adapter and the index becomes 2.
                SelectedQuestionAnswerAdapter =
                    ParentModel.QuestionAnswerDictionary[ParentModel.SortedQuestions[index - 1].Identifier];
            }
        }

        public void SelectNextQuestion(object ignore)
        {
            // NextQuestionSelectable is true when the position is below Count - 1. If the
            // selection was not found, FindIndex gave -1, so the flag is also true, and IndexOf
            // gives -1 here, making index + 1 select the first question.
            if (NextQuestionSelectable == false)
            {
                return;
            }

            if (ParentModel != null)
            {
                var question = ParentModel.SortedQuestions.FirstOrDefault(x =>
                    { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });
                var index = ParentModel.SortedQuestions.IndexOf(question);
                SelectedQuestionAnswerAdapter =
                    ParentModel.QuestionAnswerDictionary[ParentModel.SortedQuestions[index + 1].Identifier];
            }
        }

        public void DeleteSelectedQuestion(object ignore)
        {
            if (ParentModel != null)
            {
                // The delete goes to the parent by id without checking CanDeleteSelectedQuestion,
                // so that check is left to whatever binds the command.
                ParentModel.DeleteQuestion(SelectedQuestionAnswerAdapter.QuestionId);
            }
        }

        public void SaveTargetGrading(object ignore)
        {
            if (ParentModel != null)
            {
                // Passes the child's pending correct-answer regions together with the current
                // snapshot of ResultsErrorEvent, so that failures can be reported to this view's
                // subscribers.
                ParentModel.GradeTargetQuestionForSelectedQuestion(ResultsErrorEvent, SelectedQuestionAnswerAdapter.QuestionId, ChildTargetResultsModel.PendingCorrectAnswerRegions);
            }
        }

        public void OnSelectedQuestionIndexChanged()
        {
            if (ParentModel != null)
            {
                // An out-of-range index, such as the -1 the recompute writes when nothing matches,
                // leaves the adapter unchanged. Without this guard the list indexer would throw.
                if (SelectedQuestionIndex >= 0 && SelectedQuestionIndex < ParentModel.SortedQuestions.Count)
                {
                    SelectedQuestionAnswerAdapter =
                        ParentModel.QuestionAnswerDictionary[ParentModel.SortedQuestions[SelectedQuestionIndex].Identifier];
                }

                // Assigning the parent's dictionary back to itself runs that property's setter
                // with the same value on every index change, even when the index was out of range.
                ParentModel.QuestionAnswerDictionary = ParentModel.QuestionAnswerDictionary;
            }
        }

        public void OnSelectedQuestionAnswerAdapterChanged()
        {
            QuestionV5 question;

            if (ParentModel != null)
            {
                // When the selected adapter is a different object from the one the parent stores
                // under the same id, the stored instance is swapped in. That assignment re-enters
                // this method, which then finds the two references equal and finishes. After that,
                // this outer call carries on and repeats the same work with the stored adapter.
                if (ParentModel.QuestionAnswerDictionary != null && ParentModel.QuestionAnswerDictionary.ContainsKey(SelectedQuestionAnswerAdapter.QuestionId) && !ReferenceEquals(SelectedQuestionAnswerAdapter, ParentModel.QuestionAnswerDictionary[SelectedQuestionAnswerAdapter.QuestionId]))
                {
                    SelectedQuestionAnswerAdapter = ParentModel.QuestionAnswerDictionary[SelectedQuestionAnswerAdapter.QuestionId];
                }

                // The null-conditional operator means a missing question list gives a null
                // question and, just below, index -1.
                question = ParentModel.SortedQuestions?.FirstOrDefault(x =>
                    { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });

                var index = ParentModel.SortedQuestions?.IndexOf(question) ?? -1;
                // The index is written only when it differs. Its setter has no guard and would
                // call OnSelectedQuestionIndexChanged, which assigns the adapter and lands back
                // here.
                if (index != SelectedQuestionIndex)
                {
                    SelectedQuestionIndex = index;
                }

                if (ParentModel.QuestionImageFullSizeDictionary != null && ParentModel.QuestionImageFullSizeDictionary.ContainsKey(SelectedQuestionAnswerAdapter.QuestionId))
                {
                    SelectedQuestionImage = ParentModel.QuestionImageFullSizeDictionary[SelectedQuestionAnswerAdapter.QuestionId];
                }
                else
                {
                    // The image is cleared explicitly, so a question with no full-size image does
                    // not keep showing the previous question's image.
                    SelectedQuestionImage = null;
                }

                // set prev/next question selectable
                if (ParentModel.SortedQuestions == null || ParentModel.SortedQuestions.Count <= 1)
                {
                    PrevQuestionSelectable = false;
                }
                else
                {
                    int prevIndex = ParentModel.SortedQuestions.FindIndex(x => { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });
                    PrevQuestionSelectable = (prevIndex > 0);
                }

                if (ParentModel.SortedQuestions == null || ParentModel.SortedQuestions.Count <= 1)
                {
                    NextQuestionSelectable = false;
                }
                else
                {
                    int nextIndex = ParentModel.SortedQuestions.FindIndex(x => { return x.Identifier == SelectedQuestionAnswerAdapter.QuestionId; });
                    NextQuestionSelectable = (nextIndex < ParentModel.SortedQuestions.Count - 1);
                }

                if (ParentModel.QuestionAnswerDictionary != null && ParentModel.QuestionAnswerDictionary.ContainsKey(SelectedQuestionAnswerAdapter.QuestionId))
                {
                    var adapter = ParentModel.QuestionAnswerDictionary[SelectedQuestionAnswerAdapter.QuestionId];
                    // When the id is missing from the dictionary, SelectedQuestionIsGraded keeps
                    // whatever value the previous selection left in it.
                    SelectedQuestionIsGraded = adapter.IsGraded;
                }

                // Scoring availability follows the parent's IsPastSession flag alone, whichever
                // question is selected.
                SelectedQuestionScoringAvailable = ParentModel.IsPastSession;

                if (ParentModel.SortedQuestions != null)
                {
                    if (question != null)
                    {
                        // A null instructor feedback is shown as an empty string. When no question
                        // matches, the feedback text is left as it was.
                        if (question.InstructorFeedback != null)
                        {
                            SelectedQuestionFeedbackText = question.InstructorFeedback;
                        }
                        else
                        {
                            SelectedQuestionFeedbackText = "";
                        }
                    }
                }

                // Deletion is allowed only when a question list exists, neither toolbar nor
                // question-count network activity is running, and the selection is not the
                // parent's most recent question while that question is active.
                if (ParentModel.SortedQuestions != null && 
                    !ParentModel.PollingToolbarNetworkActivityInProgress && 
                    !ParentModel.QuestionCountNetworkActivityInProgress && 
                    !(ParentModel.MostRecentQuestion != null && ParentModel.MostRecentQuestion.Identifier == SelectedQuestionAnswerAdapter.QuestionId && ParentModel.CurrentQuestionIsActive))
                {
                    CanDeleteSelectedQuestion = true;
                }
                else
                {
                    CanDeleteSelectedQuestion = false;
                }

                // When no question matches, the character count, header, type text, type flags and
                // done-polling flag all keep the values of the previously selected question.
                if (question != null)
                {
                    if (question.InstructorFeedback != null)
                    {
                        FeedbackCurrentCharacterCount = question.InstructorFeedback.Length;
                    }
                    else
                    {
                        FeedbackCurrentCharacterCount = 0;
                    }

                    // For example, a QuestionNumber of 3 gives "Question 3".
                    QuestionHeaderString = "Question " + question.QuestionNumber;

                    // QuestionType is an int, so it is compared with casts of PollQuestionType.
                    // Any other value gives "Unknown", and all four type flags below are then
                    // false.
                    switch (question.QuestionType)
                    {
                        case (int) PollQuestionType.MultipleChoice:
                            SelectedQuestionTypeText = "Multiple Choice";
                            break;
                        case (int) PollQuestionType.ShortAnswer:
                            SelectedQuestionTypeText = "Short Answer";
                            break;
                        case (int) PollQuestionType.Numeric:
                            SelectedQuestionTypeText = "Numeric";
                            break;
                        case (int) PollQuestionType.Target:
                            SelectedQuestionTypeText = "Target";
                            break;
                        default:
                            SelectedQuestionTypeText = "Unknown";
                            break;
                    }

                    SelectedQuestionIsMultipleChoice = (question.QuestionType == (int) PollQuestionType.MultipleChoice);
                    SelectedQuestionIsShortAnswer = (question.QuestionType == (int) PollQuestionType.ShortAnswer);
                    SelectedQuestionIsNumeric = (question.QuestionType == (int) PollQuestionType.Numeric);
                    SelectedQuestionIsTarget = (question.QuestionType == (int) PollQuestionType.Target);

                    // This is the same end-date test that SelectedQuestionGradingEnabled applies
                    // through HasValue, so grading becomes possible only once polling is done.
                    SelectedQuestionIsDonePolling = (question.EndDate != null);
                }
            }
        }

        /// <summary>
        /// Gets the score by answer for the currently selected questionAnswerAdapter.
        /// </summary>
        public float GetScoreForSelectedQuestion(string answer)
        {
            // Requires ParentModel to be set and the selected id to be in the dictionary. The copy
            // uses the default string comparer, so the lookup is ordinal and case-sensitive, and
            // an answer with no score throws KeyNotFoundException.
            var score = new Dictionary<string, float>(ParentModel.QuestionAnswerDictionary[SelectedQuestionAnswerAdapter.QuestionId].QuestionScore);
            return score[answer];
        }

        public void TryReselectPreviousQuestion(Guid? prevSelectedQuestionId)
        {
            // A null parent or a null id does nothing, which leaves the current selection in
            // place.
            if (ParentModel != null && prevSelectedQuestionId != null)
            {
                QuestionV5 prevQuestion = ParentModel.SortedQuestions.FirstOrDefault(x =>
                    { return x.Identifier == prevSelectedQuestionId.Value; });
                if (prevQuestion != null)
                {
                    // Setting the index loads that question's adapter through
                    // OnSelectedQuestionIndexChanged. For example, if the question now sits at
                    // position 5, the index becomes 5 and its adapter is selected.
                    SelectedQuestionIndex = ParentModel.SortedQuestions.FindIndex(x => x.Identifier ==
                        prevQuestion.Identifier);
                }
                else if (ParentModel.SortedQuestions.Count > 0)
                {
                    // If the question is missing, reselect something else. First valid question option.
                    SelectedQuestionAnswerAdapter =
                        ParentModel.QuestionAnswerDictionary[ParentModel.SortedQuestions.ElementAt(0).Identifier];
                }
            }
        }
    }
}
