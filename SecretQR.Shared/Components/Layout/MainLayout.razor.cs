/*
 * Keeps every routed page hidden behind a biometric check, then renders the sidebar and the page
 * body. OnInitializedAsync reads the settings flag and whether the device can do biometrics. It
 * then either marks the user as authenticated at once or runs StartAuthentication, which the retry
 * button also calls. BuildRenderTree reads the shared flags needsAuthentication, isAuthenticated,
 * isAuthenticating and authError to choose one of three gate screens or the normal layout. A
 * language-change event replaces the key on the body container so the routed page is rebuilt, and
 * Dispose removes that handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SecretQR.Shared.Components.Layout
{
    public class MainLayout : global::Microsoft.AspNetCore.Components.LayoutComponentBase, global::System.IDisposable
    {
    /// <summary>
    /// Set to true only after a successful prompt or when no check is required, and nothing here
    /// resets it, so once the gate opens it stays open for this component's lifetime.
    /// </summary>
    private bool isAuthenticated = false;
    // 確認が終わるまでは認証が必要とみなし、最初の描画でページ本体を表示しない
    private bool needsAuthentication = true;
    /// <summary>
    /// True only from the start of a prompt until its result or exception arrives; it is tested
    /// before authError, so the spinner screen wins while a prompt is running.
    /// </summary>
    private bool isAuthenticating = false;
    private bool authError = false;
    /// <summary>
    /// Shown under the spinner; errorMessage below is shown on the failure screen and is
    /// overwritten on each failure.
    /// </summary>
    private string authMessage = string.Empty;
    private string errorMessage = string.Empty;

    // UI言語切り替え時にOnInitializedを再トリガー
    private string languageKey = "body";

    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The page shows when isAuthenticated is true or needsAuthentication was turned off; with
        // the defaults (false, true) the gate covers the first render, which Blazor makes as soon
        // as OnInitializedAsync first awaits.
        if (!isAuthenticated && needsAuthentication)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "biometric-gate");
            // The bare attribute ties each element to this component's scoped stylesheet
            // selectors, and every element in this layout carries it.
            __builder.AddAttribute(2, "b-02nkbwiprr");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "biometric-content");
            __builder.AddAttribute(5, "b-02nkbwiprr");
            // Example: during a prompt isAuthenticating is true, giving the spinner; after a
            // rejected prompt it is false and authError true, giving the failure screen; before
            // any prompt both are false, giving the start button.
            if (isAuthenticating)
            {
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "text-center");
                __builder.AddAttribute(8, "b-02nkbwiprr");
                __builder.AddMarkupContent(9, "<div class=\"spinner-border text-primary mb-4\" role=\"status\" style=\"width: 4rem; height: 4rem;\" b-02nkbwiprr><span class=\"visually-hidden\" b-02nkbwiprr>認証中...</span></div>\r\n                    ");
                __builder.AddMarkupContent(10, "<h3 b-02nkbwiprr>生体認証中...</h3>\r\n                    ");
                __builder.OpenElement(11, "p");
                __builder.AddAttribute(12, "class", "mt-3 text-muted");
                __builder.AddAttribute(13, "b-02nkbwiprr");
                __builder.AddContent(14, authMessage);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (authError)
            {
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "text-center");
                __builder.AddAttribute(17, "b-02nkbwiprr");
                __builder.AddMarkupContent(18, "<div class=\"mb-4\" b-02nkbwiprr><span class=\"bi bi-shield-x text-danger\" style=\"font-size: 5rem;\" b-02nkbwiprr></span></div>\r\n                    ");
                __builder.AddMarkupContent(19, "<h3 class=\"text-danger\" b-02nkbwiprr>認証に失敗しました</h3>\r\n                    ");
                __builder.OpenElement(20, "p");
                __builder.AddAttribute(21, "class", "mt-3 fw-bold text-danger");
                __builder.AddAttribute(22, "b-02nkbwiprr");
                __builder.AddContent(23, errorMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(24, "\r\n                    ");
                __builder.OpenElement(25, "button");
                __builder.AddAttribute(26, "class", "btn btn-primary btn-lg mt-4");
                // Created with this component as receiver, so the layout re-renders once the retry
                // task finishes, in addition to the StateHasChanged calls inside
                // StartAuthentication.
                __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAuthentication));
                __builder.AddAttribute(28, "b-02nkbwiprr");
                __builder.AddMarkupContent(29, "<span class=\"bi bi-arrow-clockwise\" b-02nkbwiprr></span> 再試行\r\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "text-center");
                __builder.AddAttribute(32, "b-02nkbwiprr");
                __builder.AddMarkupContent(33, "<div class=\"mb-4\" b-02nkbwiprr><span class=\"bi bi-fingerprint text-primary\" style=\"font-size: 5rem;\" b-02nkbwiprr></span></div>\r\n                    ");
                __builder.AddMarkupContent(34, "<h2 class=\"mb-4\" b-02nkbwiprr>Secret QR</h2>\r\n                    ");
                __builder.AddMarkupContent(35, "<p class=\"mb-4 text-muted\" b-02nkbwiprr>このアプリを使用するには生体認証が必要です</p>\r\n                    ");
                __builder.OpenElement(36, "button");
                __builder.AddAttribute(37, "class", "btn btn-primary btn-lg");
                __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAuthentication));
                __builder.AddAttribute(39, "b-02nkbwiprr");
                __builder.AddMarkupContent(40, "<span class=\"bi bi-shield-check\" b-02nkbwiprr></span> 認証開始\r\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            // Returning here keeps the sidebar and Body out of the tree while the gate is shown,
            // so no routed page renders behind it.
            return;
        }

        __builder.OpenElement(41, "div");
        __builder.AddAttribute(42, "class", "page");
        __builder.AddAttribute(43, "b-02nkbwiprr");
        __builder.OpenElement(44, "div");
        __builder.AddAttribute(45, "class", "sidebar");
        __builder.AddAttribute(46, "b-02nkbwiprr");
        __builder.OpenComponent<global::SecretQR.Shared.Components.Layout.NavMenu>(47);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(48, "\r\n\r\n        ");
        __builder.OpenElement(49, "main");
        __builder.AddAttribute(50, "b-02nkbwiprr");
        __builder.OpenElement(51, "article");
        __builder.AddAttribute(52, "class", "content px-4");
        __builder.AddAttribute(53, "b-02nkbwiprr");
        // A changed key makes the renderer discard and rebuild the article and all of Body instead
        // of diffing it, so child pages start over.
        __builder.SetKey(languageKey);
        __builder.AddContent(54, Body);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // 言語切り替え時にレイアウトを強制再レンダリング
        Localization.LanguageChanged += OnLanguageChanged;

        // The subscription above sits outside the try, so even when the checks throw there is a
        // handler for Dispose to remove.
        try
        {
            var biometricEnabled = BiometricSettings.IsBiometricAuthEnabled;
            var isAvailable = await BiometricService.IsBiometricAvailableAsync();
            // Example: setting on but no biometric hardware available gives false, so the else
            // branch opens the app without a prompt; only both true leads to a prompt.
            needsAuthentication = biometricEnabled && isAvailable;

            if (needsAuthentication)
            {
                // 認証を要求する場合は、UIを非表示にして自動認証開始
                await Task.Delay(500); // UIロード待機
                // StartAuthentication catches its own exceptions, so the catch below only sees
                // failures from the two checks. In that case needsAuthentication keeps its default
                // true, and the failure screen with retry appears instead of the page.
                await StartAuthentication();
            }
            else
            {
                isAuthenticated = true;
            }
        }
        catch (Exception ex)
        {
            // 設定や利用可否の確認に失敗した場合も認証をスキップせず、エラーと再試行を表示
            authError = true;
            errorMessage = "認証エラー: " + ex.Message;
        }
    }

    /// <summary>
    /// Switches to the spinner and runs the platform prompt, then records either success or an
    /// error text. Every path clears isAuthenticating and renders again, so the spinner never
    /// remains after the prompt returns or throws.
    /// </summary>
    private async Task StartAuthentication()
    {
        try
        {
            isAuthenticating = true;
            // Clearing the old failure here means a later success leaves no stale authError
            // behind.
            authError = false;
            authMessage = "生体認証を実行しています...";
            StateHasChanged();

            // The await yields, which lets the render queued by StateHasChanged show the spinner
            // before the prompt call starts.
            await Task.Delay(300);
            var result = await BiometricService.AuthenticateAsync("アプリを起動するには認証が必要です");

            isAuthenticating = false;
            if (result.IsAuthenticated)
            {
                isAuthenticated = true;
            }
            else
            {
                authError = true;
                // A null ErrorMessage from the service falls back to a fixed failure text, so the
                // failure screen never shows an empty line.
                errorMessage = result.ErrorMessage ?? "認証に失敗しました";
            }
            StateHasChanged();
        }
        catch (Exception ex)
        {
            isAuthenticating = false;
            authError = true;
            errorMessage = "認証エラー: " + ex.Message;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Bound to the retry button; it reruns the same flow without the startup delay used in
    /// OnInitializedAsync.
    /// </summary>
    private async Task RetryAuthentication()
    {
        await StartAuthentication();
    }

    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<global::SecretQR.Shared.Localization.AppStrings> L { get; set; } = default!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::SecretQR.Shared.Services.IBiometricSettingsService BiometricSettings { get; set; } = default!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::SecretQR.Shared.Services.IBiometricAuthService BiometricService { get; set; } = default!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::SecretQR.Shared.Services.ILocalizationService Localization { get; set; } = default!;

    private void OnLanguageChanged()
    {
        // Appending the tick count makes every key unique, so choosing the same language twice
        // still forces a rebuild; the key takes the form body-, the language, a dash and the
        // ticks.
        languageKey = $"body-{Localization.CurrentLanguage}-{DateTime.UtcNow.Ticks}";
        // InvokeAsync runs the render on the renderer's synchronization context, since the event
        // may be raised from outside it.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Without this the service would keep calling into the layout after it is disposed.
        Localization.LanguageChanged -= OnLanguageChanged;
    }
    }
}
