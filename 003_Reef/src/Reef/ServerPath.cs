/*
 * Holds process-wide static state, a selected hostname and a secure flag, from which the API,
 * WebSocket, event log, instructor web, search and LTI addresses are rebuilt on every call. A Set
 * method chooses a known environment host, or any custom one, together with the scheme choice,
 * while ResetToDefaultHost clears only the hostname. While no hostname is set, the API and
 * WebSocket bases are always secure and use the default host, but the other bases still follow the
 * secure flag. Known hosts map to matching companion services through exact-string switches; any
 * other hostname falls back to the defaults.
 */
using System;

namespace Reef
{
    public class ServerPath
    {

        //api
        private static Boolean UseSecure = "https://".Equals(HTTP_PREFIX);
        /// <summary>
        /// Null means no environment was chosen, and every getter then uses the DEFAULT_ constants.
        /// Any non-null value is used verbatim as the host, port included, as with the local host.
        /// </summary>
        private static String CustomHostname = null;

        /// <summary>
        /// Environment hosts. The companion-service getters match CustomHostname against these
        /// exact strings, so a hostname with different casing or extra characters falls to the
        /// default branch.
        /// </summary>
        private const String LOCAL_HOST = "localhost:8080";
        private const String DEV_HOST = "api-dev.classroom-service.example";
        private const String QA_HOST = "api-qa.classroom-service.example";
        private const String TEST1_HOST = "api-feature1.classroom-service.example";
		private const String TEST2_HOST = "api-feature2.classroom-service.example";
        private const String BETA_HOST = "api-beta.classroom-service.example";
        private const String PROD_HOST = "api.classroom-service.example";

        /// <summary>
        /// Scheme prefixes are picked per call from UseSecure; the path suffix sits between host
        /// and version in the API and WebSocket bases.
        /// </summary>
        private const String HTTP = "http://";
        private const String HTTPS = "https://";
        private const String WS = "ws://";
        private const String WSS = "wss://";
        private const String SERVER_PATH_SUFFIX = "/trogon/";

        /// <summary>
        /// Event log addresses already carry a port and an environment path segment, and
        /// GET_EVENTLOG_SERVER_BASE returns them with no scheme.
        /// </summary>
        private const String DEV_EVENTLOG_SERVER = "sliver-beta.classroom-service.example:8080/dev";
        private const String QA_EVENTLOG_SERVER = "sliver-beta.classroom-service.example:8080/qa";
        private const String TEST1_EVENTLOG_SERVER = "sliver-beta.classroom-service.example:8080/test1";
        private const String TEST2_EVENTLOG_SERVER = "sliver-beta.classroom-service.example:8080/test2";
        private const String BETA_EVENTLOG_SERVER = "sliver-beta.classroom-service.example:8080/beta";
        private const String PROD_EVENTLOG_SERVER = "sliver.classroom-service.example:8080/prod";

        /// <summary>
        /// Instructor web addresses end in /#, and GET_INSTRUCTOR_WEB_BASE only puts a scheme in
        /// front of them.
        /// </summary>
        private const String DEV_INSTRUCTOR_WEB_SERVER = "instructor-dev.classroom-service.example/#";
        private const String QA_INSTRUCTOR_WEB_SERVER = "instructor-qa.classroom-service.example/#";
        private const String TEST1_INSTRUCTOR_WEB_SERVER = "instructor-feature1.classroom-service.example/#";
		private const String TEST2_INSTRUCTOR_WEB_SERVER = "instructor-feature2.classroom-service.example/#";
        private const String BETA_INSTRUCTOR_WEB_SERVER = "instructor-beta.classroom-service.example/#";
        private const String PROD_INSTRUCTOR_WEB_SERVER = "instructor.classroom-service.example/#";

        private const String DEV_SEARCH_SERVICE = "search-dev.classroom-service.example";
        private const String QA_SEARCH_SERVICE = "search-qa.classroom-service.example";
        private const String TEST1_SEARCH_SERVICE = "search-feature1.classroom-service.example";
		private const String TEST2_SEARCH_SERVICE = "search-feature2.classroom-service.example";
        private const String BETA_SEARCH_SERVICE = "search-beta.classroom-service.example";
        private const String PROD_SEARCH_SERVICE = "search.classroom-service.example";

