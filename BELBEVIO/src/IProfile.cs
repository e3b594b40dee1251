/*
 * Holds the signed-in user: async read, sign-in, sign-out and refresh, plus observables for
 * sign-in and sign-out. Sign-out events pair the user with a SignOutReason; SignOut without an
 * argument uses UserLoggingOut.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace BELBEVIO
{
    public interface IProfile
    {
        Task<UserInfo> GetUser();
        Task SignIn(UserInfo userInfo);
        Task SignOut(SignOutReason reason = SignOutReason.UserLoggingOut);
        Task Refresh(UserInfo userInfo);
        IObservable<UserInfo> WhenUserSignedIn();
        IObservable<(UserInfo, SignOutReason)> WhenUserSignedOut();
    }

    public enum SignOutReason
    {
        UserLoggingOut,
        TokenExpired
    }
}
