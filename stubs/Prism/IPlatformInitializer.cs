// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using Prism.Ioc;

namespace Prism
{
    /// <summary>Lets the platform head (Android) register its own services before the app's.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
