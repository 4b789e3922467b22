using System.Diagnostics;
using SecretQR.Shared.Services;
#if ANDROID
using Android.Content.PM;
using Android.Hardware.Fingerprints;
using AndroidX.Biometric;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
#elif IOS
using LocalAuthentication;
#elif WINDOWS
using Windows.Security.Credentials.UI;
#endif

namespace SecretQR.Services;

/// <summary>
/// Biometric sign-in over the platform's own API: BiometricPrompt on Android, LAContext on iOS,
/// Windows Hello on Windows. Where none is built, it is not available and never authenticates.
/// </summary>
public class BiometricAuthService : IBiometricAuthService
{
#if ANDROID
    public Task<bool> IsBiometricAvailableAsync()
    {
        var context = Platform.AppContext;
        var manager = BiometricManager.From(context);
        var strong = manager.CanAuthenticate(BiometricManager.Authenticators.BiometricStrong);
        Debug.WriteLine($"[Biometric] CanAuthenticate(STRONG): {strong}");
        var weak = manager.CanAuthenticate(BiometricManager.Authenticators.BiometricWeak);
        Debug.WriteLine($"[Biometric] CanAuthenticate(WEAK): {weak}");
        if (strong == BiometricManager.BiometricSuccess || weak == BiometricManager.BiometricSuccess)
        {
            return Task.FromResult(true);
        }

        // Some devices answer CanAuthenticate wrongly; the older fingerprint API and the declared
        // hardware features are checked as fallbacks.
#pragma warning disable CA1422 // FingerprintManager is obsolete, kept as a fallback for older devices
        var fingerprint = context.GetSystemService(Android.Content.Context.FingerprintService) as FingerprintManager;
        var hardware = fingerprint?.IsHardwareDetected ?? false;
        var enrolled = fingerprint?.HasEnrolledFingerprints ?? false;
#pragma warning restore CA1422
        Debug.WriteLine($"[Biometric] FingerprintManager HW: {hardware}, Enrolled: {enrolled}");
        var packages = context.PackageManager!;
        var hasFingerprint = packages.HasSystemFeature(PackageManager.FeatureFingerprint);
        var hasFace = packages.HasSystemFeature(PackageManager.FeatureFace);
        var hasIris = packages.HasSystemFeature(PackageManager.FeatureIris);
        Debug.WriteLine($"[Biometric] PackageManager Fingerprint: {hasFingerprint}, Face: {hasFace}, Iris: {hasIris}");
        return Task.FromResult(hardware && enrolled);
    }

    public Task<BiometricAuthResult> AuthenticateAsync(string reason)
    {
        var result = new TaskCompletionSource<BiometricAuthResult>();
        if (Platform.CurrentActivity is not FragmentActivity activity)
        {
            result.SetResult(new BiometricAuthResult { ErrorMessage = "画面が準備できていません" });
            return result.Task;
        }

        var prompt = new BiometricPrompt(activity, ContextCompat.GetMainExecutor(activity), new PromptCallback(result));
        var info = new BiometricPrompt.PromptInfo.Builder()
            .SetTitle("Secret QR")
            .SetSubtitle(reason)
            .SetNegativeButtonText("キャンセル")
            .SetAllowedAuthenticators(BiometricManager.Authenticators.BiometricStrong | BiometricManager.Authenticators.BiometricWeak)
            .Build();
        activity.RunOnUiThread(() => prompt.Authenticate(info));
        return result.Task;
    }

    private sealed class PromptCallback(TaskCompletionSource<BiometricAuthResult> result) : BiometricPrompt.AuthenticationCallback
    {
        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult authResult) =>
            result.TrySetResult(new BiometricAuthResult { IsAuthenticated = true });

        public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
        {
            Debug.WriteLine($"[Biometric] Error {errorCode}: {errString}");
            result.TrySetResult(new BiometricAuthResult { ErrorMessage = errString.ToString() });
        }

        // A single failed match leaves the prompt open for another try, so it ends nothing here.
        public override void OnAuthenticationFailed() => Debug.WriteLine("[Biometric] No match");
    }
#elif IOS
    public Task<bool> IsBiometricAvailableAsync()
    {
        using var context = new LAContext();
        var available = context.CanEvaluatePolicy(LAPolicy.DeviceOwnerAuthenticationWithBiometrics, out var error);
        Debug.WriteLine($"[Biometric] CanEvaluatePolicy: {available} {error?.LocalizedDescription}");
        return Task.FromResult(available);
    }

    public async Task<BiometricAuthResult> AuthenticateAsync(string reason)
    {
        using var context = new LAContext();
        var (success, error) = await context.EvaluatePolicyAsync(LAPolicy.DeviceOwnerAuthenticationWithBiometrics, reason);
        return new BiometricAuthResult { IsAuthenticated = success, ErrorMessage = error?.LocalizedDescription };
    }
#elif WINDOWS
    public async Task<bool> IsBiometricAvailableAsync()
    {
        var availability = await UserConsentVerifier.CheckAvailabilityAsync();
        Debug.WriteLine($"[Biometric] Windows Hello: {availability}");
        return availability == UserConsentVerifierAvailability.Available;
    }

    public async Task<BiometricAuthResult> AuthenticateAsync(string reason)
    {
        var verification = await UserConsentVerifier.RequestVerificationAsync(reason);
        return verification == UserConsentVerificationResult.Verified
            ? new BiometricAuthResult { IsAuthenticated = true }
            : new BiometricAuthResult { ErrorMessage = verification.ToString() };
    }
#else
    public Task<bool> IsBiometricAvailableAsync() => Task.FromResult(false);

    public Task<BiometricAuthResult> AuthenticateAsync(string reason) =>
        Task.FromResult(new BiometricAuthResult
        {
            IsAuthenticated = false,
            ErrorMessage = "この端末では生体認証を利用できません"
        });
#endif
}
