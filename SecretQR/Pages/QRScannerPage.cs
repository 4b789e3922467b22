/*
 * Runs a camera-based QR and barcode scanner screen: a full-size camera area with overlay controls
 * sits above a fixed-height ad banner row. Each time the page appears it asks for camera
 * permission; when granted it rebuilds the reader view beneath the overlay, otherwise it shows an
 * alert and calls PopModalAsync. The _isProcessing flag lets only one detection through: that
 * result stops detection and goes to the scanner service. It is then either offered as a web link
 * to open or shown in a result card, and the page pops itself afterwards. Error paths clear the
 * flag and re-enable detection, and torch state is tracked so it can be switched off when the page
 * disappears.
 */
using SecretQR.Shared.Services;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.MauiMtAdmob.Controls;
using MTLocationMode = Plugin.MauiMtAdmob.Controls.LocationMode;
using MTTestDeviceIdType = Plugin.MauiMtAdmob.Controls.TestDeviceIdType;

namespace SecretQR.Pages;

/// <summary>
/// QR・バーコードスキャナーページ
/// 起動時から自動でスキャンを開始し、QR / バーコードを読み取る
/// </summary>
public class QRScannerPage : ContentPage
{
    /// <summary>
    /// Receives the content of every scan accepted by OnBarcodesDetected, whether or not it is a
    /// link.
    /// </summary>
    private readonly QRScannerService _scannerService;
    private readonly IPreferencesService _prefs;
    /// <summary>
    /// Null until InitializeCamera runs; replaced with a new instance on every appearance.
    /// </summary>
    private CameraBarcodeReaderView? _cameraView;
    /// <summary>
    /// Holds the camera view at index 0 with the overlay grid above it, because later children of a
    /// Grid draw on top.
    /// </summary>
    private Grid? _cameraContainer;
    private Grid? _overlayGrid;
    private Border? _resultFrame;
    private Label? _resultLabel;
    private Button? _torchButton;
    /// <summary>
    /// Mirrors the value this page last wrote to IsTorchOn, so toggling and the reset in
    /// OnDisappearing stay in step with the button colour.
    /// </summary>
    private bool _isTorchOn = false;
    /// <summary>
    /// Gate that stops repeated detection events from handling more than one code; set in
    /// OnBarcodesDetected, cleared on error paths and at the end of OnAppearing.
    /// </summary>
    private bool _isProcessing = false;

    public QRScannerPage(QRScannerService scannerService, IPreferencesService prefs)
    {
        _scannerService = scannerService;
        _prefs = prefs;

        Title = "QR・バーコードスキャン";
        BackgroundColor = Colors.Black;

        BuildUI();
    }

    private void BuildUI()
    {
        var titleLabel = new Label
        {
            Text = "QR・バーコードスキャン",
            TextColor = Colors.White,
            FontSize = 24,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };

        var instructionLabel = new Label
        {
            Text = "カメラにQRコードまたはバーコードをかざしてください",
            TextColor = Colors.White,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 0)
        };

