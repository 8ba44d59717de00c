/*
 * Holds one shared UserAccountData, created on first access to Instance, carrying the current
 * UserSettings; ClearData drops it so the next access builds a fresh object with new settings.
 */
using System.Windows;

namespace Reef
{
    public class UserAccountData
    {
        private static UserAccountData instance;

        public static UserAccountData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UserAccountData();
                }
                return instance;
            }
        }

        // Not a stateless service
        public UserSettings Settings { get; set; }

        private UserAccountData()
        {
            Settings = new UserSettings();
        }

        public void ClearData()
        {
            // References taken before this call still point at the old object and its settings.
            instance = null;
        }

    }
}
