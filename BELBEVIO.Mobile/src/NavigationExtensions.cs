/*
 * Turns (key, value) tuples into Prism NavigationParameters and wraps navigation calls as
 * ReactiveUI commands. Each command starts a new NavigateAsync or GoBackAsync call every time it
 * executes and completes when that task does. Because CreateFromTask is used, a command cannot run
 * again while its navigation is still in progress.
 */
using System.Reactive;
using System.Threading.Tasks;
using Prism.Navigation;
using ReactiveUI;

namespace BELBEVIO
{
    /// <summary>
    /// Short forms of Prism navigation: parameters as (key, value) pairs, and commands that
    /// navigate when run.
    /// </summary>
    public static class NavigationExtensions
    {
        public static async Task Navigate(this INavigationService navigation, string uri, params (string Key, object Value)[] parameters)
        {
            await navigation.NavigateAsync(uri, ToParameters(parameters));
        }

        public static async Task NavigateModal(this INavigationService navigation, string uri, params (string Key, object Value)[] parameters)
        {
            // The two true arguments ask NavigateAsync for modal and animated navigation.
            await navigation.NavigateAsync(uri, ToParameters(parameters), true, true);
        }

        /// <summary>
        /// The parameters array is captured when the command is created, so every execution passes
        /// those same values rather than values read at execution time.
        /// </summary>
        public static ReactiveCommand<Unit, Unit> NavigateCommand(this INavigationService navigation, string uri, params (string Key, object Value)[] parameters)
            => ReactiveCommand.CreateFromTask(() => navigation.Navigate(uri, parameters));

        /// <summary>
        /// This command takes no parameters, so the target page always receives an empty parameter
        /// set.
        /// </summary>
        public static ReactiveCommand<Unit, Unit> NavigateModalCommand(this INavigationService navigation, string uri)
            => ReactiveCommand.CreateFromTask(() => navigation.NavigateModal(uri));

        public static ReactiveCommand<Unit, Unit> GoBackCommand(this INavigationService navigation)
            => ReactiveCommand.CreateFromTask(async () =>
            {
                await navigation.GoBackAsync();
            });

        /// <summary>
        /// A null array (a caller passing null) gives empty parameters.
        /// </summary>
        static INavigationParameters ToParameters((string Key, object Value)[] parameters)
        {
            var result = new NavigationParameters();
            foreach (var (key, value) in parameters ?? new (string Key, object Value)[0])
            {
                result.Add(key, value);
            }
            return result;
        }
    }
}
