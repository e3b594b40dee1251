/*
 * Runs a two-step password reset: the user first answers the challenge question received through
 * navigation, then enters and confirms a new password. A single Submit command handles both steps
 * and picks one by checking Answered. Both steps read the shared result field, whose token is
 * replaced after a correct answer and then sent with the new password. OnNavigatingTo must
 * therefore run before Submit is invoked.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using BELBEVIO.Data;
using BELBEVIO.Utilities;

namespace BELBEVIO.Account
{
    public class ResetQuestionViewModel : ViewModel
    {
        /// <summary>
        /// Set from the "Result" navigation parameter and rebuilt after a correct answer so that
        /// its Token becomes the one returned for the answer.
        /// </summary>
        private ForgotPasswordResult result;
        private readonly ObservableAsPropertyHelper<bool> networkAvail;

        [Reactive]
        public QuestionPageState PageState { get; private set; }
        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string SecretQuestion { get; set; }

        [Reactive]
        public string Answer { get; set; }

        [Reactive]
        public string Password { get; set; }

        [Reactive]
        public string Confirm { get; set; }

        [Reactive]
        public bool Answered { get; set; }

        [Reactive]
        public bool PasswordInvalid { get; set; }

        [Reactive]
        public bool PasswordConfirmed { get; set; }

        public bool IsNetworkAvailable => networkAvail.Value;

        public ILocalize Localize { get; }
        public ICommand Cancel { get; }
        public ICommand Submit { get; }

        public ResetQuestionViewModel(INavigationService navigationService, ICoreServices core, IAccountService account) : base()
        {
            Title = core.Localize["SecurityQuestion"];
            Localize = core.Localize;

            // Answered selects the step. It is false at first, so Submit posts the answer; once
            // the answer succeeds, Submit validates and saves the new password.
            Submit = ReactiveCommand.CreateFromTask(async () =>
            {
                if (Answered)
                {
                    PasswordInvalid = false;
                    // Confirmation is checked before the password format, so a mismatch reports
                    // only the confirm error and never runs the password regex.
                    PasswordConfirmed = Password == Confirm;
                    PageState = QuestionPageState.Loading;
                    // PageState stays Loading for at least half a second before any network call
                    // or alert.
                    await Task.Delay(500);
                    
                    if (PasswordConfirmed)
                    {
                        PasswordInvalid = !RegexUtilities.IsValidPassword(Password);
                        if (!PasswordInvalid)
                        {
                            // Result.Token is the one that the right answer gave; Submit relies on
                            // navigation having supplied the "Result" parameter first.
                            await account.ResetPassword(result.Token, Password);
                            await core.Dialogs.Alert(Localize["PasswordUpdateSuccess"]);
                            await navigationService.Navigate("app:///NavigationPage/LoginPage");
                        }
                        else
                        {
                            await core.Dialogs.Alert(Localize["NewEnteredPasswordInvalid"]);
                        }
                        // Reached for both a successful save and an invalid password, which takes
                        // the page out of Loading.
                        PageState = QuestionPageState.Result;
                    }
                    else
                    {
                        await core.Dialogs.Alert(Localize["PasswordConfirmErrorMessage"]);
                        PageState = QuestionPageState.Result;
                        return;
                    }
                    
                }
                else
                {
                    PageState = QuestionPageState.Loading;
                    await Task.Delay(500);
                    // Sends the answer with the token that navigation supplied, not with any token
                    // from an earlier attempt.
                    var response = await account.ResetPasswordViaQuestion(result.Token, Answer);
                    
                    if (response.Success)
                    {
                        // The reset finishes with the token that the answer gave.
                        result = new ForgotPasswordResult(result.Response, response.Token, result.ChallengeQuestion);
                        // The answer is cleared while Answered is still false, so canExecute
                        // becomes false. Answered is not observed, so the command stays disabled
                        // until Password or Confirm changes.
                        Answer = "";
                        Answered = true;
                        PageState = QuestionPageState.Correct;
                        Title = Localize["NewPassword"];
                    }
                    else
                    {
                        await core.Dialogs.Alert(Localize["PasswordQuestionFailedMessage"]);
                    }
                    // Reached on success and on failure, so Result replaces the Correct state set
                    // just above.
                    PageState = QuestionPageState.Result;
                    await Task.Delay(500);
                }

            },
            this.WhenAny(x => x.Answer, x => x.Password, x => x.Confirm, (answer, password, confirm) =>
            {

                // Example: with Answered false and Answer set to "  ", the command is disabled.
                // Once Answered is true, only Password and Confirm need non-whitespace text.
                return Answered ? 
                    !string.IsNullOrWhiteSpace(password.GetValue()) && !string.IsNullOrWhiteSpace(confirm.GetValue())
                    : !string.IsNullOrWhiteSpace(answer.GetValue());
            }));

            Cancel = ReactiveCommand.CreateFromTask(async () => await navigationService.GoBackAsync());

            // IsNetworkAvailable follows every status change the network service emits and holds
            // false until the first one arrives.
            networkAvail = core.Network.WhenStatusChanged().ToProperty(this, x => x.IsNetworkAvailable);

        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // SecretQuestion is shown from this result, and Submit later reads its Token.
            result = parameters.GetValue<ForgotPasswordResult>("Result");
            SecretQuestion = result.ChallengeQuestion;
        }
    }
}
