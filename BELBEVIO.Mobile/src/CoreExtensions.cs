using System;
using System.Reactive;

namespace BELBEVIO
{
    public static class CoreExtensions
    {
        /// <summary>
        /// Writes the crash through the logger at once; the returned alert of the generic error
        /// shows when it is subscribed (awaited) and completes when it is dismissed.
        /// </summary>
        public static IObservable<Unit> AlertLog(this ICoreServices core, Exception exception)
        {
            core.Log.WriteCrash(exception);
            return core.Dialogs.Alert(core.Localize["GenericError"]);
        }

        /// <summary>
        /// First and last name joined by a space; a missing part leaves no extra space.
        /// </summary>
        public static string FullName(this UserInfo user)
            => $"{user?.FirstName} {user?.LastName}".Trim();
    }
}
