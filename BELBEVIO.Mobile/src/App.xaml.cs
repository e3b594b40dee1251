/*
 * Bootstraps the Prism app on an Autofac container: the container is built from CoreModule, pages
 * are registered for navigation, a name-based rule maps each page type to its view model, and the
 * app then opens StartupPage inside a NavigationPage. The resolver is set before the first
 * navigation so the startup page already gets its view model.
 */
using System;
using Autofac;
using Prism;
using Prism.Autofac;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;
using BELBEVIO.Account;
using BELBEVIO.Admin;
using BELBEVIO.Intro;
using BELBEVIO.Root;
using BELBEVIO.Timeline;

namespace BELBEVIO
{
    public partial class App : PrismApplication
    {
        public App() : this(null)
        {
        }

        /// <summary>
        /// The parameterless constructor chains here with a null initializer.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer, false)
        {
        }

        /// <summary>
        /// Because this is async void, an exception from NavigateAsync cannot be awaited or caught
        /// by the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Replace swaps every "Page" in the full name, namespace included:
            // "BELBEVIO.Account.LoginPage" becomes "BELBEVIO.Account.LoginViewModel". Type.GetType
            // without an assembly name only searches this assembly and the core library, so view
            // models must live beside their pages.
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver(
            (viewType) => Type.GetType(viewType.FullName.Replace("Page", "ViewModel")));

            // Each segment of this URI must match a registration in RegisterTypes, so
            // NavigationPage and StartupPage both have to stay registered.
            await NavigationService.NavigateAsync("NavigationPage/StartupPage");
        }

        /// <summary>
        /// Without an explicit name, a page is registered under its class name, and that name is
        /// what navigation URIs use.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // We want all pages to AUTOMATICALLY be viewmodel-bound. Please dont register manually.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MasterDetailPage>();

            containerRegistry.RegisterForNavigation<MainPage>();

            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<UpdatePasswordPage>();
            containerRegistry.RegisterForNavigation<ResetPasswordPage>();
            containerRegistry.RegisterForNavigation<ResetQuestionPage>();

            containerRegistry.RegisterForNavigation<SettingsPage>();

            containerRegistry.RegisterForNavigation<StartupPage>();

            containerRegistry.RegisterForNavigation<GdprPage>();

            containerRegistry.RegisterForNavigation<FeatureListPage>();
            containerRegistry.RegisterForNavigation<NotificationPage>();

            containerRegistry.RegisterForNavigation<TimelinePage>();
            containerRegistry.RegisterForNavigation<WebPage>();
            containerRegistry.RegisterForNavigation<ReportViewerPage>();

            containerRegistry.RegisterForNavigation<AdminPage>();
        }

        /// <summary>
        /// The builder is passed to the Autofac extension unbuilt, so CoreModule's registrations
        /// and the page registrations end up in one container.
        /// </summary>
        protected override IContainerExtension CreateContainerExtension()
        {
            var builder = new ContainerBuilder();

            builder.RegisterModule(new CoreModule());

            return new AutofacContainerExtension(builder);
        }
    }
}
