using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Applies the culture, then gives the window a new MainPage so the web view reloads in it.
/// </summary>
public class MauiAppRestartService : IAppRestartService
{
    private readonly LocalizationService _localization;

    public MauiAppRestartService(LocalizationService localization)
    {
        _localization = localization;
    }

    public void RestartWithNewCulture(string cultureCode)
    {
        _localization.SetLanguage(cultureCode, save: false, notifyChanged: false);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window != null)
            {
                window.Page = new MainPage();
            }
        });
    }
}
