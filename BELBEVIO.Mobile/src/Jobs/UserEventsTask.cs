/*
 * Clears per-user device state whenever the profile reports a sign-out. Autofac starts this class,
 * `Start` subscribes to the sign-out stream, and each sign-out turns biometrics off and cancels
 * all notifications.
 */
using System;
using Autofac;
using ReactiveUI;
using BELBEVIO.Device;


namespace BELBEVIO.Jobs
{
    public class UserEventsTask : IStartable
    {
        readonly IProfile profile;
        readonly IAppSettings appSettings;
        readonly INotifications notifications;
        IDisposable signOutSub;


        public UserEventsTask(IProfile profile,
                              IAppSettings appSettings,
                              INotifications notifications)
        {
            this.profile = profile;
            this.appSettings = appSettings;
            this.notifications = notifications;
        }


        /// <summary>
        /// Autofac calls Start when the container is built, so this handler is wired up without any
        /// caller resolving the type.
        /// </summary>
        public void Start()
        {
            this.signOutSub = this.profile
                .WhenUserSignedOut()
                .Subscribe(async t =>
                {
                    // turn off biometrics
                    this.appSettings.IsBiometricsEnabled = false;
                    
                    // kill notifications
                    await this.notifications.CancelAll();
                });
        }
    }
}