        /// <summary>
        /// LTI addresses carry port 443 and a path; GET_LTI_BASE adds the scheme and a version
        /// segment.
        /// </summary>
        private const String DEV_LTI_SERVICE = "api-dev.classroom-service.example:443/reef/lti";
        private const String QA_LTI_SERVICE = "api-qa.classroom-service.example:443/reef/lti";
        private const String TEST1_LTI_SERVICE = "api-feature1.classroom-service.example:443/reef/lti";
        private const String TEST2_LTI_SERVICE = "api-feature2.classroom-service.example:443/reef/lti";
        private const String BETA_LTI_SERVICE = "api-beta.classroom-service.example:443/reef/lti";
        private const String PROD_LTI_SERVICE = "api.classroom-service.example:443/reef/lti";

        /// <summary>
        /// Read only by the UseSecure initializer, which compares it with the https scheme, so the
        /// secure flag starts as true. Changing this constant changes that starting value.
        /// </summary>
        private const String HTTP_PREFIX = "https://";
        private const String WS_PREFIX = "wss://";
        /// <summary>
        /// Defaults used while CustomHostname is null. They match the production values, so an
        /// unset host and SetProduction reach the same hosts, although only the unset case forces
        /// the secure API and WebSocket scheme.
        /// </summary>
        private const String DEFAULT_HOSTNAME = "api.classroom-service.example";
        private const String DEFAULT_EVENTLOG_SERVER = "sliver.classroom-service.example:8080/prod";
        private const String DEFAULT_INSTRUCTOR_WEB_SERVER = "instructor.classroom-service.example/#";
        private const String DEFAULT_SEARCH_SERVICE = "search.classroom-service.example";

        private const String DEFAULT_LTI_SERVICE = "api.classroom-service.example:443/reef/lti";

        /// <summary>
        /// Only stored and returned by this class; it starts at 0.
        /// </summary>
        private static int HttpRequestDelay = 0;

        public static void SetRequestDelay(int delay){
            HttpRequestDelay = delay;
        }

        public static int GetRequestDelay()
        {
            return HttpRequestDelay;
        }

        /// <summary>
        /// Reports the flag even while no hostname is set, when GET_HTTP_BASE and GET_WS_BASE
        /// ignore it and stay secure.
        /// </summary>
        public static bool IsSecuredUsed
        {
            get
            {
                return UseSecure;
            }
        }

        /// <summary>
        /// Every Set method overwrites both the hostname and the secure flag, so the last call wins
        /// for all getters. The local host is treated as dev by all four companion-service getters,
        /// so event log, instructor web, search and LTI addresses point at dev.
        /// </summary>
        public static void SetLocal(Boolean useSecure)
        {
            CustomHostname = LOCAL_HOST;
            UseSecure = useSecure;
        }

        public static void SetDev(Boolean useSecure)
        {
            CustomHostname = DEV_HOST;
            UseSecure = useSecure;
        }

        public static void SetQA(Boolean useSecure)
        {
            CustomHostname = QA_HOST;
            UseSecure = useSecure;
        }

        public static void SetTest1(Boolean useSecure)
        {
            CustomHostname = TEST1_HOST;
            UseSecure = useSecure;
        }

        public static void SetTest2(Boolean useSecure)
        {
            CustomHostname = TEST2_HOST;
            UseSecure = useSecure;
        }

        public static void SetBeta(Boolean useSecure)
        {
            CustomHostname = BETA_HOST;
            UseSecure = useSecure;
        }

        public static void SetProduction(Boolean useSecure)
        {
            CustomHostname = PROD_HOST;
            UseSecure = useSecure;
        }

