/*
 * Turns a file's product version into the launcher's version string by dropping its last two
 * characters.
 */
namespace ReefLauncher.Util
{
   public static class UtilityHelper
    {
        public static string ReefVersionString(System.Diagnostics.FileVersionInfo fileVersionInfo)
        {
            if (fileVersionInfo == null)
            {
                return null;
            }

            if (fileVersionInfo.ProductVersion == null)
            {
                return null;
            }

            if (fileVersionInfo.ProductVersion.Length < 2)
            {
                return null;
            }

            return fileVersionInfo.ProductVersion.Substring(0, fileVersionInfo.ProductVersion.Length - 2);
        }
    }
}
