// Stand-in for Plugin.Fingerprint, the phone's fingerprint sensor. Availability and each answer
// are given by whoever drives it: the host's "finger yes|no" command, or a test.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed,
        NotAvailable
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string reason) => Reason = reason;

        public string Reason { get; }

        public string CancelTitle { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static Sensor Current { get; } = new Sensor();
    }

    public class Sensor : IFingerprint
    {
        TaskCompletionSource<FingerprintAuthenticationResult> pending;

        public bool Available { get; set; } = true;

        // The prompt on screen while a request waits for its answer; null when none.
        public AuthenticationRequestConfiguration Prompt { get; private set; }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Available);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            if (!Available)
                return Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable });
            pending = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            Prompt = authRequestConfig;
            return pending.Task;
        }

        // A finger that the sensor knows (true) or not (false).
        public bool Answer(bool recognized)
        {
            var waiting = pending;
            if (waiting == null)
                return false;
            pending = null;
            Prompt = null;
            waiting.SetResult(new FingerprintAuthenticationResult
            {
                Status = recognized ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
            });
            return true;
        }
    }
}
