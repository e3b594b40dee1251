/*
 * Key-based object storage; the class constraint on Get lets null serve as a result.
 */
using System;

namespace BELBEVIO.Device
{
    public interface ILocalStorageAccess
    {
        void Set(Object obj, string key);
        T Get<T>(string key) where T : class;
        string ToPath(string key);
    }
}
