using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class BiometricSettingsService : IBiometricSettingsService
{
    private const string EnabledKey = "biometricAuthEnabled";

    /// <summary>
    /// Off until the user turns it on in Configuration.
    /// </summary>
    public bool IsBiometricAuthEnabled
    {
        get => Preferences.Default.Get(EnabledKey, false);
        set => Preferences.Default.Set(EnabledKey, value);
    }
}
