/*
 * Takes the six shared services in the constructor and exposes each one unchanged through a
 * get-only property, so they stay fixed for the life of the instance; no argument is checked for
 * null.
 */
using BELBEVIO.Device;

namespace BELBEVIO
{
    /// <summary>
    /// The shared services that ICoreServices bundles, each taken from the container.
    /// </summary>
    public class CoreServices : ICoreServices
    {
        public CoreServices(IAppSettings appSettings,
                            IProfile profile,
                            IDialogs dialogs,
                            ILocalize localize,
                            INetwork network,
                            ILogger log)
        {
            this.AppSettings = appSettings;
            this.Profile = profile;
            this.Dialogs = dialogs;
            this.Localize = localize;
            this.Network = network;
            this.Log = log;
        }

        public IAppSettings AppSettings { get; }

        public IProfile Profile { get; }

        public IDialogs Dialogs { get; }

        public ILocalize Localize { get; }

        public INetwork Network { get; }

        public ILogger Log { get; }
    }
}
