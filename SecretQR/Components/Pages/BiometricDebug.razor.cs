/*
 * Renders a debug page at /biometric-debug with device details from MAUI DeviceInfo, the stored
 * biometric setting, whether the injected IBiometricAuthService reports biometrics as available, a
 * button that runs a test authentication, and an in-app timestamped log. On initialization it
 * writes a header entry and then runs CheckBiometric. CheckBiometric and TestAuthentication each
 * set a busy flag and call StateHasChanged before awaiting the service, so the spinner and
 * disabled state appear during the wait. When the call ends they store the outcome and render
 * again. All handlers append to the shared debugLog through AddLog, and ClearLog resets the log
 * and the test result.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Devices;
using SecretQR.Services;
using SecretQR.Shared.Localization;
using SecretQR.Shared.Services;

namespace SecretQR.Components.Pages
{
    /// <summary>
    /// 生体認証デバッグページ
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/biometric-debug")]
    public class BiometricDebug : ComponentBase
    {
        [Microsoft.AspNetCore.Components.Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// Read on every render for the "enabled in settings" badge, so the badge follows the
        /// setting at render time rather than a cached copy.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private BiometricSettingsService BiometricSettings { get; set; } = null!;

        /// <summary>
        /// Only CheckBiometric and TestAuthentication call this service.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private IBiometricAuthService BiometricService { get; set; } = null!;

        /// <summary>
        /// True while CheckBiometric awaits the service; it replaces the availability badge with a
        /// spinner and disables the recheck button.
        /// </summary>
        private bool isChecking = false;
        /// <summary>
        /// Starts false, so the badge reads unavailable until the first check finishes; an
        /// exception during a check also forces it back to false.
        /// </summary>
        private bool biometricAvailable = false;
        /// <summary>
        /// True during TestAuthentication; it disables the test button and adds a spinner inside
        /// it.
        /// </summary>
        private bool isTesting = false;
        /// <summary>
        /// An empty value hides the result alert, and any non-empty value shows it.
        /// </summary>
        private string testResult = string.Empty;
        /// <summary>
        /// A Bootstrap alert modifier placed between "alert " and " mt-3" when the alert is
        /// rendered.
        /// </summary>
        private string testResultClass = string.Empty;
        /// <summary>
        /// Newline-separated entries built by AddLog; it keeps growing until ClearLog resets it.
        /// </summary>
        private string debugLog = string.Empty;

        /// <summary>
        /// Builds four cards in order (device info, biometric status, authentication test, debug
        /// log) followed by a hint box. Each sequence number is a fixed constant tied to its
        /// position, and Blazor diffs frames by these numbers, so each branch of a conditional
        /// (49/50, 55/56/57) uses its own number. Any new frame needs a number not used elsewhere
        /// in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            // PageTitle sets the document title rather than adding visible page content.
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => __builder2.AddMarkupContent(2, "生体認証デバッグ")));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container mt-4");
            __builder.AddMarkupContent(6, "<h3><span class=\"bi bi-bug\"></span> 生体認証デバッグ</h3>\r\n\r\n    ");

            // デバイス情報
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "card mt-3");
            __builder.AddMarkupContent(9, "<div class=\"card-header bg-info text-white\"><h5 class=\"mb-0\">デバイス情報</h5></div>\r\n        ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "card-body");
            __builder.OpenElement(12, "table");
            __builder.AddAttribute(13, "class", "table");
            __builder.OpenElement(14, "tr");
            __builder.AddMarkupContent(15, "<th>プラットフォーム:</th>\r\n                    ");
            __builder.OpenElement(16, "td");
            // Platform and DeviceType are rendered through ToString.
            __builder.AddContent(17, DeviceInfo.Platform);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n                ");
            __builder.OpenElement(19, "tr");
            __builder.AddMarkupContent(20, "<th>デバイスタイプ:</th>\r\n                    ");
            __builder.OpenElement(21, "td");
            __builder.AddContent(22, DeviceInfo.DeviceType);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n                ");
            __builder.OpenElement(24, "tr");
            __builder.AddMarkupContent(25, "<th>モデル:</th>\r\n                    ");
            __builder.OpenElement(26, "td");
            __builder.AddContent(27, DeviceInfo.Model);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n                ");
            __builder.OpenElement(29, "tr");
            __builder.AddMarkupContent(30, "<th>製造元:</th>\r\n                    ");
            __builder.OpenElement(31, "td");
            __builder.AddContent(32, DeviceInfo.Manufacturer);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n                ");
            __builder.OpenElement(34, "tr");
            __builder.AddMarkupContent(35, "<th>バージョン:</th>\r\n                    ");
            __builder.OpenElement(36, "td");
            __builder.AddContent(37, DeviceInfo.VersionString);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n\r\n    ");

            // 生体認証ステータス
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "card mt-3");
            __builder.AddMarkupContent(41, "<div class=\"card-header bg-primary text-white\"><h5 class=\"mb-0\">生体認証ステータス</h5></div>\r\n        ");
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "card-body");
            __builder.OpenElement(44, "table");
            __builder.AddAttribute(45, "class", "table");
            __builder.OpenElement(46, "tr");
            __builder.AddMarkupContent(47, "<th>設定で有効化:</th>\r\n                    ");
            __builder.OpenElement(48, "td");
            // The enabled/disabled badge comes straight from the settings service, independent of
            // the device check below.
            if (BiometricSettings.IsBiometricAuthEnabled)
            {
                __builder.AddMarkupContent(49, "<span class=\"badge bg-success\">有効</span>");
            }
            else
            {
                __builder.AddMarkupContent(50, "<span class=\"badge bg-secondary\">無効</span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\r\n                ");
            __builder.OpenElement(52, "tr");
            __builder.AddMarkupContent(53, "<th>デバイスで利用可能:</th>\r\n                    ");
            __builder.OpenElement(54, "td");
            // The spinner takes precedence, so the previous availability result is hidden while a
            // recheck runs.
            if (isChecking)
            {
                __builder.AddMarkupContent(55, "<div class=\"spinner-border spinner-border-sm\" role=\"status\"></div>");
            }
            else if (biometricAvailable)
            {
                __builder.AddMarkupContent(56, "<span class=\"badge bg-success\">利用可能</span>");
            }
            else
            {
                __builder.AddMarkupContent(57, "<span class=\"badge bg-danger\">利用不可</span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(58, "\r\n\r\n            ");
            __builder.OpenElement(59, "button");
            __builder.AddAttribute(60, "class", "btn btn-primary");
            // Creating the callback with this as receiver makes Blazor re-render the page after
            // CheckBiometric completes, in addition to its own StateHasChanged calls.
            __builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckBiometric));
            // Blazor omits a boolean attribute when its value is false, so the button is enabled
            // whenever isChecking is false.
            __builder.AddAttribute(62, "disabled", isChecking);
            __builder.AddMarkupContent(63, "<span class=\"bi bi-arrow-clockwise\"></span> 再チェック\r\n            ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n\r\n    ");

            // 認証テスト
            __builder.OpenElement(65, "div");
            __builder.AddAttribute(66, "class", "card mt-3");
            __builder.AddMarkupContent(67, "<div class=\"card-header bg-success text-white\"><h5 class=\"mb-0\">認証テスト</h5></div>\r\n        ");
            __builder.OpenElement(68, "div");
            __builder.AddAttribute(69, "class", "card-body");
            __builder.OpenElement(70, "button");
            __builder.AddAttribute(71, "class", "btn btn-success btn-lg w-100");
            __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TestAuthentication));
            __builder.AddAttribute(73, "disabled", isTesting);
            // The spinner is placed before the icon inside the same button and is shown only while
            // isTesting is true.
            if (isTesting)
            {
                __builder.AddMarkupContent(74, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
            }
            __builder.AddMarkupContent(75, "<span class=\"bi bi-fingerprint\"></span> 生体認証テスト\r\n            ");
            __builder.CloseElement();
            // TestAuthentication clears testResult at its start, so an old result disappears while
            // a new test runs.
            if (!string.IsNullOrEmpty(testResult))
            {
                __builder.OpenElement(76, "div");
                // For example, testResultClass "alert-danger" yields class "alert alert-danger
                // mt-3".
                __builder.AddAttribute(77, "class", "alert " + testResultClass + " mt-3");
                __builder.AddAttribute(78, "role", "alert");
                __builder.AddMarkupContent(79, "<strong>テスト結果:</strong><br>\r\n                    ");
                // AddContent inserts the text as content, not markup, so exception messages are
                // not interpreted as HTML.
                __builder.AddContent(80, testResult);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n\r\n    ");

            // デバッグログ
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "card mt-3");
            __builder.AddMarkupContent(84, "<div class=\"card-header bg-warning\"><h5 class=\"mb-0\">📋 デバッグログ（アプリ内）</h5></div>\r\n        ");
            __builder.OpenElement(85, "div");
            __builder.AddAttribute(86, "class", "card-body");
            __builder.OpenElement(87, "pre");
            // The pre element keeps the newlines that AddLog appends, and the 300px max height
            // with vertical scrolling keeps a long log inside the card.
            __builder.AddAttribute(88, "style", "max-height: 300px; overflow-y: auto; background: #f5f5f5; padding: 1rem; font-family: 'Consolas', monospace; font-size: 12px;");
            __builder.AddContent(89, debugLog);
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n            ");
            __builder.OpenElement(91, "button");
            __builder.AddAttribute(92, "class", "btn btn-secondary btn-sm");
            // ClearLog is synchronous and calls no StateHasChanged; the re-render after the event
            // callback shows the cleared log.
            __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLog));
            __builder.AddMarkupContent(94, "ログクリア");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(95, "\r\n\r\n    ");
            __builder.AddMarkupContent(96, "<div class=\"alert alert-info mt-3\"><strong>💡 ヒント：</strong> Visual Studioの出力ウィンドウで詳細ログを確認する場合：\r\n        <ol class=\"mb-0 mt-2\"><li>Visual Studio → <strong>表示</strong> → <strong>出力</strong></li>\r\n            <li>出力ウィンドウで <strong>Ctrl + F</strong> を押す</li>\r\n            <li><code>=====</code> または <code>生体認証</code> で検索</li>\r\n            <li>F3キーで次の検索結果へジャンプ</li></ol></div>");
            __builder.CloseElement();
        }

        /// <summary>
        /// Blazor renders once the first incomplete await is reached, and CheckBiometric has
        /// already set isChecking and called StateHasChanged by then.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            AddLog("===== デバッグページ初期化 =====");
            await CheckBiometric();
        }

        /// <summary>
        /// Runs at initialization and from the recheck button. The log entries and StateHasChanged
        /// come before the await so the spinner and platform details appear while the service call
        /// is pending.
        /// </summary>
        private async Task CheckBiometric()
        {
            isChecking = true;
            AddLog("生体認証の利用可否をチェック中...");
            AddLog($"プラットフォーム: {DeviceInfo.Platform}");
            AddLog($"デバイスタイプ: {DeviceInfo.DeviceType}");
            StateHasChanged();

            try
            {
                AddLog("IsBiometricAvailableAsync() 呼び出し...");
                biometricAvailable = await BiometricService.IsBiometricAvailableAsync();
                AddLog($"✅ チェック完了: {(biometricAvailable ? "利用可能" : "利用不可")}");
                
                // These entries are fixed hint text pointing to the output window; they report no
                // values read here.
                if (!biometricAvailable)
                {
                    AddLog("⚠️ 生体認証が利用できません");
                    AddLog("  出力ウィンドウで以下を確認してください:");
                    AddLog("  - CanAuthenticate(STRONG) / CanAuthenticate(WEAK) の結果");
                    AddLog("  - FingerprintManager の HW / Enrolled 値");
                    AddLog("  - PackageManager の Fingerprint / Face / Iris 値");
                    AddLog("  ※ すべてのフォールバックチェックの結果が出力されます");
                }
            }
            catch (Exception ex)
            {
                AddLog($"❌ エラー: {ex.GetType().Name}");
                AddLog($"   メッセージ: {ex.Message}");
                if (ex.InnerException != null)
                {
                    AddLog($"   内部例外: {ex.InnerException.Message}");
                }
                biometricAvailable = false;
            }

            // Reached after both the success path and the catch, which re-enables the recheck
            // button and hides the spinner.
            isChecking = false;
            StateHasChanged();
        }

        /// <summary>
        /// Clears any previous result and shows the busy state before awaiting the service. It then
        /// turns the returned IsAuthenticated and ErrorMessage, or a thrown exception, into
        /// testResult plus a matching alert class, and logs each step.
        /// </summary>
        private async Task TestAuthentication()
        {
            isTesting = true;
            testResult = string.Empty;
            
            AddLog("===== 認証テスト開始 =====");
            // Logs the local start time down to milliseconds using the yyyy-MM-dd HH:mm:ss.fff
            // format.
            AddLog($"時刻: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
            StateHasChanged();

            try
            {
                AddLog("AuthenticateAsync() 呼び出し...");
                // The string is the prompt text passed to the service for this test.
                var result = await BiometricService.AuthenticateAsync("テスト用の生体認証");
                
                AddLog($"AuthenticateAsync() 戻り値取得");
                AddLog($"IsAuthenticated: {result.IsAuthenticated}");
                
                if (result.IsAuthenticated)
                {
                    testResult = "✅ 認証成功！";
                    testResultClass = "alert-success";
                    AddLog("🎉 認証成功！");
                }
                else
                {
                    // On failure the service's ErrorMessage is embedded in both the alert text and
                    // the log.
                    testResult = $"❌ 認証失敗\n\nエラー詳細:\n{result.ErrorMessage}";
                    testResultClass = "alert-danger";
                    AddLog("❌ 認証失敗");
                    AddLog($"   エラーメッセージ: {result.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                // The alert shows the full stack trace, while the log below keeps only its first
                // line.
                testResult = $"❌ 例外発生\n\n例外タイプ: {ex.GetType().Name}\n\nメッセージ:\n{ex.Message}\n\nスタックトレース:\n{ex.StackTrace}";
                testResultClass = "alert-danger";
                AddLog($"❌ 例外発生: {ex.GetType().Name}");
                AddLog($"   メッセージ: {ex.Message}");
                // Split('\n')[0] keeps the first stack frame; if StackTrace is null, the ?.
                // operator yields null and the entry ends after the label.
                AddLog($"   スタックトレース: {ex.StackTrace?.Split('\n')[0]}");
            }

            AddLog("===== 認証テスト完了 =====");
            isTesting = false;
            StateHasChanged();
        }

        /// <summary>
        /// Prefixes local time as [HH:mm:ss.fff], so "done" at 14:03:07.250 becomes "[14:03:07.250]
        /// done" followed by a newline. It does not call StateHasChanged; new entries appear on the
        /// next render.
        /// </summary>
        private void AddLog(string message)
        {
            var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            debugLog += $"[{timestamp}] {message}\n";
        }

        /// <summary>
        /// Resets only the log and the test result; availability and busy flags are untouched. It
        /// then writes one entry, so the log is never blank right after a clear.
        /// </summary>
        private void ClearLog()
        {
            debugLog = string.Empty;
            testResult = string.Empty;
            AddLog("ログをクリアしました");
        }
    }
}
