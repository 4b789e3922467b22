using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Biometric sign-in over the platform's own API. Where none is built, it is not available and
/// never authenticates.
/// </summary>
public class BiometricAuthService : IBiometricAuthService
{
    public Task<bool> IsBiometricAvailableAsync() => Task.FromResult(false);

    public Task<BiometricAuthResult> AuthenticateAsync(string reason) =>
        Task.FromResult(new BiometricAuthResult
        {
            IsAuthenticated = false,
            ErrorMessage = "この端末では生体認証を利用できません"
        });
}
