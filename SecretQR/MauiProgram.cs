using System;
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Handlers;
using Plugin.MauiMtAdmob;
using ZXing.Net.Maui.Controls;
using SecretQR.Services;
using SecretQR.Shared.Services;
using SecretQR.Pages;

namespace SecretQR;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		try
		{
			Console.WriteLine("===== MauiProgram: CreateMauiApp開始 =====");
			var builder = MauiApp.CreateBuilder();
			Console.WriteLine("MauiProgram: Builder作成完了");

			builder
				.UseMauiApp<App>()
				.UseBarcodeReader()    // スキャナー用：早期初期化
				.UseMauiMTAdmob()     // 広告用
					.ConfigureFonts(fonts =>
					{
						fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
					});
			Console.WriteLine("MauiProgram: UseMauiApp設定完了");

			// BlazorWebView設定
			builder.Services.AddMauiBlazorWebView();
#if IOS
			builder.ConfigureMauiHandlers(handlers =>
				handlers.AddHandler<Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView, CustomBlazorWebViewHandler>());
#endif
			Console.WriteLine("MauiProgram: BlazorWebView追加完了");

			// QRスキャナーサービス登録
			builder.Services.AddSingleton<QRScannerService>();
			// Transient, so each navigation gets a new scanner page while the scanner service
			// stays a single shared instance.
			builder.Services.AddTransient<QRScannerPage>();
			Console.WriteLine("MauiProgram: QRスキャナーサービス登録完了");

			// Blazor Web App用の設定
			builder.Services.AddLocalization();
			builder.Services.AddSingleton<LocalizationService>();
			// The interface resolves to the same singleton as the concrete type, so code asking
			// for either shares one instance and one state.
			builder.Services.AddSingleton<ILocalizationService>(sp => sp.GetRequiredService<LocalizationService>());
			builder.Services.AddSingleton<EncryptionKeyService>();
			// Same forwarding as above: one key service instance whether injected by class or by
			// interface.
			builder.Services.AddSingleton<IEncryptionKeyService>(sp => sp.GetRequiredService<EncryptionKeyService>());

			// 生体認証サービスを登録
			Console.WriteLine("MauiProgram: 生体認証サービス登録開始");
			builder.Services.AddSingleton<IBiometricAuthService, BiometricAuthService>();
			builder.Services.AddSingleton<BiometricSettingsService>();
			// Forwards to the concrete singleton so settings changes are seen through both
			// registrations.
			builder.Services.AddSingleton<IBiometricSettingsService>(sp => sp.GetRequiredService<BiometricSettingsService>());
			Console.WriteLine("MauiProgram: 生体認証サービス登録完了");

			// MAUI サービス登録（Blazor から JS ブリッジ代替として使用）
			builder.Services.AddSingleton<IClipboardService, MauiClipboardService>();
			builder.Services.AddSingleton<IDeviceInfoService, MauiDeviceInfoService>();
			builder.Services.AddSingleton<IPreferencesService, MauiPreferencesService>();
			builder.Services.AddSingleton<IQRScannerLauncher, MauiQRScannerLauncher>();
			builder.Services.AddSingleton<IShareService, MauiShareService>();
			builder.Services.AddSingleton<IEmailService, MauiEmailService>();
			builder.Services.AddSingleton<IUrlLauncherService, MauiUrlLauncherService>();
			builder.Services.AddSingleton<IQRCodeStorageService, MauiQRCodeStorageService>();
			builder.Services.AddSingleton<IAppRestartService, MauiAppRestartService>();
			builder.Services.AddSingleton<IFileSaverService, MauiFileSaverService>();
			builder.Services.AddSingleton<IAesEncryptionService, DefaultAesEncryptionService>();

			Console.WriteLine("MauiProgram: Build開始");
			var app = builder.Build();
			Console.WriteLine("===== MauiProgram: Build完了 =====");

			// Initialize must run after Build, because the service only exists in the built
			// container, and before the first window appears.
			var localizationSvc = app.Services.GetRequiredService<ILocalizationService>();
			localizationSvc.Initialize();

			// 広告表示はページ表示時に遅延して読み込む（WebView完全ロード後・共通）
			// UseState(true) は呼ばない

			return app;
		}
		catch (Exception ex)
		{
			Console.WriteLine($"===== MauiProgram: CreateMauiAppエラー: {ex.Message} =====");
			Console.WriteLine($"スタックトレース: {ex.StackTrace}");
			if (ex.InnerException != null)
			{
				Console.WriteLine($"内部例外: {ex.InnerException.Message}");
				Console.WriteLine($"内部例外スタックトレース: {ex.InnerException.StackTrace}");
			}
			// Rethrows after logging; swallowing here would return no app and the platform host
			// would fail later with less detail.
			throw;
		}
	}
}
