/*
 * Shows a fixed About page with a title, the app description, a trademark notice and tables of
 * third-party libraries and frameworks with license badges and links. It also shows a privacy
 * policy button and the app version. Headings and paragraphs come from the injected localizer. The
 * table rows, names and the Library, Framework and URL headers are fixed markup and read the same
 * in every language. There are no fields or handlers, so the output depends only on the localizer
 * and DeviceInfo.AppVersion.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SecretQR.Shared.Components.Pages
{
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/About")]
    public class About : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Each L["key"] lookup runs during rendering, so the text follows whatever culture the
        /// localizer resolves at that moment.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<global::SecretQR.Shared.Localization.AppStrings> L { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::SecretQR.Shared.Services.IDeviceInfoService DeviceInfo { get; set; } = default!;

        /// <summary>
        /// Sequence numbers run upward in source order through the title fragment and the body; new
        /// elements need fresh unique constants so the renderer's diff stays correct.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // PageTitle sets the browser document title; the same key feeds the visible h1 below,
            // so the two always show the same text.
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, L["About_PageTitle"]);
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container-fluid");
            __builder.OpenElement(6, "h1");
            __builder.AddContent(7, L["About_PageTitle"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n\r\n    \r\n    ");

            // アプリ概要
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "card mt-4");
            // AddMarkupContent inserts raw HTML without encoding, while AddContent encodes its
            // text, so markup characters in a localized string such as About_AppDescription appear
            // literally.
            __builder.AddMarkupContent(11, "<div class=\"card-header bg-primary text-white\"><h5 class=\"mb-0\"><span class=\"bi bi-info-circle\"></span> Secret QR</h5></div>\r\n        ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "card-body");
            __builder.OpenElement(14, "p");
            __builder.AddContent(15, L["About_AppDescription"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n\r\n    \r\n    ");

            // 商標
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "card mt-4");
            __builder.OpenElement(19, "div");
            // Each card uses a different header color class: primary for the overview, warning
            // here, dark for licenses and secondary for privacy.
            __builder.AddAttribute(20, "class", "card-header bg-warning text-dark");
            __builder.OpenElement(21, "h5");
            __builder.AddAttribute(22, "class", "mb-0");
            __builder.AddMarkupContent(23, "<span class=\"bi bi-bookmark-star\"></span> ");
            __builder.AddContent(24, L["About_TrademarkTitle"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n        ");
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "card-body");
            __builder.OpenElement(28, "p");
            __builder.AddAttribute(29, "class", "mb-0");
            __builder.AddContent(30, L["About_QRCodeTrademark"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n\r\n    \r\n    ");

            // オープンソースライセンス
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "card mt-4");
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "card-header bg-dark text-white");
            __builder.OpenElement(36, "h5");
            __builder.AddAttribute(37, "class", "mb-0");
            __builder.AddMarkupContent(38, "<span class=\"bi bi-code-slash\"></span> ");
            __builder.AddContent(39, L["About_OSSTitle"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n        ");
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "card-body");
            __builder.OpenElement(43, "p");
            __builder.AddAttribute(44, "class", "text-muted");
            __builder.AddContent(45, L["About_OSSDescription"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n\r\n            ");

            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "table-responsive");
            __builder.OpenElement(49, "table");
            __builder.AddAttribute(50, "class", "table table-striped table-hover align-middle");
            __builder.OpenElement(51, "thead");
            __builder.AddAttribute(52, "class", "table-light");
            __builder.OpenElement(53, "tr");
            // Only the license column header is localized; the Library and URL headers are literal
            // English in the markup.
            __builder.AddMarkupContent(54, "<th>Library</th>\r\n                        ");
            __builder.OpenElement(55, "th");
            __builder.AddContent(56, L["About_License"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "\r\n                        ");
            __builder.AddMarkupContent(58, "<th>URL</th>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n                ");
            // Adding or removing a library means editing this markup string, since no list feeds
            // it. Every link opens in a new browsing context, and rel noopener keeps the opened
            // page from getting a handle back to this window.
            __builder.AddMarkupContent(60, "<tbody><tr><td><strong>ZXing.Net</strong></td>\r\n                        <td><span class=\"badge bg-info text-dark\">Apache 2.0</span></td>\r\n                        <td><a href=\"https://github.com/micjahn/ZXing.Net\" target=\"_blank\" rel=\"noopener\">github.com/micjahn/ZXing.Net</a></td></tr>\r\n                    <tr><td><strong>ZXing.Net.Maui</strong></td>\r\n                        <td><span class=\"badge bg-success\">MIT</span></td>\r\n                        <td><a href=\"https://github.com/Redth/ZXing.Net.Maui\" target=\"_blank\" rel=\"noopener\">github.com/Redth/ZXing.Net.Maui</a></td></tr>\r\n                    <tr><td><strong>Plugin.MauiMTAdmob</strong></td>\r\n                        <td><span class=\"badge bg-success\">MIT</span></td>\r\n                        <td><a href=\"https://github.com/nickyAngel/Plugin.MauiMTAdmob\" target=\"_blank\" rel=\"noopener\">github.com/nickyAngel/Plugin.MauiMTAdmob</a></td></tr>\r\n                    <tr><td><strong>QuestPDF</strong></td>\r\n                        <td><span class=\"badge bg-success\">MIT</span></td>\r\n                        <td><a href=\"https://github.com/QuestPDF/QuestPDF\" target=\"_blank\" rel=\"noopener\">github.com/QuestPDF/QuestPDF</a></td></tr>\r\n                    <tr><td><strong>Noto Sans JP</strong></td>\r\n                        <td><span class=\"badge bg-secondary\">OFL</span></td>\r\n                        <td><a href=\"https://fonts.google.com/noto/specimen/Noto+Sans+JP\" target=\"_blank\" rel=\"noopener\">fonts.google.com/noto/specimen/Noto+Sans+JP</a></td></tr></tbody>");
            // Closes the table and its table-responsive wrapper; card-body and the card stay open
            // so the framework table below shares the same card.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n\r\n            ");

            // The framework heading and table sit in the same card body as the library table,
            // after it.
            __builder.OpenElement(62, "h6");
            __builder.AddAttribute(63, "class", "mt-4");
            __builder.AddMarkupContent(64, "<span class=\"bi bi-layers\"></span> ");
            __builder.AddContent(65, L["About_FrameworkTitle"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\r\n            ");

            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "table-responsive");
            __builder.OpenElement(69, "table");
            __builder.AddAttribute(70, "class", "table table-striped table-hover align-middle");
            __builder.OpenElement(71, "thead");
            __builder.AddAttribute(72, "class", "table-light");
            __builder.OpenElement(73, "tr");
            __builder.AddMarkupContent(74, "<th>Framework</th>\r\n                        ");
            __builder.OpenElement(75, "th");
            __builder.AddContent(76, L["About_License"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\r\n                        ");
            __builder.AddMarkupContent(78, "<th>URL</th>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\r\n                ");
            // Same layout as the library table: fixed rows, and a new framework needs a new row in
            // this string.
            __builder.AddMarkupContent(80, "<tbody><tr><td><strong>.NET MAUI</strong></td>\r\n                        <td><span class=\"badge bg-success\">MIT</span></td>\r\n                        <td><a href=\"https://github.com/dotnet/maui\" target=\"_blank\" rel=\"noopener\">github.com/dotnet/maui</a></td></tr>\r\n                    <tr><td><strong>ASP.NET Core / Blazor</strong></td>\r\n                        <td><span class=\"badge bg-success\">MIT</span></td>\r\n                        <td><a href=\"https://github.com/dotnet/aspnetcore\" target=\"_blank\" rel=\"noopener\">github.com/dotnet/aspnetcore</a></td></tr></tbody>");
            // Four closes end the table, its wrapper, the card body and the license card; if the
            // count falls out of step with the opens, the privacy card would nest inside this one.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n\r\n    \r\n    ");

            // プライバシーポリシー
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "card mt-4");
            __builder.OpenElement(84, "div");
            __builder.AddAttribute(85, "class", "card-header bg-secondary text-white");
            __builder.OpenElement(86, "h5");
            __builder.AddAttribute(87, "class", "mb-0");
            __builder.AddMarkupContent(88, "<span class=\"bi bi-shield-lock\"></span> ");
            __builder.AddContent(89, L["About_PrivacyPolicyTitle"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n        ");
            __builder.OpenElement(91, "div");
            __builder.AddAttribute(92, "class", "card-body");
            __builder.OpenElement(93, "p");
            __builder.AddContent(94, L["About_PrivacyPolicyDescription"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(95, "\r\n            ");
            __builder.OpenElement(96, "a");
            // A plain anchor with a relative href; Blazor intercepts same-origin link clicks and
            // routes them in-app rather than reloading the page.
            __builder.AddAttribute(97, "class", "btn btn-outline-primary");
            __builder.AddAttribute(98, "href", "PrivacyPolicy");
            __builder.AddMarkupContent(99, "<span class=\"bi bi-file-earmark-text\"></span> ");
            __builder.AddContent(100, L["About_PrivacyPolicyLink"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n\r\n    \r\n    ");

            // バージョン
            __builder.OpenElement(102, "div");
            __builder.AddAttribute(103, "class", "card mt-4 mb-4");
            __builder.OpenElement(104, "div");
            __builder.AddAttribute(105, "class", "card-body text-center text-muted");
            __builder.AddMarkupContent(106, "<p class=\"mb-1\"><strong>Secret QR</strong></p>\r\n            ");
            __builder.OpenElement(107, "p");
            __builder.AddAttribute(108, "class", "mb-0");
            // The label, a single space and the version are three separate text nodes, rendered as
            // label, space, version.
            __builder.AddContent(109, L["About_Version"]);
            __builder.AddContent(110, " ");
            // Read from the injected service on every render; a null string renders as empty text
            // after the space.
            __builder.AddContent(111, DeviceInfo.AppVersion);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // Closes the outer container-fluid opened at the top of the method.
            __builder.CloseElement();
        }
    }
}
