/*
 * Maintains one authenticated websocket connection and multiplexes JSON requests, their responses
 * and server pushes over it. Socket library callbacks only enqueue events; a 5 ms timer dequeues
 * one event per tick and dispatches it to the open, close, error or message handler. Callers queue
 * requests, and a 200 ms consumer sends them only while the socket is open and recently active.
 * Each sent request keeps a callback and a 20 s timeout timer until a matching response arrives. A
 * 1 s heartbeat, a 6 s connect timeout and a network listener all feed one cleanup-and-reconnect
 * path, which gives up after three consecutive failed attempts.
 */
using Newtonsoft.Json;
using System.IO;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ReefClientAPI.Services.Interfaces;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using WebSocket = WebSocket4Net.WebSocket;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace Reef
{
    /// <summary>
    /// ReefSocket manages the websocket connection to the service.
    /// Derived classes like FacilitatorSessionSocket and ParticipantSessionSocket
    /// supply the header values and handle pushed requests.
    /// </summary>
    public abstract class ReefSocket : IDisposable
    {
        private readonly Object AcknowledgementLock = new Object();

        private DateTime AcknowledgeLast;
        private DateTime AcknowledgeCurrent;

        // Guid of the last request sent by the Reef Socket
        private Guid RequestIdCurrent;

        // Map used to store the socket callback methods by request guid.
        private Dictionary<Guid, Callback> RequestCallbackMap = new Dictionary<Guid, Callback>();

        // Guards RequestCallbackMap and RequestTimeoutTimerMap, which timer threads and the message consumer share.
        private readonly Object RequestMapLock = new Object();

        /// <summary>
        /// Guards Socket and LastSocketActivityTime, which timer threads, the socket library's
        /// event threads and the open, close and reconnect threads all touch.
        /// </summary>
        private readonly Object SocketLock = new Object();

        // Time of last activity on the socket.
        // Used to control the heartbeat seperately from data coming from the end point.
        private DateTime LastSocketActivityTime = DateTime.Now;

        /// <summary>
        /// Guards WebsocketDataQueue, which socket event handlers fill and the message consumer
        /// timer drains.
        /// </summary>
        private Object websocketDataQueueLock = new Object();

        /// <summary>
        /// Guards PushQueue; pushes are parsed on the message consumer and delivered in batches by
        /// the push consumer timer.
        /// </summary>
        private Object PushQueueLock = new Object();
        private Queue<ReefEventArgs> PushQueue = new Queue<ReefEventArgs>();

        /// <summary>
        /// Map used for timeouts on on socket requests.
        /// </summary>
        private Dictionary<Guid, Timer> RequestTimeoutTimerMap = new Dictionary<Guid, Timer>();

        /// <summary>
        /// Requests wait in this queue until SocketRequestQueueConsumer_Tick finds the socket open
        /// and active. Cleanup never clears it, so requests queued across a reconnect are sent on
        /// the next connection.
        /// </summary>
        private readonly Object PendingSocketRequestQueueLock = new Object();
        private Queue<QueuedRequest> PendingSocketRequestQueue = new Queue<QueuedRequest>();

        /// <summary>
        /// Connection Timeout Timer
        /// Used to timeout a pending socket connection after about 6 seconds
        /// </summary>
        private Timer connectionTimeoutTimer;

        /// <summary>
        /// Heartbeat Timer
        /// Regularly checks the health of the connection.
        /// </summary>
        private Timer heartbeatTimer;

        /// <summary>
        /// Request Queue Consumer
        /// Loads socket requests and sends them over the socket,
        /// Callback is deferred until response is received, timeout, or socket sever handling occurs.
        /// </summary>
        private Timer socketRequestQueueConsumer;

        /// <summary>
        /// Push Event Consumer
        /// Callback that throttles push events processing.
        /// </summary>
        private Timer pushEventConsumer;

        /// <summary>
        /// Socket listen to network level disconnections
        /// </summary>
        private InternetConnectivityListener internetConnectivityListener;

        /// <summary>
        /// Used to control the rate at which the socket must be available before sending requests.
        /// </summary>
        private static readonly TimeSpan HEARTBEAT_REQUEST_SEND_WINDOW = new TimeSpan(0, 0, 3);

        /// <summary>
        /// Used to control the time interval threshold that constitutes an unhealthy connection.
        /// </summary>
        private static readonly TimeSpan HEARTBEAT_TIMESPAN = new TimeSpan(0, 0, 10);  // used to close the connection if more than 10 sec pass without data.

        /// <summary>
        /// Used to time out a socket request that receives no response.
        /// </summary>
        private const int SOCKET_REQUEST_TIMEOUT_MS = 20000; // Timeout after 20 seconds.

        /// <summary>
        /// Used to control the number of times that the socket will reconnect before entering error state.
        /// </summary>
        private const int MAX_RECONNECT_ATTEMPT = 3;

        /// <summary>
        /// Used to control the network level ping interval needed to keep the connection alive.
        /// </summary>
        private const int WEBSOCKET_PING_INTERVAL = 4;

        /// <summary>
        /// Used to control the heart beat check interval needed to monitor the health of the connection.
        /// </summary>
        private const int HEARTBEAT_CHECK_RESOLUTION = 1000;

        /// <summary>
        /// Used to control the duration the socket must first wait upon initially opening a connection before concluding its broken.
        /// </summary>
        private const int CONNECTION_TIMEOUT_LENGTH = 6000;

        /// <summary>
        /// Used to control how often the pending request queue is processed.
        /// </summary>
        private const int REQUEST_QUEUE_PROCESS_INTERVAL = 200;

        /// <summary>
        /// Used to control how often pushed events are processed.
        /// </summary>
        private const int PUSH_EVENT_PROCESS_INTERVAL = 100;

        /// <summary>
        /// Used to count the number of consecutive reconnect attempts.
        /// </summary>
        private int ReconnectCount;

        /// <summary>
        /// Raised by the ReefSessionSocketState setter only when the value changes, on whichever
        /// thread made the change.
        /// </summary>
        public event Action<ReefSessionSocketState> StateChanged;

        /// <summary>
        /// Set on the first handled open and never reset. It decides whether Connect from the Error
        /// state, and every reconnect, uses ReconnectUrl or ConnectUrl.
        /// </summary>
        private bool HasConnectedOnce;
        private ReefSessionSocketState reefSessionSocketState;
        private int TotalRunningEventCount;

        /// <summary>
        /// Runs OnWebsocketMessageConsumer_Tick every 5 ms for the current socket. It is created
        /// and destroyed together with the Socket.
        /// </summary>
        private Timer websocketMessageConsumerTimer;

        /// <summary>
        /// Current websocket connection.
        /// </summary>
        private WebSocket socket;

        /// <summary>
        /// Like the other timer properties, assigning stops and disposes the previous timer first,
        /// so assigning null is how a timer is switched off.
        /// </summary>
        private Timer ConnectionTimeoutTimer
        {
            get => connectionTimeoutTimer;
            set
            {
                if (connectionTimeoutTimer != null)
                {
                    connectionTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    connectionTimeoutTimer.Dispose();
                }

                connectionTimeoutTimer = value;
            }
        }

        private Timer HeartbeatTimer
        {
            get => heartbeatTimer;
            set
            {
                if (heartbeatTimer != null)
                {
                    heartbeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    heartbeatTimer.Dispose();
                }

                heartbeatTimer = value;
            }
        }

        private Timer SocketRequestQueueConsumer
        {
            get => socketRequestQueueConsumer;
            set
            {
                if (socketRequestQueueConsumer != null)
                {
                    socketRequestQueueConsumer.Change(Timeout.Infinite, Timeout.Infinite);
                    socketRequestQueueConsumer.Dispose();
                }

                socketRequestQueueConsumer = value;
            }
        }

        private Timer PushEventConsumer
        {
            get => pushEventConsumer;
            set
            {
                if (pushEventConsumer != null)
                {
                    pushEventConsumer.Change(Timeout.Infinite, Timeout.Infinite);
                    pushEventConsumer.Dispose();
                }

                pushEventConsumer = value;
            }
        }

        /// <summary>
        /// Assigning detaches and unadvises the old listener before subscribing and advising the
        /// new one, so only one listener at a time can raise NetworkErrorEvent into this socket.
        /// </summary>
        private InternetConnectivityListener InternetConnectivityListener
        {
            get => internetConnectivityListener;
            set
            {
                if (internetConnectivityListener != null)
                {
                    internetConnectivityListener.UnAdviseNetworklistManager();
                    internetConnectivityListener.NetworkErrorEvent -= NetworkErrorEvent;
                }
                internetConnectivityListener = value;
                if (internetConnectivityListener != null)
                {
                    internetConnectivityListener.NetworkErrorEvent += NetworkErrorEvent;
                    internetConnectivityListener.AdviseNetworklistManager();
                }
            }
        }

        /// <summary>
        /// This flag is used to distinguish user initiated closures, verses closure initiated by errors.
        /// </summary>
        private bool CloseRequested { get; set; }

        /// <summary>
        /// Optional connect url.
        /// </summary>
        protected string ConnectUrl { get; set; }

        /// <summary>
        /// Optional reconnect url.
        /// If it is not set, then it will try connect url if no successful connection was made before.
        /// </summary>
        protected string ReconnectUrl { get; set; }

        /// <summary>
        /// Required credentials service property
        /// </summary>
        protected ICredentialsService CredentialsService { get; set; }

        /// <summary>
        /// Header values supplied by derived classes
        /// </summary>
        protected abstract string WS_ACK_HEADER_VAL { get; }

        protected abstract string WS_VER_HEADER_VAL { get; }

        protected abstract string WS_CLIENT_HEADER_VAL { get; }

        /// <summary>
        /// Setting an unchanged value is ignored, so StateChanged fires once per real transition.
        /// </summary>
        protected ReefSessionSocketState ReefSessionSocketState
        {
            get => reefSessionSocketState;
            set
            {
                if (reefSessionSocketState != value)
                {
                    reefSessionSocketState = value;
                    StateChanged?.Invoke(reefSessionSocketState);
                }
            }
        }

        /// <summary>
        /// Receives a batch of pushed requests that all share the same first resource segment,
        /// which is passed as path. Exceptions thrown here are caught and logged by
        /// PushEventConsumer_Tick.
        /// </summary>
        protected abstract void HandleRequests(List<ReefRequest> requestList, string path);

        private Queue<ReefWebsocketEvent> WebsocketDataQueue { get; set; }

        private Timer WebsocketMessageConsumerTimer
        {
            get => websocketMessageConsumerTimer;
            set
            {
                if (websocketMessageConsumerTimer != null)
                {
                    websocketMessageConsumerTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    websocketMessageConsumerTimer.Dispose();
                }

                websocketMessageConsumerTimer = value;
            }
        }

        /// <summary>
        /// Swapping sockets detaches every handler from the old socket before disposing it. The
        /// data queue is replaced as well, so events still queued from the old connection are
        /// dropped and cannot be dispatched against the new one. Callers hold SocketLock when
        /// assigning.
        /// </summary>
        private WebSocket Socket
        {
            get => socket;

            set
            {
                if (socket != value)
                {
                    if (socket != null)
                    {
                        WebsocketMessageConsumerTimer = null;
                        lock (websocketDataQueueLock)
                        {
                            WebsocketDataQueue = null;
                        }

                        socket.Opened -= OnSocketOpen;
                        socket.Closed -= OnSocketClose;
                        socket.Error -= OnSocketError;
                        socket.DataReceived -= OnSocketMessage;

                        socket.Dispose();
                    }

                    socket = value;
                    if (socket != null)
                    {
                        socket.Opened += OnSocketOpen;
                        socket.Closed += OnSocketClose;
                        socket.Error += OnSocketError;
                        socket.DataReceived += OnSocketMessage;

                        lock (websocketDataQueueLock)
                        {
                            WebsocketDataQueue = new Queue<ReefWebsocketEvent>();
                        }

                        // A fresh queue and consumer timer are started for each socket. The 5 ms
                        // period bounds how fast queued socket events are handled, at one event
                        // per tick.
                        WebsocketMessageConsumerTimer = new Timer(OnWebsocketMessageConsumer_Tick, null, 5, 5);
                    }
                }
            }
        }

        public Guid SessionId { get; protected set; }

        /// <summary>
        /// Joins any open, close or reconnect worker thread first, so none of them can assign
        /// Socket or timers after teardown. Dispose then fails nothing: outstanding callbacks are
        /// cleared without being invoked, unlike FlushRequestCallbacks.
        /// </summary>
        public void Dispose()
        {
            if (ReconnectThread != null)
            {
                ReconnectThread.Join();
            }

            if (OpenSocketThread != null)
            {
                OpenSocketThread.Join();
            }

            if (CloseSocketThread != null)
            {
                CloseSocketThread.Join();
            }

            lock (RequestMapLock)
            {
                RequestCallbackMap.Clear();
            }
            ClearTimers();
            HeartbeatTimer = null;
            PushEventConsumer = null;
            SocketRequestQueueConsumer = null;
            ConnectionTimeoutTimer = null;
            InternetConnectivityListener = null;
            lock (SocketLock)
            {
                Socket = null;
            }

            lock (PendingSocketRequestQueueLock)
            {
                PendingSocketRequestQueue.Clear();
            }
        }

        /// <summary>
        /// Only NotStarted, Closed and Error start a connection; calls in Connecting, Open or
        /// Reconnecting do nothing. From Error, the URL depends on whether any connection has
        /// opened before.
        /// </summary>
        public void Connect()
        {
            switch (ReefSessionSocketState)
            {
                case ReefSessionSocketState.NotStarted:
                    OpenSocket(ConnectUrl);
                    break;
                case ReefSessionSocketState.Closed:
                    OpenSocket(ReconnectUrl);
                    break;
                case ReefSessionSocketState.Error:
                    if (HasConnectedOnce)
                    {
                        OpenSocket(ReconnectUrl);
                    }
                    else
                    {
                        OpenSocket(ConnectUrl);
                    }
                    break;
                case ReefSessionSocketState.Connecting:
                case ReefSessionSocketState.Open:
                case ReefSessionSocketState.Reconnecting:
                    break;
            }
        }

        /// <summary>
        /// While Connecting there is no handshake to close, so the socket is dropped directly and
        /// the state returns to NotStarted. Open and Reconnecting go through CloseSocket, whose
        /// CloseRequested flag makes the later close event end in Closed instead of a reconnect.
        /// </summary>
        public void Disconnect()
        {
            switch (ReefSessionSocketState)
            {
                case ReefSessionSocketState.Connecting:
                    CleanupOnClosedSocket();
                    lock (SocketLock)
                    {
                        Socket = null;
                    }

                    ReefSessionSocketState = ReefSessionSocketState.NotStarted;
                    break;

                case ReefSessionSocketState.Open:
                    CloseSocket();
                    break;

                case ReefSessionSocketState.Reconnecting:
                    CloseSocket();
                    break;

                case ReefSessionSocketState.NotStarted:
                case ReefSessionSocketState.Closed:
                case ReefSessionSocketState.Error:
                    break;
            }
        }

        private Thread OpenSocketThread;

        private Thread CloseSocketThread;

        private Thread ReconnectThread;

        /// <summary>
        /// Runs on its own thread because building the socket and calling Open can block. Any
        /// exception, for example from the credentials or the socket constructor, goes to the error
        /// path, which reconnects.
        /// </summary>
        private void OpenSocket(string url)
        {
            OpenSocketThread = new Thread(() =>
            {
                try
                {
                    var dateTime = DateTime.Now;
                    // The "R" format gives an RFC 1123 date. The same string is both signed and
                    // sent as the Date header, so the two must stay identical.
                    string requestDate = dateTime.ToString("R");

                    // The signed text is "GET", then empty comma-separated fields, then the date.
                    // Its exact form must match what the service recomputes, or the authorization
                    // fails.
                    string requestHMACString = "GET" + ",," + "," + "," + requestDate;
                    byte[] requestHMACBytes = Encoding.UTF8.GetBytes(requestHMACString);
                    HMACSHA1 requestHMAC = new HMACSHA1(GuidIMS.ToNetworkBytes(CredentialsService.Credentials.SecKey));
                    requestHMAC.Initialize();
                    byte[] requestHashBytes = requestHMAC.ComputeHash(new MemoryStream(requestHMACBytes));
                    // The Authorization value is base64 of the user id bytes, a colon, then base64
                    // of the HMAC-SHA1 signature, keyed by the credential's secret key bytes.
                    string requestAuthorization = Convert.ToBase64String(GuidIMS.ToNetworkBytes(CredentialsService.Credentials.UserId)) + ":"
                                      + Convert.ToBase64String(requestHashBytes);

                    var headers = new List<KeyValuePair<string, string>>();
                    headers.Add(new KeyValuePair<string, string>("Date", requestDate));
                    headers.Add(new KeyValuePair<string, string>("Authorization", "TRGN " + requestAuthorization));
                    headers.Add(new KeyValuePair<string, string>("REEF-WS-ACK", WS_ACK_HEADER_VAL));
                    headers.Add(new KeyValuePair<string, string>("REEF-WS-VER", WS_VER_HEADER_VAL));
                    headers.Add(new KeyValuePair<string, string>("REEF-Client", WS_CLIENT_HEADER_VAL));

                    lock (SocketLock)
                    {
                        var newSocket = new WebSocket(url, "", null, headers, "", "", WebSocketVersion.Rfc6455, null);
                        newSocket.AutoSendPingInterval = WEBSOCKET_PING_INTERVAL;
                        newSocket.EnableAutoSendPing = true;
                        Socket = newSocket;
                        // Started before Open so that a handshake that never completes is turned
                        // into an error after 6 s by OnConnectionTimeout.
                        ConnectionTimeoutTimer = new Timer(OnConnectionTimeout, null, CONNECTION_TIMEOUT_LENGTH, Timeout.Infinite);
                        // Resetting activity here keeps the heartbeat from judging the new socket
                        // by the previous connection's last activity time.
                        LastSocketActivityTime = DateTime.Now;
                        Socket.Open();
                        // The state becomes Connecting only after Open returns; if Open throws,
                        // the catch below runs the error path instead.
                        ReefSessionSocketState = ReefSessionSocketState.Connecting;
                    }

                }
                catch (System.Exception)
                {
                    OnSocketErrorHandled(null);
                }
            });
            OpenSocketThread.Start();
        }

        private void OnWebsocketMessageConsumer_Tick(object state)
        {
            ReefWebsocketEvent reefWebsocketEvent = null;
            /**** ^^^^^ PROTECT THIS RESOURCE USING 'lock(websocketDataQueueLock)'
             *  Never await this lock..., SuperSocket.ClientEngine adds more events to this queue as
             *  necessary which may cause dispatching log time waits.
             */
            if (Monitor.TryEnter(websocketDataQueueLock, 20))
            {
                try
                {
                    if (WebsocketDataQueue != null && WebsocketDataQueue.Count > 0)
                    {
                        reefWebsocketEvent = WebsocketDataQueue.Dequeue();
                        TotalRunningEventCount++;
                    }
                }
                finally
                {
                    Monitor.Exit(websocketDataQueueLock);
                }
            }

            // Dispatch happens after the lock is released, so the handlers, which can dispose
            // timers and reconnect, never run while socket events are being enqueued.
            if (reefWebsocketEvent != null)
            {
                switch (reefWebsocketEvent.Type)
                {
                    case ReefWebsocketEvent.EventType.OPEN:
                        OnSocketOpenHandled(reefWebsocketEvent.Event as EventArgs);
                        break;

                    case ReefWebsocketEvent.EventType.CLOSE:
                        OnSocketCloseHandled(reefWebsocketEvent.Event as EventArgs);
                        break;

                    case ReefWebsocketEvent.EventType.ERROR:
                        OnSocketErrorHandled(reefWebsocketEvent.Event as ErrorEventArgs);
                        break;

                   case ReefWebsocketEvent.EventType.MESSAGE:
                       OnSocketMessageHandled(reefWebsocketEvent.Event as DataReceivedEventArgs);
                        break;
               }
            }
        }

        /// <summary>
        /// Fires once, 6 s after OpenSocket. It only reports an error if a socket still exists and
        /// has not completed its handshake. An opened socket has already disposed this timer in
        /// OnSocketOpenHandled.
        /// </summary>
        private void OnConnectionTimeout(object state)
        {
            bool isConnectionTimeout = false;
            lock (SocketLock)
            {
                if (Socket != null && !Socket.Handshaked)
                {
                    isConnectionTimeout = true;
                }
            }

            if (isConnectionTimeout)
            {
                OnSocketErrorHandled(null);
            }
        }

        /// <summary>
        /// Runs every second while open. If SocketLock cannot be taken within 200 ms, the check is
        /// skipped for this tick.
        /// </summary>
        private void OnHeartbeat(object state)
        {
            bool doReconnect = false;
            if (Monitor.TryEnter(SocketLock, REQUEST_QUEUE_PROCESS_INTERVAL))
            {
                try
                {
                    if (Socket != null)
                    {
                        // SSC's last active fails (Client's last actives works)
                        var socketLastActiveTime = Socket.LastActiveTime;
                        // The later of the locally recorded activity time and the library's own
                        // LastActiveTime is used, so either source alone keeps the connection
                        // counted as alive.
                        var lastActiveTime = LastSocketActivityTime > socketLastActiveTime ? LastSocketActivityTime : socketLastActiveTime;
                        var timeSpan = DateTime.Now - lastActiveTime;
                        // For example, with last activity at 12:00:00 and the check at 12:00:11,
                        // the 11 s gap exceeds the 10 s limit and a reconnect is started.
                        if (timeSpan > HEARTBEAT_TIMESPAN)
                        {
                            doReconnect = true;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(SocketLock);
                }
            }

            if (doReconnect)
            {
                // Goes through the ERROR queue entry instead of calling the handler directly, so
                // the reconnect runs on the message consumer like every other socket event.
                OnSocketError(null, null);
            }
        }

        /// <summary>
        /// Cleanup runs on the caller's thread before Close, so outstanding callbacks fail
        /// immediately and the heartbeat cannot start a reconnect during the close.
        /// </summary>
        private void CloseSocket()
        {
            CloseRequested = true;
            CleanupOnClosedSocket();
            CloseSocketThread = new Thread(() =>
            {
                // All close sockets must come from a thread other than the messageReceiver thread.
                // *Exception as e is thrown when in this context will break the ThreadPool.
                // Expect this function to be ran on another thread.
                try
                {
                    lock (SocketLock)
                    {
                        if (Socket != null)
                        {
                            Socket.Close();
                        }
                    }
                }
                catch (System.Exception)
                {
                    OnSocketErrorHandled(null);
                }
            });
            CloseSocketThread.Name = "Close Socket";
            CloseSocketThread.Start();
        }

        /// <summary>
        /// Shared by every close, error and reconnect path. It stops all connection timers and the
        /// network listener, drops the request timeout timers, and fails every waiting callback.
        /// Auto ping is turned off so the old socket sends nothing more. The Socket itself is kept;
        /// callers decide whether to null it.
        /// </summary>
        private void CleanupOnClosedSocket()
        {
            HeartbeatTimer = null;
            InternetConnectivityListener = null;
            PushEventConsumer = null;
            ConnectionTimeoutTimer = null;
            SocketRequestQueueConsumer = null;
            ClearTimers();
            FlushRequestCallbacks();
            lock (SocketLock)
            {
                if (Socket != null)
                {
                    Socket.EnableAutoSendPing = false;
                }
            }
        }

        /// <summary>
        /// This method is ran when the socket enters the closed, or error state.
        /// It ensures that all waiting callback methods are invoked with an exception to the caller.
        /// This also prevents the associated timers from invoking an obsolete callback.
        /// </summary>
        private void FlushRequestCallbacks()
        {
            lock (RequestMapLock)
            {
                // Callbacks run while RequestMapLock is held, each receiving a null response and a
                // "Socket connection lost" exception.
                foreach (var callback in RequestCallbackMap.Values)
                {
                    callback(null, new System.Exception("Socket connection lost"));
                }

                RequestCallbackMap.Clear();
            }
        }

        /// <summary>
        /// This method is ran when the socket is closed, in error, or is re-connecting.
        /// It ensures all timers are stopped and disposed when they are no longer needed.
        /// </summary>
        private void ClearTimers()
        {
            lock (RequestMapLock)
            {
                foreach (var timer in RequestTimeoutTimerMap)
                {
                    timer.Value.Change(Timeout.Infinite, Timeout.Infinite);
                    timer.Value.Dispose();
                }

                RequestTimeoutTimerMap.Clear();
            }
        }

        /// <summary>
        /// Each call counts one attempt. With a limit of 3, the fourth consecutive call sets Error
        /// and leaves the socket down. The count returns to 0 only when a connection actually
        /// opens.
        /// </summary>
        private void Reconnect(int delaySeconds)
        {
            if (ReconnectCount >= MAX_RECONNECT_ATTEMPT)
            {
                ReefSessionSocketState = ReefSessionSocketState.Error;
                return;
            }
            CleanupOnClosedSocket();
            ReconnectCount++;
            ReefSessionSocketState = ReefSessionSocketState.Reconnecting;
            ClearTimers();
            lock (SocketLock)
            {
                Socket = null;
            }

            ReconnectThread = new Thread(() =>
            {
                if (delaySeconds > 0)
                {
                    // The delay is given in seconds and multiplied by 1000; the usual call,
                    // Reconnect(5), waits 5000 ms before opening again.
                    Thread.Sleep(delaySeconds * HEARTBEAT_CHECK_RESOLUTION);
                }

                // Opening happens on this thread after the delay, and OpenSocket itself starts
                // another thread for the handshake.
                OpenSocket(HasConnectedOnce ? ReconnectUrl : ConnectUrl);
            });
            ReconnectThread.Name = "Reconnecting Socket";
            ReconnectThread.Start();
        }

        /// <summary>
        /// state is the request's Guid, passed when the timer was created in SendAsyncRequest. If
        /// the response already arrived, both entries are gone and nothing happens.
        /// </summary>
        private void OnSocketRequestTimeoutTimer(object state)
        {
            Timer timer = null;
            Guid requestId = (Guid)state;
            // This is the socket request time out timer callback

            lock (RequestMapLock)
            {
                // This timer just timed out
                // It's first priority is removing itself from memory.
                if (RequestTimeoutTimerMap.TryGetValue(requestId, out timer))
                {
                    if (timer != null)
                    {
                        timer.Change(Timeout.Infinite, Timeout.Infinite);
                        timer.Dispose();
                        timer = null;
                    }
                }
                RequestTimeoutTimerMap.Remove(requestId);

                // It's second priority is removing the callback from memory and making it available to the GC.
                Callback callback = null;
                if (RequestCallbackMap.TryGetValue(requestId, out callback))
                {
                    if (callback != null)
                    {
                        // The callback runs while RequestMapLock is held, and a response that
                        // arrives later finds no entry and is dropped.
                        callback(null, new System.Exception("Socket request timed out."));
                        RequestCallbackMap.Remove(requestId);
                    }
                }
            }
        }

        /// <summary>
        /// Only enqueues. The request is sent later by SocketRequestQueueConsumer_Tick, and handler
        /// is called with either the response or an exception.
        /// </summary>
        public void QueueAsyncRequest(ReefRequest req, Callback handler)
        {
            lock (PendingSocketRequestQueueLock)
            {
                PendingSocketRequestQueue.Enqueue(new QueuedRequest(req, handler));
            }
        }

        private void SendAsyncRequest(ReefRequest req, Callback handler)
        {
            // debug: fail the first request to every resource
            if (ReefSession.debugFailSocketOnce)
            {
                string resource = string.Join("/", req.Resource);
                if (!ReefSession.debugFailedResources.Contains(resource))
                {
                    ReefSession.debugFailedResources.Add(resource);
                    handler(null, new System.Exception("Socket request failed once for debugging: " + resource));
                    return;
                }
            }

            // The callback and its timeout are registered before sending, so a response that
            // arrives very quickly still finds its entry. A duplicate RequestId makes
            // Dictionary.Add throw.
            lock (RequestMapLock)
            {
                // Map the callback to the request
                RequestCallbackMap.Add(req.RequestId, handler);

                // Create a timeout for this request...
                var timerCallback = new TimerCallback(OnSocketRequestTimeoutTimer);
                var timer = new System.Threading.Timer(timerCallback, req.RequestId, SOCKET_REQUEST_TIMEOUT_MS, Timeout.Infinite);

                // Map the timer to the request
                RequestTimeoutTimerMap.Add(req.RequestId, timer);
            }

            // JSON serialize the request
            var sendData = req.Body;
            // The body is removed so the JSON holds only the request header; it is restored after
            // the send, whether the send succeeds or fails.
            req.Body = null;
            var jsonString = JsonConvert.SerializeObject(req);

            byte[] data = Encoding.UTF8.GetBytes(jsonString);
            if (sendData != null)
            {
                // The frame is the JSON, two 0x0A bytes, then the raw body. For example, 50 bytes
                // of JSON and a 10-byte body give 50 + 2 + 10 = 62 bytes. Without a body, only the
                // JSON is sent.
                byte[] totalData = new byte[data.Length + 2 + sendData.Length];
                int dataPos = 0;
                Array.Copy(data, 0, totalData, dataPos, data.Length);
                dataPos += data.Length;
                totalData[dataPos++] = 0x0A;
                totalData[dataPos++] = 0x0A;
                Array.Copy(sendData, 0, totalData, dataPos, sendData.Length);
                data = totalData;
            }

            // Send the request
            List<ArraySegment<byte>> dataList = new List<ArraySegment<byte>>();
            ArraySegment<byte> arrayData = new ArraySegment<byte>(data);
            dataList.Add(arrayData);
            try
            {
                lock (SocketLock)
                {
                    // A send failure sends the socket to the error path; cleanup then fails this
                    // request's callback, together with all other waiting callbacks, through
                    // FlushRequestCallbacks.
                    Socket.Send(dataList);
                    LastSocketActivityTime = DateTime.Now;
                }
            }
            catch
            {
                req.Body = sendData;
                OnSocketErrorHandled(null);
                return;
            }
            req.Body = sendData;
        }

        /// <summary>
        /// At most one request is sent per 200 ms tick. The pending queue lock is taken before
        /// SocketLock, and both waits are bounded, so a contended tick simply tries again later.
        /// </summary>
        private void SocketRequestQueueConsumer_Tick(object state)
        {
            QueuedRequest dequeuedRequest = null;
            // Use small timeout to process as frequently as possible
            if (Monitor.TryEnter(PendingSocketRequestQueueLock, PUSH_EVENT_PROCESS_INTERVAL))
            {
                try
                {
                    if (Monitor.TryEnter(SocketLock, PUSH_EVENT_PROCESS_INTERVAL))
                    {
                        try
                        {
                            if (Socket != null)
                            {
                                var socketLastActiveTime = Socket.LastActiveTime;
                                var lastActivityTime = LastSocketActivityTime > socketLastActiveTime ? LastSocketActivityTime : socketLastActiveTime;

                                // A request is taken only if the socket is open and has been
                                // active within the last 3 s; otherwise it stays queued. For
                                // example, last activity 4 s ago holds the request until a ping or
                                // message refreshes the activity time.
                                if (PendingSocketRequestQueue.Count > 0
                                    && Socket != null && Socket.State == WebSocketState.Open
                                    && DateTime.Now - lastActivityTime < HEARTBEAT_REQUEST_SEND_WINDOW)
                                {
                                    dequeuedRequest = PendingSocketRequestQueue.Dequeue();
                                }
                            }
                        }
                        finally
                        {
                            Monitor.Exit(SocketLock);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(PendingSocketRequestQueueLock);
                }
            }

            // Sending happens outside both locks, because SendAsyncRequest takes RequestMapLock
            // and SocketLock itself.
            if (dequeuedRequest != null)
            {
                // Send the dequeued request.
                SendAsyncRequest(dequeuedRequest.ReefRequest, dequeuedRequest.Callback);
            }
        }

        private void OnSocketOpen(object sender, EventArgs e)
        {
            lock (SocketLock)
            {
                LastSocketActivityTime = DateTime.Now;
            }

            lock (websocketDataQueueLock)
            {
                WebsocketDataQueue?.Enqueue(new ReefWebsocketEvent(ReefWebsocketEvent.EventType.OPEN, e));
            }
        }

        private void OnSocketClose(object sender, EventArgs e)
        {
            lock (websocketDataQueueLock)
            {
                WebsocketDataQueue?.Enqueue(new ReefWebsocketEvent(ReefWebsocketEvent.EventType.CLOSE, e));
            }
        }

        private void OnSocketError(object sender, ErrorEventArgs e)
        {
            lock (websocketDataQueueLock)
            {
                WebsocketDataQueue?.Enqueue(new ReefWebsocketEvent(ReefWebsocketEvent.EventType.ERROR, e));
            }
        }

        /// <summary>
        /// This callback is invoked by the websocket
        /// upon receiving data
        /// INCOMING DATA PROTOCOL:
        ///     [JSON OBJECT] [DELIMITER] [BYTE SEQUENCE]
        /// The Json object and byte sequence are separated by
        /// two delimiter bytes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSocketMessage(object sender, DataReceivedEventArgs e)
        {
            // TryEnter without a timeout does not wait, so a busy SocketLock only skips this
            // activity update and never delays the library's receive thread.
            if (Monitor.TryEnter(SocketLock))
            {
                try
                {
                    LastSocketActivityTime = DateTime.Now;
                }
                finally
                {
                    Monitor.Exit(SocketLock);
                }
            }

            lock (websocketDataQueueLock)
            {
                WebsocketDataQueue?.Enqueue(new ReefWebsocketEvent(ReefWebsocketEvent.EventType.MESSAGE, e));
            }
        }

        /// <summary>
        /// Runs on the message consumer once the handshake completes. It starts the heartbeat, the
        /// request sender and the push consumer, and resets the reconnect counter so a later drop
        /// gets a fresh three attempts.
        /// </summary>
        private void OnSocketOpenHandled(EventArgs e)
        {
            ConnectionTimeoutTimer = null;
            HasConnectedOnce = true;
            ReefSessionSocketState = ReefSessionSocketState.Open;
            InternetConnectivityListener = new InternetConnectivityListener();
            HeartbeatTimer = new Timer(OnHeartbeat, null, HEARTBEAT_CHECK_RESOLUTION, HEARTBEAT_CHECK_RESOLUTION);
            SocketRequestQueueConsumer = new Timer(SocketRequestQueueConsumer_Tick, null, REQUEST_QUEUE_PROCESS_INTERVAL, REQUEST_QUEUE_PROCESS_INTERVAL);
            PushEventConsumer = new Timer(PushEventConsumer_Tick, null, PUSH_EVENT_PROCESS_INTERVAL, PUSH_EVENT_PROCESS_INTERVAL);
            ReconnectCount = 0;
        }

        /// <summary>
        /// A close that follows CloseSocket ends in Closed and clears the flag; any other close is
        /// treated as a dropped connection and reconnects after 5 s.
        /// </summary>
        private void OnSocketCloseHandled(EventArgs e)
        {
            CleanupOnClosedSocket();
            if (CloseRequested)
            {
                ReefSessionSocketState = ReefSessionSocketState.Closed;
                CloseRequested = false;
            }
            else
            {
                Reconnect(5);
            }
        }

        /// <summary>
        /// Shared by socket errors, connection timeouts, failed sends, heartbeat expiry and
        /// exceptions in OpenSocket. A null argument is expected.
        /// </summary>
        private void OnSocketErrorHandled(ErrorEventArgs e)
        {
            CleanupOnClosedSocket();
            if (CloseRequested)
            {
                ReefSessionSocketState = ReefSessionSocketState.Closed;
                CloseRequested = false;
            }
            else
            {
                Reconnect(5);
            }
        }

        /// <summary>
        /// Splits a frame into a JSON header and an optional binary body by scanning bytes and
        /// counting braces outside quoted strings. The header ends at the brace that returns the
        /// depth to zero.
        /// </summary>
        private void OnSocketMessageHandled(DataReceivedEventArgs e)
        {
            byte[] data = e.Data;
            int separatorIndex = -1;
            int headerCount = 0;
            int i;
            for (i = 0; i < data.Length; i++)
            {
                switch ((char)data[i])
                {
                    // Skips a quoted string so braces inside values are not counted. A backslash
                    // escapes the next character, and a double backslash resets, so in "a\\" the
                    // last quote still closes the string.
                    case '"':
                        char lastCh = '\0';
                        i++;
                        for (; i < data.Length; i++)
                        {
                            char c = (char)data[i];
                            if (c == '\"' && lastCh != '\\')
                                break;
                            lastCh = lastCh == '\\' ? '\0' : c;
                        }
                        break;
                    case '{':
                        headerCount++;
                        break;
                    case '}':
                        headerCount--;
                        break;
                    case '|':
                        break;
                }

                if (headerCount == 0)
                {
                    // For example, in the 12-byte frame {"a":1} then 0x0A 0x0A then XYZ, the
                    // closing brace is at index 6, so the header is bytes 0 to 6 and
                    // separatorIndex becomes 7.
                    separatorIndex = i > 0 ? i + 1 : 0;
                    break;
                }
            }

            // A frame that does not start with an opening brace leaves the depth at zero on the
            // first byte, gives index 0 here, and is discarded.
            if (separatorIndex < 1)
            {
                return;
            }

            var jsonString = Encoding.UTF8.GetString(data, 0, separatorIndex);

            var msg = JsonConvert.DeserializeObject<ReefRequest>(jsonString);

            // Skips the two delimiter bytes; in the example above, 7 + 2 = 9, leaving 12 - 9 = 3
            // body bytes. A frame with no body leaves Body unset.
            separatorIndex += 2;
            var byteArrayLen = data.Length - separatorIndex;
            if (byteArrayLen > 0)
            {
                var bodyData = new byte[byteArrayLen];
                Array.Copy(data, separatorIndex, bodyData, 0, byteArrayLen);
                msg.Body = bodyData;
            }

            // Messages without a Method, or with a method other than RESP or PUSH, are ignored.
            if (msg.Method != null)
            {
                // Send handling message...
                if (msg.Method.Equals("RESP"))
                {
                    // Pull the response associated w/ this request from the response queue, then pop it from the queue
                    lock (RequestMapLock)
                    {
                        Callback callback = null;
                        // The matching callback runs while RequestMapLock is held. Its timeout
                        // timer is then disposed, so the request cannot also time out. A response
                        // with an unknown RequestId changes nothing.
                        if (RequestCallbackMap.TryGetValue(msg.RequestId, out callback))
                        {
                            if (callback != null)
                            {
                                callback(msg, null);
                            }
                        }
                        RequestCallbackMap.Remove(msg.RequestId);
                        Timer timer = null;
                        if (RequestTimeoutTimerMap.TryGetValue(msg.RequestId, out timer))
                        {
                            if (timer != null)
                            {
                                timer.Change(Timeout.Infinite, Timeout.Infinite);
                                timer.Dispose();
                                timer = null;
                            }
                        }
                        RequestTimeoutTimerMap.Remove(msg.RequestId);
                    }
                }
                else if (msg.Method.Equals("PUSH"))
                {
                    // Pushes are not delivered here; they are queued so PushEventConsumer_Tick can
                    // batch them and deliver them outside the message consumer.
                    lock (PushQueueLock)
                    {
                        PushQueue.Enqueue(new ReefEventArgs(msg));
                    }
                }
            }
        }

        /// <summary>
        /// Raised by the network listener; it follows the same rules as a socket error,
        /// reconnecting after 5 s unless a close was requested.
        /// </summary>
        private void NetworkErrorEvent()
        {
            CleanupOnClosedSocket();
            if (CloseRequested)
            {
                ReefSessionSocketState = ReefSessionSocketState.Closed;
                CloseRequested = false;
            }
            else
            {
                Reconnect(5);
            }
        }

        /// <summary>
        /// PushEventConsumer Tick
        /// </summary>
        /// <param name="state"></param>
        private void PushEventConsumer_Tick(object state)
        {
            // Each 100 ms tick delivers one batch: the longest run at the head of the queue whose
            // first resource segment matches. For example, pushes to A, A, B, A give [A, A] now,
            // then [B] and [A] on the next two ticks, keeping their order.
            List<ReefRequest> pushRequests = null;
            string collectionPath = null;
            // If the push queue is busy, this tick is skipped without waiting.
            if (Monitor.TryEnter(PushQueueLock))
            {
                try
                {
                    if (PushQueue != null)
                    {
                        while (PushQueue.Count > 0)
                        {
                            if (collectionPath != null)
                            {
                                ReefEventArgs peekRequest = PushQueue.Peek();
                                if (peekRequest.Request.Resource[0] != collectionPath)
                                {
                                    break;
                                }
                                else
                                {
                                    ReefEventArgs dequeudRequest = PushQueue.Dequeue();
                                    pushRequests.Add(dequeudRequest.Request);
                                }
                            }
                            else
                            {
                                ReefEventArgs dequeudRequest = PushQueue.Dequeue();
                                collectionPath = dequeudRequest.Request.Resource[0];
                                pushRequests = new List<ReefRequest>();
                                pushRequests.Add(dequeudRequest.Request);
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(PushQueueLock);
                }
            }

            // HandleRequests runs outside PushQueueLock so new pushes can still be queued
            // meanwhile. Its exceptions are logged rather than thrown, which keeps the timer
            // running.
            try
            {
                if (pushRequests != null && pushRequests.Count > 0 && collectionPath != null)
                {
                    HandleRequests(pushRequests, collectionPath);
                }
            }
            catch (Exception exception)
            {
                var logEvent = new ReefEventLogExceptionPayload(exception);
                EventLogger.Logger.LogEventPayload(logEvent);
            }
        }

        protected ReefSocket()
        {
        }
    }
}
