/*
 * A ReactiveUI view model for a settings screen that lets the user switch biometric sign-in on or
 * off and handle notification permission. When the screen appears it checks biometric
 * availability, then fills the two localized button texts from the current notification status and
 * stored biometrics setting. ToggleBiometrics either requests biometrics or confirms turning them
 * off, then refreshes its text. OpenNotifications asks for permission only while the status is
 * undecided and otherwise opens the device settings.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using BELBEVIO.Device;

namespace BELBEVIO.Account
{
    public class SettingsViewModel : ViewModel
    {
        readonly ICoreServices core;
        readonly INotifications notifications;
        readonly IBiometrics biometrics;

        public SettingsViewModel
        (
            ICoreServices core,
            INotifications notifications,
            IBiometrics biometrics
        )
        {
            this.core = core;
            this.notifications = notifications;
            this.biometrics = biometrics;

            // The second argument is the canExecute observable, so the command stays disabled
            // until OnAppearing sets IsBiometricsAvailable to true.
            this.ToggleBiometrics = ReactiveCommand.CreateFromTask
            (
                async () =>
                {
                    if (!core.AppSettings.IsBiometricsEnabled)
                    {
                        // The stored setting takes whatever Request returns, so a refused prompt
                        // leaves biometrics off.
                        var result = await this.biometrics.Request();
                        this.core.AppSettings.IsBiometricsEnabled = result;
                    }
                    else
                    {
                        // Turning biometrics off needs a Yes answer; No leaves the setting
                        // enabled.
                        var result = await this.core.Dialogs.Confirm(core.Localize["ConfirmDisableBiometrics"], core.Localize["Yes"], core.Localize["No"]);
                        if (result)
                            this.core.AppSettings.IsBiometricsEnabled = false;
                    }
                    
                    // Runs after both branches, so the text matches the setting even when the
                    // prompt is refused or the confirm is declined.
                    this.SetBiometricText();
                },
                this.WhenAny(x => x.IsBiometricsAvailable, x => x.Value)
            );

            this.OpenNotifications = ReactiveCommand.CreateFromTask
            (
                async () =>
                {
                    var status = await this.notifications.GetStatus();

                    // Only NotDetermined asks for permission; Denied and Granted both open the
                    // device settings instead.
                    if (status == NotificationState.NotDetermined)
                    {
                         await this.notifications.RequestPermission();
                         // Only this branch refreshes NotificationsText; opening the device
                         // settings leaves the text as it was.
                         await this.SetNotificationText();
                    }
                    else
                    {
                        this.notifications.OpenSettings();
                    }
                }
            );
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Assigning this property re-evaluates ToggleBiometrics' canExecute.
            this.IsBiometricsAvailable = await this.biometrics.IsAvailable();

            await this.SetNotificationText();
            this.SetBiometricText();
        }

        ////Localization Text

        public ILocalize Localize => core.Localize;

        [Reactive]
        public string NotificationsText { get; private set; }

        [Reactive]
        public string BiometricsText { get; private set; }

        [Reactive]
        public bool IsBiometricsAvailable { get; private set; }

        public ICommand GoToAdmin { get; }
        public ICommand ToggleBiometrics { get; }

        public ICommand OpenNotifications { get; }

        /// <summary>
        /// The text names the action the toggle will take, so an enabled setting shows the disable
        /// text.
        /// </summary>
        void SetBiometricText()
            => this.BiometricsText = core.AppSettings.IsBiometricsEnabled
                                     ? core.Localize["DisableBiometrics"]
                                     : core.Localize["EnableBiometrics"];

        async Task SetNotificationText()
        {
            var status = await this.notifications.GetStatus();

            // A status other than these three cases leaves NotificationsText unchanged.
            switch (status) 
            {
                case NotificationState.NotDetermined:
                case NotificationState.Denied:
                    this.NotificationsText = this.Localize["EnableNotifications"];
                    break;
                case NotificationState.Granted:
                    this.NotificationsText = this.Localize["DisableNotifications"];
                    break;
            }
        }
    }
}
