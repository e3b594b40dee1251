using Autofac;
using BELBEVIO.Data;
using BELBEVIO.Data.Impl;
using BELBEVIO.Device;
using BELBEVIO.Device.Impl;
using BELBEVIO.Dialogs;
using BELBEVIO.Infrastructure;
using BELBEVIO.Jobs;
using BELBEVIO.Logging.AppCenter;

namespace BELBEVIO
{
    /// <summary>
    /// The app's services. INotifications, IPlatformStyling and IRatingService belong to the
    /// platform head, whose initializer registers them.
    /// </summary>
    public class CoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterModule(new DeviceModule());

            builder.RegisterType<CoreServices>().As<ICoreServices>().SingleInstance();
            builder.RegisterType<DialogsImpl>().As<IDialogs>().SingleInstance();
            builder.RegisterType<LocalizeImpl>().As<ILocalize>().SingleInstance();
            builder.RegisterType<AppCenterLogger>().As<ILogger>().SingleInstance();
            builder.RegisterType<LocalStorageImpl>().As<ILocalStorageAccess>().SingleInstance();

            // Started when the container is built, so the client exists before any service call.
            builder.RegisterType<ApiClientFactory>().AsSelf().As<IStartable>().SingleInstance();
            builder.RegisterType<AccountService>().As<IAccountService>().SingleInstance();
            builder.RegisterType<EvaluationService>().As<IEvaluationService>().SingleInstance();
            builder.RegisterType<RateImpl>().As<IRate>().SingleInstance();

            builder.RegisterType<UserEventsTask>().As<IStartable>().SingleInstance();
        }
    }
}
