/*
 * Registers the device services as container singletons.
 */
using Acr.Settings;
using Autofac;

namespace BELBEVIO.Device.Impl
{
    public class DeviceModule : Module
    {
        /// <summary>
        /// Static, so every container built from any DeviceModule instance resolves the same
        /// ProfileImpl, with its cached user and subjects.
        /// </summary>
        private static readonly ProfileImpl profile = new ProfileImpl();

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<NetworkImpl>().As<INetwork>().SingleInstance();
            // Needs ILocalize to be resolvable from the same container, because the constructor
            // takes one.
            builder.RegisterType<BiometricsImpl>().As<IBiometrics>().SingleInstance();
            builder
                .Register(_ => profile)
                .As<IProfile>().SingleInstance();
            builder
                .Register(_ => CrossSettings.Current.Bind<AppSettings>())
                .As<IAppSettings>().SingleInstance();
        }
    }
}
