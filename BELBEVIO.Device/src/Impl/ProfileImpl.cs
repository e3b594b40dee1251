/*
 * Tracks the signed-in user in a memory cache backed by a LocalStorageImpl file, and announces
 * sign-in and sign-out through Rx subjects. GetUser loads the stored user the first time it finds
 * nothing cached. SignIn, Refresh and SignOut all call it first, so state saved by an earlier
 * session counts. The subjects are hot, so a subscriber only receives events raised after it
 * subscribes. None of these methods awaits real work, so each one completes synchronously.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace BELBEVIO.Device.Impl
{
    public class ProfileImpl : IProfile
    {
        private const string USER_KEY = "User-1";

        private readonly Subject<UserInfo> signInSubject;
        private readonly Subject<(UserInfo user, SignOutReason reason)> signOutSubject;
        private UserInfo userInfo;
        private readonly ILocalStorageAccess localStorage;

        public ProfileImpl()
        {
            this.signInSubject = new Subject<UserInfo>();
            this.signOutSubject = new Subject<(UserInfo user, SignOutReason reason)>();
            this.localStorage = new LocalStorageImpl();
        }

        public IObservable<UserInfo> WhenUserSignedIn() => this.signInSubject;
        public IObservable<(UserInfo, SignOutReason)> WhenUserSignedOut() => this.signOutSubject;

        public async Task<UserInfo> GetUser()
        {
            // A null cache is not remembered, so while nothing is stored every call reads the file
            // again.
            if (this.userInfo != null)
                return this.userInfo;

            userInfo = localStorage.Get<UserInfo>(USER_KEY);
            return userInfo;
        }

        public async Task SignIn(UserInfo userInfo)
        {
            // Rejects a second sign-in while a user is cached or stored. The caller must call
            // SignOut first.
            if (await GetUser() != null) throw new ArgumentException("User is already authenticated");

            await Store(userInfo);
            this.signInSubject.OnNext(userInfo);
        }

        public async Task Refresh(UserInfo userInfo)
        {
            if (await GetUser() == null) throw new ArgumentException("Cannot refresh user since user is not authenticated");

            // Replaces the stored user but raises no sign-in event.
            await Store(userInfo);
        }

        public async Task SignOut(SignOutReason reason)
        {
            // The user is read before it is cleared, so subscribers get the previous user. That
            // value is null if nobody was signed in.
            var user = await GetUser();
            this.userInfo = null;
            this.localStorage.Set(null, USER_KEY);
            this.signOutSubject.OnNext((user, reason));
        }

        private Task Store(UserInfo user)
        {
            // The cache is updated before the file is written, so GetUser returns the new user
            // immediately.
            this.userInfo = user;
            this.localStorage.Set(userInfo, USER_KEY);

            return Task.CompletedTask;
        }
    }
}
