using ReefClientAPI.FacilitatorApi.Interfaces;

namespace ReefLauncher.Services
{
    internal interface IDependencyResolver
    {
        IFacilitatorUncredentialedApi UncredentialedRestApi { get; }

        void Initialize();
    }
}
