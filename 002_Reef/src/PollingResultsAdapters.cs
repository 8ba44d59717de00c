/*
 * Turns polling question data into bindable view models for a results screen.
 * PollingQuestionResultsListAdapter is one list entry with the question's number, a type label, a
 * graded flag and an image. PollingQuestionAnswerAdapter holds vote counts per answer key, a score
 * per key, the correct answers or target regions, and a collection of
 * PollingBucketedAnswerDataGridAdapter rows: one per answer key plus a single Other row. Whenever
 * answers, scores, correct answers or the Other flag change, the owner normalises multiple-choice
 * keys to lower case, fills in missing scores and calls Update on each row. Update copies the
 * votes, score, correctness and vote total back from the owner. Every class raises PropertyChanged
 * through PropertyChangedNotificationInterceptor.Intercept.
 */
namespace Reef {
    using Reef.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    /// Polling question 
    /// </summary>
    public class PollingQuestionResultsListAdapter : INotifyPropertyChanged {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingQuestionResultsListAdapter"/> class.
        /// </summary>
        /// <param name="question">
        /// The question.
        /// </param>
        /// <param name="graded">
        /// The graded.
        /// </param>
        /// <param name="image">
        /// The image.
        /// </param>
        public PollingQuestionResultsListAdapter(QuestionV5 question, bool graded, ImageSource image) {
            // With no question only the type label is set: QuestionId stays Guid.Empty and
            // QuestionNumberText stays null, while the graded flag and image below are still
            // applied.
            if (question == null) {
                this.QuestionTypeText = "Unknown Type";
            } else {
                QuestionId = question.Identifier;
                this.QuestionNumberText = "Question " + question.QuestionNumber;
                // Maps the question type to a display label; any type other than the four listed
                // shows as Unknown Type.
                switch (question.QuestionType) {
                    case POLLING_QUESTION_TYPE.MULTIPLE_CHOICE: this.QuestionTypeText = "Multiple Choice"; break;
                    case POLLING_QUESTION_TYPE.SHORT_ANSWER: this.QuestionTypeText = "Short Answer"; break;
                    case POLLING_QUESTION_TYPE.NUMERIC: this.QuestionTypeText = "Numeric"; break;
                    case POLLING_QUESTION_TYPE.TARGET: this.QuestionTypeText = "Target"; break;
                    default: this.QuestionTypeText = "Unknown Type"; break;
                }
            }
            // The graded state comes from the caller, not from the question's correct answers.
            IsGraded = graded;
            Image = image;
        }

        #endregion

        #region Fields

        private Guid _questionId;
        private bool _isGraded;
        private ImageSource _image;
        private string _questionNumberText;
        private string _questionTypeText;

        #endregion

        #region Properties

        /// <summary>
        /// Each property setter in this class raises PropertyChanged only when the value actually
        /// changes, so assigning the same value again does not refresh bindings.
        /// </summary>
        public Guid QuestionId {
            get { return _questionId; }
            set {
                if (_questionId != value) {
                    _questionId = value;
                    OnPropertyChanged("QuestionId");
                }
            }
        }

        public bool IsGraded {
            get { return _isGraded; }
            set {
                if (_isGraded != value) {
                    _isGraded = value;
                    OnPropertyChanged("IsGraded");
                }
            }
        }

