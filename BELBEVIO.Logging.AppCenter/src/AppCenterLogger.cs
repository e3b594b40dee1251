/*
 * Sends crashes and events to App Center and tags reports with the signed-in user's email. The
 * constructor starts App Center with Analytics and Crashes, then subscribes to the profile's
 * sign-in and sign-out streams. Sign-in sets the user id and an Email custom property, and
 * sign-out clears that property. Crash and event writes go straight to the SDK with optional
 * context parameters.
 */
using System;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;

namespace BELBEVIO.Logging.AppCenter
{
    public class AppCenterLogger : ILogger
    {
        /// <summary>
        /// Handles for the two profile subscriptions, kept for the logger's lifetime.
        /// </summary>
        private readonly IDisposable signInSub;
        private readonly IDisposable signOutSub;

        public AppCenterLogger(IProfile profile)
        {
            // Start runs before subscribing, so the handlers only ever call into a started SDK.
            Microsoft.AppCenter.AppCenter.Start(Constants.AppCenterToken, typeof(Analytics), typeof(Crashes));
            this.signInSub = profile.WhenUserSignedIn().Subscribe(OnSignIn);
            this.signOutSub = profile.WhenUserSignedOut().Subscribe(_ => OnSignOut());
        }

        private async void OnSignIn(UserInfo user)
        {
            CustomProperties customProperties = new CustomProperties();
            customProperties.Set("Email", user.Email);
            Microsoft.AppCenter.AppCenter.SetUserId(user.Email);
            Microsoft.AppCenter.AppCenter.SetCustomProperties(customProperties);
        }

        private async void OnSignOut()
        {
            CustomProperties customProperties = new CustomProperties();
            customProperties.Clear("Email");
            Microsoft.AppCenter.AppCenter.SetCustomProperties(customProperties);
        }

        public void WriteCrash(Exception exception, IDictionary<string, string> contextParameters = null)
        {
            Crashes.TrackError(exception, contextParameters);
        }

        public void WriteEvent(string eventName, IDictionary<string, string> contextParameters = null)
        {
            Analytics.TrackEvent(eventName, contextParameters);
        }
    }
}
