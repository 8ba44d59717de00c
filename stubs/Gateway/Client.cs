/*
 * Stand-in for Reef.Gateway.Client, the driver of the USB clicker base station (vendor SDK
 * GatewayDotNET), which can't be had. It reports that no base station is connected, so it never
 * raises a gateway event and the display and session calls have nothing to drive.
 * Compiled into 002_Reef (Reef.csproj links this file), since its event type lives there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Reef.Gateway
{
    public class Client
    {
        public static Thread MainThread { get; set; }

        public static bool StationConnected
        {
            get { return false; }
        }

        public event GatewayEventHandler GatewayEvent;

        /// <summary>
        /// The SDK's key tap for the instructor remote's arrows; with no base station no remote presses one.
        /// </summary>
        public static void SendKeyTap(int key)
        {
        }

        /// <summary>
        /// The background worker's loop over station events; with no station there are none.
        /// </summary>
        public void DeviceEventHandlers(object sender, DoWorkEventArgs e)
        {
        }

        public bool RefreshedConnectedState()
        {
            return StationConnected;
        }

        public string getFirmwareVersion()
        {
            return string.Empty;
        }

        public void cleanup() { }

        public void pollStart(PollingSession session, QuestionV5 question) { }

        public void pollStop(PollingSession session, QuestionV5 question) { }

        public void pollingUpdateDisplay(int responseCount, string elapsed, QuestionV5 question, Dictionary<string, int> answers) { }

        public void PollingSessionStart(PollingSession session, CourseV7 course, string instructorRemote) { }

        public void PollingSessionStop(PollingSession session, CourseV7 course) { }

        public void QuizStart(QuizzingSession session, ushort questionCount) { }

        public void QuizStop(QuizzingSession session) { }

        public void quizzingUpdateDisplay() { }

        public void QuizzingSessionStart(QuizzingSession session, CourseV7 course, string instructorRemote) { }

        public void QuizzingSessionStop(QuizzingSession session, CourseV7 course) { }
    }
}
