/*
 * Start and Stop pair, inherited by IAdManager, ILicenseManager and IEventsCollectorsManager.
 */
namespace Lanletec.Core.Internal
{
    public interface IControlAssembly
    {
        void Start();

        void Stop();
    }
}
