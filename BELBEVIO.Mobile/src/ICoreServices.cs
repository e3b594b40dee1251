/*
 * Gathers settings, profile, dialogs, localization, network and logging behind one injectable
 * interface.
 */
using BELBEVIO.Device;
using BELBEVIO.Logging;

namespace BELBEVIO
{
    public interface ICoreServices
    {
        IAppSettings AppSettings { get; }

        IProfile Profile { get; }

        IDialogs Dialogs { get; }

        ILocalize Localize { get; }

        INetwork Network { get; }

        ILogger Log { get; }
    }
}
