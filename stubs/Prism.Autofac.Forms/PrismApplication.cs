// Stand-in for Prism.Autofac.Forms: PrismApplication, the platform initializer and the Autofac
// container behind IContainerRegistry / IContainerExtension.
using System;
using System.Linq;
using Autofac;
using Autofac.Features.ResolveAnything;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterInstance<T>(T instance) where T : class;

        /// <summary>
        /// Makes the page reachable by its class name in navigation URIs.
        /// </summary>
        void RegisterForNavigation<TView>() where TView : Page;
    }

    public interface IContainerExtension : IContainerRegistry
    {
        /// <summary>
        /// Builds the container; no registration is taken after this.
        /// </summary>
        void FinalizeExtension();

        object Resolve(Type type);

        /// <summary>
        /// Resolves with constructor arguments of the given types supplied by the caller.
        /// </summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);

        /// <summary>
        /// The page registered for navigation under this name, or null.
        /// </summary>
        Page ResolvePage(string name);
    }
}

namespace Prism.Autofac
{
    public class AutofacContainerExtension : IContainerExtension
    {
        readonly ContainerBuilder builder;

        public AutofacContainerExtension(ContainerBuilder builder)
        {
            this.builder = builder;
            // View models are not registered: any concrete class that is no Xamarin.Forms object
            // is made on demand.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(t => !typeof(BindableObject).IsAssignableFrom(t)));
        }

        public IContainer Instance { get; private set; }

        public void Register<TFrom, TTo>() where TTo : TFrom => builder.RegisterType<TTo>().As<TFrom>();

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => builder.RegisterType<TTo>().As<TFrom>().SingleInstance();

        public void RegisterInstance<T>(T instance) where T : class => builder.RegisterInstance(instance).As<T>();

        public void RegisterForNavigation<TView>() where TView : Page => builder.RegisterType<TView>().Named<Page>(typeof(TView).Name);

        public void FinalizeExtension() => Instance = builder.Build();

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, parameters.Select(p => new TypedParameter(p.Type, p.Instance)));

        public Page ResolvePage(string name) => Instance.ResolveOptionalNamed<Page>(name);
    }

    /// <summary>
    /// Sets up the container and its services in the constructor, then calls OnInitialized.
    /// Xamarin.Forms' DependencyService is left as it is (the app passes false).
    /// </summary>
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null, bool setFormsDependencyResolver = false)
        {
            Container = CreateContainerExtension();
            Container.RegisterInstance<IContainerExtension>(Container);
            Container.Register<INavigationService, PageNavigationService>();
            Container.RegisterSingleton<IPageDialogService, PageDialogService>();
            Container.RegisterSingleton<IDeviceService, DeviceService>();
            initializer?.RegisterTypes(Container);
            RegisterTypes(Container);
            Container.FinalizeExtension();
            NavigationService = (INavigationService)Container.Resolve(typeof(INavigationService));
            OnInitialized();
        }

        public IContainerExtension Container { get; }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected virtual IContainerExtension CreateContainerExtension() => new AutofacContainerExtension(new ContainerBuilder());
    }
}
