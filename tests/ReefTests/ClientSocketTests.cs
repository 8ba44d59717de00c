/*
 * Feeds raw frames into a ReefSocket and drives its reconnect, reaching private members by
 * reflection so no server is needed. Receive hands a frame to the socket's message handler. The
 * first test checks that a RESP frame reaches its request's callback and then leaves the callback
 * map, and that queued PUSH frames reach ParticipantJoined when the push consumer ticks. The
 * second test points a socket at a local TcpListener and reads the first line of the WebSocket
 * handshake it sends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Reef;
using WebSocket4Net;
using Xunit;

namespace ReefTests
{
    public class ClientSocketTests
    {
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static void Receive(ReefSocket socket, string header, string body)
        {
            // A frame is a JSON header, a blank line and the body, encoded as UTF-8 and wrapped in
            // WebSocket4Net's data-received arguments.
            byte[] frame = Encoding.UTF8.GetBytes(header + "\n\n" + body);
            typeof(ReefSocket).GetMethod("OnSocketMessageHandled", Private).Invoke(socket, new object[] { new DataReceivedEventArgs(frame) });
        }

        [Fact]
        public void ServerFramesBecomeResponsesAndPushes()
        {
            var socket = new FacilitatorSessionSocket("ws://localhost/c", "ws://localhost/r", Guid.NewGuid(), null);

            // a response reaches the callback of its request, with status and body
            Guid requestId = Guid.NewGuid();
            ReefRequest response = null;
            // The callback map keyed by request id is filled directly, standing in for a sent
            // request.
            var callbacks = (Dictionary<Guid, Callback>)typeof(ReefSocket).GetField("RequestCallbackMap", Private).GetValue(socket);
            callbacks[requestId] = (req, err) => response = req;
            // The braces inside the body's string value check that the body comes through as the
            // exact bytes after the blank line.
            Receive(socket, "{\"method\":\"RESP\",\"request-id\":\"" + requestId + "\",\"status\":201}", "{\"id\":\"x{}\"}");
            Assert.NotNull(response);
            Assert.Equal(201, response.Status);
            Assert.Equal("{\"id\":\"x{}\"}", Encoding.UTF8.GetString(response.Body));
            // The entry is removed once its response is handed over.
            Assert.Empty(callbacks);

            // consecutive pushes of one event are handed over together
            var joined = new List<Participant>();
            socket.ParticipantJoined += list => joined.AddRange(list);
            Receive(socket, "{\"method\":\"PUSH\",\"resource\":[\"sessionJoin\"]}", "[{\"userId\":\"" + Guid.NewGuid() + "\",\"name\":\"Ann {\"}]");
            Receive(socket, "{\"method\":\"PUSH\",\"resource\":[\"sessionJoin\"]}", "[{\"userId\":\"" + Guid.NewGuid() + "\",\"name\":\"Bo\"}]");
            // Pushes are queued on receipt; running the consumer tick by hand delivers both, in
            // arrival order.
            typeof(ReefSocket).GetMethod("PushEventConsumer_Tick", Private).Invoke(socket, new object[] { null });
            Assert.Equal(new[] { "Ann {", "Bo" }, joined.ConvertAll(p => p.Name));
        }

        /// <summary>
        /// Gives the reconnect path credentials without any stored login.
        /// </summary>
        private class FixedCredentials : ReefClientAPI.Services.Interfaces.ICredentialsService
        {
            public Credentials Credentials { get; set; } = new Credentials(Guid.NewGuid(), Guid.NewGuid());
        }

        [Fact]
        public void ARetryBeforeAnyConnectionUsesTheConnectUrl()
        {
            // the first attempt failed before any connection; the retry must reach the connect url
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The second url is null, so only the connect url is there for the retry to use.
            var socket = new FacilitatorSessionSocket("ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/c", null, Guid.NewGuid(), new FixedCredentials());
            try
            {
                typeof(ReefSocket).GetMethod("Reconnect", Private).Invoke(socket, new object[] { 0 });
                var accept = listener.AcceptTcpClientAsync();
                // Waits up to five seconds for the socket's TCP connection before failing.
                Assert.True(accept.Wait(5000));
                accept.Result.ReceiveTimeout = 5000;
                // the handshake is sent before the socket is disposed, and asks for the connect url's path
                Assert.StartsWith("GET /c ", new System.IO.StreamReader(accept.Result.GetStream()).ReadLine());
            }
            finally
            {
                // Disposed in finally so the socket and the listener close even when an assertion
                // fails.
                socket.Dispose();
                listener.Stop();
            }
        }
    }
}
