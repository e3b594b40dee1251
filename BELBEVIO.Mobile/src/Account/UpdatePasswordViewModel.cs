/*
 * Drives a password change form: the Submit command can run only while the current, new and
 * confirming password fields all pass the IsEmpty check and the network is reported available.
 * When run, it checks that the two new entries match, then that the new one passes the password
 * rule, and only then asks the account service for the change. Each outcome is shown as a
 * localized alert, and success also navigates back. Password validity and network status are
 * read-only properties fed by observables set up in the constructor.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr;
using BELBEVIO.Utilities;
using Prism.Navigation;
using BELBEVIO.Data;

namespace BELBEVIO.Account
{
    public class UpdatePasswordViewModel : ViewModel
    {
        readonly ObservableAsPropertyHelper<bool> networkAvail, passwordInvalid;

        public UpdatePasswordViewModel(INavigationService navigationService, ICoreServices core, IAccountService account)
        {
            this.Localize = core.Localize;
            this.Cancel = navigationService.GoBackCommand();
            // WhenAnyValue emits the current value on subscription, and Skip(1) drops it, so
            // PasswordInvalid stays false for the untouched field and is first computed when the
            // user edits NewPassword.
            this.passwordInvalid = this
                .WhenAnyValue(x => x.NewPassword)
                .Skip(1)
                .Select(x => !RegexUtilities.IsValidPassword(x))
                .ToProperty(this, x => x.PasswordInvalid);

            // Tracks network status, which the submit condition follows.
            this.networkAvail = core
                .Network
                .WhenStatusChanged()
                .ToProperty(this, x => x.IsNetworkAvailable);

            this.Submit = ReactiveCommand.CreateFromTask(async () =>
            {
                // Matching is checked only on submit, not while typing, and the result stays in
                // PasswordConfirmed until the next attempt.
                this.PasswordConfirmed = this.NewPassword == this.ConfirmNewPassword;

                if (!this.PasswordConfirmed)
                {
                    await core.Dialogs.Alert(this.Localize["PasswordConfirmErrorMessage"]);
                }
                else if (this.PasswordInvalid)
                {
                    await core.Dialogs.Alert(this.Localize["NewEnteredPasswordInvalid"]);
                }
                else
                {
                    var result = await account.UpdatePassword(this.CurrentPassword, this.NewPassword);
                    if (result == UpdatePasswordResult.Success)
                    {
                        await core.Dialogs.Alert(core.Localize["PasswordUpdated"]);
                        await navigationService.GoBackAsync();
                    }
                    else
                    {
                        // Any result other than Success is shown as the localized text for that
                        // enum value, so each failure kind needs its own localization entry.
                        var message = core.Localize.GetEnumValue(result);
                        await core.Dialogs.Alert(message);
                    }
                }
            },
            this.WhenAny(
                x => x.CurrentPassword,
                x => x.NewPassword,
                x => x.ConfirmNewPassword,
                x => x.IsNetworkAvailable,
                (currentPassword, newPassword, confirmPassword, network) =>
                    !currentPassword.GetValue().IsEmpty() &&
                    !newPassword.GetValue().IsEmpty() &&
                    !confirmPassword.GetValue().IsEmpty() &&
                    network.GetValue()
            ));
            // Registers Submit through the base view model's RegisterBusyCommand.
            this.RegisterBusyCommand(this.Submit);
        }


        public ILocalize Localize { get; }
        public ReactiveCommand<Unit, Unit> Submit { get; }
        public ICommand Cancel { get; }
        public bool IsNetworkAvailable => this.networkAvail.Value;
        public bool PasswordInvalid => this.passwordInvalid.Value;


        [Reactive] public bool PasswordConfirmed { get; set; }
        [Reactive] public string CurrentPassword { get; set; }
        [Reactive] public string NewPassword { get; set; }
        [Reactive] public string ConfirmNewPassword { get; set; }
    }
}
