/*
 * A snapshot of one past session's identifier, question counts and viewability flags, copied from
 * a PollingSessionViewModel when constructed. The copy does not track later changes to the view
 * model, and its properties can be reassigned independently.
 */
using System;

namespace Reef
{
    public class PastSessionDelta
    {
        public Guid SessionId { get; set; }
        public int QuestionCount { get; set; }
        public int GradedQuestionCount { get; set; }
        public bool ResultsViewable { get; set; }
        public bool QuestionScreenshotsViewable { get; set; }

        public PastSessionDelta(PollingSessionViewModel pollingSessionViewModel)
        {
            SessionId = pollingSessionViewModel.Session.Identifier;
            QuestionCount = pollingSessionViewModel.QuestionCount;
            GradedQuestionCount = pollingSessionViewModel.GradedQuestionCount;
            ResultsViewable = pollingSessionViewModel.SessionResultsViewable;
            QuestionScreenshotsViewable = pollingSessionViewModel.SessionQuestionScreenshotsViewable;
        }
    }
}
