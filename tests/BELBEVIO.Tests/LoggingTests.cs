/*
 * Checks that AppCenterLogger, a singleton, starts App Center with Analytics and Crashes. It
 * mirrors the profile's sign-in and sign-out into the user id and Email property and forwards
 * events and exceptions. The check compares the lines App Center writes to its log, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using BELBEVIO.Device.Impl;
using BELBEVIO.Logging.AppCenter;
using Microsoft.AppCenter;
using Xunit;

namespace BELBEVIO.Tests
{
    public class LoggingTests
    {
        [Fact]
        public async Task LoggerFollowsTheUserAndRecordsCrashesAndEvents()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new DeviceModule());
            // A profile of its own: the apps of other tests keep their loggers on the shared one.
            builder.RegisterInstance<IProfile>(new ProfileImpl());
            builder.RegisterType<AppCenterLogger>().As<ILogger>().SingleInstance();
            var container = builder.Build();
            var profile = container.Resolve<IProfile>();
            // The sign-out and log deletion happen before the logger is resolved, so the log
            // starts with the Start line and holds only this test's calls.
            await profile.SignOut();
            File.Delete(AppCenter.LogPath);

            // The logger is resolved before SignIn so that its subscription sees the sign-in.
            var logger = container.Resolve<ILogger>();
            await profile.SignIn(new UserInfo { Email = "ann@example.com" });
            logger.WriteEvent("Opened", new Dictionary<string, string> { ["Page"] = "Timeline" });
            logger.WriteCrash(new InvalidOperationException("boom"));
            // Signing out clears the Email property to an empty value.
            await profile.SignOut();

            Assert.Equal(new[]
            {
                "Start Analytics,Crashes",
                "SetUserId ann@example.com",
                "SetCustomProperties Email=ann@example.com",
                "TrackEvent Opened Page=Timeline",
                "TrackError InvalidOperationException: boom",
                "SetCustomProperties Email=",
            }, File.ReadAllLines(AppCenter.LogPath));
        }
    }
}
