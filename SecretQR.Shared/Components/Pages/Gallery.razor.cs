/*
 * Loads every stored QR code entry once, when the page initializes, and builds an SVG for each one
 * in a cache. It then shows the entries as a card grid that can be filtered by group. The group
 * select writes selectedGroup, and FilteredEntries is evaluated again on each access, so the
 * count, the grid, printing and PDF export all follow the same filter. Printing passes the
 * filtered items to a JavaScript function and is offered on WinUI only. PDF export builds bytes
 * with GalleryPdfExporter and hands them to the file saver, and it is hidden on Web.
 */
#nullable disable
#pragma warning disable 1591

namespace SecretQR.Shared.Components.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using SecretQR.Shared.Localization;
    using SecretQR.Shared.Models;
    using SecretQR.Shared.Services;

    [Route("/Gallery")]
    public class Gallery : ComponentBase
    {
        [Inject]
        private IFileSaverService FileSaver { get; set; } = default!;
        [Inject]
        private IDeviceInfoService DeviceInfo { get; set; } = default!;
        [Inject]
        private IJSRuntime JS { get; set; } = default!;
        [Inject]
        private IQRCodeStorageService StorageSvc { get; set; } = default!;
        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = default!;

        /// <summary>
        /// Assigned only in OnInitializedAsync, so entries stored elsewhere appear only after the
        /// page is initialized again.
        /// </summary>
        private List<QRCodeEntry> allEntries = new();
        /// <summary>
        /// Read from storage separately rather than derived from allEntries, so a listed group can
        /// match no entry, which leads to the no-match warning.
        /// </summary>
        private List<string> groupNames = new();
        /// <summary>
        /// An empty string means no filter is applied, and FilteredEntries returns every entry.
        /// </summary>
        private string selectedGroup = string.Empty;
        /// <summary>
        /// Keyed by entry Id, and holds an empty string for entries whose generation threw. If two
        /// entries share an Id, the later one overwrites the earlier, and both cards show its SVG.
        /// </summary>
        private Dictionary<string, string> svgCache = new();
        /// <summary>
        /// Blocks a second ExportPdf run and drives the disabled state of the export button.
        /// </summary>
        private bool isExporting;

        /// <summary>
        /// Sequence numbers are fixed literals tied to each position in the tree, and loop bodies
        /// reuse the same numbers on every iteration; a new element needs its own unused numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, L["Gallery_PageTitle"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");

            builder.OpenElement(6, "h1");
            builder.AddContent(7, L["Gallery_PageTitle"].Value);
            builder.CloseElement();

            // With no stored entries at all, only the info alert is shown and the filter bar is
            // left out. Because OnInitializedAsync awaits storage, the first render before loading
            // completes also lands here.
            if (allEntries.Count == 0)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "alert alert-info mt-4");
                builder.AddMarkupContent(10, "<span class=\"bi bi-info-circle\"></span> ");
                builder.AddContent(11, L["Gallery_NoEntries"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "card mt-4");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-body");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "row align-items-end gy-2");

                // グループ絞り込み
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col-12 col-sm-auto");
                builder.OpenElement(20, "label");
                builder.AddAttribute(21, "class", "form-label fw-bold");
                builder.AddMarkupContent(22, "<span class=\"bi bi-funnel\"></span> ");
                builder.AddContent(23, L["Gallery_FilterGroup"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                        ");
                builder.OpenElement(25, "select");
                builder.AddAttribute(26, "class", "form-select");
                builder.AddAttribute(27, "value", BindConverter.FormatValue(selectedGroup));
                // The binder writes the chosen option value into selectedGroup. The re-render that
                // follows the event then filters again through FilteredEntries.
                builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => selectedGroup = value, selectedGroup));
                // Marks "value" as updated by the onchange event, so the renderer keeps the
                // select's DOM value in step with selectedGroup.
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(29, "option");
                builder.AddAttribute(30, "value");
                builder.AddContent(31, L["Gallery_AllGroups"].Value);
                builder.CloseElement();
                foreach (var groupName in groupNames)
                {
                    builder.OpenElement(32, "option");
                    builder.AddAttribute(33, "value", groupName);
                    builder.AddContent(34, groupName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                    ");

                // 件数
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "col-auto pt-2");
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "text-muted");
                // The localized template is filled with the filtered count at {0}; for example, 5
                // entries with 2 in the selected group gives 2. Count() enumerates the LINQ query
                // again on every render.
                builder.AddContent(40, string.Format(L["Gallery_Count"].Value, FilteredEntries.Count()));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(41, "\r\n                    ");

                // PDF エクスポート / 印刷
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "col-12 col-sm-auto pt-2 ms-sm-auto");
                // Every platform except Web gets the PDF button, so WinUI shows both the PDF and
                // print buttons.
                if (!IsBrowserPlatform)
                {
                    builder.OpenElement(44, "button");
                    builder.AddAttribute(45, "class", "btn btn-outline-secondary me-2");
                    builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportPdf));
                    // Set by ExportPdf before it starts work, so repeated clicks during an export
                    // are blocked in the UI as well as by the guard.
                    builder.AddAttribute(47, "disabled", isExporting);
                    builder.AddMarkupContent(48, "<span class=\"bi bi-file-earmark-pdf\"></span> ");
                    builder.AddContent(49, L["Gallery_ExportPdf"].Value);
                    builder.CloseElement();
                }
                if (IsWindowsPlatform)
                {
                    builder.OpenElement(50, "button");
                    builder.AddAttribute(51, "class", "btn btn-outline-secondary");
                    builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintGallery));
                    builder.AddMarkupContent(53, "<span class=\"bi bi-printer\"></span> ");
                    builder.AddContent(54, L["Gallery_Print"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Reached only when entries exist but none is in the selected group; the filter
                // bar above stays, so the user can pick another group.
                if (!FilteredEntries.Any())
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "alert alert-warning mt-4");
                    builder.AddMarkupContent(57, "<span class=\"bi bi-exclamation-circle\"></span> ");
                    builder.AddContent(58, L["Gallery_NoMatch"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "row row-cols-1 row-cols-sm-2 row-cols-md-3 row-cols-lg-4 g-4 mt-2");
                    foreach (var entry in FilteredEntries)
                    {
                        builder.OpenElement(61, "div");
                        builder.AddAttribute(62, "class", "col");
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "card h-100 shadow-sm");

                        builder.OpenElement(65, "div");
                        builder.AddAttribute(66, "class", "card-body text-center p-3");
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "class", "mb-2");
                        // The cached SVG is inserted as raw markup without escaping; an empty
                        // cache value renders nothing in place of the code.
                        builder.AddContent(69, new MarkupString(GenerateQRSvg(entry)));
                        builder.CloseElement();
                        builder.AddMarkupContent(70, "\r\n                                ");
                        builder.OpenElement(71, "h6");
                        builder.AddAttribute(72, "class", "card-title mb-1");
                        builder.AddContent(73, entry.Name);
                        builder.CloseElement();
                        // Uses the same non-empty EncryptedText test that BuildSvgCache uses to
                        // choose which text to encode, so the badge matches what the QR holds.
                        if (!string.IsNullOrEmpty(entry.EncryptedText))
                        {
                            builder.OpenElement(74, "span");
                            builder.AddAttribute(75, "class", "badge bg-warning text-dark");
                            builder.AddMarkupContent(76, "<span class=\"bi bi-lock\"></span> ");
                            builder.AddContent(77, L["Gallery_Encrypted"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(78, "span");
                            builder.AddAttribute(79, "class", "badge bg-secondary");
                            builder.AddContent(80, L["Gallery_PlainText"].Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(81, "\r\n                            ");

                        builder.OpenElement(82, "div");
                        builder.AddAttribute(83, "class", "card-footer text-muted text-center py-1");
                        builder.OpenElement(84, "small");
                        // The group badge is shown only for a group that is not null, empty or
                        // whitespace.
                        if (!string.IsNullOrWhiteSpace(entry.Group))
                        {
                            builder.OpenElement(85, "span");
                            builder.AddAttribute(86, "class", "badge bg-info text-dark me-1");
                            builder.AddContent(87, entry.Group);
                            builder.CloseElement();
                        }
                        builder.AddContent(88, L["Gallery_CreatedAt"].Value);
                        builder.AddContent(89, ": ");
                        // In a .NET custom format, "/" is the current culture's date separator, so
                        // the rendered separator can differ from a slash.
                        builder.AddContent(90, entry.CreatedAt.ToString("yyyy/MM/dd"));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        // ============================================================
        // プラットフォーム判定。Windows のみ印刷を提供する。
        // ============================================================
        private bool IsWindowsPlatform
            => DeviceInfo.Platform.Equals("WinUI", StringComparison.OrdinalIgnoreCase);

        // ============================================================
        // ブラウザ版 (Platform == Web) では PDF エクスポートを出さない。
        // ============================================================
        private bool IsBrowserPlatform
            => DeviceInfo.Platform.Equals("Web", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Lazy and unmaterialized, so every access filters allEntries again. String == is ordinal
        /// and case-sensitive, and entries with a null group never match a non-empty selection.
        /// </summary>
        private IEnumerable<QRCodeEntry> FilteredEntries
        {
            get
            {
                if (!string.IsNullOrEmpty(selectedGroup))
                {
                    return allEntries.Where(e => e.Group == selectedGroup);
                }
                return allEntries;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Entries must load before BuildSvgCache, which reads allEntries; group names come
            // from a separate storage call.
            allEntries = await StorageSvc.GetAllAsync();
            groupNames = await StorageSvc.GetGroupNamesAsync();
            BuildSvgCache();
        }

        private void BuildSvgCache()
        {
            // Clearing first keeps SVGs for Ids that are no longer in allEntries from lingering if
            // the cache is rebuilt.
            svgCache.Clear();
            foreach (var entry in allEntries)
            {
                // Generate QR from encrypted text if encrypted, otherwise from plaintext
                var qrText = !string.IsNullOrEmpty(entry.EncryptedText) ? entry.EncryptedText : entry.Text;
                // Each entry is guarded on its own, so one failing entry leaves only its own card
                // blank and does not stop the rest.
                try
                {
                    svgCache[entry.Id] = QRCodeSvgGenerator.GenerateSvg(qrText, 4);
                }
                catch
                {
                    svgCache[entry.Id] = string.Empty;
                }
            }
        }

        private string GenerateQRSvg(QRCodeEntry entry)
        {
            // An Id missing from the cache gives an empty string, the same result as a failed
            // generation.
            return svgCache.TryGetValue(entry.Id, out var svg) ? svg : string.Empty;
        }

        private async Task PrintGallery()
        {
            // The anonymous objects are materialized with ToArray before the interop call, and
            // their SVGs come from the cache, so printing does not generate codes again.
            var items = FilteredEntries.Select(e => new
            {
                name = e.Name,
                svg = GenerateQRSvg(e),
                group = e.Group,
                date = e.CreatedAt.ToString("yyyy/MM/dd"),
                isEncrypted = !string.IsNullOrEmpty(e.EncryptedText),
            }).ToArray();

            // Relies on a galleryPrint.printItems function being present on the page. The page
            // title and both badge labels are passed so the printed output uses the same localized
            // text as the grid.
            await JS.InvokeVoidAsync("galleryPrint.printItems",
                items,
                L["Gallery_PageTitle"].Value,
                L["Gallery_Encrypted"].Value,
                L["Gallery_PlainText"].Value);
        }

        // ============================================================
        // 現フィルタで絞り込まれた FilteredEntries の全件を
        // GalleryPdfExporter で 1 つの PDF に書き出して FileSaver に渡す。
        // ============================================================
        private async Task ExportPdf()
        {
            // A second call made while an earlier export is still awaiting the file saver returns
            // here without doing anything.
            if (isExporting)
            {
                return;
            }

            isExporting = true;
            // Asks for a re-render so the button shows as disabled while the export runs.
            StateHasChanged();

            try
            {
                // A snapshot of the current filter; an empty result returns early, and finally
                // still clears isExporting.
                var entries = FilteredEntries.ToList();
                if (entries.Count == 0)
                {
                    return;
                }

                var pdfBytes = GalleryPdfExporter.Export(entries, L["Gallery_PageTitle"].Value);
                // An empty byte array is treated as having nothing to save.
                if (pdfBytes.Length == 0)
                {
                    return;
                }

                // The name carries local time to the second, so two exports within the same second
                // get the same file name.
                var fileName = $"SecretQR_Gallery_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                await FileSaver.SaveAndShareAsync(
                    fileName,
                    pdfBytes,
                    "application/pdf",
                    L["Gallery_ExportPdf"].Value);
            }
            catch (Exception)
            {
                // Share failure (e.g. user dismissed dialog or platform limitation); silently ignore.
            }
            finally
            {
                // Runs on success, on an early return and after a swallowed exception, including
                // one thrown by GalleryPdfExporter.Export, so the button is always enabled again.
                isExporting = false;
                StateHasChanged();
            }
        }
    }
}
