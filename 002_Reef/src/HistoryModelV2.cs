/*
 * Keeps the past-session list for the selected course and turns it into table adapters that the
 * history grid binds to. LoadSessions fetches the list. DeleteSession, EndSession and
 * UpdatePastSession change it in place and then reassign Sessions to itself, because that setter
 * is what rebuilds SessionAdapterList and raises change notifications for the grid and the Export
 * button. OpenSession loads an ended session's data through one or two chained REST calls and
 * hands a polling or quizzing view model to listeners through events. Every REST failure is logged
 * with its payload and reported through ErrorEvent.
 */
using ReefClientAPI.Services.Implementations;
using Reef.Services;
using Reef.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Reef
{
    public class HistoryModelV2 : SubModelBase
    {
        /// <summary>
        /// Backing list that the delete and end paths change in place, so the grid only shows those
        /// changes after the Sessions setter runs again.
        /// </summary>
        private List<PastSession> sessions;

        private List<PastSession> Sessions
        {
            get 
            {
                return sessions;
            }

            // Runs on every assignment, self-assignment included, and wraps each session in a
            // fresh SessionHistoryTableAdapter. The adapter list is therefore always a new
            // reference, and SessionAdapterList always notifies. A null list skips the rebuild, so
            // the previous adapters stay bound, while both notifications are still raised.
            set 
            {
                sessions = value;
                if (sessions != null)
                {
                    List<SessionHistoryTableAdapter> adapterList = new List<SessionHistoryTableAdapter>();

                    foreach (PastSession pastSession in sessions)
                    {
                        SessionHistoryTableAdapter adapter = new SessionHistoryTableAdapter(pastSession);
                        adapterList.Add(adapter);
                    }

                    this.SessionAdapterList = adapterList;
                }

                OnPropertyChanged(() => Sessions);
                // ExportsEnabled is derived from Sessions, so it has to be re-announced whenever
                // the list changes.
                OnPropertyChanged(() => ExportsEnabled);
            }
        }

        private List<SessionHistoryTableAdapter> sessionAdapterList;

        public List<SessionHistoryTableAdapter> SessionAdapterList
        {
            get { return sessionAdapterList; }
            private set 
            {
                // Compares references only, so changes inside the same list instance are not
                // announced here.
                if (sessionAdapterList != value)
                {
                    sessionAdapterList = value;
                    OnPropertyChanged(() => SessionAdapterList);
                }
            }
        }

        /// <summary>
        /// Follows the parent dashboard's selected course. It returns Guid.Empty when there is no
        /// parent model or no course is selected, and that empty id is then what the REST calls
        /// receive.
        /// </summary>
        public Guid CourseId
        {
            get 
            {
                if (ParentModel != null && ParentModel.SelectedCourseId != null)
                {
                    return ParentModel.SelectedCourseId.Value;
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// Defaults to ExportModel.Instance; the setter lets another export model be supplied.
        /// </summary>
        private ExportModel exportModel = ExportModel.Instance;

        public ExportModel ExportModel 
        {
            get { return exportModel; }
            set { exportModel = value; }
        }

        //Whether the exports can be performed; only can be when there are some sessions in
        //history.
        public bool ExportsEnabled
        {
            get
            {
                return (Sessions != null && Sessions.Count > 0);
            }
        }

        /// <summary>
        /// Raised from REST callbacks. The page forwards the two results-window events through its
        /// Dispatcher and shows ErrorEvent messages to the user.
        /// </summary>
        public event Action<PollingSessionViewModel> CreatePollingResultsWindow;
        public event Action<QuizzingSessionViewModel> CreateQuizzingResultsWindow;
        public event Action<Exception> ErrorEvent;

        public HistoryModelV2() 
            : base()
        {
            this.Sessions = new List<PastSession>();
        }

        /// <summary>
        /// Applies a server-side change to the session with the matching Identifier, copying only
        /// the counts and the viewability flags. The self-assignment afterwards rebuilds the
        /// adapters even when no session matched. If Sessions is null, nothing happens.
        /// </summary>
        public void UpdatePastSession(PastSessionDelta pastSessionDelta)
        {
            if (Sessions != null)
            {
                foreach (PastSession session in Sessions)
                {
                    if (session.Identifier == pastSessionDelta.SessionId)
                    {
                        // Update
                        session.QuestionCount = pastSessionDelta.QuestionCount;
                        session.GradedQuestionCount = pastSessionDelta.GradedQuestionCount;
                        session.ResultsViewable = pastSessionDelta.ResultsViewable;
                        session.QuestionScreenshotsViewable = pastSessionDelta.QuestionScreenshotsViewable;

                        break;
                    }
                }

                Sessions = Sessions;
            }
        }

        //load sessions from the server
        public void LoadSessions()
        {
            // Uses this model's spinner, not the parent's. The callback clears it on both success
            // and failure.
            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi
                .LoadSessionHistory(CourseId, (PastSessionList obj, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                {
                    SpinnerIsActive = false;

                    if (err != null)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                        payload.CourseId = CourseId.ToString();
                        EventLogger.Logger.LogEventPayload(payload);

                        InvokeEvent(ErrorEvent, new Exception("Could not load sessions."));
                    }
                    else
                    {
                        // Replaces the whole list, so the setter rebuilds the adapters and
                        // re-evaluates ExportsEnabled.
                        this.Sessions = obj.PastSessions;
                    }
                });
        }

        //delete the specified session from the server
        public void DeleteSession(Guid sessionId)
        {
            // Uses the parent model's spinner, unlike LoadSessions.
            ParentModel.SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi
                .DeleteSession(sessionId, (object obj, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                {
                    ParentModel.SpinnerIsActive = false;

                    if (err != null)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        payload.CourseId = CourseId.ToString();
                        payload.SessionId = sessionId.ToString();
                        EventLogger.Logger.LogEventPayload(payload);

                        this.InvokeEvent(this.ErrorEvent, new Exception("Could not delete session."));
                    }
                    else
                    {
                        // Removes the deleted session locally instead of reloading from the
                        // server. If the id is not in the list, the list stays as it is but is
                        // still refreshed.
                        PastSession foundSession = null;

                        foreach (PastSession session in this.Sessions)
                        {
                            if (session.Identifier == sessionId)
                            {
                                foundSession = session;
                                break;
                            }
                        }

                        if (foundSession != null)
                        {
                            this.Sessions.Remove(foundSession);
                        }

                        // The self-assignment rebuilds the grid rows, and it turns Export off when
                        // the last session has just been removed.
                        this.Sessions = this.Sessions;
                    }


                });
        }

        /// <summary>
        /// Ends a running session on the server, then stamps its EndDate locally with the client
        /// clock instead of reloading. A non-null EndDate is also what makes the session eligible
        /// in OpenExportSaveDialog.
        /// </summary>
        public void EndSession(Guid sessionId)
        {
            ParentModel.SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi
                .EndSession(sessionId, (object obj, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                {
                    ParentModel.SpinnerIsActive = false;

                    if (err != null)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        payload.CourseId = CourseId.ToString();
                        payload.SessionId = sessionId.ToString();
                        EventLogger.Logger.LogEventPayload(payload);

                        this.InvokeEvent(this.ErrorEvent, new Exception("Could not end session."));
                    }
                    else
                    {
                        foreach (PastSession session in this.Sessions)
                        {
                            if (session.Identifier == sessionId)
                            {
                                session.EndDate = System.DateTime.Now;
                                break;
                            }
                        }

                        //Trigger an update
                        this.Sessions = this.Sessions;
                    }
                });
        }


        //open the specified session.. (actually load the session data so it can be viewed)
        public void OpenSession(PastSession pastSession)
        {
            // Session type 2 opens as a polling session and type 3 as a quizzing session. Any
            // other value is ignored, with no request and no message.
            switch (pastSession.SessionType)
            {
                case 2:
                    ParentModel.SpinnerIsActive = true;
                    // Polling needs two requests in sequence: score settings first, then question
                    // history, because the view model is initialized from both results together.
                    // The spinner is cleared after the first request and set again for the second.
                    DependencyResolver.Instance.CredentialedRestApi
                        .GetSessionScoreSettings(pastSession.Identifier, (ScoreSettingsDataV1 obj2, Exception err2, IReefEventLogNetworkErrorPayload payload2) =>
                    {
                        ParentModel.SpinnerIsActive = false;

                        if (err2 != null)
                        {
                            payload2.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                            payload2.SessionId = pastSession != null ? pastSession.Identifier.ToString() : "missing";
                            payload2.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
                            payload2.CourseId = CourseId.ToString();
                            EventLogger.Logger.LogEventPayload(payload2);

                            InvokeEvent(ErrorEvent, err2);
                        }
                        else 
                        {
                            ScoreSettingsDataV1 scoreSettingsData = obj2;
                            ParentModel.SpinnerIsActive = true;

                            DependencyResolver.Instance.CredentialedRestApi
                            .LoadQuestionHistory(pastSession.Identifier, (QuestionListResponseDataV5 obj, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                            {
                                ParentModel.SpinnerIsActive = false;

                                if (err != null)
                                {
                                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                                    payload.SessionId = pastSession != null ? pastSession.Identifier.ToString() : "missing";
                                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
                                    payload.CourseId = CourseId.ToString();
                                    EventLogger.Logger.LogEventPayload(payload);

                                    InvokeEvent(ErrorEvent, err);
                                }
                                else
                                {
                                    // Results are shown only if the current CourseId is in the
                                    // parent's course list. Otherwise the loaded data is dropped
                                    // without an error.
                                    CourseV7 foundCourse = ParentModel.Courses.FirstOrDefault(x => x.Identifier == CourseId);

                                    if (foundCourse != null)
                                    {
                                        //Create a new socket API - for results viewing only.
                                        IFacilitatorSocketApi socketApi = DependencyResolver.Instance.CreateFacilitatorSocketApi(null);

                                        //Create model
                                        PollingSessionViewModel pollingViewModel = new PollingSessionViewModel(pastSession, socketApi, foundCourse, ParentModel.Profile);
                                        pollingViewModel.InitializeSessionState(scoreSettingsData, obj);

                                        //Make the slide panels open
                                        //.. note: only do this in the "Opened" sessions, not live sessions (already implemented this way)
                                        foreach (ResultsWindowViewModel resultsWindow in pollingViewModel.ResultModelDictionary.Values)
                                        {
                                            resultsWindow.SlidePanelOpen = true;
                                        }

                                        InvokeEvent(CreatePollingResultsWindow, pollingViewModel);
                                    }
                                }
                            });
                        
                        }
                    });
                    break;
                case 3:
                    ParentModel.SpinnerIsActive = true;
                    // A quizzing session needs only one full-state request. The view model is set
                    // up from that state before it goes to CreateQuizzingResultsWindow.
                    DependencyResolver.Instance.CredentialedRestApi.LoadFullSessionState(pastSession.Identifier,
                        (FullSessionState obj, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                        {
                            ParentModel.SpinnerIsActive = false;

                            if (err != null)
                            {
                                payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                                payload.SessionId = pastSession != null ? pastSession.Identifier.ToString() : "missing";
                                payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                                payload.CourseId = CourseId.ToString();
                                EventLogger.Logger.LogEventPayload(payload);

                                InvokeEvent(ErrorEvent, err);
                            }
                            else
                            {
                                CourseV7 foundCourse = ParentModel.Courses.FirstOrDefault(x => x.Identifier == CourseId);

                                if (foundCourse != null)
                                {
                                    //Create a new socket API - for results viewing only.
                                    IFacilitatorSocketApi socketApi = DependencyResolver.Instance.CreateFacilitatorSocketApi(null);

                                    //Create the view model
                                    QuizzingSessionViewModel viewModel = new QuizzingSessionViewModel(pastSession, socketApi, foundCourse, ParentModel.Profile);
                                    viewModel.SetupFromFullSessionState(obj);

                                    viewModel.CourseForSession = foundCourse;

                                    InvokeEvent(CreateQuizzingResultsWindow, viewModel);
                                }
                            }
                        });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Exports every ended session of the course in both the "reef" and "lms" formats. For
        /// example, with session A ended and session B whose EndDate is null, only A's id is
        /// passed. Reading Sessions[0] needs at least one session, which the page keeps by enabling
        /// the Export button only through ExportsEnabled. The first session's StartDate is passed
        /// as the date argument.
        /// </summary>
        public void OpenExportSaveDialog()
        {
            string[] formats = { "reef", "lms" };

            List<Guid> sessionIdList = new List<Guid>();
            DateTime firstSessionStartDate = this.Sessions[0].StartDate;

            foreach (PastSession pastSession in this.Sessions)
            {
                if (pastSession.EndDate != null)
                {
                    sessionIdList.Add(pastSession.Identifier);
                }
            }
            this.ExportModel.GetSupportedFormatsAndExport(formats, "REEF_All_Session_Export", CourseId, sessionIdList, firstSessionStartDate);
        }


        /// <summary>
        /// Called when the parent dashboard changes, including from
        /// DashboardPageBaseAbstract.Refresh, so that bindings re-read CourseId from the parent's
        /// selected course.
        /// </summary>
        public override void OnParentModelChanged()
        {
            OnPropertyChanged(() => CourseId);
        }
    }
}
