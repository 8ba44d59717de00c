using System;
using System.Collections.Generic;

using ReefClientAPI;
using ReefClientAPI.Services;
using Reef.Services;
using System.Net;

namespace Reef.Services.Implementations
{
    public class WebLaunchService : IWebLaunchService
    {
        private Dictionary<string, string> originalArgs;
        private Dictionary<String, String> currentArgs;
        private static String LOGIN_TOKEN_KEY = "login";
        private static String START_POLL_KEY = "startpoll";
        private static String START_QUIZ_KEY = "startquiz";

        public Dictionary<string, string> OriginalArgs
        {
            get { return originalArgs; }
        }

        public WebLaunchService(String launchUrl)
        {
            this.currentArgs = new Dictionary<string,string>();

            if (launchUrl != null)
            {
                String[] tokens = launchUrl.Split(new Char[] { '/' });

                if (tokens != null)
                {
                    for (int i = 0; i < tokens.Length / 2; i++)
                    {
                        int keyIndex = i * 2;
                        int valueIndex = (i * 2) + 1;

                        if (valueIndex < tokens.Length)
                        {
                            String key = WebUtility.HtmlDecode(tokens[keyIndex]);
                            if (!currentArgs.ContainsKey(key))
                            {
                                String val = WebUtility.HtmlDecode(tokens[valueIndex]);
                                currentArgs[key] = val;
                            }
                        }
                    }
                }
            }

            this.originalArgs = new Dictionary<string, string>(currentArgs);
        }

        private String ConsumeValueForKey(String key)
        {
            String retValue = null;

            if (currentArgs != null && currentArgs.ContainsKey(key))
            {
                retValue = currentArgs[key];
                currentArgs.Remove(key);
            }

            return retValue;
        }

        public void ConsumeAll()
        {
            if (currentArgs != null)
            {
                currentArgs.Clear();
            }
        }

        public Guid? ConsumeLoginToken()
        {
            String tokenString = this.ConsumeValueForKey(LOGIN_TOKEN_KEY);
            Guid? retToken = null;

            // Try to parse the token
            try
            {
                retToken = Guid.Parse(tokenString);
            }
            catch
            {
                // If not, then return null
            }

            return retToken;
        }

        public Guid? ConsumeStartPollToken()
        {
            // try to consume the token to start a poll
            String tokenString = this.ConsumeValueForKey(START_POLL_KEY);
            Guid? retToken = null;

            // If we were able to consume the token, try to parse it to a Guid
            if (tokenString != null)
            {
                // Try to parse the token
                try
                {
                    retToken = Guid.Parse(tokenString);

                    // When we use this token we need to make sure that we also get rid of a 
                    // start quiz token because we don't want to accidentally start a quiz 
                    // instead of a poll
                    this.ConsumeStartQuizToken();
                }
                catch
                {
                    // If not, then return null
                }
            }

            return retToken;
        }

        public Guid? ConsumeStartQuizToken()
        {
            // try to consume the token to start a quiz
            String tokenString = this.ConsumeValueForKey(START_QUIZ_KEY);
            Guid? retToken = null;

            // If we were able to consume the token, try to parse it to a Guid
            if (tokenString != null)
            {
                // Try to parse the token
                try
                {
                    retToken = Guid.Parse(tokenString);

                    // When we use this token we need to make sure that we also get rid of a 
                    // start poll token because we don't want to accidentally start a poll 
                    // instead of a quiz
                    this.ConsumeStartPollToken();
                }
                catch
                {
                    // If not, then return null
                }
            }

            return retToken;
        }
    }
}
