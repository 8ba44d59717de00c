/*
 * States of the software update window, from offer through download outcome.
 */
namespace ReefUI.Windows {
    public enum SoftwareUpdateMode {
        UPDATE_AVAILABLE,
        DOWNLOAD_IN_PROGRESS,
        DOWNLOAD_FAILED,
        DOWNLOAD_COMPLETE
    }
}
