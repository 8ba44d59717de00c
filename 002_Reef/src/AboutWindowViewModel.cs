using System.Diagnostics;
using System.Reflection;
using Reef.Utilities;

namespace Reef
{
    public class AboutWindowViewModel : ObservableValidationObject
    {
        public string ApplicationVersion
        {
            get { return ReefAppInfo.AppVersion; }
        }

        public string Copyright
        {
            get { return ReefAppInfo.Copyright; }
        }

    }
}
