/*
 * Base for view models attached to a dashboard model, which are notified when their parent changes
 * and copy their spinner state into it.
 */
namespace Reef.Utilities {
    public abstract class SubModelBase : ObservableValidationObject {
        public abstract void OnParentModelChanged();

        private DashboardViewModel parentModel;

        public DashboardViewModel ParentModel {
            get { return parentModel; }
            set {
                // Assigning the same instance again does not call OnParentModelChanged.
                if (parentModel != value) {
                    parentModel = value;
                    OnParentModelChanged();
                }
            }
        }

        public override bool SpinnerIsActive {
            get { return base.SpinnerIsActive; }
            set {
                base.SpinnerIsActive = value;
                // Both true and false are copied, so the parent's flag always takes the child's
                // latest value.
                if (ParentModel != null)
                    ParentModel.SpinnerIsActive = value;
            }
        }
    }
}
