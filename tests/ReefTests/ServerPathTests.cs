/*
 * Checks how the static ServerPath builds HTTP and WebSocket base urls for the local server, for a
 * custom host with TLS, and for the default host. ServerPath is shared global state. xUnit never
 * runs two tests of one collection in parallel, so another class in the "ServerPath" collection
 * cannot change it during this test. The host is reset in finally.
 */
using Reef;
using Xunit;

namespace ReefTests
{
    [Collection("ServerPath")]
    public class ServerPathTests
    {
        [Fact]
        public void LocalAndCustomHostsBuildHttpAndSocketBases()
        {
            try
            {
                // After SetLocal(false) the bases are plain http and ws on localhost port 8080;
                // with no version given, v1 is used.
                ServerPath.SetLocal(false);
                Assert.Equal("http://localhost:8080/trogon/v2", ServerPath.GET_HTTP_BASE("v2"));
                Assert.Equal("ws://localhost:8080/trogon/v1", ServerPath.GET_WS_BASE());

                // The second argument true switches both schemes to their TLS forms, https and
                // wss.
                ServerPath.SetCustomHostname("127.0.0.1:5001", true);
                Assert.Equal("https://127.0.0.1:5001/trogon/v1", ServerPath.GET_HTTP_BASE());
                Assert.Equal("wss://127.0.0.1:5001/trogon/v3", ServerPath.GET_WS_BASE("v3"));

                // Without a custom host the production host is used, always over TLS.
                ServerPath.ResetToDefaultHost();
                ServerPath.SetCustomHostname(null, false);
                Assert.StartsWith("https://", ServerPath.GET_HTTP_BASE());
                Assert.StartsWith("wss://", ServerPath.GET_WS_BASE());
            }
            finally
            {
                // Resets the host so later tests start from the default whichever assertion
                // failed.
                ServerPath.ResetToDefaultHost();
            }
        }
    }
}
