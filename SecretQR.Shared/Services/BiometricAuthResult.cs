/*
 * Holds the outcome of a biometric check: a success flag and optional error text.
 */
namespace SecretQR.Shared.Services;

public class BiometricAuthResult
{
    public bool IsAuthenticated { get; set; }
    public string? ErrorMessage { get; set; }
}
