using ReefClientAPI.FacilitatorApi.Implementations;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;

namespace ReefLauncher.Services
{
    /// <summary>
    /// Class that instantiates the Post Api Service Implementation and provides an instance
    /// of that class to any consumers of the service. Follows the Singleton pattern.
    /// </summary>
    internal class DependencyResolver : IDependencyResolver
    {
        // Fields...
        private static IDependencyResolver instance;

        // Properties...
        /// <summary>
        /// Gets the uncredentialed api service implementation instance
        /// </summary>
        public IFacilitatorUncredentialedApi UncredentialedRestApi
        {
            get;
            private set;
        }

        // Methods...
        /// <summary>
        /// Provides a default singleton instance of <see cref="IDependencyResolver" />.
        /// </summary>
        public static IDependencyResolver Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DependencyResolver();
                }
                return instance;
            }
        }

        private DependencyResolver()
        {
        }

        /// <summary>
        /// Instantiates the apiService instance and the respective api implementation instances that will
        /// be provided to any consumers of this class.
        /// </summary>
        public void Initialize()
        {
            UncredentialedRestApi = new FacilitatorUncredentialedApi(new RestRequestService(""));
        }
    }
}
