/*
 * Checks how WebLaunchService reads a slash-separated string of keyword/GUID pairs and hands each
 * token out once. Each test calls the Consume methods in a set order, because the first call is
 * expected to clear the token so that later calls return null.
 */
using System;
using Reef.Services.Implementations;
using Xunit;

namespace ReefTests
{
    public class StartWebLaunchTests
    {
        private static readonly Guid Login = new Guid("11111111-2222-3333-4444-555555555555");
        private static readonly Guid Course = new Guid("aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee");

        [Fact]
        public void LoginAndStartPollTokensAreDecodedAndConsumedOnce()
        {
            var service = new WebLaunchService("login/" + Login + "/startpoll/" + Course);

            Assert.Equal(Login, service.ConsumeLoginToken());
            Assert.Null(service.ConsumeLoginToken());
            Assert.Equal(Course, service.ConsumeStartPollToken());
            Assert.Null(service.ConsumeStartPollToken());
            Assert.Equal(2, service.OriginalArgs.Count);
        }

        [Fact]
        public void StartingAPollDropsAStartQuizTokenAndTheOtherWayRound()
        {
            // Whichever of startpoll and startquiz appears first in the string is expected to
            // survive, and the later one reads as null.
            var poll = new WebLaunchService("startpoll/" + Course + "/startquiz/" + Login);
            Assert.Equal(Course, poll.ConsumeStartPollToken());
            Assert.Null(poll.ConsumeStartQuizToken());

            var quiz = new WebLaunchService("startquiz/" + Login + "/startpoll/" + Course);
            Assert.Equal(Login, quiz.ConsumeStartQuizToken());
            Assert.Null(quiz.ConsumeStartPollToken());
        }

        [Fact]
        public void MalformedOrMissingTokensGiveNoToken()
        {
            // The login value fails GUID parsing and startquiz has no value after it, so neither
            // yields a token.
            var service = new WebLaunchService("login/not-a-guid/startquiz");

            Assert.Null(service.ConsumeLoginToken());
            Assert.Null(service.ConsumeStartQuizToken());
            Assert.Null(new WebLaunchService(null).ConsumeStartPollToken());
        }
    }
}
