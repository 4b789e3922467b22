// Stand-in for the Plugin.MauiMtAdmob package, which is not served here. It holds what MainPage,
// QRScannerPage and MauiProgram use. An ad service is not rebuilt: the SDK never reports itself
// initialised, no banner can load, and no ad is ever shown.
namespace Plugin.MauiMtAdmob
{
    public interface IMauiMTAdmob
    {
        event EventHandler? OnMobileAdsInitialized;
        bool CanLoadBanners { get; }
    }

    public static class CrossMauiMTAdmob
    {
        public static IMauiMTAdmob Current { get; } = new NoAds();

        private sealed class NoAds : IMauiMTAdmob
        {
            public event EventHandler? OnMobileAdsInitialized { add { } remove { } }
            public bool CanLoadBanners => false;
        }
    }

    public static class MauiMTAdmobAppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiMTAdmob(this MauiAppBuilder builder) => builder;
    }
}

namespace Plugin.MauiMtAdmob.Controls
{
    public enum LocationMode { None }

    public enum TestDeviceIdType { None }

    public class MTAdView : View
    {
        public string? AdsId { get; set; }

        public event EventHandler AdsLoaded { add { } remove { } }

        public void LoadAd()
        {
        }
    }
}
