/*
 * Stateless sub-model for the add-course page; a parent change needs no refresh.
 */
using Reef.Utilities;

namespace Reef
{
    public class AddCourseModel : SubModelBase
    {
        public override void OnParentModelChanged()
        {
        }

        #region Constructors

        public AddCourseModel()
        {
        }

        #endregion
    }
}
