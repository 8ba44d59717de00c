/*
 * Calls the launcher's private static HashMatches by reflection to check how a download's hash is
 * compared with the server's hex string.
 */
using System.Reflection;
using System.Text;
using ReefLauncher;
using Xunit;

namespace ReefTests
{
    public class LauncherUpdateTests
    {
        // The download is written to the cache only when its MD5 matches the server's hash.
        [Fact]
        public void DownloadHashMatchesServerHashInEitherCaseButNotWhenMissingOrOther()
        {
            MethodInfo hashMatches = typeof(LauncherWindowViewModel).GetMethod("HashMatches", BindingFlags.NonPublic | BindingFlags.Static);
            byte[] data = Encoding.ASCII.GetBytes("abc");

            // The same hex in upper and in lower case both match, so the comparison ignores case.
            Assert.True((bool)hashMatches.Invoke(null, new object[] { data, "900150983CD24FB0D6963F7D28E17F72" }));
            Assert.True((bool)hashMatches.Invoke(null, new object[] { data, "900150983cd24fb0d6963f7d28e17f72" }));
            // A missing server hash gives false rather than an exception.
            Assert.False((bool)hashMatches.Invoke(null, new object[] { data, null }));
            // A well-formed hash that differs from the data's does not match.
            Assert.False((bool)hashMatches.Invoke(null, new object[] { data, "D41D8CD98F00B204E9800998ECF8427E" }));
        }
    }
}
