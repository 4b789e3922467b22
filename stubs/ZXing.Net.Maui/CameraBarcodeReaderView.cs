// Stand-in for the ZXing.Net.Maui.Controls package, which is not served here. It holds what
// QRScannerPage and MauiProgram use. A camera is a device and this machine has none: the view
// never detects a code, so BarcodesDetected is never raised.
namespace ZXing.Net.Maui
{
    public enum BarcodeFormats
    {
        All
    }

    public class BarcodeReaderOptions
    {
        public BarcodeFormats Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
        public string? CharacterSet { get; set; }
    }

    public class BarcodeResult
    {
        public string Value { get; init; } = string.Empty;
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeResult[] Results { get; init; } = [];
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public bool IsDetecting { get; set; }
        public bool IsTorchOn { get; set; }
        public BarcodeReaderOptions Options { get; set; } = new();

#pragma warning disable CS0067 // no camera here, so no code is ever detected
        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;
#pragma warning restore CS0067
    }

    public static class BarcodeReaderAppBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
