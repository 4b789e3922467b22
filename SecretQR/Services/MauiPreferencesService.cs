/*
 * Maps IPreferencesService onto Essentials Preferences, one call for each method, with arguments
 * passed unchanged.
 */
using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiPreferencesService : IPreferencesService
{
    public T Get<T>(string key, T defaultValue) => Preferences.Default.Get(key, defaultValue);

    public void Set<T>(string key, T value) => Preferences.Default.Set(key, value);
}
