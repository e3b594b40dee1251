// Stand-in for the phone: starts Xamarin.Forms on the main loop and the real App with the
// platform head's services. (The console that drives it comes later.)
using System;
using BELBEVIO.Host.Platform;

namespace BELBEVIO.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var loop = HostForms.Init();
            loop.InvokeAsync(() => new App(new HostPlatformInitializer())).GetAwaiter().GetResult();
            Console.In.ReadToEnd();
        }
    }
}
