/*
 * Network state, read once through IsAvailable or followed as a stream of status changes.
 */
using System;
using System.Reactive;

namespace BELBEVIO.Device
{
    public interface INetwork
    {
        bool IsAvailable { get; }
        IObservable<bool> WhenStatusChanged();
    }
}
