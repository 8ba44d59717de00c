/*
 * Checks how the client's JSON models and request signing behave on the wire: course dates as
 * epoch milliseconds, the Authorization header built by RestRequestService, the per-question merge
 * of answer pushes, version ordering, and which fields a grade update sends. Each test builds its
 * input in memory. It serializes or deserializes that input with Newtonsoft.Json and compares the
 * result with values worked out here from the same rule, so no server is involved.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reef;
using ReefClientAPI.Services.Implementations;
using Xunit;

namespace ReefTests
{
    public class ClientModelTests
    {
        /// <summary>
        /// Unix epoch in UTC. Subtracting it from a UTC DateTime and taking TotalMilliseconds gives
        /// the number the JSON is expected to hold.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void CourseDatesAreWrittenAndReadAsEpochMilliseconds()
        {
            var start = new DateTime(2026, 1, 21, 9, 30, 0, DateTimeKind.Utc);
            var meeting = new DateTime(2026, 1, 23, 14, 0, 0, DateTimeKind.Utc);
            var course = new CourseV7 { StartDate = start, MeetingTimes = new List<DateTime> { start, meeting } };

            // Parsed back into a JObject so single properties can be read by their camelCase
            // names.
            JObject json = JObject.Parse(JsonConvert.SerializeObject(course));
            Assert.Equal((long)(start - EPOCH).TotalMilliseconds, (long)json["startDate"]);
            // An unset DateArchived is written as an explicit JSON null, not left out.
            Assert.Equal(JTokenType.Null, json["dateArchived"].Type);
            Assert.Equal(new[] { (long)(start - EPOCH).TotalMilliseconds, (long)(meeting - EPOCH).TotalMilliseconds },
                json["meetingTimes"].ToObject<long[]>());

            // Puts an archive date into the JSON before reading it back, so IsArchived can be
            // checked as true.
            json["dateArchived"] = (long)(meeting - EPOCH).TotalMilliseconds;
            CourseV7 read = JsonConvert.DeserializeObject<CourseV7>(json.ToString());
            // Read dates are compared after ToUniversalTime, so the check holds whatever
            // DateTimeKind deserialization gives; only the instant must match.
            Assert.Equal(start, read.StartDate.ToUniversalTime());
            Assert.Equal(meeting, read.DateArchived.Value.ToUniversalTime());
            Assert.True(read.IsArchived);
            Assert.Equal(new[] { start, meeting }, read.MeetingTimes.ConvertAll(d => d.ToUniversalTime()));

            // A null archive date and an empty list give IsArchived false and an empty
            // MeetingTimes list rather than null.
            CourseV7 unarchived = JsonConvert.DeserializeObject<CourseV7>("{\"dateArchived\":null,\"meetingTimes\":[]}");
            Assert.False(unarchived.IsArchived);
            Assert.Empty(unarchived.MeetingTimes);
        }

        [Fact]
        public void SignedRequestCarriesTrgnAuthorizationComputedFromTheRule()
        {
            var credentials = new Credentials(Guid.Parse("00112233-4455-6677-8899-aabbccddeeff"), Guid.Parse("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0"));
            var date = new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc);
            // Built with null and an empty string; the test calls only SignHttpWebRequest on it.
            var service = new RestRequestService(null, "");

            var post = (HttpWebRequest)WebRequest.Create("http://localhost/trogon/v1/profile");
            post.Method = "POST";
            post.ContentType = "application/json";
            // Content-MD5 and Content-Type are set by hand so their values can be traced into the
            // string to sign.
            post.Headers["Content-MD5"] = "ABCDEF";
            post.Date = date;
            service.SignHttpWebRequest(post, credentials, 42);
            // For a POST the string to sign joins, with commas: method, Content-MD5, content type,
            // the length passed to SignHttpWebRequest, and the RFC 1123 date.
            Assert.Equal(Expected(credentials, "POST,ABCDEF,application/json,42," + date.ToString("R")), post.Headers["Authorization"]);

            // GET and DELETE sign no length
            var get = (HttpWebRequest)WebRequest.Create("http://localhost/trogon/v1/profile");
            get.Date = date;
            service.SignHttpWebRequest(get, credentials, 42);
            // A GET with no Content-MD5 or type leaves three empty fields, and the 42 passed in is
            // not signed.
            Assert.Equal(Expected(credentials, "GET,,,," + date.ToString("R")), get.Headers["Authorization"]);
        }

        // Network bytes of a Guid are the bytes in the order of its hex text.
        private static string Expected(Credentials credentials, string stringToSign)
        {
            // Builds the expected header. The secret key's 16 bytes are the HMAC-SHA1 key, and the
            // UTF-8 string to sign is hashed with it. The header is "TRGN ", then Base64 of the
            // user id's bytes, a colon, and Base64 of the signature.
            byte[] key = Convert.FromHexString(credentials.SecKey.ToString("N"));
            byte[] signature = new HMACSHA1(key).ComputeHash(Encoding.UTF8.GetBytes(stringToSign));
            return "TRGN " + Convert.ToBase64String(Convert.FromHexString(credentials.UserId.ToString("N"))) + ":" + Convert.ToBase64String(signature);
        }

        [Fact]
        public void AnswerUpdatesMergePerQuestionKeepingTheLatest()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            var updates = new List<AnswerUpdateBody>
            {
                Answer(a, 1),
                Answer(b, 4),
                Answer(a, 2),
                JsonConvert.DeserializeObject<AnswerUpdateBody>("{\"questionId\":\"" + c + "\",\"targetGradedAnswers\":null}")
            };

            // The four pushes carry three question ids, and a appears twice.
            Dictionary<Guid, AnswerUpdateBody> merged = AnswerUpdateBody.MergeList(updates);

            Assert.Equal(3, merged.Count);
            // The later push for a, with count 2, replaces the earlier one with count 1.
            Assert.Equal(2, merged[a].QuestionAnswerBucket["a"].CountValue);
            Assert.Equal(4, merged[b].QuestionAnswerBucket["a"].CountValue);
            // A push without targetGradedAnswers and one with an explicit null both end with an
            // empty list, not null.
            Assert.Empty(merged[a].TargetGradedAnswers);
            Assert.Empty(merged[c].TargetGradedAnswers);
        }

        [Fact]
        public void VersionsCompareByMajorThenMinorThenPatch()
        {
            // Parts compare as numbers: 2 beats 1.10, and 1.2.0 beats 1.1.1000, so a patch of 1000
            // does not outweigh one minor step.
            Assert.True(ReefVersionInfo.computeVersionCompare("2.0.0") > ReefVersionInfo.computeVersionCompare("1.10.0"));
            Assert.True(ReefVersionInfo.computeVersionCompare("1.2.0") > ReefVersionInfo.computeVersionCompare("1.1.1000"));
        }

        [Fact]
        public void AGradeUpdateSendsOtherOnlyWhenTheCallerGivesIt()
        {
            // a score change, as the poll and quiz sessions send it, leaves "other" as the server has it
            var scoreOnly = new QuestionUpdateRequestBody { AnswerScores = new List<AnswerScoringData> { new AnswerScoringData { AnswerKey = "a", AnswerScore = 2.5f } } };
            JObject json = JObject.Parse(JsonConvert.SerializeObject(scoreOnly));
            // With OtherSelected unset, correctAnswerOther is left out of the JSON entirely rather
            // than written as false or null.
            Assert.Null(json["correctAnswerOther"]);
            Assert.Equal(2.5, (double)json["answerScoring"][0]["answerScore"]);

            // Setting OtherSelected alone writes correctAnswerOther as true.
            json = JObject.Parse(JsonConvert.SerializeObject(new QuestionUpdateRequestBody { OtherSelected = true }));
            Assert.True((bool)json["correctAnswerOther"]);
        }

        // An "answer" push as the server sends it for a non-target question: no targetGradedAnswers.
        private static AnswerUpdateBody Answer(Guid questionId, int count)
        {
            // Builds the push text by hand with one user answer and one bucket "a" whose
            // countValue is the given count.
            return JsonConvert.DeserializeObject<AnswerUpdateBody>("{\"questionId\":\"" + questionId + "\",\"userAnswers\":[{\"userId\":\"" + Guid.NewGuid()
                + "\",\"userAnswerCount\":1,\"isClicker\":false}],\"questionAnswerBuckets\":{\"a\":{\"bucketLabel\":\"A\",\"countValue\":" + count + "}}}");
        }
    }
}