        /// <summary>
        /// Accepts any string. A hostname outside the known set still drives the API and WebSocket
        /// bases, but the companion getters then return the default addresses. A null hostname
        /// behaves like ResetToDefaultHost, except that it also sets the secure flag.
        /// </summary>
        public static void SetCustomHostname(String hostname, Boolean useSecure)
        {
            CustomHostname = hostname;
            UseSecure = useSecure;
        }


        /// <summary>
        /// Use to automatically revert back to production host.
        /// </summary>
        public static void ResetToDefaultHost()
        {
            // UseSecure keeps its last value. For example, after SetLocal(false) and then this
            // reset, GET_HTTP_BASE returns the secure default, while the instructor, search and
            // LTI bases still use http.
            CustomHostname = null;
        }


        /// <summary>
        /// The parameterless forms fix the version segment to v1.
        /// </summary>
        public static String GET_WS_BASE()
        {
            return GET_WS_BASE("v1");
        }

        /// <summary>
        /// Example: after SetQA(false), GET_WS_BASE("v2") yields the ws scheme, the QA host, the
        /// path suffix and v2. With no hostname set, the result is wss with the default host,
        /// whatever UseSecure holds.
        /// </summary>
        public static String GET_WS_BASE(String versionString)
        {
            if (CustomHostname == null)
            {
                return WSS + DEFAULT_HOSTNAME + SERVER_PATH_SUFFIX + versionString;
            }
            else if (UseSecure)
            {
                return WSS + CustomHostname + SERVER_PATH_SUFFIX + versionString;
            }
            else
            {
                return WS + CustomHostname + SERVER_PATH_SUFFIX + versionString;
            }
        }

        public static String GET_HTTP_BASE()
        {
            return GET_HTTP_BASE("v1");
        }

        /// <summary>
        /// Same branching as GET_WS_BASE, but with the http and https schemes.
        /// </summary>
        public static String GET_HTTP_BASE(String versionString)
        {
            if (CustomHostname == null)
            {
                return HTTPS + DEFAULT_HOSTNAME + SERVER_PATH_SUFFIX + versionString;
            }
            else if (UseSecure)
            {
                return HTTPS + CustomHostname + SERVER_PATH_SUFFIX + versionString;
            }
            else
            {
                return HTTP + CustomHostname + SERVER_PATH_SUFFIX + versionString;
            }
        }

        /// <summary>
        /// The scheme follows UseSecure even while CustomHostname is null, unlike GET_HTTP_BASE.
        /// </summary>
        public static String GET_INSTRUCTOR_WEB_BASE()
        {
            if (UseSecure)
            {
                return HTTPS + GET_INSTRUCTOR_WEB_PATH();
            }
            else
            {
                return HTTP + GET_INSTRUCTOR_WEB_PATH();
            }
        }

        /// <summary>
        /// Appends a fixed path and the v1 version rather than SERVER_PATH_SUFFIX with a chosen
        /// version, so this base cannot target another version.
        /// </summary>
        public static String GET_SEARCH_BASE()
        {
            if (UseSecure)
            {
                return HTTPS + GET_SEARCH_SERVICE_PATH() + "/trogon/v1";
            }
            else
            {
                return HTTP + GET_SEARCH_SERVICE_PATH() + "/trogon/v1";
            }
        }

        /// <summary>
        /// Appends a fixed v1 segment after the LTI path; the scheme follows UseSecure even with no
        /// hostname set.
        /// </summary>
        public static String GET_LTI_BASE()
        {
            if (UseSecure)
            {
                return HTTPS + GET_LTI_SERVICE_PATH() + "/v1";
            }
            else
            {
                return HTTP + GET_LTI_SERVICE_PATH() + "/v1";
            }
        }

        /// <summary>
        /// Returns a bare host, with no scheme or path.
        /// </summary>
        public static String GET_SERVER_BASE()
        {
            if (CustomHostname == null)
            {
                return DEFAULT_HOSTNAME;
            }
            else
            {
                return CustomHostname;
            }
        }

