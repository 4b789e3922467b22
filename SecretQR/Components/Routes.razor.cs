/*
 * Root routing component. The Router looks for routable pages in the assembly that holds Reader
 * and in the app assembly that holds MauiProgram. A matched route renders inside an ErrorBoundary
 * with MainLayout as the default layout, and focus moves to the first h1. A caught exception shows
 * its type, message, stack trace and one inner exception, plus a retry button that calls Recover
 * on the boundary captured in errorBoundary. An unmatched address shows a "Not found" message
 * inside MainLayout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SecretQR.Shared.Components.Layout;
using SecretQR.Shared.Components.Pages;
using System.Reflection;

#pragma warning disable 219, 649, 1998, 162

namespace SecretQR.Components
{
    public class Routes : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture when the ErrorBoundary renders; it stays null before that,
        /// which is why the retry handler uses ?.
        /// </summary>
        private ErrorBoundary? errorBoundary;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
            // Pages are discovered in the assembly containing Reader; the extra assembly below
            // adds routes defined in this app, such as /biometric-debug.
            __builder.AddComponentParameter(1, "AppAssembly", typeof(SecretQR.Shared.Components.Pages.Reader).Assembly);
            __builder.AddComponentParameter(2, "AdditionalAssemblies", new Assembly[] { typeof(MauiProgram).Assembly });
            // Invoked for each successful match, with RouteData carrying the page type and route
            // values.
            __builder.AddAttribute(3, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) =>
            {
                // Exceptions from the routed page are caught by this boundary and rendered with
                // ErrorContent in place of the page.
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Web.ErrorBoundary>(4);
                __builder2.AddAttribute(5, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(6);
                    __builder3.AddComponentParameter(7, "RouteData", routeData);
                    __builder3.AddComponentParameter(8, "DefaultLayout", typeof(MainLayout));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(9, "\r\n                ");
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(10);
                    __builder3.AddComponentParameter(11, "RouteData", routeData);
                    // After each navigation, focus moves to the first element matching the h1
                    // selector.
                    __builder3.AddComponentParameter(12, "Selector", "h1");
                    __builder3.CloseComponent();
                }));
                // 🔍 おまけ：ロード中に例外が発生した場合に詳細を出してくれる
                __builder2.AddAttribute(13, "ErrorContent", (global::Microsoft.AspNetCore.Components.RenderFragment<System.Exception>)((exception) => (__builder3) =>
                {
                    // Receives the caught exception; the markup uses inline styles and does not
                    // depend on any stylesheet.
                    __builder3.OpenElement(14, "div");
                    __builder3.AddAttribute(15, "style", "padding:20px; color:red; background:#fff; font-family:monospace; font-size:14px;");
                    __builder3.AddMarkupContent(16, "<h3>⚠️ アプリ初期化エラー</h3>\r\n                    ");
                    __builder3.OpenElement(17, "p");
                    __builder3.AddMarkupContent(18, "<strong>例外:</strong> ");
                    // Shows only the short type name, without the namespace.
                    __builder3.AddContent(19, exception.GetType().Name);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(20, "\r\n                    ");
                    __builder3.OpenElement(21, "p");
                    __builder3.AddMarkupContent(22, "<strong>メッセージ:</strong> ");
                    __builder3.AddContent(23, exception.Message);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(24, "\r\n                    ");
                    __builder3.OpenElement(25, "pre");
                    __builder3.AddAttribute(26, "style", "white-space:pre-wrap; background:#ffe0e0; padding:10px;");
                    // If StackTrace is null, AddContent renders nothing in the pre block.
                    __builder3.AddContent(27, exception.StackTrace);
                    __builder3.CloseElement();

                    // Only the first inner exception is shown; any deeper chain is not shown.
                    if (exception.InnerException != null)
                    {
                        __builder3.OpenElement(28, "p");
                        __builder3.AddMarkupContent(29, "<strong>内部例外:</strong> ");
                        __builder3.AddContent(30, exception.InnerException.GetType().Name);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(31, "\r\n                        ");
                        __builder3.OpenElement(32, "p");
                        __builder3.AddContent(33, exception.InnerException.Message);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(34, "\r\n                        ");
                        __builder3.OpenElement(35, "pre");
                        __builder3.AddAttribute(36, "style", "white-space:pre-wrap; background:#ffe0e0; padding:10px;");
                        __builder3.AddContent(37, exception.InnerException.StackTrace);
                        __builder3.CloseElement();
                    }

                    __builder3.OpenElement(38, "button");
                    __builder3.AddAttribute(39, "style", "padding:10px 20px; margin-top:10px; font-size:16px;");
                    // Recover clears the boundary's error state and renders the child content
                    // again; if the failure happens again, this error view comes back.
                    __builder3.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => errorBoundary?.Recover()));
                    __builder3.AddMarkupContent(41, "\r\n                        🔄 再試行\r\n                    ");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                // Stores the rendered ErrorBoundary instance so the retry button can reach it.
                __builder2.AddComponentReferenceCapture(42, (__value) => errorBoundary = (global::Microsoft.AspNetCore.Components.Web.ErrorBoundary)__value);
                __builder2.CloseComponent();
            }));
            // Rendered when no routable component matches the address, wrapped in MainLayout by
            // LayoutView.
            __builder.AddAttribute(43, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(44);
                __builder2.AddAttribute(45, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => __builder3.AddContent(46, "Not found")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(47, "\r\n        ");
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(48);
                __builder2.AddComponentParameter(49, "Layout", typeof(MainLayout));
                __builder2.AddAttribute(50, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddMarkupContent(51, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Has no body, so initialization adds nothing beyond ComponentBase.
        /// </summary>
        protected override void OnInitialized()
        {
        }
    }
}
