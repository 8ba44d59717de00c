using System.Reflection;

namespace Reef
{
    /// <summary>
    /// Version and copyright of this program, read from its assembly.
    /// </summary>
    public static class ReefAppInfo
    {
        /// <summary>
        /// Major.minor.build, the form the update server compares.
        /// </summary>
        public static string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        public static string AppVersionWithBuildNumber
        {
            get { return AppVersion + "." + _BuildNumber.REVISION_NUMBER; }
        }

        public static string Copyright
        {
            get { return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright; }
        }
    }
}
