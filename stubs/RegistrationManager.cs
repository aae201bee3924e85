// Stand-in for the licence check: there is no licence here, so it always answers that the engine
// runs without one (free).
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RegistrationManager
    {
        public static bool IsFree(ConnectionEngine engine) => true;
    }
}