        var headerLayout = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Children = { titleLabel, instructionLabel }
        };
        var headerOverlay = new Grid
        {
            VerticalOptions = LayoutOptions.Start,
            HeightRequest = 120,
            BackgroundColor = Color.FromArgb("#80000000"),
            Padding = 20
        };
        headerOverlay.Add(headerLayout);

        var scanFrame = CreateScanFrame();
        var controlGrid = CreateControlGrid();
        _resultFrame = CreateResultFrame();
        var adMobBanner = CreateTestAdMobBanner();

        // All four overlay children share one cell and are placed only by alignment: header at the
        // top, scan frame and result card centred, controls at the bottom.
        _overlayGrid = new Grid { VerticalOptions = LayoutOptions.Fill };
        _overlayGrid.Add(headerOverlay);
        _overlayGrid.Add(scanFrame);
        _overlayGrid.Add(controlGrid);
        _overlayGrid.Add(_resultFrame);

        // The star row gives the camera area all height the Auto row does not need; the Auto row
        // sizes itself to the 60-unit banner.
        var mainGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        // The camera view is not created here; InitializeCamera inserts it into this container
        // later, underneath the overlay.
        _cameraContainer = new Grid();
        _cameraContainer.Add(_overlayGrid);
        mainGrid.Add(_cameraContainer, 0, 0);
        mainGrid.Add(adMobBanner, 0, 1);

        Content = mainGrid;
    }

    private Border CreateScanFrame()
    {
        var frame = new Border
        {
            WidthRequest = 280,
            HeightRequest = 280,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Stroke = Colors.LimeGreen,
            BackgroundColor = Colors.Transparent,
            StrokeThickness = 2,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 },
            Padding = 0
        };

        // Each corner is drawn as an L from two BoxViews with the same alignment: a 30×4
        // horizontal bar and a 4×30 vertical bar.
        var cornerGrid = new Grid();
        
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 30, HeightRequest = 4, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start });
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 4, HeightRequest = 30, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start });
        
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 30, HeightRequest = 4, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start });
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 4, HeightRequest = 30, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start });
        
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 30, HeightRequest = 4, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End });
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 4, HeightRequest = 30, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End });
        
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 30, HeightRequest = 4, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End });
        cornerGrid.Add(new BoxView { Color = Colors.LimeGreen, WidthRequest = 4, HeightRequest = 30, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End });

        frame.Content = cornerGrid;
        return frame;
    }

    private Grid CreateControlGrid()
    {
        // The colour #60FFFFFF is the torch-off state; OnTorchButtonClicked and OnDisappearing
        // write the same value back, so changing it means changing all three places.
        _torchButton = new Button
        {
            Text = "💡",
            FontSize = 32,
            WidthRequest = 80,
            HeightRequest = 80,
            CornerRadius = 40,
            BackgroundColor = Color.FromArgb("#60FFFFFF"),
            TextColor = Colors.White
        };
        _torchButton.Clicked += OnTorchButtonClicked;

        var closeButton = new Button
        {
            Text = "✕",
            FontSize = 32,
            WidthRequest = 80,
            HeightRequest = 80,
            CornerRadius = 40,
            BackgroundColor = Color.FromArgb("#60FFFFFF"),
            TextColor = Colors.White
        };
        closeButton.Clicked += OnCloseButtonClicked;

        var buttonStack = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Spacing = 20,
            Children = { _torchButton, closeButton }
        };

        var controlGrid = new Grid
        {
            VerticalOptions = LayoutOptions.End,
            HeightRequest = 150,
            BackgroundColor = Color.FromArgb("#80000000"),
            Padding = 20
        };
        controlGrid.Add(buttonStack);

        return controlGrid;
    }

    private Border CreateResultFrame()
    {
        _resultLabel = new Label
        {
            FontSize = 16,
            TextColor = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.WordWrap,
            HorizontalTextAlignment = TextAlignment.Center
        };

        var closeBtn = new Button
        {
            Text = "閉じる",
            BackgroundColor = Colors.Green,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(30, 10)
        };
        // The result card's button and the bottom close button share one handler, so both just
        // close the page.
        closeBtn.Clicked += OnCloseButtonClicked;

        var stack = new VerticalStackLayout
        {
            Spacing = 15,
            Children =
            {
                new Label
                {
                    Text = "✅ スキャン成功",
                    FontSize = 24,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.Green,
                    HorizontalOptions = LayoutOptions.Center
                },
                _resultLabel,
                closeBtn
            }
        };

        // Starts hidden; ShowScanResult fills the label and makes it visible for non-link scans.
        return new Border
        {
            IsVisible = false,
            BackgroundColor = Color.FromArgb("#E0FFFFFF"),
            Padding = 20,
            Margin = 20,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Content = stack
        };
    }

    private View CreateTestAdMobBanner()
    {
        return new MTAdView
        {
            HeightRequest = 60,
            HorizontalOptions = LayoutOptions.Fill
        };
    }

    /// <summary>
    /// The method is async void, so the permission check runs after the page is already shown and
    /// any exception after the first await is not returned to a caller.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        var hasPermission = await CheckAndRequestCameraPermission();
        if (hasPermission)
        {
            // The reader view is rebuilt on every appearance, which also restarts detection after
            // OnDisappearing turned it off.
            InitializeCamera();
        }
        else
        {
            // パーミッション拒否時はアラート表示してページを閉じる
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The alert is shown on the first window's page, not on this page, before this
                // page is popped.
                var page = Application.Current?.Windows.FirstOrDefault()?.Page;
                if (page != null)
                {
                    await page.DisplayAlertAsync(
                        "カメラアクセスが必要です",
                        "QRコード・バーコードをスキャンするには、カメラへのアクセスを許可してください。",
                        "OK");
                }
                if (Navigation != null)
                {
                    await Navigation.PopModalAsync();
                }
            });
        }

        // Runs after the permission branch completes, so a page shown again accepts a new scan
        // even if a previous scan left the flag set.
        _isProcessing = false;
    }

    private void InitializeCamera()
    {
        if (_cameraContainer == null) return;

        // Tearing down the old view first matters: unhooking the handler keeps a discarded view
        // from calling OnBarcodesDetected, and removing it keeps two camera views from stacking.
        if (_cameraView != null)
        {
            _cameraView.IsDetecting = false;
            _cameraView.BarcodesDetected -= OnBarcodesDetected;
            _cameraContainer.Children.Remove(_cameraView);
            _cameraView = null;
        }

        // QR + バーコード（One/Two Dimension）対応
        _cameraView = new CameraBarcodeReaderView
        {
            IsDetecting = true,
            Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormats.All,
                AutoRotate = true,
                Multiple = false,
                TryHarder = false,
                TryInverted = true,
                CharacterSet = "UTF-8"
            }
        };
        _cameraView.BarcodesDetected += OnBarcodesDetected;

        // Inserting at index 0 keeps the overlay grid drawn on top of the camera image.
        _cameraContainer.Children.Insert(0, _cameraView);
    }

    private async Task<bool> CheckAndRequestCameraPermission()
    {
        try
        {
            // A new request is made only when the current status is not Granted; any exception
            // from either call is treated the same as a denial.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            return status == PermissionStatus.Granted;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Stops detection while the page is hidden. The torch is turned off only if this page turned
    /// it on, and the flag and the button's colour are reset so the button state matches on return.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_cameraView != null)
        {
            _cameraView.IsDetecting = false;
        }

        if (_isTorchOn && _cameraView != null)
        {
            _cameraView.IsTorchOn = false;
            _isTorchOn = false;
            if (_torchButton != null) _torchButton.BackgroundColor = Color.FromArgb("#60FFFFFF");
        }
    }

    /// <summary>
    /// バーコード/QR検出時の処理
    /// </summary>
    private async void OnBarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // Detection events can keep arriving until IsDetecting takes effect; this check drops them
        // once one code is being handled.
        if (_isProcessing) return;

        // 最初に検出したバーコードを取得
        var firstBarcode = e.Results?.FirstOrDefault();
        // An empty or missing result returns without setting the flag, so scanning simply
        // continues.
        if (firstBarcode == null || string.IsNullOrEmpty(firstBarcode.Value)) return;

        // Set before the first await so events raised while the dialog or result card is open are
        // ignored.
        _isProcessing = true;

        // カメラ検出を一旦停止
        if (_cameraView != null)
        {
            _cameraView.IsDetecting = false;
        }

        // View changes, alerts and navigation are done through the main thread.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var vibrateOnScan = _prefs.Get("vibrateOnScan", true);
                var playSoundOnScan = _prefs.Get("playSoundOnScan", true);

                var content = firstBarcode.Value;
                // The service is notified before the link check, so links and plain text are both
                // reported.
                _scannerService.NotifyQRCodeScanned(content);

                if (IsUrl(content))
                {
                    await HandleUrlScan(content);
                }
                else
                {
                    await ShowScanResult(content);
                }
            }
            catch (Exception)
            {
                // エラー時はスキャン継続可能に戻す
                _isProcessing = false;
                if (_cameraView != null)
                {
                    _cameraView.IsDetecting = true;
                }
            }
        });
    }

    /// <summary>
    /// Accepts only absolute http or https URIs: text without a scheme fails the Absolute parse,
    /// and an absolute URI with any other scheme parses but fails the scheme comparison, so both
    /// end up in ShowScanResult.
    /// </summary>
    private bool IsUrl(string text)
    {
        return Uri.TryCreate(text, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private async Task HandleUrlScan(string url)
    {
        try
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                // With both accept and cancel texts given, the result is true only when the user
                // taps 開く.
                var openUrl = await page.DisplayAlertAsync(
                    "🌐 URLが検出されました",
                    $"以下のURLをブラウザで開きますか？\n\n{url}",
                    "開く",
                    "キャンセル");

                if (openUrl)
                {
                    await Launcher.OpenAsync(new Uri(url));
                }
            }
            // After a short pause the page is popped whether the link was opened or the dialog was
            // cancelled.
            await Task.Delay(500);
            if (Navigation != null)
            {
                await Navigation.PopModalAsync();
            }
        }
        catch (Exception)
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                // On failure the user is told, and then the flag and detection are restored so
                // another code can be scanned on the same page.
                await page.DisplayAlertAsync("エラー", "URLを開くことができませんでした。", "OK");
            }
            _isProcessing = false;
            if (_cameraView != null)
            {
                _cameraView.IsDetecting = true;
            }
        }
    }

    private async Task ShowScanResult(string text)
    {
        try
        {
            if (_resultLabel != null && _resultFrame != null)
            {
                _resultLabel.Text = text;
                _resultFrame.IsVisible = true;
            }

            // The card stays visible for two seconds before the page pops itself; the card's close
            // button can pop it sooner.
            await Task.Delay(2000);
            if (Navigation != null)
            {
                await Navigation.PopModalAsync();
            }
        }
        catch (Exception)
        {
            // Restores scanning only if showing the card or popping failed.
            _isProcessing = false;
            if (_cameraView != null)
            {
                _cameraView.IsDetecting = true;
            }
        }
    }

    private void OnTorchButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            if (_cameraView == null || _torchButton == null) return;

            // The flag is flipped first and then written to the camera, so each tap alternates on
            // and off; gold marks the on state.
            _isTorchOn = !_isTorchOn;
            _cameraView.IsTorchOn = _isTorchOn;
            _torchButton.BackgroundColor = _isTorchOn
                ? Color.FromArgb("#FFD700")
                : Color.FromArgb("#60FFFFFF");
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// async void because it is an event handler; any navigation exception is caught and ignored.
    /// </summary>
    private async void OnCloseButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            if (Navigation != null)
            {
                await Navigation.PopModalAsync();
            }
        }
        catch (Exception)
        {
        }
    }
}
