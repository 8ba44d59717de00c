using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Represents an entire course list returned from a call to LoadCreatedCourses or LoadAddedCourses.
    /// </summary>
    [Serializable]
    public class CourseListV7
    {
        [JsonProperty("courses")]
        public List<CourseV7> Courses { get; set; }
    }
}
