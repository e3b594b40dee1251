/*
 * Exercises the device services from DeviceModule, each test resolving them from a fresh Autofac
 * container that pairs the module with a localizer returning keys unchanged. Settings are checked
 * for constant defaults, change notifications and persistence in settings.json. The profile is
 * checked for its sign-in and sign-out streams and for a stored user that outlives the instance.
 * Local storage, the network status stream and the biometric prompt are covered too. Tests share
 * app-data files, so each one first clears the state it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.Settings;
using Autofac;
using BELBEVIO.Device;
using BELBEVIO.Device.Impl;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Xunit;

namespace BELBEVIO.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Echoing keys and enum names lets the biometrics test compare the prompt text with the
        /// resource keys themselves.
        /// </summary>
        class Words : ILocalize
        {
            public string this[string key] => key;
            public string GetEnumValue(Enum value) => value.ToString();
        }

        /// <summary>
        /// Every call yields an independent container, so any state seen across two builds must
        /// come from persisted storage.
        /// </summary>
        static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new DeviceModule());
            builder.RegisterType<Words>().As<ILocalize>();
            return builder.Build();
        }

        [Fact]
        public void SettingsStartFromConstantsAndKeepChangesForANewBind()
        {
            // Without this delete, a settings file left by an earlier run would make the default
            // assertions fail.
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "settings.json"));
            var settings = Build().Resolve<IAppSettings>();
            Assert.Equal(Constants.BaseApiUri, settings.BaseApiUri);
            Assert.Equal(7, settings.MinimumDaysBeforeAskingForRating);
            Assert.False(settings.HasAcceptedDataPrivacy);

            var changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            settings.BaseApiUri = "http://127.0.0.1:9/v1";
            settings.HasAcceptedDataPrivacy = true;
            // The repeated identical assignment raises no second event, which is why only two
            // names are recorded.
            settings.HasAcceptedDataPrivacy = true;
            Assert.Equal(new[] { "BaseApiUri", "HasAcceptedDataPrivacy" }, changed);

            // The second container reads the file the first wrote; FaqUri was never set, so it
            // still equals the constant.
            var again = Build().Resolve<IAppSettings>();
            Assert.Equal("http://127.0.0.1:9/v1", again.BaseApiUri);
            Assert.True(again.HasAcceptedDataPrivacy);
            Assert.Equal(Constants.FaqUri, again.FaqUri);
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "settings.json"));
        }

        [Fact]
        public async Task ProfileKeepsTheUserAndPublishesSignInAndOut()
        {
            var profile = Build().Resolve<IProfile>();
            // Signing out first clears any user stored by another test, so the Refresh below fails
            // and SignIn succeeds.
            await profile.SignOut();
            var signedIn = new List<UserInfo>();
            var signedOut = new List<(UserInfo, SignOutReason)>();
            using var a = profile.WhenUserSignedIn().Subscribe(signedIn.Add);
            using var b = profile.WhenUserSignedOut().Subscribe(signedOut.Add);

            await Assert.ThrowsAsync<ArgumentException>(() => profile.Refresh(new UserInfo { Email = "x@example.com" }));
            await profile.SignIn(new UserInfo { Email = "ann@example.com", FirstName = "Ann" });
            Assert.Equal("ann@example.com", signedIn.Single().Email);
            // A second SignIn while a user is already signed in is rejected.
            await Assert.ThrowsAsync<ArgumentException>(() => profile.SignIn(new UserInfo { Email = "bob@example.com" }));

            // A ProfileImpl created outside the container still finds Ann, showing the user is
            // kept in storage.
            var restarted = new ProfileImpl();
            Assert.Equal("Ann", (await restarted.GetUser()).FirstName);
            await profile.Refresh(new UserInfo { Email = "ann@example.com", FirstName = "Anne" });
            Assert.Equal("Anne", (await new ProfileImpl().GetUser()).FirstName);

            await profile.SignOut(SignOutReason.TokenExpired);
            Assert.Equal(("ann@example.com", SignOutReason.TokenExpired), (signedOut.Last().Item1.Email, signedOut.Last().Item2));
            Assert.Null(await new ProfileImpl().GetUser());
            // Signing out with nobody signed in still publishes, and the default reason is
            // UserLoggingOut.
            await profile.SignOut();
            Assert.Equal(SignOutReason.UserLoggingOut, signedOut.Last().Item2);
        }

        [Fact]
        public void LocalStorageStoresReadsAndDeletes()
        {
            var storage = new LocalStorageImpl();
            storage.Set(new RateInfo { CurrentCount = 3 }, "Rate-test");
            Assert.Equal(3, storage.Get<RateInfo>("Rate-test").CurrentCount);
            // Storing null deletes the file, and reading a missing key gives null.
            storage.Set(null, "Rate-test");
            Assert.False(File.Exists(storage.ToPath("Rate-test")));
            Assert.Null(storage.Get<RateInfo>("Rate-test"));
            // A whitespace-only file also reads as null instead of throwing.
            File.WriteAllText(storage.ToPath("Rate-test"), " ");
            Assert.Null(storage.Get<RateInfo>("Rate-test"));
        }

        [Fact]
        public void NetworkGivesTheCurrentStatusThenEachChange()
        {
            var network = Build().Resolve<INetwork>();
            var seen = new List<bool>();
            // Going offline before subscribing shows that the subscription first emits the current
            // status, false.
            Connectivity.Switch(false);
            using (network.WhenStatusChanged().Subscribe(seen.Add))
            {
                Assert.False(network.IsAvailable);
                Connectivity.Switch(true);
                Assert.True(network.IsAvailable);
            }
            // These changes come after disposal, so seen holds only the initial false and the one
            // true.
            Connectivity.Switch(false);
            Connectivity.Switch(true);
            Assert.Equal(new[] { false, true }, seen);
        }

        [Fact]
        public async Task BiometricsIsTrueOnlyForARecognizedFinger()
        {
            var biometrics = Build().Resolve<IBiometrics>();
            Assert.True(await biometrics.IsAvailable());
            // The request is not awaited yet, so the prompt can be inspected and then answered.
            var request = biometrics.Request();
            Assert.Equal("BiometricRequestReason", CrossFingerprint.Current.Prompt.Reason);
            Assert.Equal("Cancel", CrossFingerprint.Current.Prompt.CancelTitle);
            CrossFingerprint.Current.Answer(false);
            Assert.False(await request);
            request = biometrics.Request();
            CrossFingerprint.Current.Answer(true);
            Assert.True(await request);
        }
    }
}
