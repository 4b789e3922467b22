namespace SecretQR.Shared.Services;

/// <summary>
/// Service for managing biometric authentication settings
/// </summary>
public interface IBiometricSettingsService
{
    /// <summary>
    /// Whether biometric authentication is enabled by the user
    /// </summary>
    bool IsBiometricAuthEnabled { get; set; }

}
