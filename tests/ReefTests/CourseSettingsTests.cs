/*
 * Tests CreateNewCourseModel's settings rules on an instance made without its constructor. Model
 * builds that instance and fills the base class's submitError field. It then sets the previous and
 * current course states from one MakeCourseObject result and its clone, so a fresh model shows no
 * change. The tests set properties and check ChangesMadeToCourse, the timer type and the parsed
 * countdown. The last test swaps the static dependency resolver for a DispatchProxy whose search
 * finds nothing, and restores it afterwards.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Reef;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using Xunit;

namespace ReefTests
{
    // CreateNewCourseModel's constructor needs the WPF dispatcher and the base station client, so
    // the model is made without it; its rules read and write only its own fields.
    public class CourseSettingsTests
    {
        private static CreateNewCourseModel Model()
        {
            // GetUninitializedObject allocates the object with every field at its default and runs
            // no constructor.
            var model = (CreateNewCourseModel)RuntimeHelpers.GetUninitializedObject(typeof(CreateNewCourseModel));
            typeof(CreateNewCourseModel).BaseType.GetField("submitError", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(model, new Tuple<PropertyInfo, string>(null, null));
            // Type.EmptyTypes picks the parameterless overload of MakeCourseObject.
            var course = (CourseV7)typeof(CreateNewCourseModel).GetMethod("MakeCourseObject", BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes).Invoke(model, null);
            model.PrevCourseState = course;
            // Current is a clone, so edits to it leave PrevCourseState as the baseline the change
            // check compares against.
            model.CurrentCourseState = course.Clone();
            return model;
        }

        [Fact]
        public void EachSettingChangeIsSeenAsAChange()
        {
            var model = Model();
            Assert.False(model.ChangesMadeToCourse);
            model.ParticipantDropSelection = 3;
            Assert.True(model.ChangesMadeToCourse);

            // A fresh model for the second setting, so the first change cannot hide whether this
            // one is noticed.
            model = Model();
            model.TimerCountdownValueSeconds = 90;
            Assert.True(model.ChangesMadeToCourse);
        }

        [Fact]
        public void TimerChoiceSetsTheTimerType()
        {
            var model = Model();
            // Choosing countdown writes "DOWN" and clears count-up; choosing count-up afterwards
            // writes "UP" and clears countdown.
            model.TimerCountdownSettingSelected = true;
            Assert.Equal("DOWN", model.PollingTimerType);
            Assert.False(model.TimerCountupSettingSelected);
            Assert.True(model.ChangesMadeToCourse);

            model.TimerCountupSettingSelected = true;
            Assert.Equal("UP", model.PollingTimerType);
            Assert.False(model.TimerCountdownSettingSelected);
        }

        [Fact]
        public void CountdownTextOutsideMinutesAndSecondsKeepsTheLastValue()
        {
            var model = Model();
            model.TimerCountdownValueString = "02:30";
            // "02:30" is 2 × 60 + 30 = 150 seconds.
            Assert.Equal(150, model.TimerCountdownValueSeconds);

            model.TimerCountdownValueString = "ab:cd";
            model.TimerCountdownValueString = "75:00";
            // Neither the non-numeric text nor "75:00" replaces the last accepted value of 150.
            Assert.Equal(150, model.TimerCountdownValueSeconds);
        }

        /// <summary>
        /// Answers each autocomplete request at once with null for all three callback arguments, so
        /// the caller sees a search that returned no institutions.
        /// </summary>
        private class NoCollectionSearch : ISearchRestApi
        {
            public void RequestAutoComplete(string input, int limit, NetworkRequestCallback<InstitutionCollection> callback)
            {
                callback(null, null, null);
            }
        }

        /// <summary>
        /// Proxy whose Invoke answers the SearchRestApi getter with the stub and returns null for
        /// any other member.
        /// </summary>
        public class Resolver : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return targetMethod.Name == "get_SearchRestApi" ? new NoCollectionSearch() : null;
            }
        }

        [Fact]
        public void CreatingWhenTheSearchFindsNoInstitutionsDoesNotThrow()
        {
            var model = Model();
            model.Institution = "Unlisted College";
            model.CourseName = "Biology";
            model.PointsPerQuestion = 1;
            model.PointsPerQuestionString = "1";
            // Starts today and ends 30 days later, inside the EndDateMax of one year ahead.
            model.StartDateText = DateTime.Today.ToShortDateString();
            model.EndDateText = DateTime.Today.AddDays(30).ToShortDateString();
            model.EndDateMax = DateTime.Today.AddYears(1);

            // The resolver types are looked up by name in the model's assembly; passing true makes
            // the lookup throw if either type is absent.
            Type resolverType = typeof(CreateNewCourseModel).Assembly.GetType("Reef.Services.DependencyResolver", true);
            FieldInfo instance = resolverType.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            object saved = instance.GetValue(null);
            // Replaces the static instance with a proxy so that CreateCourse gets the stub search.
            instance.SetValue(null, DispatchProxy.Create(typeof(CreateNewCourseModel).Assembly.GetType("Reef.Services.IDependencyResolver", true), typeof(Resolver)));
            try
            {
                MethodInfo create = typeof(CreateNewCourseModel).GetMethod("CreateCourse", BindingFlags.Instance | BindingFlags.NonPublic);
                // Record.Exception returns null when the call completes. An exception inside
                // CreateCourse would come out of Invoke wrapped in TargetInvocationException and
                // be recorded.
                Assert.Null(Record.Exception(() => create.Invoke(model, new object[] { null })));
            }
            finally
            {
                // Puts the saved resolver back so that tests run afterwards see the original.
                instance.SetValue(null, saved);
            }
        }
    }
}
