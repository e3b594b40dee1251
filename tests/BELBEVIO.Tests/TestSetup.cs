using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app's state is process-wide (the data folder, the phone's radio, the shared profile), so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELBEVIO.Tests
{
    static class TestSetup
    {
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "belbevio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("BELBEVIO_DATA", dir);
        }
    }
}
