using System;
using Prism.AppModel;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BELBEVIO
{
    /// <summary>
    /// Base of every page view model: busy state plus the navigation and page lifecycle calls that
    /// Prism makes on the page's binding context.
    /// </summary>
    public abstract class ViewModel : ReactiveObject, INavigationAware, IPageLifecycleAware
    {
        [Reactive]
        public bool IsBusy { get; set; }

        /// <summary>
        /// IsBusy follows the command's IsExecuting from now on.
        /// </summary>
        protected void RegisterBusyCommand(IReactiveCommand command)
        {
            command.IsExecuting.Subscribe(x => this.IsBusy = x);
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }
    }
}
