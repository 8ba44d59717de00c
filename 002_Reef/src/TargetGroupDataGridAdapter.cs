/*
 * Holds one row of a vote tally for a data grid: a response label, its vote count, the overall
 * vote total, a score and a score key. Percentage has no field of its own and is computed from
 * Votes and TotalVotes, so the setters of both also announce it. Each notification goes through
 * PropertyChangedNotificationInterceptor, which receives the callback that actually raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using Reef.Utilities;

namespace Reef
{
    public class TargetGroupDataGridAdapter : INotifyPropertyChanged
    {

        public const string UNGRADED_RESPONSE_GROUP = "Total";
        public const string CORRECT_RESPONSE_GROUP = "Correct";
        public const string INCORRECT_RESPONSE_GROUP = "Incorrect";

        private string _scoreKey;
        public string ScoreKey
        {
            get { return _scoreKey; }
            set
            {
                // Setters return early on an equal value, so assigning the same value raises no
                // notification; string.Equals also treats two nulls as equal.
                if (string.Equals(_scoreKey, value)) return;

                _scoreKey = value;
                OnPropertyChanged("ScoreKey");
            }
        }

        private string _response;
        public string Response
        {
            get { return _response; }
            set
            {
                if (string.Equals(_response, value)) return;

                _response = value;
                OnPropertyChanged("Response");
            }
        }

        private int _votes;
        public int Votes
        {

            get { return _votes; }
            set
            {
                
                if (_votes == value) return;

                _votes = value;
                // Percentage is derived, so bound views only re-read it when a change to its
                // inputs is announced here.
                OnPropertyChanged("Percentage");
                OnPropertyChanged("Votes");
                
            }
        }

        private int _totalVotes;
        public int TotalVotes
        {

            get { return _totalVotes; }
            set
            {
                
                if (_totalVotes == value) return;

                _totalVotes = value;
                OnPropertyChanged("Percentage");
                OnPropertyChanged("TotalVotes");
                
            }
        }

        public string Percentage
        {
            get
            {
                // The result is rounded to a whole number, e.g. Votes 2 and TotalVotes 3 give
                // 66.67, shown as "67". A zero or negative total returns "0" instead of dividing.
                return TotalVotes > 0 ? ((float)Votes / TotalVotes * 100).ToString("0") : 0.ToString("0");
            }
        }

        private float _score;
        public float Score
        {
            get { return _score; }
            set
            {
                
                // This is an exact float comparison, so any tiny difference counts as a change.
                if (_score == value) return;

                _score = value;
                OnPropertyChanged("Score");
                
            }
        }

        public TargetGroupDataGridAdapter()
        {
            // A row made without arguments is labelled with the "Total" group.
            Response = UNGRADED_RESPONSE_GROUP;
        }

        public TargetGroupDataGridAdapter(string response, int votes, int totalVotes, float score, string scoreKey)
        {
            Response = response;
            Votes = votes;
            TotalVotes = totalVotes;
            Score = score;
            ScoreKey = scoreKey;
        }

        /// <summary>
        /// This keeps subscribed handlers out of serialization of the event's backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate if a handler
            // unsubscribes in between.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when the interceptor calls this lambda.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }

    }
}
