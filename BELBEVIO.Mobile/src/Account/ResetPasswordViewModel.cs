/*
 * Runs a password-reset screen where the user enters an email and a date of birth. Both reset
 * commands come from Reset, which calls the account service's ForgotPassword with those two
 * values. If the call succeeds, the email path requests a reset email, shows an instructions alert
 * and goes back. The questions path instead navigates to ResetQuestionPage with the result. The
 * commands are enabled only when the email is valid, a date is set and the network is available.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Prism.Navigation;
using BELBEVIO.Data;
using BELBEVIO.Utilities;
using BELBEVIO.Device;

namespace BELBEVIO.Account
{
    public class ResetPasswordViewModel : ViewModel
    {
        readonly ICoreServices core;
        readonly IAccountService account;
        /// <summary>
        /// Turns the network status stream into the IsNetworkAvailable property so that it can take
        /// part in the commands' enabled condition.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> networkAvail;

        public ResetPasswordViewModel(INavigationService navigationService,
                                   ICoreServices core,
                                   IAccountService account)
        {
            this.core = core;
            this.account = account;
            this.networkAvail = this.core
                .Network
                .WhenStatusChanged()
                .ToProperty(this, x => x.IsNetworkAvailable);

            this.Cancel = navigationService.GoBackCommand();
            // Both reset commands share Reset's lookup, its enabled condition and its error alert,
            // and differ only in the step that runs on success.
            this.ResetEmail = this.Reset(async result =>
            {
                await this.account.ResetPasswordViaEmail(result.Token);
                await this.core.Dialogs.Alert(this.Localize["ResetPasswordEmailInstructions"]);
                await navigationService.GoBackAsync();
            });
            this.ResetQuestions = this.Reset(async result =>
            {
                // Passes the whole ForgotPasswordResult to the question page under the navigation
                // key "Result".
                await navigationService.Navigate("ResetQuestionPage", ("Result", result));
            });
        }


        ICommand Reset(Func<ForgotPasswordResult, Task> onSuccess) => ReactiveCommand.CreateFromTask(
            async _ =>
            {
                // Reading DateOfBirth.Value relies on the enabled condition below, which keeps the
                // command disabled while DateOfBirth is null.
                var result = await this.account.ForgotPassword(this.Email, this.DateOfBirth.Value);
                // Only a Success response goes on to the chosen reset path. Every other response is
                // shown to the user as a localized alert, and the screen stays open.
                if (result.Response == ForgotPasswordResponse.Success)
                {
                    await onSuccess(result);
                    return;
                }
                await this.core.Dialogs.Alert(this.Localize.GetEnumValue(result.Response));
            },
            this.WhenAny(
                x => x.Email,
                x => x.DateOfBirth,
                x => x.IsNetworkAvailable,
                (e, dt, net) => e.GetValue().IsValidEmail() &&
                           dt.GetValue() != null &&
                           dt.GetValue() != DateTime.MinValue &&
                           net.GetValue()
            )
        );


        public bool IsNetworkAvailable => this.networkAvail.Value;
        [Reactive] public string Email { get; set; }
        [Reactive] public DateTime? DateOfBirth { get; set; }
        public ILocalize Localize => this.core.Localize;

        public ICommand ResetEmail { get; }
        public ICommand ResetQuestions { get; }
        public ICommand Cancel { get; }
    }
}