        public ImageSource Image {
            get { return _image; }
            set {
                if (_image != value) {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        public string QuestionNumberText {
            get { return _questionNumberText; }
            set {
                if (_questionNumberText != value) {
                    _questionNumberText = value;
                    OnPropertyChanged("QuestionNumberText");
                }
            }
        }

        public string QuestionTypeText {
            get { return _questionTypeText; }
            set {
                if (_questionTypeText != value) {
                    _questionTypeText = value;
                    OnPropertyChanged("QuestionTypeText");
                }
            }
        }

        #endregion Properties

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// NonSerialized on the generated event field keeps subscribers out of binary serialisation
        /// of the adapter.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        public virtual void InnerOnPropertyChanged(string propertyName) {
            var copy = this.PropertyChanged;
            if (copy != null) {
                copy(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every notification goes through PropertyChangedNotificationInterceptor.Intercept, which
        /// gets the sender, the property name and a callback that does the real raise through
        /// InnerOnPropertyChanged. Overriding either method changes the notifications of every
        /// property.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedNotificationInterceptor.Intercept(this, () => this.InnerOnPropertyChanged(propertyName), propertyName);
        }

        #endregion  // INotifyPropertyChanged Implementation
    }

    /// <summary>
    /// Response submitted for polling question
    /// </summary>
    public class PollingQuestionAnswerAdapter : INotifyPropertyChanged {
        #region Constructors

        /// <summary>
        /// Base setup used by both other constructors, and the order of steps matters. The row
        /// collection must exist before QuestionAnswers is assigned, because that setter runs
        /// OnQuestionAnswersChanged, which seeds and refreshes rows. Assigning the empty answer
        /// dictionary here therefore already creates the single Other row.
        /// </summary>
        public PollingQuestionAnswerAdapter(ScoreSettingsDataV1 scoreSettingsData) {
            // The type starts as UNGRADED and QuestionId as a fresh Guid, so an adapter built
            // without a question has a unique id; the question constructor overwrites both.
            QuestionType = POLLING_QUESTION_TYPE.UNGRADED;
            QuestionId = Guid.NewGuid();
            SelectedQuestionBucketedAnswerTableAdapterList = new RangeObservableCollection<PollingBucketedAnswerDataGridAdapter>();
            // Assigned through the private setter, which calls SetNormalizedScore; QuestionAnswers
            // is still null at this point, so no answer keys get scores yet.
            ScoreSettingsData = scoreSettingsData;
            QuestionAnswers = new Dictionary<string, int>();
            // QuestionScore is assigned after QuestionAnswers, so its setter's SetNormalizedScore
            // already sees the empty answer dictionary, and each later setter refreshes the Other
            // row again.
            QuestionScore = new Dictionary<string, float>();
            CorrectAnswers = new List<string>();
            TargetPoints = new List<TargetGradedAnswerDataV1>();
            CorrectAnswerRegions = new List<REEF_Geometry>();
        }

        /// <summary>
        /// Builds the adapter from a question. It copies the type and id, loads the per-answer
        /// scores and the saved correct answers, and then re-runs the answer setter so that
        /// normalisation uses the real type.
        /// </summary>
        public PollingQuestionAnswerAdapter(QuestionV5 question, ScoreSettingsDataV1 scoreSettingsData)
            : this(scoreSettingsData) {
            QuestionType = question.QuestionType;
            QuestionId = question.Identifier;

            // Get the score for each answer
            foreach (AnswerScoringData answerScoring in question.AnswerScoring) {
                // Scores are written straight into the dictionary rather than through the
                // QuestionScore setter, so no notifications or normalisation run per entry; if an
                // AnswerKey repeats, its last score wins.
                QuestionScore[answerScoring.AnswerKey] = answerScoring.AnswerScore;
            }

            // Add all of the correct answers that were saved in the question
            if (question.CorrectAnswerData != null) {
                // The adapter keeps the question's own list, not a copy, so the case normalisation
                // run by the setter also changes question.CorrectAnswerData. When the question has
                // no data, the empty list from the base constructor stays.
                CorrectAnswers = question.CorrectAnswerData;
            }

            OtherSelected = question.CorrectAnswerOther;

            // The self-assignment is needed because the QuestionAnswers setter has no equality
            // check, so it re-runs OnQuestionAnswersChanged now that the type, scores and correct
            // answers are known. For a multiple-choice question it pads keys a to e with zero
            // votes, fills missing scores with PointsResponding and rebuilds the rows.
            QuestionAnswers = QuestionAnswers;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingQuestionAnswerAdapter"/> class from a shared question
        /// </summary>
        /// <param name="question">
        /// The polling question.
        /// </param>
        public PollingQuestionAnswerAdapter(QuestionV5 question, ScoreSettingsDataV1 scoreSettingsData, Dictionary<string, int> questionAnswers)
            : this(question, scoreSettingsData) {
            // Replacing the empty dictionary with the shared counts triggers normalisation and row
            // creation, and it changes the caller's dictionary object itself. For example, a
            // multiple-choice {"B": 4} becomes a=0, b=4, c=0, d=0, e=0 with the "B" key removed.
            QuestionAnswers = questionAnswers;

            // Get regions for correct answers
            var correctRegions = new List<REEF_Geometry>();
            // Only the geometry of each correct location is kept. At least one region makes
            // IsGraded true, and TargetPoints takes the graded answers as given, or an empty list
            // if they are null.
            foreach (TargetGradeLocationData correctLocation in question.TargetData.CorrectLocations) {
                correctRegions.Add(correctLocation.Geometry);
            }

            CorrectAnswerRegions = correctRegions;
            TargetPoints = question.TargetData.GradedAnswers;
        }

        #endregion

        #region Properties

        Guid _questionId;
        public Guid QuestionId {
            get { return _questionId; }
            set {
                if (_questionId != value) {
                    _questionId = value;
                    OnPropertyChanged("QuestionId");
                }
            }
        }

        /// <summary>
        /// The type is stored as a raw ushort and compared against POLLING_QUESTION_TYPE constants
        /// by the normalisation and row code.
        /// </summary>
        private ushort _questionType;
        public ushort QuestionType {
            get { return _questionType; }
            set {
                if (_questionType != value) {
                    _questionType = value;
                    OnPropertyChanged("QuestionType");
                }
            }
        }

        private ScoreSettingsDataV1 _scoreSettingsData;
        /// <summary>
        /// Private and set only by the constructor. A new settings object re-runs
        /// SetNormalizedScore, whose PointsResponding becomes the default score for keys that have
        /// none; existing scores are not overwritten.
        /// </summary>
        private ScoreSettingsDataV1 ScoreSettingsData {
            get { return _scoreSettingsData; }
            set {
                if (_scoreSettingsData != value) {
                    _scoreSettingsData = value;
                    OnPropertyChanged("ScoreSettingsData");
                    SetNormalizedScore();
                }
            }
        }

        private Dictionary<string, int> _questionAnswers;
        /// <summary>
        /// Unlike most setters here, this one has no equality check, so assigning the same
        /// dictionary forces the full normalisation and row rebuild. Null is replaced inside
        /// OnQuestionAnswersChanged by assigning an empty dictionary to this property, so the
        /// processing runs once in that nested call and again in the outer one.
        /// </summary>
        public Dictionary<string, int> QuestionAnswers {
            get { return _questionAnswers; }
            set {
                _questionAnswers = value;
                this.OnQuestionAnswersChanged();
                OnPropertyChanged("QuestionAnswers");
            }
        }

        private RangeObservableCollection<PollingBucketedAnswerDataGridAdapter> _selectedQuestionBucketedAnswerTableAdapterList;
        public RangeObservableCollection<PollingBucketedAnswerDataGridAdapter> SelectedQuestionBucketedAnswerTableAdapterList {
            get { return _selectedQuestionBucketedAnswerTableAdapterList; }
            set {
                if (_selectedQuestionBucketedAnswerTableAdapterList != value) {
                    _selectedQuestionBucketedAnswerTableAdapterList = value;
                    OnPropertyChanged("SelectedQuestionBucketedAnswerTableAdapterList");
                }
            }
        }

        private List<TargetGradedAnswerDataV1> _targetPoints;
        public List<TargetGradedAnswerDataV1> TargetPoints {
            get {
                return _targetPoints;
            }

            // Null becomes an empty list, so readers never see null; SetNormalizedScore runs again
            // after every assignment.
            set {
                if (value == null) {
                    value = new List<TargetGradedAnswerDataV1>();
                }

                _targetPoints = value;
                OnPropertyChanged("TargetPoints");
                SetNormalizedScore();
            }
        }

        private List<REEF_Geometry> _correctAnswerRegions;
        public List<REEF_Geometry> CorrectAnswerRegions {
            // Also raises IsGraded, because IsGraded is computed from these regions. Null is
            // stored as given, and IsGraded treats it as no regions.
            get { return _correctAnswerRegions; }
            set {
                _correctAnswerRegions = value;
                OnPropertyChanged("IsGraded");
                OnPropertyChanged("CorrectAnswerRegions");
            }
        }

        private List<string> _correctAnswers;
        public List<string> CorrectAnswers {
            get { return _correctAnswers; }
            set {
                // Null is stored as given, and IsGraded treats it as empty. A non-null list is
                // needed whenever the question is multiple choice or any non-Other row exists,
                // because OnCorrectAnswersChanged and Update call methods on it.
                _correctAnswers = value;
                OnPropertyChanged("IsGraded");
                this.OnCorrectAnswersChanged();
                OnPropertyChanged("CorrectAnswers");
            }
        }

        private Dictionary<string, float> _questionScore;
        public Dictionary<string, float> QuestionScore {
            get { return _questionScore; }
            set {
                // Null becomes an empty dictionary. The five letter-score notifications go out
                // first, then the rows refresh through OnQuestionScoreChanged, and finally
                // SetNormalizedScore fills missing keys in place without raising more
                // notifications.
                if (value == null) {
                    value = new Dictionary<string, float>();
                }

                _questionScore = value;
                OnPropertyChanged("AScore");
                OnPropertyChanged("BScore");
                OnPropertyChanged("CScore");
                OnPropertyChanged("DScore");
                OnPropertyChanged("EScore");
                this.OnQuestionScoreChanged();
                OnPropertyChanged("QuestionScore");
                SetNormalizedScore();
            }
        }

        /// <summary>
        /// AScore to EScore expose the multiple-choice scores under the lower-case keys a to e and
        /// return 0 when the key or the dictionary is absent. Setting one writes the key and then
        /// reassigns QuestionScore to itself, so the setter's notifications, row refresh and
        /// normalisation run. Only lower-case keys are read, which is why normalisation moves
        /// upper-case keys down.
        /// </summary>
        public float AScore {
            get {
                if (QuestionScore != null && QuestionScore.ContainsKey("a")) {
                    return QuestionScore["a"];
                }

                return 0;
            }

            set {
                // The comparison uses the getter, so setting 0 on a missing key counts as no
                // change and adds no entry.
                if (AScore != value) {
                    if (QuestionScore != null) {
                        QuestionScore["a"] = value;
                        QuestionScore = QuestionScore;
                    }

                    OnPropertyChanged("AScore");
                }
            }
        }

        public float BScore {
            get {
                if (QuestionScore != null && QuestionScore.ContainsKey("b")) {
                    return QuestionScore["b"];
                }

                return 0;
            }

            set {
                if (BScore != value) {
                    if (QuestionScore != null) {
                        QuestionScore["b"] = value;
                        QuestionScore = QuestionScore;
                    }

                    OnPropertyChanged("BScore");
                }
            }
        }

        public float CScore {
            get {
                if (QuestionScore != null && QuestionScore.ContainsKey("c")) {
                    return QuestionScore["c"];
                }

                return 0;
            }

            set {
                if (CScore != value) {
                    if (QuestionScore != null) {
                        QuestionScore["c"] = value;
                        QuestionScore = QuestionScore;
                    }

                    OnPropertyChanged("CScore");
                }
            }
        }

        public float DScore {
            get {
                if (QuestionScore != null && QuestionScore.ContainsKey("d")) {
                    return QuestionScore["d"];
                }

                return 0;
            }

            set {
                if (DScore != value) {
                    if (QuestionScore != null) {
                        QuestionScore["d"] = value;
                        QuestionScore = QuestionScore;
                    }

                    OnPropertyChanged("DScore");
                }
            }
        }

        public float EScore {
            get {
                if (QuestionScore != null && QuestionScore.ContainsKey("e")) {
                    return QuestionScore["e"];
                }

                return 0;
            }

            set {
                if (EScore != value) {
                    if (QuestionScore != null) {
                        QuestionScore["e"] = value;
                        QuestionScore = QuestionScore;
                    }

                    OnPropertyChanged("EScore");
                }
            }
        }

        private bool _otherSelected;
        /// <summary>
        /// Also raises IsGraded, since an Other answer marked correct is enough to make the
        /// question graded. Each row is refreshed because the Other row's IsCorrect mirrors this
        /// flag.
        /// </summary>
        public bool OtherSelected {
            get { return _otherSelected; }
            set {
                if (_otherSelected != value) {
                    _otherSelected = value;
                    OnPropertyChanged("IsGraded");
                    this.OnOtherSelectedChanged();
                    OnPropertyChanged("OtherSelected");
                }
            }
        }

        /// <summary>
        /// Computed, not stored: the question is graded when Other is marked correct, or there is
        /// at least one correct answer, or at least one correct region. The setters of those three
        /// properties raise IsGraded so that bindings recompute it.
        /// </summary>
        public bool IsGraded {
            get {
                if (OtherSelected) {
                    return true;
                }

                if (CorrectAnswers != null && CorrectAnswers.Count > 0) {
                    return true;
                }

                if (CorrectAnswerRegions != null && CorrectAnswerRegions.Count > 0) {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Keeps the rows and scores in step with QuestionAnswers, in a fixed order: normalise
        /// keys, fill scores, make sure the Other row exists, drop rows whose key is gone, add rows
        /// for new keys, then refresh all rows. Scores must be filled before any row is created or
        /// updated, because Update reads QuestionScore for the row's key and throws on a missing
        /// key.
        /// </summary>
        public void OnQuestionAnswersChanged() {
            if (QuestionAnswers == null) {
                QuestionAnswers = new Dictionary<string, int>();
            }

            if (QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE) {
                // Normalize the answer keys to lower case
                var targetAnswers = new string[] {"a", "b", "c", "d", "e"};
                // For each letter, a missing lower-case key first gets 0 votes, then takes the
                // upper-case count if there is one, and the upper-case key is removed. Example:
                // {"A": 3, "c": 2} becomes a=3, b=0, c=2, d=0, e=0, with "A" gone.
                foreach (var answer in targetAnswers) {
                    if (!QuestionAnswers.ContainsKey(answer)) {
                        QuestionAnswers[answer] = 0;
                    }

                    if (QuestionAnswers.ContainsKey(answer.ToUpper())) {
                        QuestionAnswers[answer] = QuestionAnswers[answer.ToUpper()];
                        QuestionAnswers.Remove(answer.ToUpper());
                    }
                }
            }

            SetNormalizedScore();

            // The Other row is created only when the collection is empty, so it is seeded on the
            // first run; the removal step below skips it, so it stays.
            if (this.SelectedQuestionBucketedAnswerTableAdapterList.Count == 0) {
                this.SelectedQuestionBucketedAnswerTableAdapterList.Add(new PollingBucketedAnswerDataGridAdapter(this, "Other", true));
            }

            // Drop the rows whose answers are no longer present
            var removedAnswers = new List<PollingBucketedAnswerDataGridAdapter>();
            // Rows are gathered into a separate list and removed afterwards, because removing from
            // the collection while enumerating it would throw.
            foreach (var answer in this.SelectedQuestionBucketedAnswerTableAdapterList) {
                if (!answer.IsOtherAnswer && !QuestionAnswers.ContainsKey(answer.Answer)) {
                    removedAnswers.Add(answer);
                }
            }

            foreach (var answer in removedAnswers) {
                this.SelectedQuestionBucketedAnswerTableAdapterList.Remove(answer);
            }

            // Add rows for answers that have none yet
            var newAnswerKeys = new List<string>();
            foreach (var answerKey in QuestionAnswers.Keys) {
                // The match is by exact string, so an answer key equal to an existing row's text,
                // including Other, counts as already having a row.
                var existing = this.SelectedQuestionBucketedAnswerTableAdapterList.FirstOrDefault(x => x.Answer == answerKey);
                if (existing == null) {
                    newAnswerKeys.Add(answerKey);
                }
            }

            var newAnswers = new List<PollingBucketedAnswerDataGridAdapter>();
            foreach (var answerKey in newAnswerKeys) {
                newAnswers.Add(new PollingBucketedAnswerDataGridAdapter(this, answerKey, false));
            }

            // New rows are built first, each already filled in by its constructor's Update call,
            // and are then added in a single AddRange call.
            this.SelectedQuestionBucketedAnswerTableAdapterList.AddRange(newAnswers);

            // Every row, old or new, is refreshed so that its votes, score, correctness and total
            // reflect the current dictionaries.
            foreach (var answer in this.SelectedQuestionBucketedAnswerTableAdapterList) {
                answer.Update(this, answer.Answer, answer.IsOtherAnswer);
            }
        }

        /// <summary>
        /// For multiple choice, upper-case letters in CorrectAnswers are replaced by lower-case
        /// ones in place, so they match the lower-case row answers in Update's Contains check. Each
        /// row is then refreshed to pick up its IsCorrect and the graded state.
        /// </summary>
        public void OnCorrectAnswersChanged() {
            if (QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE) {
                // Subject to change, need to update all as there's no check for the scoring key being uppercased or not
                var targetAnswers = new List<string>(new string[] {"a", "b", "c", "d", "e"});
                foreach (var answer in targetAnswers) {
                    if (CorrectAnswers.Contains(answer.ToUpper())) {
                        CorrectAnswers.Add(answer);
                        CorrectAnswers.Remove(answer.ToUpper());
                    }
                }
            }

            foreach (var answer in this.SelectedQuestionBucketedAnswerTableAdapterList) {
                answer.Update(this, answer.Answer, answer.IsOtherAnswer);
            }
        }

        /// <summary>
        /// A score change only needs a row refresh; no keys are added or removed here.
        /// </summary>
        public void OnQuestionScoreChanged() {
            foreach (var answer in this.SelectedQuestionBucketedAnswerTableAdapterList) {
                answer.Update(this, answer.Answer, answer.IsOtherAnswer);
            }
        }

        public void OnOtherSelectedChanged() {
            foreach (var answer in this.SelectedQuestionBucketedAnswerTableAdapterList) {
                answer.Update(this, answer.Answer, answer.IsOtherAnswer);
            }
        }

        #endregion  // Callbacks

        #region Methods

        /// <summary>
        /// Fills QuestionScore so that every key a row or binding may read has a value, using
        /// ScoreSettingsData.PointsResponding as the default. QuestionScore and ScoreSettingsData
        /// must be non-null whenever a branch below writes a key. Example: multiple choice,
        /// PointsResponding 1 and scores {"B": 5} give a=1, b=5 after the upper-case entry moves,
        /// and c=d=e=1.
        /// </summary>
        protected void SetNormalizedScore() {
            if (QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE) {
                // Subject to change, need to update all as there's no check for the scoring key being uppercased or not
                var targetAnswers = new List<string>(new string[] {"a", "b", "c", "d", "e"});
                foreach (var answer in targetAnswers) {
                    if (!QuestionScore.ContainsKey(answer)) {
                        QuestionScore[answer] = ScoreSettingsData.PointsResponding;
                    }

                    if (QuestionScore.ContainsKey(answer.ToUpper())) {
                        QuestionScore[answer] = QuestionScore[answer.ToUpper()];
                        QuestionScore.Remove(answer.ToUpper());
                    }
                }
            }
            else if (QuestionType == POLLING_QUESTION_TYPE.TARGET) {
                // A target question gets a single Ungraded score key, set to the default points if
                // it is not already present.
                var targetAnswers = new List<string>(new string[] { "Ungraded" });
                foreach (var answer in targetAnswers) {
                    if (!QuestionScore.ContainsKey(answer)) {
                        QuestionScore[answer] = ScoreSettingsData.PointsResponding;
                    }
                }
            }

            // Any answer key, of any question type, that has no score gets the default. Existing
            // scores are left unchanged, so a new PointsResponding affects only keys added later.
            if (QuestionAnswers != null) {
                foreach (string answerKey in QuestionAnswers.Keys) {
                    if (!QuestionScore.ContainsKey(answerKey)) {
                        QuestionScore[answerKey] = ScoreSettingsData.PointsResponding;
                    }
                }
            }
        }
        #endregion  // Methods

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// The same notification pattern as PollingQuestionResultsListAdapter, shared by every
        /// property of this adapter.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void InnerOnPropertyChanged(string propertyName) {
            var copy = this.PropertyChanged;
            if (copy != null) {
                copy(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedNotificationInterceptor.Intercept(this, () => this.InnerOnPropertyChanged(propertyName), propertyName);
        }

        #endregion  // INotifyPropertyChanged Implementation
    }

    /// <summary>
    /// Response submitted for polling question
    /// </summary>
    public class PollingBucketedAnswerDataGridAdapter : INotifyPropertyChanged {
        #region Constructors

        /// <summary>
        /// Copies one row's values from its owner; it runs when the row is created and after each
        /// change on the owner. For multiple choice the answer is lower-cased so that it matches
        /// the normalised keys. A non-Other row's answer must be a key in both QuestionAnswers and
        /// QuestionScore, or the indexers throw KeyNotFoundException. The Other row gets no votes
        /// or score and is correct exactly when OtherSelected is set.
        /// </summary>
        public void Update(PollingQuestionAnswerAdapter pollingQuestionAnswerAdapter, string answer, bool isOtherAnswer) {
            if (pollingQuestionAnswerAdapter != null && pollingQuestionAnswerAdapter.QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE) {
                this.Answer = answer.ToLower();
            }
            else {
                this.Answer = answer;
            }

            this.IsOtherAnswer = isOtherAnswer;
            if (!isOtherAnswer) {
                this.Votes = pollingQuestionAnswerAdapter.QuestionAnswers[this.Answer];
                this.Score = pollingQuestionAnswerAdapter.QuestionScore[this.Answer];
                this.IsCorrect = pollingQuestionAnswerAdapter.CorrectAnswers.Contains(this.Answer);
            }
            else {
                this.IsCorrect = pollingQuestionAnswerAdapter.OtherSelected;
            }

            this.IsQuestionGraded = pollingQuestionAnswerAdapter.IsGraded;
            
            var totalVotes = 0;
            // The total sums every answer's votes and is stored on each row, so PercentValue can
            // be computed per row. Example: a=3, b=1 and the rest 0 give TotalVotes 4 on every
            // row.
            foreach (var votes in pollingQuestionAnswerAdapter.QuestionAnswers.Values) {
                totalVotes += votes;
            }


            this.TotalVotes = totalVotes;
            this.IsNumericAnswer = pollingQuestionAnswerAdapter.QuestionType == POLLING_QUESTION_TYPE.NUMERIC;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PollingBucketedAnswerDataGridAdapter"/> class.
        /// </summary>
        /// <param name="pollingQuestionAnswerAdapter">
        /// The session result.
        /// </param>
        /// <param name="answer">
        /// The response.
        /// </param>
        /// <param name="isOther">
        /// Whether this is the other answer.
        /// </param>
        public PollingBucketedAnswerDataGridAdapter(PollingQuestionAnswerAdapter pollingQuestionAnswerAdapter, string answer, bool isOther) {
            this.Update(pollingQuestionAnswerAdapter, answer, isOther);
        }

        /// <summary>
        /// Builds a row without an owner: only the answer text and the Other flag are set. Votes,
        /// total, score and the other flags keep their defaults, so PercentValue is 0 until
        /// TotalVotes is set.
        /// </summary>
        public PollingBucketedAnswerDataGridAdapter(string answer, bool isOther) {
            this.Answer = answer;
            this.IsOtherAnswer = isOther;
        }

        #endregion

        #region Fields
        private string _answer;
        private bool _isCorrect;
        private bool _isOther;
        private int _votes;
        private int _totalVotes;
        private float _score;
        private bool _isQuestionGraded;
        private bool _isPastSession;
        private bool _isNumericAnswer;
        #endregion

        #region Properties

        public string Answer {
            get { return this._answer; }
            set {
                // The comparison is ordinal, so a change of letter case, such as A to a, counts as
                // a change. It also raises IsValidAnswer, which depends on Answer.
                if (!string.Equals(_answer, value, StringComparison.Ordinal)) {
                    this._answer = value;
                    this.OnPropertyChanged("IsValidAnswer");
                    this.OnPropertyChanged("Answer");
                }
            }
        }

        public bool IsValidAnswer {
            get {
                // A row is invalid only when its answer is exactly the text Invalid Response; any
                // other text, including null, counts as valid.
                return Answer != "Invalid Response";
            }
        }

        public bool IsCorrect {
            get { return _isCorrect; }
            set {
                if (_isCorrect != value) {
                    _isCorrect = value;
                    this.OnPropertyChanged("IsCorrect");
                }
            }
        }

        public bool IsOtherAnswer {
            get { return _isOther; }
            set {
                if (_isOther != value) {
                    _isOther = value;
                    this.OnPropertyChanged("IsOtherAnswer");
                }
            }
        }

        /// <summary>
        /// Votes and TotalVotes also raise PercentValue and Percent, which are computed from them
        /// and have no setters of their own.
        /// </summary>
        public int Votes {
            get { return _votes; }
            set {
                if (_votes != value) {
                    _votes = value;
                    OnPropertyChanged("PercentValue");
                    OnPropertyChanged("Percent");
                    OnPropertyChanged("Votes");
                }
            }
        }

        public int TotalVotes {
            get { return _totalVotes; }
            set {
                if (_totalVotes != value) {
                    _totalVotes = value;
                    OnPropertyChanged("PercentValue");
                    OnPropertyChanged("Percent");
                    OnPropertyChanged("TotalVotes");
                }
            }
        }

        public float Score {
            get { return _score; }
            set {
                if (_score != value) {
                    _score = value;
                    OnPropertyChanged("Score");
                }
            }
        }

        public bool IsQuestionGraded {
            get { return _isQuestionGraded; }
            set {
                if (_isQuestionGraded != value) {
                    _isQuestionGraded = value;
                    OnPropertyChanged("IsQuestionGraded");
                }
            }
        }

        public bool IsPastSession {
            get { return _isPastSession; }
            set {
                if (_isPastSession != value) {
                    _isPastSession = value;
                    OnPropertyChanged("IsPastSession");
                }
            }
        }

        public bool IsNumericAnswer {
            get { return _isNumericAnswer; }
            set {
                if (_isNumericAnswer != value) {
                    _isNumericAnswer = value;
                    OnPropertyChanged("IsNumericAnswer");
                }
            }
        }

        /// <summary>
        /// Returns the row's share of all votes as a whole percentage, or 0 when there are no
        /// votes, which avoids dividing by zero. Math.Round on the float result rounds halves to
        /// the nearest even number: 3 of 4 gives 75, 1 of 8 gives 12.5 and so 12, and 3 of 8 gives
        /// 37.5 and so 38. Three rows of 1 vote each show 33 apiece, so the rounded shares need not
        /// add up to 100.
        /// </summary>
        public int PercentValue {
            get {
                if (TotalVotes <= 0) {
                    return 0;
                }

                return
                    (int)
                        Math.Round(
                            Votes*100f/TotalVotes);
            }
        }

        public string Percent {
            // The display form of PercentValue, for example 75%.
            get { return PercentValue + "%"; }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// The same notification pattern as the other two adapters, so overriding OnPropertyChanged
        /// here affects every row property, including the derived PercentValue and Percent.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void InnerOnPropertyChanged(string propertyName) {
            var copy = this.PropertyChanged;
            if (copy != null) {
                copy(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedNotificationInterceptor.Intercept(this, () => this.InnerOnPropertyChanged(propertyName), propertyName);
        }

        #endregion  // INotifyPropertyChanged Implementation
    }
}
