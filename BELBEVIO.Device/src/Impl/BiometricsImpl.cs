/*
 * Wraps the Plugin.Fingerprint singleton behind IBiometrics and shows prompt texts taken from
 * ILocalize. It checks whether biometrics are available and reduces an authentication attempt to
 * true or false.
 */
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Threading.Tasks;

namespace BELBEVIO.Device.Impl
{
    public class BiometricsImpl : IBiometrics
    {
        private readonly IFingerprint bio;
        private readonly ILocalize localize;
        public BiometricsImpl(ILocalize localize)
        {
            this.localize = localize;
            this.bio = CrossFingerprint.Current;
        }
        /// <summary>
        /// Passing false allows no alternative, non-biometric authentication, so this reports only
        /// whether biometrics themselves can be used.
        /// </summary>
        public Task<bool> IsAvailable() => bio.IsAvailableAsync(false);
        public async Task<bool> Request()
        {
            var result = await bio.AuthenticateAsync(new AuthenticationRequestConfiguration(this.localize["BiometricRequestReason"])
            {
                CancelTitle = this.localize["Cancel"]
            });
            // Any status other than Succeeded, such as a cancel or a failure, gives false.
            return result.Status == FingerprintAuthenticationResultStatus.Succeeded;
        }
    }
}
