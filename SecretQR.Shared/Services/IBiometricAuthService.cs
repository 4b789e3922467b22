namespace SecretQR.Shared.Services;

/// <summary>
/// Platform-specific biometric authentication service
/// </summary>
public interface IBiometricAuthService
{
    /// <summary>
    /// Check if biometric authentication is available on this device
    /// </summary>
    Task<bool> IsBiometricAvailableAsync();

    /// <summary>
    /// Authenticate the user using platform biometric (FaceID, TouchID, Windows Hello, etc.)
    /// </summary>
    /// <param name="reason">The reason shown to the user for authentication</param>
    /// <returns>The result of the authentication attempt</returns>
    Task<BiometricAuthResult> AuthenticateAsync(string reason);
}
