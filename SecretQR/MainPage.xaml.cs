using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Plugin.MauiMtAdmob;

namespace SecretQR;

/// <summary>
/// 広告を表示するメインページクラス
/// </summary>
public partial class MainPage : ContentPage
{
	private bool _adBannerLoadStarted;

	public MainPage()
	{
		try
		{
			InitializeComponent();
			SetupAdMobAndroidFix();
			blazorWebView.BlazorWebViewInitializing += OnBlazorWebViewInitializing;
			blazorWebView.BlazorWebViewInitialized += OnBlazorWebViewInitialized;
			blazorWebView.UrlLoading += OnUrlLoading;
		}
		catch (Exception ex)
		{
			System.Diagnostics.Debug.WriteLine($"[MainPage] 例外: {ex.GetType().Name} - {ex.Message}");
			System.Diagnostics.Debug.WriteLine($"[MainPage] スタック: {ex.StackTrace}");
			if (ex.InnerException != null)
			{
				System.Diagnostics.Debug.WriteLine($"[MainPage] 内部例外: {ex.InnerException.GetType().Name} - {ex.InnerException.Message}");
				System.Diagnostics.Debug.WriteLine($"[MainPage] 内部スタック: {ex.InnerException.StackTrace}");
			}
			throw;
		}
	}

	/// <summary>
	/// AdMob Android対策
	/// 既存のAndroidManifest.xmlの設定を使用し、実行時は確認ログのみ出力
	/// </summary>
	private void SetupAdMobAndroidFix()
	{
#if ANDROID && !THIRD_AD
		try
		{
			System.Diagnostics.Debug.WriteLine("[AdMob-Android-Fix] Android実行時設定を確認中...");

			// 既存のAndroidManifestを使用する場合、このコードは実行時の確認のみ
			// 実際の設定はAndroidManifest.xmlで行われている
			System.Diagnostics.Debug.WriteLine("[AdMob-Android-Fix] 既存のAndroidManifestを使用（SupportedCulture=ja-JP）");
			System.Diagnostics.Debug.WriteLine("[AdMob-Android-Fix] 実行時の追加設定: 不要");
		}
		catch (Exception ex)
		{
			System.Diagnostics.Debug.WriteLine($"[AdMob-Android-Fix] エラー: {ex.Message}");
			System.Diagnostics.Debug.WriteLine($"[AdMob-Android-Fix] スタックトレース: {ex.StackTrace}");
		}
#endif
	}

	/// <summary>
	/// BlazorWebView初期化開始時の処理
	/// </summary>
	private void OnBlazorWebViewInitializing(object? sender, BlazorWebViewInitializingEventArgs e)
	{
	}

	/// <summary>
	/// BlazorWebView初期化完了時の処理
	/// </summary>
	private void OnBlazorWebViewInitialized(object? sender, BlazorWebViewInitializedEventArgs e)
	{
	}

	/// <summary>
	/// URL読み込み時の処理（外部リンクの処理）
	/// </summary>
	private void OnUrlLoading(object? sender, UrlLoadingEventArgs e)
	{
	}

	/// <summary>
	/// ページ表示時にadBannerを表示する
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();

		if (!_adBannerLoadStarted)
		{
			_adBannerLoadStarted = true;
			DeferAdBannerLoad();
		}
		else
		{
			// 2回目以降：OnAppearing では再読み込みしない
		}
	}

	/// <summary>
	/// ページが非表示になる時の処理
	/// </summary>
	protected override void OnDisappearing()
	{
		base.OnDisappearing();
	}

	/// <summary>
	/// 広告を遅延読み込み
	/// 広告SDKの初期化完了（イベントまたはポーリング）を待ってから読み込み、
	/// 読み込まれない場合は間隔を延ばしながら再試行する
	/// </summary>
	private void DeferAdBannerLoad()
	{
		var sdkReady = new TaskCompletionSource<bool>();
		CrossMauiMTAdmob.Current.OnMobileAdsInitialized += (s, e) => sdkReady.TrySetResult(true);
		if (CrossMauiMTAdmob.Current.CanLoadBanners)
		{
			sdkReady.TrySetResult(true);
		}

		_ = Task.Run(async () =>
		{
			var adLoaded = false;
			EventHandler onAdsLoaded = (s, e) => adLoaded = true;

			// 初期化イベントを取りこぼした場合に備えてポーリング（最大30秒）
			var pollTask = Task.Run(async () =>
			{
				for (int i = 0; i < 60; i++)
				{
					if (CrossMauiMTAdmob.Current.CanLoadBanners)
					{
						return true;
					}
					if (i % 10 == 0)
					{
						System.Diagnostics.Debug.WriteLine($"[MainPage] AdMob初期化待ち: {i}");
					}
					await Task.Delay(500);
				}
				return false;
			});

			var completed = await Task.WhenAny(sdkReady.Task, pollTask);
			if (!CrossMauiMTAdmob.Current.CanLoadBanners && !(completed == sdkReady.Task && sdkReady.Task.Result))
			{
				return;
			}

			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				System.Diagnostics.Debug.WriteLine("[MainPage] AdMob初期化完了 - 広告読み込み開始");
			});

			int retryDelaySec = 3;
			adLoaded = false;
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				adBanner.AdsLoaded += onAdsLoaded;
			});

			for (int attempt = 0; attempt <= 5 && !adLoaded; attempt++)
			{
				if (attempt == 0)
				{
					await Task.Delay(1000);
				}
				else
				{
					await Task.Delay(retryDelaySec * 1000);
					retryDelaySec = Math.Min(retryDelaySec * 2, 30);
				}

				if (adLoaded)
				{
					break;
				}

				await MainThread.InvokeOnMainThreadAsync(() =>
				{
					try
					{
						if (adBanner?.Handler != null)
						{
							adBanner.LoadAd();
						}
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.WriteLine($"[MainPage] AdMob読み込みエラー: {ex.Message}");
					}
				});

				// 読み込み完了を最大10秒待機
				for (int w = 0; w < 20 && !adLoaded; w++)
				{
					await Task.Delay(500);
				}
			}

			System.Diagnostics.Debug.WriteLine($"[MainPage] AdMob読み込み結果: {adLoaded}");
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				adBanner.AdsLoaded -= onAdsLoaded;
			});
		});
	}
}
