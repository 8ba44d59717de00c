/*
 * Checks that SoftwareUpdateViewModel derives its mode flags and optional-update display from the
 * current update state, and turns downloaded byte counts into a percentage.
 */
using Reef;
using ReefUI.Windows;
using Xunit;

namespace ReefTests
{
    public class UISoftwareUpdateTests
    {
        [Fact]
        public void ModesAndRequiredFlagFollowTheUpdateState()
        {
            var vm = new SoftwareUpdateViewModel("5.0.0");
            Assert.True(vm.IsUpdateAvailableMode);
            Assert.False(vm.IsOptionalDisplay);

            // An update marked not optional hides the optional display, while one left at its
            // default settings is expected to show it.
            vm.UpdateVersion = new ReefVersionInfo("5.1.0") { optional = false };
            Assert.False(vm.IsOptionalDisplay);
            vm.UpdateVersion = new ReefVersionInfo("5.1.0");
            Assert.True(vm.IsOptionalDisplay);

            vm.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_IN_PROGRESS;
            Assert.True(vm.IsDownloadInProgressMode);
            Assert.False(vm.IsDownloadFailedMode);
            vm.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_FAILED;
            Assert.True(vm.IsDownloadFailedMode);
            Assert.False(vm.IsUpdateAvailableMode);
        }

        [Fact]
        public void ProgressIsPercentOrUnknownWithoutContentLength()
        {
            var vm = new SoftwareUpdateViewModel("5.0.0");
            // 512 of 2048 bytes gives 25 percent, while a total of -1 marks the size unknown and
            // reports progress as 0.
            vm.SetDownloadProgressBytes(512, 2048);
            Assert.Equal(25.0, vm.DownloadProgress);
            Assert.False(vm.IsDownloadSizeUnknown);

            vm.SetDownloadProgressBytes(4096, -1);
            Assert.True(vm.IsDownloadSizeUnknown);
            Assert.Equal(0.0, vm.DownloadProgress);
        }
    }
}
