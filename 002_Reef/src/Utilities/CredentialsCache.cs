using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Reef.Utilities
{
    /// <summary>
    /// Keeps the remembered account credentials and each account's last selected course on disk.
    /// </summary>
    public static class CredentialsCache
    {
        public static readonly string APP_FOLDER_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "REEF Launcher");

        private static readonly string ACCOUNT_FILE = Path.Combine(APP_FOLDER_PATH, "account.json");
        private static readonly string COURSES_FILE = Path.Combine(APP_FOLDER_PATH, "courses.json");

        public static void SaveAccountCredentials(Credentials credentials)
        {
            Write(ACCOUNT_FILE, credentials);
        }

        /// <summary>
        /// The remembered credentials, or null if none are kept.
        /// </summary>
        public static Credentials LoadAccountCredentials()
        {
            return Read<Credentials>(ACCOUNT_FILE);
        }

        public static void ClearAccountCredentials()
        {
            if (File.Exists(ACCOUNT_FILE))
                File.Delete(ACCOUNT_FILE);
        }

        public static void SaveCourse(string email, Guid courseId)
        {
            var courses = Read<Dictionary<string, Guid>>(COURSES_FILE) ?? new Dictionary<string, Guid>();
            courses[email] = courseId;
            Write(COURSES_FILE, courses);
        }

        public static Guid? LoadCourse(string email)
        {
            var courses = Read<Dictionary<string, Guid>>(COURSES_FILE);
            Guid courseId;
            if (courses != null && email != null && courses.TryGetValue(email, out courseId))
                return courseId;
            return null;
        }

        private static void Write(string file, object value)
        {
            Directory.CreateDirectory(APP_FOLDER_PATH);
            File.WriteAllText(file, JsonConvert.SerializeObject(value));
        }

        private static T Read<T>(string file) where T : class
        {
            if (!File.Exists(file))
                return null;
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }
    }
}
