/*
 * Declares language selection, a LanguageChanged event, the current language and supported
 * code-name pairs; SetLanguage saves and notifies by default.
 */
namespace SecretQR.Shared.Services;

public interface ILocalizationService
{
    void Initialize();
    void SetLanguage(string cultureCode, bool save = true, bool notifyChanged = true);
    event Action LanguageChanged;
    string CurrentLanguage { get; }
    void NotifyLanguageChanged();

    (string Code, string Name)[] SupportedLanguages { get; }
}
