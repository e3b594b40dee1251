// Stand-in for the phone: starts Xamarin.Forms on the main loop and the real App with the
// platform head's services, then reads commands from standard input, one a line, and prints the
// screen after each.
using System;
using System.IO;
using Acr.Settings;
using BELBEVIO.Device.Impl;
using BELBEVIO.Host.Platform;

namespace BELBEVIO.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string api = null, platform = "iOS";
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (args[i] != "--api" && args[i] != "--data" && args[i] != "--platform"))
                {
                    Console.Error.WriteLine("usage: Host [--api URL] [--data DIR] [--platform iOS|Android]");
                    Console.Error.WriteLine("commands: " + Phone.Commands);
                    return 2;
                }
                if (args[i] == "--data")
                    Environment.SetEnvironmentVariable("BELBEVIO_DATA", Path.GetFullPath(value));
                else if (args[i] == "--api")
                    api = value;
                else
                    platform = value;
            }

            // Through the app's own settings binding, before the app reads them.
            if (api != null)
            {
                var settings = CrossSettings.Current.Bind<AppSettings>();
                settings.BaseApiUri = settings.BasePushApiUri = api;
            }

            var loop = HostForms.Init(platform);
            var initializer = new HostPlatformInitializer();
            loop.InvokeAsync(() => new App(initializer)).GetAwaiter().GetResult();
            var phone = new Phone(loop, initializer.Notifications);
            phone.Settle();
            Console.Write(phone.Show());

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line.Trim());
                if (!line.TrimStart().StartsWith("#"))
                    Console.Write(phone.Execute(line));
            }
            return 0;
        }
    }
}
