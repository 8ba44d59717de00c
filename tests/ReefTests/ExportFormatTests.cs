/*
 * Checks that ProgressDownload.FilterExportList keeps only the requested formats and orders them
 * by the request rather than by the input list. It also checks that a null list gives an empty
 * result instead of null or an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Reef;
using Xunit;

namespace ReefTests
{
    public class ExportFormatTests
    {
        [Fact]
        public void TheExportListKeepsOnlyTheAskedCategoriesInTheOrderAsked()
        {
            var formats = new List<ProgressDownload>
            {
                new ProgressDownload { Format = "gradebook", Category = "gradebooks", Extension = "csv" },
                new ProgressDownload { Format = "lms", Category = "LMS", Extension = "csv" },
                new ProgressDownload { Format = "reef", Category = "reef", Extension = "csv" }
            };

            // "lms" is asked in lower case while that entry's Category is "LMS", yet the entry is
            // kept; gradebook is not asked for and is dropped.
            var offered = ProgressDownload.FilterExportList(formats, new[] { "reef", "lms" });

            Assert.Equal(new[] { "reef", "lms" }, offered.Select(x => x.Format));
            Assert.Empty(ProgressDownload.FilterExportList(null, new[] { "reef" }));
        }
    }
}
