/*
 * Models one poll question as exchanged in JSON, raising PropertyChanged from every setter so
 * bound views refresh. Each setter compares the old and new value first and returns early when
 * they match, so an event fires only for a real change. The constructor seeds a fresh identifier,
 * the web answer-length and significance defaults, and empty collections, so a new question starts
 * with no null lists. Scores are cleaned by RoundAnswers, which passes each entry through
 * RoundScore and swaps in a new list so the change is announced.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Reef
{
    [Serializable]
    public class QuestionV5 : INotifyPropertyChanged
    {
        #region constants
        /// <summary>
        /// Together these bound RoundScore: it keeps two decimals and at most three integer digits,
        /// so results stay within plus or minus 999.99.
        /// </summary>
        private const int ANSWER_SCORE_LEADING_PLACES = 3;
        private const int ANSWER_SCORE_DECIMAL_PLACES = 2;

        public const ushort QUESTION_SHORT_ANSWER_LENGTH_LIMIT_UNKNOWN = 16;
        public const ushort QUESTION_SHORT_ANSWER_LENGTH_LIMIT_TALRIVIO = 16;
        /// <summary>
        /// The constructor uses this web limit as the default AnswerLengthLimit, and
        /// QUESTION_ANSWER_MAX_SIGNIGICANT as the default AnswerSignificant.
        /// </summary>
        public const ushort QUESTION_SHORT_ANSWER_LENGTH_LIMIT_WEB = 140;
        public const ushort QUESTION_NUMERIC_ANSWER_LENGTH_LIMIT_WEB = 8;
        public const ushort QUESTION_ANSWER_MAX_SIGNIGICANT = 8;

        /** Unknown question type response type. */
        public const ushort QUESTION_TYPE_UNKNOWN = 0;
        /** Multiple Choice question response type. */
        public const ushort QUESTION_TYPE_MULTIPLE_CHOICE = 1;
        /** Numeric question response type. */
        public const ushort QUESTION_TYPE_NUMERIC = 2;
        /** Short Text question response type. */
        public const ushort QUESTION_TYPE_SHORT_TEXT = 3;
        /** Long Text question response type. */
        public const ushort QUESTION_TYPE_LONG_TEXT = 4;
        /** Target question response type. */
        public const ushort QUESTION_TYPE_TARGET = 5;
        #endregion

        #region fields
        private Guid _identifier;
        private DateTime? _dateAdded;
        private Guid _sessionId;
        private int _questionNumber;
        private ushort _questionType;
        private bool _correctAnswerOther;
        private List<string> _correctAnswerData;
        private DateTime? _endDate;
        private ushort _answerLengthLimit;
        private ushort _answerSignificant;
        /// <summary>
        /// Keyed by string, but GetAnswerDictionaryFromAnswerBucket reads only the values, so the
        /// keys play no part in its result.
        /// </summary>
        private Dictionary<string, QuestionAnswerBucket> _answerBucket;
        private List<AnswerScoringData> _answerScoring;
        private string _instructorFeedback;
        private string _imageURL;
        private TargetGradedResultsData _targetData;
        #endregion

        #region properties
        [JsonProperty("id")]
        public Guid Identifier
        {
            get { return _identifier; }
            set
            {
                // EqualityComparer<Guid>.Default compares by value, so assigning the same Guid
                // again raises no event.
                if (EqualityComparer<Guid>.Default.Equals(_identifier, value)) return;
                _identifier = value;
                OnPropertyChanged("Identifier");
            }
        }

        [JsonProperty("dateAdded")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? DateAdded
        {
            get { return _dateAdded; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing an already empty date raises nothing.
                if (Nullable.Equals(_dateAdded, value)) return;
                _dateAdded = value;
                OnPropertyChanged("DateAdded");
            }
        }

        [JsonProperty("sessionId")]
        public Guid SessionId
        {
            get { return _sessionId; }
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(_sessionId, value)) return;
                _sessionId = value;
                OnPropertyChanged("SessionId");
            }
        }

        [JsonProperty("questionNumber")]
        public int QuestionNumber
        {
            get { return _questionNumber; }
            set
            {
                if (_questionNumber == value) return;
                _questionNumber = value;
                OnPropertyChanged("QuestionNumber");
            }
        }

        [JsonProperty("questionType")]
        public ushort QuestionType
        {
            get { return _questionType; }
            set
            {
                if (_questionType == value) return;
                _questionType = value;
                OnPropertyChanged("QuestionType");
            }
        }

        [JsonProperty("correctAnswerOther")]
        public bool CorrectAnswerOther
        {
            get { return _correctAnswerOther; }
            set
            {
                if (_correctAnswerOther == value) return;
                _correctAnswerOther = value;
                OnPropertyChanged("CorrectAnswerOther");
            }
        }

        [JsonProperty("correctAnswerData")]
        public List<string> CorrectAnswerData
        {
            get { return _correctAnswerData; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: adding to or
                // editing the current list in place raises no event; only assigning a different
                // list does.
                if (Equals(_correctAnswerData, value)) return;
                _correctAnswerData = value;
                OnPropertyChanged("CorrectAnswerData");
            }
        }

        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (Nullable.Equals(_endDate, value)) return;
                _endDate = value;
                OnPropertyChanged("EndDate");
            }
        }

        [JsonProperty("answerLengthLimit")]
        public ushort AnswerLengthLimit
        {
            get { return _answerLengthLimit; }
            set
            {
                if (_answerLengthLimit == value) return;
                _answerLengthLimit = value;
                OnPropertyChanged("AnswerLengthLimit");
            }
        }

        [JsonProperty("answerSignificant")]
        public ushort AnswerSignificant
        {
            get { return _answerSignificant; }
            set
            {
                if (_answerSignificant == value) return;
                _answerSignificant = value;
                OnPropertyChanged("AnswerSignificant");
            }
        }

        [JsonProperty("questionAnswerBuckets")]
        public Dictionary<string, QuestionAnswerBucket> QuestionAnswerBuckets
        {
            get { return _answerBucket; }
            set
            {
                // Reference check as with CorrectAnswerData; changing the dictionary's contents
                // goes unannounced.
                if (Equals(_answerBucket, value)) return;
                _answerBucket = value;
                OnPropertyChanged("QuestionAnswerBuckets");
            }
        }

        [JsonProperty("answerScoring")]
        public List<AnswerScoringData> AnswerScoring
        {
            get { return _answerScoring; }
            set
            {
                if (Equals(_answerScoring, value)) return;
                _answerScoring = value;
                OnPropertyChanged("AnswerScoring");
            }
        }

        [JsonProperty("instructorFeedback")]
        public string InstructorFeedback
        {
            get { return _instructorFeedback; }
            set
            {
                // Ordinal comparison, so strings that differ only in case still count as a change
                // and raise the event.
                if (string.Equals(_instructorFeedback, value, StringComparison.Ordinal)) return;
                _instructorFeedback = value;
                OnPropertyChanged("InstructorFeedback");
            }
        }


        [JsonProperty("imageURL")]
        public string ImageURL
        {
            get { return _imageURL; }
            set
            {
                if (string.Equals(_imageURL, value, StringComparison.Ordinal)) return;
                _imageURL = value;
                OnPropertyChanged("ImageURL");
            }
        }

        [JsonProperty("targetData")]
        public TargetGradedResultsData TargetData
        {
            get { return _targetData; }
            set
            {
                if (Equals(_targetData, value)) return;
                _targetData = value;
                OnPropertyChanged("TargetData");
            }
        }

        #endregion

        /// <summary>
        /// The setters run here too, so events fire, but nothing has subscribed yet. When Json.NET
        /// builds a question it calls this constructor first and then overwrites every property
        /// present in the JSON, including with null.
        /// </summary>
        public QuestionV5()
        {
            this.AnswerLengthLimit = QUESTION_SHORT_ANSWER_LENGTH_LIMIT_WEB;
            this.AnswerSignificant = QUESTION_ANSWER_MAX_SIGNIGICANT;

            Identifier = Guid.NewGuid();
            CorrectAnswerData = new List<string>();
            AnswerScoring = new List<AnswerScoringData>();
            QuestionAnswerBuckets = new Dictionary<string, QuestionAnswerBucket>();
            TargetData = new TargetGradedResultsData();
            
        }

        /// <summary>
        /// Flattens the buckets into label to count pairs. If two buckets share a BucketLabel, the
        /// one met later overwrites the earlier, because the indexer assigns rather than adds.
        /// Throws if QuestionAnswerBuckets has been set to null.
        /// </summary>
        public Dictionary<string, int> GetAnswerDictionaryFromAnswerBucket() {

            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (QuestionAnswerBucket bucket in this.QuestionAnswerBuckets.Values) {
                result[bucket.BucketLabel] = bucket.CountValue;
            }

            return result;
        }

        /// <summary>
        /// Rounds to two decimals with banker's rounding and drops the digits above the hundreds.
        /// Example: 1234.5 scales to 123450, and 123450 % 100000 = 23450, which divided by 100
        /// gives 234.5. Likewise 0.125 scales to 12.5, rounds to even 12, and returns 0.12.
        /// </summary>
        public static float RoundScore(float score)
        {
            int multiplier = (int)Math.Pow(10, ANSWER_SCORE_DECIMAL_PLACES);
            int value = (int)Math.Round(score * multiplier, MidpointRounding.ToEven);
            // The modulus by 10^5 cuts off everything above three integer digits. C# % keeps the
            // sign, so -1.5 stays -150 and returns -1.5.
            decimal decVal = value % (int)Math.Pow(10, (ANSWER_SCORE_LEADING_PLACES + ANSWER_SCORE_DECIMAL_PLACES));
            // Dividing as a decimal keeps the division by 100 exact before the final rounding back
            // to two places.
            return (float)(Math.Round(decVal / multiplier, ANSWER_SCORE_DECIMAL_PLACES, MidpointRounding.ToEven));
        }

        /// <summary>
        /// Builds a new list of rounded copies rather than editing entries in place, because
        /// assigning a new list is the only way the AnswerScoring setter raises PropertyChanged.
        /// The original AnswerScoringData objects are left untouched, and a null list is left as it
        /// is.
        /// </summary>
        public void RoundAnswers()
        {
            if (AnswerScoring == null)
            {
                return;
            }
            List<AnswerScoringData> newScoring = new List<AnswerScoringData>();
            foreach (AnswerScoringData score in AnswerScoring)
            {
                AnswerScoringData newScore = new AnswerScoringData();
                newScore.AnswerKey = score.AnswerKey;
                newScore.AnswerScore = RoundScore(score.AnswerScore);
                newScoring.Add(newScore);
            }
            AnswerScoring = newScoring;
        }

        #region PropertyChangedEvents
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization of this
        /// Serializable class, so listeners are not carried along and need not be serializable.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual so subclasses can extend it; the null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
