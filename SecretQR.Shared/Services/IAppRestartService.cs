/*
 * Declares one operation that restarts the app for a culture code.
 */
namespace SecretQR.Shared.Services;

public interface IAppRestartService
{
    void RestartWithNewCulture(string cultureCode);
}
