using Reef;
using Xunit;

namespace ReefTests
{
    public class StartUpdateCheckTests
    {
        [Fact]
        public void AppVersionIsInTheFormTheUpdateCheckCompares()
        {
            long current = ReefVersionInfo.computeVersionCompare(ReefAppInfo.AppVersion);

            Assert.NotEqual(0, current);
            Assert.True(ReefVersionInfo.computeVersionCompare("99.0.0") > current);
        }
    }
}
