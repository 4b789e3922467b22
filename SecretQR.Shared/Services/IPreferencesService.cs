namespace SecretQR.Shared.Services;

public interface IPreferencesService
{
    /// <summary>
    /// Returns defaultValue when nothing is stored under key.
    /// </summary>
    T Get<T>(string key, T defaultValue);
    void Set<T>(string key, T value);
}
