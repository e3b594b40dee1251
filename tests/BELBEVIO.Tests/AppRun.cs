using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.Settings;
using Autofac;
using BELBEVIO.Data;
using BELBEVIO.Device;
using BELBEVIO.Device.Impl;
using BELBEVIO.Dialogs;
using BELBEVIO.Host.Platform;
using BELBEVIO.Timeline;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// The real App on the host's platform part, as the phone starts it, with ways to wait for what
    /// it shows and to answer its dialogs.
    /// </summary>
    public sealed class AppRun
    {
        static readonly StringBuilder printed = new StringBuilder();

        static AppRun()
        {
            Console.SetOut(TextWriter.Synchronized(new StringWriter(printed)));
        }

        public MainLoop Loop { get; private set; }

        public App App { get; private set; }

        public HostPlatformInitializer Platform { get; } = new HostPlatformInitializer();

        /// <summary>
        /// What the app and the phone printed since this run started ([browser], [launcher], …).
        /// </summary>
        public string Printed
        {
            get
            {
                lock (printed)
                    return printed.ToString();
            }
        }

        public T Resolve<T>() => (T)App.Container.Resolve(typeof(T));

        /// <summary>
        /// Starts the app on a clean phone whose settings point at the API stand-in; with an
        /// e-mail, that user is signed in first through the app's own account service.
        /// </summary>
        public static async Task<AppRun> Start(string api, bool consent = true, bool intro = true, string email = null, string password = null, bool biometrics = false, string platform = "iOS")
        {
            var run = new AppRun { Loop = HostForms.Init(platform) };
            await run.Loop.InvokeAsync(async () =>
            {
                Screen.AnswerActionSheet(null);
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAsync();
            });
            Connectivity.Switch(true);
            CrossFingerprint.Current.Answer(false);
            CrossFingerprint.Current.Available = true;
            // The dismissed warning is remembered for the process; each run is a fresh launch.
            typeof(TimelineViewModel).GetField("hasDismissedNotificationWarning", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var device = new ContainerBuilder();
            device.RegisterModule(new DeviceModule());
            await device.Build().Resolve<IProfile>().SignOut();
            foreach (var file in Directory.GetFiles(FileSystem.AppDataDirectory))
                File.Delete(file);

            var settings = CrossSettings.Current.Bind<AppSettings>();
            settings.BaseApiUri = settings.BasePushApiUri = api;
            settings.HasAcceptedDataPrivacy = consent;
            settings.HasViewedIntro = intro;
            if (email != null)
            {
                var core = new ContainerBuilder();
                core.RegisterModule(new CoreModule());
                core.RegisterInstance<INotifications>(run.Platform.Notifications);
                await core.Build().Resolve<IAccountService>().Authenticate(email, password);
            }
            settings.IsBiometricsEnabled = biometrics;
            lock (printed)
                printed.Clear();
            run.App = await run.Loop.InvokeAsync(() => new App(run.Platform));
            return run;
        }

        public Task<T> Run<T>(Func<T> function) => Loop.InvokeAsync(function);

        public Task Run(Action action) => Loop.InvokeAsync(action);

        public Task<bool> CanExecute(ICommand command) => Run(() => command.CanExecute(null));

        public Task Execute(ICommand command) => Run(() => command.Execute(null));

        /// <summary>
        /// Waits until the probe, run on the main loop, gives something other than null or false.
        /// </summary>
        public async Task<T> Until<T>(Func<T> probe, string what, int seconds = 15)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(50))
            {
                var value = await Run(probe);
                if (value != null && !Equals(value, false))
                    return value;
            }
            var shown = await Run(() => string.Join(" > ", Screen.ShownPages().Select(p => p.GetType().Name + (p.BindingContext is AlertViewModel a ? $" ({a.Message})" : ""))));
            throw new TimeoutException($"{what} not seen; on screen: {shown}");
        }

        /// <summary>
        /// The view model of the page on top, once it is of type T.
        /// </summary>
        public Task<T> Shows<T>(int seconds = 15) where T : class
            => Until(() => Screen.ShownPages().LastOrDefault()?.BindingContext as T, typeof(T).Name, seconds);

        /// <summary>
        /// The timeline once it has loaded, so that no call of it is left running.
        /// </summary>
        public async Task<TimelineViewModel> Timeline()
        {
            var timeline = await Shows<TimelineViewModel>();
            await Until(() => timeline.PageStatus == PageStatus.Done, "timeline loaded");
            return timeline;
        }

        /// <summary>
        /// The open alert or confirm; answering it closes it.
        /// </summary>
        public async Task<string> Answer(bool ok)
        {
            var alert = await Shows<AlertViewModel>();
            await Execute(ok ? alert.Ok : alert.Cancel);
            await Until(() => !PopupNavigation.Instance.PopupStack.Any(p => p.BindingContext == alert), "alert closed");
            return alert.Message;
        }

        public Task<string> Localized(string key) => Run(() => Resolve<ILocalize>()[key]);
    }
}
