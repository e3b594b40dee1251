/*
 * Shows alert, confirm and action-sheet popups and returns each result as an observable that runs
 * once per subscription. Each call creates a TaskCompletionSource, builds a view model whose
 * buttons are PopAction commands, pushes the popup page and awaits the source. PopAction pops the
 * popup before it completes the source, so subscribers resume after the page is dismissed.
 * OnCancel links a disposed subscription to popping the popup and cancelling the source. Default
 * button texts come from the injected localize lookup.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using BELBEVIO.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELBEVIO.Dialogs {
    using Device = Xamarin.Forms.Device;

    public class DialogsImpl : IDialogs {
        private readonly ILocalize localize;

        public DialogsImpl(ILocalize localize) {
            this.localize = localize;
        }

        public IObservable<Unit> Alert(string message, string ok = null) {
            return Observable.FromAsync(async ct => {
                TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

                // The using block disposes the registration once the await finishes, so a later
                // cancellation no longer pops a page.
                using (OnCancel(ct, () => tcs.TrySetCanceled())) {
                    AlertViewModel vm = new AlertViewModel {
                        Message = message,
                        OkText = ok ?? localize["OK"],
                        Ok = PopAction(() => tcs.TrySetResult(Unit.Default)),
                    };

                    // PushAsync only shows the page; the result arrives when the Ok command
                    // completes tcs.
                    await PopupNavigation.Instance.PushAsync(new AlertPage { BindingContext = vm }, true);
                    await tcs.Task;
                    return Unit.Default;
                }
            });
        }

        public IObservable<bool> Confirm(string message, string ok = null, string cancel = null) {
            return Observable.FromAsync(async ct => {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                using (OnCancel(ct, () => tcs.TrySetCanceled())) {
                    AlertViewModel vm = new AlertViewModel {
                        Message = message,
                        OkText = ok ?? localize["OK"],
                        Ok = PopAction(() => tcs.TrySetResult(true)),
                        Cancel = PopAction(() => tcs.TrySetResult(false)),
                        CancelText = cancel ?? localize["Cancel"]
                    };

                    await PopupNavigation.Instance.PushAsync(new AlertPage { BindingContext = vm }, true);
                    return await tcs.Task;
                }
            });
        }

        static ICommand PopAction(Action postAction) {
            // The popup is popped before postAction runs, so the awaiting caller continues after
            // dismissal.
            return ReactiveCommand.CreateFromTask(async (CancellationToken _) => {
                await PopupNavigation.Instance.PopAsync();
                postAction();
            });
        }

        /// <summary>
        /// The callback runs on whichever thread cancels, so the pop is marshalled to the main
        /// thread, and setTcs runs without waiting for that pop.
        /// </summary>
        static IDisposable OnCancel(CancellationToken cancelToken, Action setTcs) {
            return cancelToken.Register(() => {
                // This only cleans up the dialog's display.
                Device.BeginInvokeOnMainThread(async () => {
                    await PopupNavigation.Instance.PopAsync();
                });
                setTcs?.Invoke();
            });
        }

        public IObservable<string> ActionSheet(string title, List<ActionItem> itemList) {
            return Observable.FromAsync(async ct => {
                TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

                using (OnCancel(ct, () => tcs.TrySetCanceled())) {
                    // The caller's items are changed here, because each Action is replaced. Each
                    // closure captures its own item, so tapping an item returns that item's
                    // ActionUri.
                    foreach (ActionItem item in itemList) {
                        item.Action = PopAction(() => tcs.TrySetResult(item.ActionUri));
                    }

                    ActionSheetViewModel vm = new ActionSheetViewModel {
                        Title = title,
                        ItemList = itemList,
                        CancelText = localize["Cancel"],
                        Cancel = PopAction(() => tcs.TrySetResult(null)),
                    };

                    await PopupNavigation.Instance.PushAsync(new ActionSheetPage { BindingContext = vm }, true);
                    return await tcs.Task;
                }
            });
        }
    }
}
