/*
 * Initialize chooses the startup language and applies it quietly, while SetLanguage applies any
 * culture code to the process and can also save it and raise LanguageChanged; both share
 * CurrentLanguage and the one Preferences key.
 */
using System.Globalization;
using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Keeps the app's language in Preferences and applies it as the current and default culture.
/// </summary>
public class LocalizationService : ILocalizationService
{
    private const string LanguageKey = "appLanguage";
    private const string FallbackLanguage = "en-US";

    /// <summary>
    /// The empty delegate lets LanguageChanged be invoked with no subscribers and no null check.
    /// </summary>
    public event Action LanguageChanged = delegate { };

    public string CurrentLanguage { get; private set; } = FallbackLanguage;

    public (string Code, string Name)[] SupportedLanguages { get; } =
    [
        ("ja-JP", "日本語"),
        ("en-US", "English")
    ];

    /// <summary>
    /// The saved language wins; else the device's when supported, else English. Nothing is saved
    /// or announced.
    /// </summary>
    public void Initialize()
    {
        var saved = Preferences.Default.Get(LanguageKey, string.Empty);
        var device = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Example: with nothing saved on a French device, the empty string matches no code, and
        // "fr" matches neither "ja" nor "en", so en-US is chosen.
        var code = SupportedLanguages.Any(l => l.Code == saved)
            ? saved
            : SupportedLanguages.Select(l => l.Code)
                .FirstOrDefault(c => new CultureInfo(c).TwoLetterISOLanguageName == device, FallbackLanguage);
        SetLanguage(code, save: false, notifyChanged: false);
    }

    public void SetLanguage(string cultureCode, bool save = true, bool notifyChanged = true)
    {
        var culture = new CultureInfo(cultureCode);
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // The default thread cultures make threads started later use this language too.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CurrentLanguage = cultureCode;

        if (save)
        {
            Preferences.Default.Set(LanguageKey, cultureCode);
        }

        if (notifyChanged)
        {
            NotifyLanguageChanged();
        }
    }

    public void NotifyLanguageChanged() => LanguageChanged();
}
