/*
 * Reports internet reachability from Xamarin.Essentials Connectivity, either as a current value or
 * as an observable stream.
 */
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace BELBEVIO.Device
{
    public class NetworkImpl : INetwork
    {
        /// <summary>
        /// Only NetworkAccess.Internet counts as available. Constrained or local-only access gives
        /// false.
        /// </summary>
        public bool IsAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public IObservable<bool> WhenStatusChanged()
        {
            // Each subscription attaches its own ConnectivityChanged handler, and disposing the
            // subscription removes that handler.
            return Observable
                .Create<bool>(ob =>
                {
                    EventHandler<ConnectivityChangedEventArgs> handler = (object sender, ConnectivityChangedEventArgs args) =>
                    {
                        ob.OnNext(args.NetworkAccess == NetworkAccess.Internet);
                    };
                    Connectivity.ConnectivityChanged += handler;
                    return () => Connectivity.ConnectivityChanged -= handler;
                })
                .StartWith(IsAvailable);
        }
    }
}