        /// <summary>
        /// The local host shares the dev event log, and the default branch covers any hostname set
        /// through SetCustomHostname that is not one of the known hosts.
        /// </summary>
        public static String GET_EVENTLOG_SERVER_BASE()
        {
            if (CustomHostname == null)
            {
                return DEFAULT_EVENTLOG_SERVER;
            }
            switch (CustomHostname)
            {
                case LOCAL_HOST:
                    return DEV_EVENTLOG_SERVER;
                case DEV_HOST:
                    return DEV_EVENTLOG_SERVER;
                case QA_HOST:
                    return QA_EVENTLOG_SERVER;
                case TEST1_HOST:
                    return TEST1_EVENTLOG_SERVER;
				case TEST2_HOST:
				    return TEST2_EVENTLOG_SERVER;
                case BETA_HOST:
                    return BETA_EVENTLOG_SERVER;
                case PROD_HOST:
                    return PROD_EVENTLOG_SERVER;
                default:
                    return DEFAULT_EVENTLOG_SERVER;
            }
        }

        /// <summary>
        /// Uses the same host-to-environment mapping as the event log lookup, with the local host
        /// sent to dev.
        /// </summary>
        private static String GET_INSTRUCTOR_WEB_PATH()
        {
            if (CustomHostname == null)
            {
                return DEFAULT_INSTRUCTOR_WEB_SERVER;
            }
            switch (CustomHostname)
            {
                case LOCAL_HOST:
                    return DEV_INSTRUCTOR_WEB_SERVER;
                case DEV_HOST:
                    return DEV_INSTRUCTOR_WEB_SERVER;
                case QA_HOST:
                    return QA_INSTRUCTOR_WEB_SERVER;
                case TEST1_HOST:
                    return TEST1_INSTRUCTOR_WEB_SERVER;
				case TEST2_HOST:
				    return TEST2_INSTRUCTOR_WEB_SERVER;
                case BETA_HOST:
                    return BETA_INSTRUCTOR_WEB_SERVER;
                case PROD_HOST:
                    return PROD_INSTRUCTOR_WEB_SERVER;
                default:
                    return DEFAULT_INSTRUCTOR_WEB_SERVER;
            }
        }

        /// <summary>
        /// Uses the same mapping again for the search service; GET_SEARCH_BASE adds the scheme and
        /// path.
        /// </summary>
        private static String GET_SEARCH_SERVICE_PATH()
        {
            if (CustomHostname == null)
            {
                return DEFAULT_SEARCH_SERVICE;
            }
            switch (CustomHostname)
            {
                case LOCAL_HOST:
                    return DEV_SEARCH_SERVICE;
                case DEV_HOST:
                    return DEV_SEARCH_SERVICE;
                case QA_HOST:
                    return QA_SEARCH_SERVICE;
                case TEST1_HOST:
                    return TEST1_SEARCH_SERVICE;
				case TEST2_HOST:
				    return TEST2_SEARCH_SERVICE;
                case BETA_HOST:
                    return BETA_SEARCH_SERVICE;
                case PROD_HOST:
                    return PROD_SEARCH_SERVICE;
                default:
                    return DEFAULT_SEARCH_SERVICE;
            }
        }

        /// <summary>
        /// Uses the same mapping for the LTI service; unknown hosts get the default LTI address.
        /// </summary>
        private static String GET_LTI_SERVICE_PATH()
        {
            if (CustomHostname == null)
            {
                return DEFAULT_LTI_SERVICE;
            }
            switch (CustomHostname)
            {
                case LOCAL_HOST:
                    return DEV_LTI_SERVICE;
                case DEV_HOST:
                    return DEV_LTI_SERVICE;
                case QA_HOST:
                    return QA_LTI_SERVICE;
                case TEST1_HOST:
                    return TEST1_LTI_SERVICE;
				case TEST2_HOST:
				    return TEST2_LTI_SERVICE;
                case BETA_HOST:
                    return BETA_LTI_SERVICE;
                case PROD_HOST:
                    return PROD_LTI_SERVICE;
                default:
                    return DEFAULT_LTI_SERVICE;
            }
        }
	}
}
