/*
 * Renders a top brand bar, a menu toggle button and a collapsible column of five localized
 * navigation links. The only state is isMenuOpen. The toggle button flips it, and any click inside
 * the link container sets it to false. The next render then adds or drops the show class on that
 * container. Link labels are looked up through the localizer each time the menu renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace SecretQR.Shared.Components.Layout
{
    public class NavMenu : global::Microsoft.AspNetCore.Components.ComponentBase
    {
    /// <summary>
    /// Starts false, so the link container renders without the show class until the toggle button
    /// is pressed.
    /// </summary>
    private bool isMenuOpen = false;

    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<global::SecretQR.Shared.Localization.AppStrings> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "top-row ps-3 navbar navbar-dark");
        // The inline value with !important takes precedence over any background the navbar-dark
        // class supplies.
        __builder.AddAttribute(2, "style", "background-color:#000 !important;");
        __builder.AddAttribute(3, "b-tgzs4chdap");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "container-fluid");
        __builder.AddAttribute(6, "b-tgzs4chdap");
        __builder.OpenElement(7, "a");
        __builder.AddAttribute(8, "class", "navbar-brand");
        __builder.AddAttribute(9, "href");
        __builder.AddAttribute(10, "b-tgzs4chdap");
        __builder.AddContent(11, L["Nav_Brand"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n\r\n");

        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "title", "Navigation menu");
        __builder.AddAttribute(15, "class", "navbar-toggler");
        // ToggleMenu only flips the field; because this EventCallback has the component as
        // receiver, Blazor re-renders after the handler, which applies the new class.
        __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMenu));
        __builder.AddAttribute(17, "b-tgzs4chdap");
        __builder.AddMarkupContent(18, "<span class=\"navbar-toggler-icon\" b-tgzs4chdap></span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n\r\n");

        __builder.OpenElement(20, "div");
        // Example: open gives "nav-scrollable show"; closed gives "nav-scrollable " with a
        // trailing space, which the browser ignores when reading classes.
        __builder.AddAttribute(21, "class", "nav-scrollable " + (isMenuOpen ? "show" : ""));
        // Every click inside the container, including on a link, closes the menu, so picking a
        // page also collapses the list.
        __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMenu));
        // Stops the click from bubbling past this container to elements outside the menu.
        __builder.AddEventStopPropagationAttribute(23, "onclick", true);
        __builder.AddAttribute(24, "b-tgzs4chdap");
        __builder.OpenElement(25, "nav");
        __builder.AddAttribute(26, "class", "nav flex-column");
        __builder.AddAttribute(27, "b-tgzs4chdap");

        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "nav-item px-3");
        __builder.AddAttribute(30, "b-tgzs4chdap");
        // NavLink adds its active class when the current URL matches its href; the class and style
        // parameters are passed through to the rendered anchor.
        __builder.OpenComponent<NavLink>(31);
        __builder.AddComponentParameter(32, "class", "nav-link");
        // An empty href resolves to the app's base URI, so this link leads to the root page.
        __builder.AddComponentParameter(33, "href", "");
        // All marks this link active only on the exact root URL; with the default prefix matching
        // an empty href would match every page.
        __builder.AddComponentParameter(34, "Match", NavLinkMatch.All);
        __builder.AddComponentParameter(35, "style", "color:#d7d7d7;");
        // The child fragment keeps counting on from the outer sequence numbers; each number must
        // stay a unique constant within the method so the renderer can diff the tree correctly.
        __builder.AddAttribute(36, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(37, "<span class=\"bi bi-qr-code-scan\" aria-hidden=\"true\" b-tgzs4chdap></span> ");
            childBuilder.AddContent(38, L["Nav_QRReader"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(39, "\r\n        ");

        __builder.OpenElement(40, "div");
        __builder.AddAttribute(41, "class", "nav-item px-3");
        __builder.AddAttribute(42, "b-tgzs4chdap");
        __builder.OpenComponent<NavLink>(43);
        __builder.AddComponentParameter(44, "class", "nav-link");
        // Relative hrefs resolve against the document base URI, not the current path; this and the
        // later links use prefix matching, so subpaths also mark them active.
        __builder.AddComponentParameter(45, "href", "Creation");
        __builder.AddComponentParameter(46, "style", "color:#d7d7d7;");
        __builder.AddAttribute(47, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(48, "<span class=\"bi bi-qr-code\" aria-hidden=\"true\" b-tgzs4chdap></span> ");
            childBuilder.AddContent(49, L["Nav_QRCreation"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(50, "\r\n        ");

        __builder.OpenElement(51, "div");
        __builder.AddAttribute(52, "class", "nav-item px-3");
        __builder.AddAttribute(53, "b-tgzs4chdap");
        __builder.OpenComponent<NavLink>(54);
        __builder.AddComponentParameter(55, "class", "nav-link");
        __builder.AddComponentParameter(56, "href", "Gallery");
        __builder.AddComponentParameter(57, "style", "color:#d7d7d7;");
        __builder.AddAttribute(58, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(59, "<span class=\"bi bi-grid-3x3-gap-fill\" aria-hidden=\"true\" b-tgzs4chdap></span> ");
            childBuilder.AddContent(60, L["Nav_Gallery"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(61, "\r\n        ");

        __builder.OpenElement(62, "div");
        __builder.AddAttribute(63, "class", "nav-item px-3");
        __builder.AddAttribute(64, "b-tgzs4chdap");
        __builder.OpenComponent<NavLink>(65);
        __builder.AddComponentParameter(66, "class", "nav-link");
        __builder.AddComponentParameter(67, "href", "Configuration");
        __builder.AddComponentParameter(68, "style", "color:#d7d7d7;");
        __builder.AddAttribute(69, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(70, "<span class=\"bi bi-gear-fill\" aria-hidden=\"true\" b-tgzs4chdap></span> ");
            childBuilder.AddContent(71, L["Nav_Configuration"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(72, "\r\n        ");

        __builder.OpenElement(73, "div");
        __builder.AddAttribute(74, "class", "nav-item px-3");
        __builder.AddAttribute(75, "b-tgzs4chdap");
        __builder.OpenComponent<NavLink>(76);
        __builder.AddComponentParameter(77, "class", "nav-link");
        __builder.AddComponentParameter(78, "href", "About");
        __builder.AddComponentParameter(79, "style", "color:#d7d7d7;");
        __builder.AddAttribute(80, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(81, "<span class=\"bi bi-info-circle-fill\" aria-hidden=\"true\" b-tgzs4chdap></span> ");
            childBuilder.AddContent(82, L["Nav_About"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();

        // Closes the nav element and then the nav-scrollable container; these must balance the
        // opens above.
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The handler changes only the field; the re-render comes from the EventCallback that invokes
    /// it.
    /// </summary>
    private void ToggleMenu()
    {
        isMenuOpen = !isMenuOpen;
    }

    /// <summary>
    /// Setting false, not toggling, keeps a click inside an already closed menu from opening it.
    /// </summary>
    private void CloseMenu()
    {
        isMenuOpen = false;
    }
    }
}
