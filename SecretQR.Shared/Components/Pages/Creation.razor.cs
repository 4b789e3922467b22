/*
 * Renders the entry-creation page as a hand-built Blazor render tree with four parts: a form for
 * one QR entry, a preview card for the last generated code, a table of stored entries, and three
 * modal dialogs for delete, CSV import and the CSV password. Form inputs write into currentEntry.
 * SaveEntry encrypts that entry with the first configured key when one exists, stores it, reloads
 * the list and copies the result into the preview fields, which the share and email buttons then
 * read. Each modal is shown by a boolean flag that a request handler sets and a cancel or confirm
 * handler clears. CSV export and import both pass through the password modal first whenever a key
 * is configured.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SecretQR.Shared.Localization;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;
using System.Text;

namespace SecretQR.Shared.Components.Pages;

/// <summary>
/// Routable at /Creation. The whole UI is built in code, so sequence numbers are kept in separate
/// ranges for each section: 0 to 5 for the page frame, 100 to 231 for the form, 300 to 352 for the
/// preview, 400 to 527 for the saved list, and blocks starting at 600, 700 and 800 for the three
/// modals. A new element should take an unused number inside its section's range.
/// </summary>
[Route("/Creation")]
public class Creation : ComponentBase
{
    /// <summary>
    /// Inline style for the row action anchors. They have no href, so this is what gives them a
    /// pointer cursor and no underline.
    /// </summary>
    private const string LinkStyle = "cursor:pointer;text-decoration:none;";

    /// <summary>
    /// The framework fills these injected properties before OnInitializedAsync runs. The default!
    /// initializer only silences the nullable warning.
    /// </summary>
    [Inject] private IFileSaverService FileSaver { get; set; } = default!;
    [Inject] private IAesEncryptionService AesSvc { get; set; } = default!;
    [Inject] private IEncryptionKeyService EncKeySvc { get; set; } = default!;
    [Inject] private IQRCodeStorageService StorageSvc { get; set; } = default!;
    [Inject] private IEmailService EmailSvc { get; set; } = default!;
    [Inject] private IShareService ShareSvc { get; set; } = default!;
    /// <summary>
    /// L looks up localized text by key. Its .Value is used where text is added to the tree, and
    /// the implicit string conversion is used for the fields and format strings elsewhere.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// The entry bound to the form inputs. EditEntry swaps in a field-by-field copy of a stored
    /// entry and ResetForm swaps in a fresh one, so the form never edits a row object from
    /// savedEntries directly.
    /// </summary>
    private QRCodeEntry currentEntry = new();
    /// <summary>
    /// Stored entries and their group names. LoadEntries replaces both together after every change
    /// this page makes to storage.
    /// </summary>
    private List<QRCodeEntry> savedEntries = new();
    private List<string> groupNames = new();
    /// <summary>
    /// Names of the configured encryption keys, read once in OnInitializedAsync. Only index 0 is
    /// ever used. Whether the count is zero decides if saving encrypts, which hint the form shows,
    /// and whether the CSV actions ask for a password.
    /// </summary>
    private List<string> encKeyNames = new();
    /// <summary>
    /// AutoEncrypt sets this when the key read or the encryption fails, and the form shows it in
    /// its own banner. AutoEncrypt and ResetForm clear it.
    /// </summary>
    private string encryptionError = string.Empty;
    /// <summary>
    /// True while the form holds a copy of a stored entry. It switches the header text and icon,
    /// shows the timestamps, and adds the re-encrypt and cancel buttons.
    /// </summary>
    private bool isEditing;
    /// <summary>
    /// BuildRenderTree shows the preview card only while this holds SVG markup. ClearPreview
    /// empties it.
    /// </summary>
    private string qrCodeSvg = string.Empty;
    /// <summary>
    /// These four fields hold a snapshot of the last shown entry, filled by SaveEntry or
    /// ShowQRCode. The preview, share and email therefore keep working after the form is reset.
    /// previewShareText is exactly the string the QR encodes.
    /// </summary>
    private string previewEncryptedText = string.Empty;
    private string previewShareText = string.Empty;
    private string previewName = string.Empty;
    private string previewPlainText = string.Empty;
    /// <summary>
    /// The status banner text and the Bootstrap alert class it is shown with. Handlers set success,
    /// warning or danger to match their outcome.
    /// </summary>
    private string statusMessage = string.Empty;
    private string statusCss = "alert-success";
    /// <summary>
    /// The group chosen in the list filter. It is bound to the select element and read by
    /// FilteredEntries.
    /// </summary>
    private string filterGroup = string.Empty;
    /// <summary>
    /// Delete modal state. The flag shows the modal and deleteTargetEntry holds the row that was
    /// clicked. Both must be set for the modal to render.
    /// </summary>
    private bool showDeleteConfirm;
    private QRCodeEntry? deleteTargetEntry;
    /// <summary>
    /// True only while ExportCsvCore runs. The export button is disabled while it is set.
    /// </summary>
    private bool isCsvExporting;
    /// <summary>
    /// CSV import state. Rows parsed from the file wait in csvImportPending, and the confirm modal
    /// shows their count, until ConfirmCsvImport stores them or a cancel drops them.
    /// </summary>
    private bool showCsvImportConfirm;
    private int csvImportEntryCount;
    private List<QRCodeEntry>? csvImportPending;
    /// <summary>
    /// Password modal state. csvPasswordAction records which CSV operation runs after a correct
    /// password, and showCsvPassword switches the input between masked and plain text.
    /// </summary>
    private bool showCsvPasswordModal;
    private string csvPasswordInput = string.Empty;
    private bool showCsvPassword;
    private string csvPasswordError = string.Empty;
    private CsvPasswordAction csvPasswordAction = CsvPasswordAction.None;

    /// <summary>
    /// None means no CSV operation is waiting. Export or Import is set just before the password
    /// modal opens and reset to None once the password is verified or cancelled.
    /// </summary>
    private enum CsvPasswordAction { None, Export, Import }

    /// <summary>
    /// An empty filter shows every entry; otherwise the group must match exactly, case included.
    /// </summary>
    private IEnumerable<QRCodeEntry> FilteredEntries =>
        string.IsNullOrEmpty(filterGroup)
            ? savedEntries
            : savedEntries.Where(e => e.Group == filterGroup);

    /// <summary>
    /// Builds the page in this order: title, form, optional preview, saved list, then any open
    /// modals. Every OpenElement or OpenComponent here and in the helpers must be matched by a
    /// close in the same nesting order, or the render tree is malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The fragment gets its own builder, so its sequence 0 does not clash with the outer 0.
        // PageTitle receives the localized title as child content, and the same text is reused for
        // the h1 below.
        RenderFragment pageTitle = title => title.AddContent(0, L["Creation_PageTitle"].Value);
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", pageTitle);
        builder.CloseComponent();

        // This container wraps the form, the preview and the list. It is closed by the
        // CloseElement right after RenderSavedEntries, before any modal is added.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid");
        builder.OpenElement(4, "h1");
        builder.AddContent(5, L["Creation_PageTitle"].Value);
        builder.CloseElement();

        RenderEntryForm(builder);

        // The preview card appears only after SaveEntry or ShowQRCode has produced SVG.
        if (!string.IsNullOrEmpty(qrCodeSvg))
        {
            RenderPreview(builder);
        }

        RenderSavedEntries(builder);
        builder.CloseElement();

        // The modals are rendered after the main container, so they sit on top of the page; each
        // needs its flag to be set.
        if (showDeleteConfirm && deleteTargetEntry is not null)
        {
            RenderDeleteConfirm(builder, deleteTargetEntry);
        }

        if (showCsvImportConfirm)
        {
            RenderCsvImportConfirm(builder);
        }

        if (showCsvPasswordModal)
        {
            RenderCsvPasswordModal(builder);
        }
    }

    /// <summary>
    /// Builds the form card. Each input binds to a currentEntry property through oninput, so the
    /// property changes on every keystroke, and the Save button's disabled state follows the text
    /// as it is typed.
    /// </summary>
    private void RenderEntryForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "card mt-4");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "card-header bg-primary text-white");
        builder.OpenElement(104, "h5");
        builder.AddAttribute(105, "class", "mb-0");
        // The two header variants use different sequence numbers, so the renderer treats a switch
        // between them as a replacement of the frames, not an in-place update.
        if (isEditing)
        {
            builder.AddMarkupContent(106, "<span class=\"bi bi-pencil-square\"></span>");
            builder.AddContent(107, L["Creation_EditEntry"].Value);
        }
        else
        {
            builder.AddMarkupContent(108, "<span class=\"bi bi-plus-circle\"></span>");
            builder.AddContent(109, L["Creation_NewEntry"].Value);
        }
        builder.CloseElement();
        builder.CloseElement();

        // Card body order: name and group side by side, then the QR text, note, encryption hint,
        // ciphertext, encryption error, timestamps, buttons and status banner.
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "card-body");

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "row");

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "col-md-6 mb-3");
        builder.OpenElement(116, "label");
        builder.AddAttribute(117, "for", "entryName");
        builder.AddAttribute(118, "class", "form-label");
        builder.AddContent(119, L["Creation_NameLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(120, "input");
        builder.AddAttribute(121, "type", "text");
        builder.AddAttribute(122, "class", "form-control");
        builder.AddAttribute(123, "id", "entryName");
        builder.AddAttribute(124, "placeholder", L["Creation_NamePlaceholder"].Value);
        builder.AddAttribute(125, "value", BindConverter.FormatValue(currentEntry.Name));
        // CreateBinder writes the typed value into currentEntry. SetUpdatesAttributeName marks
        // value as the attribute this event changes, which is the same pattern Razor produces for
        // a bind on oninput.
        builder.AddAttribute(126, "oninput", EventCallback.Factory.CreateBinder(this, value => currentEntry.Name = value, currentEntry.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(127, "div");
        builder.AddAttribute(128, "class", "col-md-6 mb-3");
        builder.OpenElement(129, "label");
        builder.AddAttribute(130, "for", "entryGroup");
        builder.AddAttribute(131, "class", "form-label");
        builder.AddContent(132, L["Creation_GroupLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(133, "input");
        builder.AddAttribute(134, "type", "text");
        builder.AddAttribute(135, "class", "form-control");
        builder.AddAttribute(136, "id", "entryGroup");
        builder.AddAttribute(137, "placeholder", L["Creation_GroupPlaceholder"].Value);
        // The list attribute links this input to the datalist below. Known group names are offered
        // as suggestions, but any new text is still accepted.
        builder.AddAttribute(138, "list", "groupList");
        builder.AddAttribute(139, "value", BindConverter.FormatValue(currentEntry.Group));
        builder.AddAttribute(140, "oninput", EventCallback.Factory.CreateBinder(this, value => currentEntry.Group = value, currentEntry.Group));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(141, "datalist");
        builder.AddAttribute(142, "id", "groupList");
        // Options come from groupNames as last loaded. A newly typed group therefore shows up as a
        // suggestion only after a save reloads the list.
        foreach (var group in groupNames)
        {
            builder.OpenElement(143, "option");
            builder.AddAttribute(144, "value", group);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "mb-3");
        builder.OpenElement(147, "label");
        builder.AddAttribute(148, "for", "qrText");
        builder.AddAttribute(149, "class", "form-label");
        builder.AddContent(150, L["Creation_InputLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(151, "textarea");
        builder.AddAttribute(152, "class", "form-control");
        builder.AddAttribute(153, "id", "qrText");
        builder.AddAttribute(154, "rows", "4");
        builder.AddAttribute(155, "placeholder", L["Creation_Placeholder"].Value);
        // The QR text is the only field Save requires. The plain text stays on the entry even when
        // ciphertext is made from it.
        builder.AddAttribute(156, "value", BindConverter.FormatValue(currentEntry.Text));
        builder.AddAttribute(157, "oninput", EventCallback.Factory.CreateBinder(this, value => currentEntry.Text = value, currentEntry.Text));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "mb-3");
        builder.OpenElement(160, "label");
        builder.AddAttribute(161, "for", "entryNote");
        builder.AddAttribute(162, "class", "form-label");
        builder.AddContent(163, L["Creation_NoteLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(164, "textarea");
        builder.AddAttribute(165, "class", "form-control");
        builder.AddAttribute(166, "id", "entryNote");
        builder.AddAttribute(167, "rows", "2");
        builder.AddAttribute(168, "placeholder", L["Creation_NotePlaceholder"].Value);
        builder.AddAttribute(169, "value", BindConverter.FormatValue(currentEntry.Note));
        builder.AddAttribute(170, "oninput", EventCallback.Factory.CreateBinder(this, value => currentEntry.Note = value, currentEntry.Note));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // The hint uses the same key count that AutoEncrypt checks, so it tells the user in
        // advance whether saving will encrypt.
        if (encKeyNames.Count > 0)
        {
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "alert alert-warning mb-3 py-2");
            builder.OpenElement(173, "small");
            builder.AddMarkupContent(174, "<span class=\"bi bi-lock\"></span> ");
            builder.AddContent(175, L["Creation_EncAutoEnabled"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "alert alert-light mb-3 py-2");
            builder.OpenElement(178, "small");
            builder.AddMarkupContent(179, "<span class=\"bi bi-unlock\"></span> ");
            builder.AddContent(180, L["Creation_EncNoKeys"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Shown when currentEntry already carries ciphertext: after EditEntry copies an encrypted
        // entry, or after ReEncrypt. SaveEntry ends with ResetForm, so the box disappears after a
        // successful save.
        if (!string.IsNullOrEmpty(currentEntry.EncryptedText))
        {
            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "mb-3");
            builder.OpenElement(183, "label");
            builder.AddAttribute(184, "class", "form-label fw-bold");
            builder.AddContent(185, L["Creation_EncryptedResult"].Value);
            builder.CloseElement();
            builder.OpenElement(186, "textarea");
            builder.AddAttribute(187, "class", "form-control font-monospace");
            builder.AddAttribute(188, "rows", "3");
            // A name-only attribute renders as a boolean attribute, which makes this box
            // read-only.
            builder.AddAttribute(189, "readonly");
            builder.AddContent(190, currentEntry.EncryptedText);
            builder.CloseElement();
            builder.OpenElement(191, "small");
            builder.AddAttribute(192, "class", "text-muted");
            builder.AddContent(193, L["Creation_EncKeyUsed"].Value);
            builder.AddContent(194, ": ");
            builder.AddContent(195, currentEntry.EncryptionKeyName);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Encryption errors get their own banner, separate from statusMessage. The error stays
        // until the next AutoEncrypt run or ResetForm.
        if (!string.IsNullOrEmpty(encryptionError))
        {
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "alert alert-danger mb-3 py-2");
            builder.AddContent(198, encryptionError);
            builder.CloseElement();
        }

        // Timestamps appear only for an entry opened with EditEntry. Their values are copied from
        // storage and this class never changes them.
        if (isEditing)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "mb-3");
            builder.OpenElement(201, "small");
            builder.AddAttribute(202, "class", "text-muted");
            builder.AddContent(203, L["Creation_CreatedAt"].Value);
            builder.AddContent(204, ": ");
            // In this format string the slash and colon stand for the current culture's date and
            // time separators, so the displayed text can differ between cultures.
            builder.AddContent(205, currentEntry.CreatedAt.ToString("yyyy/MM/dd HH:mm"));
            builder.AddContent(206, " ｜ ");
            builder.AddContent(207, L["Creation_UpdatedAt"].Value);
            builder.AddContent(208, ": ");
            builder.AddContent(209, currentEntry.UpdatedAt.ToString("yyyy/MM/dd HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "d-flex gap-2 flex-wrap");
        builder.OpenElement(212, "button");
        builder.AddAttribute(213, "class", "btn btn-primary btn-lg");
        builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEntry));
        // The button is disabled for empty or whitespace-only text, matching the guard in
        // SaveEntry.
        builder.AddAttribute(215, "disabled", string.IsNullOrWhiteSpace(currentEntry.Text));
        builder.AddMarkupContent(216, "<span class=\"bi bi-save\"></span> ");
        builder.AddContent(217, L["Creation_Save"].Value);
        builder.CloseElement();
        // The re-encrypt button needs both an entry being edited and at least one key. It is
        // disabled by the same text rule as Save.
        if (isEditing && encKeyNames.Count > 0)
        {
            builder.OpenElement(218, "button");
            builder.AddAttribute(219, "class", "btn btn-warning btn-lg");
            builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReEncrypt));
            builder.AddAttribute(221, "disabled", string.IsNullOrWhiteSpace(currentEntry.Text));
            builder.AddMarkupContent(222, "<span class=\"bi bi-lock\"></span> ");
            builder.AddContent(223, L["Creation_EncryptButton"].Value);
            builder.CloseElement();
        }
        // Cancel appears only while editing. It drops unsaved changes to the copy and leaves the
        // stored entry unchanged.
        if (isEditing)
        {
            builder.OpenElement(224, "button");
            builder.AddAttribute(225, "class", "btn btn-outline-secondary btn-lg");
            builder.AddAttribute(226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddMarkupContent(227, "<span class=\"bi bi-x-circle\"></span> ");
            builder.AddContent(228, L["Creation_Cancel"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Status messages from every handler appear in this one banner inside the form card,
        // including those from the list, delete and CSV actions.
        if (!string.IsNullOrEmpty(statusMessage))
        {
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "alert " + statusCss + " mt-3 mb-0");
            builder.AddContent(231, statusMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the preview card from the preview fields only, never from currentEntry. The card
    /// therefore stays the same while the form is edited or reset.
    /// </summary>
    private void RenderPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "card mt-4");
        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "card-header bg-success text-white");
        builder.OpenElement(304, "h5");
        builder.AddAttribute(305, "class", "mb-0");
        builder.AddContent(306, L["Creation_GeneratedTitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(307, "div");
        builder.AddAttribute(308, "class", "card-body text-center");
        builder.OpenElement(309, "div");
        builder.AddAttribute(310, "class", "mb-3");
        // The SVG is inserted as raw markup, not escaped, so qrCodeSvg must come only from
        // QRCodeSvgGenerator.
        builder.AddContent(311, new MarkupString(qrCodeSvg));
        builder.CloseElement();

        // The name line is skipped for entries without a name.
        if (!string.IsNullOrEmpty(previewName))
        {
            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "mb-2");
            builder.OpenElement(314, "strong");
            builder.AddContent(315, previewName);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(316, "div");
        builder.AddAttribute(317, "class", "mb-2");
        builder.OpenElement(318, "small");
        builder.AddAttribute(319, "class", "text-muted");
        // The badge chooses encrypted or plain from whether previewEncryptedText is empty. That
        // matches whether the QR holds ciphertext, because both come from the same entry.
        if (!string.IsNullOrEmpty(previewEncryptedText))
        {
            builder.OpenElement(320, "span");
            builder.AddAttribute(321, "class", "badge bg-warning text-dark me-1");
            builder.AddMarkupContent(322, "<span class=\"bi bi-lock\"></span> ");
            builder.AddContent(323, L["Creation_QREncrypted"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(324, "span");
            builder.AddAttribute(325, "class", "badge bg-secondary me-1");
            builder.AddContent(326, L["Creation_QRPlainText"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The ciphertext sits in a details element, collapsed until opened. The pre-wrap and
        // break-all styles let the long unbroken string wrap inside the card.
        if (!string.IsNullOrEmpty(previewEncryptedText))
        {
            builder.OpenElement(327, "details");
            builder.AddAttribute(328, "class", "text-start mb-3");
            builder.OpenElement(329, "summary");
            builder.AddAttribute(330, "class", "text-muted");
            builder.AddContent(331, L["Creation_EncryptedResult"].Value);
            builder.CloseElement();
            builder.OpenElement(332, "pre");
            builder.AddAttribute(333, "class", "mt-2 p-2 bg-light border rounded");
            builder.AddAttribute(334, "style", "word-break:break-all;white-space:pre-wrap;font-size:0.8rem;");
            builder.AddContent(335, previewEncryptedText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(336, "div");
        builder.AddAttribute(337, "class", "mt-3");
        // The share and email buttons appear only when their services report support. IsSupported
        // is read again on every render.
        if (ShareSvc.IsSupported)
        {
            builder.OpenElement(338, "button");
            builder.AddAttribute(339, "class", "btn btn-outline-primary");
            builder.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShareQRCode));
            builder.AddMarkupContent(341, "<span class=\"bi bi-share\"></span> ");
            builder.AddContent(342, L["Creation_Share"].Value);
            builder.CloseElement();
        }
        if (EmailSvc.IsSupported)
        {
            builder.OpenElement(343, "button");
            builder.AddAttribute(344, "class", "btn btn-outline-success ms-2");
            builder.AddAttribute(345, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendEmailWithQRCode));
            builder.AddMarkupContent(346, "<span class=\"bi bi-envelope\"></span> ");
            builder.AddContent(347, L["Creation_SendEmail"].Value);
            builder.CloseElement();
        }
        // Clear hides the preview by emptying the preview fields. The form and storage are left
        // untouched.
        builder.OpenElement(348, "button");
        builder.AddAttribute(349, "class", "btn btn-outline-secondary ms-2");
        builder.AddAttribute(350, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPreview));
        builder.AddMarkupContent(351, "<span class=\"bi bi-x-circle\"></span> ");
        builder.AddContent(352, L["Creation_Clear"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the stored-entries card. Its header holds CSV import, export and a count, the body
    /// holds an optional group filter, and the table has one row for each entry that passes the
    /// filter.
    /// </summary>
    private void RenderSavedEntries(RenderTreeBuilder builder)
    {
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class", "card mt-4");
        builder.OpenElement(402, "div");
        builder.AddAttribute(403, "class", "card-header bg-info text-white d-flex justify-content-between align-items-center");
        builder.OpenElement(404, "h5");
        builder.AddAttribute(405, "class", "mb-0");
        builder.AddContent(406, L["Creation_SavedEntries"].Value);
        builder.CloseElement();

        builder.OpenElement(407, "div");
        builder.AddAttribute(408, "class", "d-flex align-items-center gap-2");
        builder.OpenElement(409, "label");
        builder.AddAttribute(410, "class", "btn btn-sm btn-outline-light mb-0");
        builder.AddAttribute(411, "title", L["Creation_CsvImport"].Value);
        builder.AddMarkupContent(412, "<span class=\"bi bi-upload\"></span> ");
        builder.AddContent(413, L["Creation_CsvImport"].Value);
        // The hidden InputFile sits inside the label, so clicking the label opens the file picker.
        // The accept and style values are passed as extra attributes, which InputFile puts on its
        // input element.
        builder.OpenComponent<InputFile>(414);
        builder.AddComponentParameter(415, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnCsvFileSelected));
        builder.AddComponentParameter(416, "accept", ".csv");
        builder.AddComponentParameter(417, "style", "display:none;");
        builder.CloseComponent();
        builder.CloseElement();
        // Export and the count appear only when entries exist. The count covers all stored
        // entries, not just the filtered ones.
        if (savedEntries.Count > 0)
        {
            builder.OpenElement(418, "button");
            builder.AddAttribute(419, "class", "btn btn-sm btn-outline-light");
            builder.AddAttribute(420, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestExportCsv));
            builder.AddAttribute(421, "disabled", isCsvExporting);
            builder.AddMarkupContent(422, "<span class=\"bi bi-download\"></span> ");
            builder.AddContent(423, L["Creation_CsvExport"].Value);
            builder.CloseElement();
            builder.OpenElement(424, "span");
            builder.AddAttribute(425, "class", "badge bg-light text-dark");
            builder.AddContent(426, savedEntries.Count);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(427, "div");
        builder.AddAttribute(428, "class", "card-body");
        // With no stored entries a single message replaces both the filter and the table.
        if (savedEntries.Count == 0)
        {
            builder.OpenElement(429, "p");
            builder.AddAttribute(430, "class", "text-muted");
            builder.AddContent(431, L["Creation_NoEntries"].Value);
            builder.CloseElement();
        }
        else
        {
            // The filter appears only when at least one group name is known.
            if (groupNames.Count > 0)
            {
                builder.OpenElement(432, "div");
                builder.AddAttribute(433, "class", "mb-3");
                builder.OpenElement(434, "label");
                builder.AddAttribute(435, "class", "form-label");
                builder.AddContent(436, L["Creation_FilterGroup"].Value);
                builder.CloseElement();
                builder.OpenElement(437, "select");
                builder.AddAttribute(438, "class", "form-select");
                builder.AddAttribute(439, "style", "max-width:300px;");
                builder.AddAttribute(440, "value", BindConverter.FormatValue(filterGroup));
                // Choosing an option sets filterGroup through onchange. The re-render that follows
                // narrows the table through FilteredEntries.
                builder.AddAttribute(441, "onchange", EventCallback.Factory.CreateBinder(this, value => filterGroup = value, filterGroup));
                builder.SetUpdatesAttributeName("value");
                // The empty-value option maps to an empty filterGroup, which shows all groups.
                builder.OpenElement(442, "option");
                // A name-only value attribute gives this option an empty value, which is the value
                // that shows all groups.
                builder.AddAttribute(443, "value");
                builder.AddContent(444, L["Creation_AllGroups"].Value);
                builder.CloseElement();
                foreach (var group in groupNames)
                {
                    builder.OpenElement(445, "option");
                    builder.AddAttribute(446, "value", group);
                    builder.AddContent(447, group);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(448, "div");
            builder.AddAttribute(449, "class", "table-responsive");
            builder.OpenElement(450, "table");
            builder.AddAttribute(451, "class", "table table-striped table-hover align-middle");
            builder.OpenElement(452, "thead");
            builder.AddAttribute(453, "class", "table-light");
            builder.OpenElement(454, "tr");
            builder.OpenElement(455, "th");
            builder.AddAttribute(456, "class", "text-nowrap");
            builder.AddContent(457, L["Creation_NameLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(458, "th");
            builder.AddAttribute(459, "class", "text-nowrap");
            builder.AddContent(460, L["Creation_EncryptionStatus"].Value);
            builder.CloseElement();
            builder.OpenElement(461, "th");
            builder.AddAttribute(462, "class", "text-nowrap");
            builder.AddContent(463, L["Creation_GroupLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(464, "th");
            builder.AddAttribute(465, "class", "text-nowrap");
            builder.AddContent(466, L["Creation_NoteLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(467, "th");
            builder.AddAttribute(468, "class", "text-nowrap");
            builder.AddContent(469, L["Creation_CreatedAt"].Value);
            builder.CloseElement();
            builder.OpenElement(470, "th");
            builder.AddAttribute(471, "class", "text-nowrap");
            builder.AddAttribute(472, "style", "min-width:200px;");
            builder.AddContent(473, L["Creation_Actions"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(474, "tbody");
            // Rows reuse the same sequence numbers on every pass and set no key, so on re-render
            // the renderer matches them by position.
            foreach (var entry in FilteredEntries)
            {
                builder.OpenElement(475, "tr");

                builder.OpenElement(476, "td");
                builder.AddContent(477, entry.Name);
                builder.CloseElement();

                builder.OpenElement(478, "td");
                // An entry counts as encrypted when its EncryptedText is non-empty. ShowQRCode
                // uses the same test to choose ciphertext for the code.
                if (!string.IsNullOrEmpty(entry.EncryptedText))
                {
                    builder.OpenElement(479, "span");
                    builder.AddAttribute(480, "class", "badge bg-warning text-dark");
                    builder.AddAttribute(481, "title", entry.EncryptionKeyName);
                    builder.AddMarkupContent(482, "<span class=\"bi bi-lock\"></span> ");
                    builder.AddContent(483, entry.EncryptionKeyName);
                    builder.CloseElement();
                }
                else
                {
                    // A dash badge marks entries that have no ciphertext.
                    builder.AddMarkupContent(484, "<span class=\"badge bg-light text-muted\">—</span>");
                }
                builder.CloseElement();

                builder.OpenElement(485, "td");
                // The group badge is skipped for null, empty or whitespace groups, so those cells
                // stay blank.
                if (!string.IsNullOrWhiteSpace(entry.Group))
                {
                    builder.OpenElement(486, "span");
                    builder.AddAttribute(487, "class", "badge bg-secondary");
                    builder.AddContent(488, entry.Group);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(489, "td");
                // Long notes are cut off visually at the given width. The full note still sits in
                // the cell's content.
                builder.AddAttribute(490, "class", "text-truncate");
                builder.AddAttribute(491, "style", "max-width:130px;");
                builder.AddContent(492, entry.Note);
                builder.CloseElement();

                builder.OpenElement(493, "td");
                builder.OpenElement(494, "small");
                // Only the date is shown in the table. As in the form, the slash follows the
                // current culture's separator.
                builder.AddContent(495, entry.CreatedAt.ToString("yyyy/MM/dd"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(496, "td");
                // Anchors with role button and no href act only through their onclick handlers.
                builder.OpenElement(497, "a");
                builder.AddAttribute(498, "role", "button");
                builder.AddAttribute(499, "class", "me-2 text-success");
                builder.AddAttribute(500, "style", LinkStyle);
                // Each lambda captures the loop variable entry; foreach gives a fresh variable on
                // every pass, so each row acts on its own entry.
                builder.AddAttribute(501, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowQRCode(entry)));
                builder.AddContent(502, L["Creation_ShowQR"].Value);
                builder.CloseElement();
                builder.OpenElement(503, "a");
                builder.AddAttribute(504, "role", "button");
                builder.AddAttribute(505, "class", "me-2 text-primary");
                builder.AddAttribute(506, "style", LinkStyle);
                builder.AddAttribute(507, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditEntry(entry)));
                builder.AddContent(508, L["Creation_Edit"].Value);
                builder.CloseElement();
                builder.OpenElement(509, "a");
                builder.AddAttribute(510, "role", "button");
                builder.AddAttribute(511, "class", "me-2 text-danger");
                builder.AddAttribute(512, "style", LinkStyle);
                builder.AddAttribute(513, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteEntry(entry)));
                builder.AddContent(514, L["Creation_Delete"].Value);
                builder.CloseElement();
                // Share and email links act on each row's own entry, not on the preview fields.
                if (ShareSvc.IsSupported)
                {
                    builder.OpenElement(515, "a");
                    builder.AddAttribute(516, "role", "button");
                    builder.AddAttribute(517, "class", "text-info me-2");
                    builder.AddAttribute(518, "style", LinkStyle);
                    builder.AddAttribute(519, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShareEntry(entry)));
                    builder.AddContent(520, L["Creation_Share"].Value);
                    builder.CloseElement();
                }
                if (EmailSvc.IsSupported)
                {
                    builder.OpenElement(521, "a");
                    builder.AddAttribute(522, "role", "button");
                    builder.AddAttribute(523, "class", "text-success");
                    builder.AddAttribute(524, "style", LinkStyle);
                    builder.AddAttribute(525, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendEmailEntry(entry)));
                    builder.AddMarkupContent(526, "<span class=\"bi bi-envelope\"></span> ");
                    builder.AddContent(527, L["Creation_SendEmail"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// This opens the overlay, dialog and content divs and emits the header, using sequence numbers
    /// from sequence to sequence + 13. Callers start their own numbers at sequence + 20 or higher
    /// and must end with CloseModal, which closes the three divs left open here.
    /// </summary>
    private static void OpenModal(RenderTreeBuilder builder, int sequence, string headerCss, string iconCss, string title)
    {
        // The modal, fade, show and d-block classes display the Bootstrap dialog without its
        // script. The inline background dims the page behind it, and a tabindex of -1 keeps the
        // overlay out of the tab order.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "modal fade show d-block");
        builder.AddAttribute(sequence + 2, "tabindex", "-1");
        builder.AddAttribute(sequence + 3, "style", "background-color:rgba(0,0,0,0.5);");
        builder.OpenElement(sequence + 4, "div");
        builder.AddAttribute(sequence + 5, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(sequence + 6, "div");
        builder.AddAttribute(sequence + 7, "class", "modal-content");
        builder.OpenElement(sequence + 8, "div");
        builder.AddAttribute(sequence + 9, "class", "modal-header " + headerCss);
        builder.OpenElement(sequence + 10, "h5");
        builder.AddAttribute(sequence + 11, "class", "modal-title");
        // iconCss is placed into raw markup without escaping. Each caller here passes a fixed icon
        // class name.
        builder.AddMarkupContent(sequence + 12, $"<span class=\"bi {iconCss}\"></span> ");
        builder.AddContent(sequence + 13, title);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Closes the content, dialog and overlay divs that OpenModal left open; OpenModal already
    /// closed the header itself. The caller's body and footer must be fully closed before this
    /// runs.
    /// </summary>
    private static void CloseModal(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the delete dialog for target. The shared frame takes 600 to 613 and the body starts at
    /// 620.
    /// </summary>
    private void RenderDeleteConfirm(RenderTreeBuilder builder, QRCodeEntry target)
    {
        OpenModal(builder, 600, "bg-danger text-white", "bi-exclamation-triangle", L["Creation_Delete"].Value);

        builder.OpenElement(620, "div");
        builder.AddAttribute(621, "class", "modal-body");
        builder.OpenElement(622, "p");
        // The localized confirm text takes the entry name as its first format argument.
        builder.AddContent(623, string.Format(L["Creation_DeleteConfirm"], target.Name));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(624, "div");
        builder.AddAttribute(625, "class", "modal-footer");
        builder.OpenElement(626, "button");
        builder.AddAttribute(627, "class", "btn btn-secondary");
        // Cancel only clears the modal state. The actual delete happens in ConfirmDeleteEntry.
        builder.AddAttribute(628, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteEntry));
        builder.AddContent(629, L["Confirm_Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(630, "button");
        builder.AddAttribute(631, "class", "btn btn-danger");
        builder.AddAttribute(632, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteEntry));
        builder.AddMarkupContent(633, "<span class=\"bi bi-trash\"></span> ");
        builder.AddContent(634, L["Confirm_Yes"].Value);
        builder.CloseElement();
        builder.CloseElement();

        CloseModal(builder);
    }

    /// <summary>
    /// Import confirm dialog, the last step before ConfirmCsvImport clears storage. It shows how
    /// many rows were parsed, followed by the WarnClear text in bold red.
    /// </summary>
    private void RenderCsvImportConfirm(RenderTreeBuilder builder)
    {
        OpenModal(builder, 700, "bg-warning text-dark", "bi-exclamation-triangle", L["Creation_CsvImport"].Value);

        builder.OpenElement(720, "div");
        builder.AddAttribute(721, "class", "modal-body");
        builder.OpenElement(722, "p");
        builder.AddContent(723, string.Format(L["Creation_CsvImportConfirm"], csvImportEntryCount));
        builder.CloseElement();
        builder.OpenElement(724, "p");
        builder.AddAttribute(725, "class", "text-danger fw-bold");
        builder.AddContent(726, L["Creation_CsvImportWarnClear"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(727, "div");
        builder.AddAttribute(728, "class", "modal-footer");
        builder.OpenElement(729, "button");
        builder.AddAttribute(730, "class", "btn btn-secondary");
        builder.AddAttribute(731, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCsvImport));
        builder.AddContent(732, L["Confirm_Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(733, "button");
        builder.AddAttribute(734, "class", "btn btn-warning");
        builder.AddAttribute(735, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmCsvImport));
        builder.AddMarkupContent(736, "<span class=\"bi bi-upload\"></span> ");
        builder.AddContent(737, L["Confirm_Yes"].Value);
        builder.CloseElement();
        builder.CloseElement();

        CloseModal(builder);
    }

    /// <summary>
    /// Password dialog shared by CSV export and import. csvPasswordAction, set before the dialog
    /// opened, decides what VerifyCsvPassword runs after a match.
    /// </summary>
    private void RenderCsvPasswordModal(RenderTreeBuilder builder)
    {
        OpenModal(builder, 800, "bg-dark text-white", "bi-key", L["Creation_CsvPasswordTitle"].Value);

        builder.OpenElement(820, "div");
        builder.AddAttribute(821, "class", "modal-body");
        builder.OpenElement(822, "p");
        builder.AddContent(823, L["Creation_CsvPasswordPrompt"].Value);
        builder.CloseElement();
        builder.OpenElement(824, "div");
        builder.AddAttribute(825, "class", "input-group");
        builder.OpenElement(826, "input");
        // Switching showCsvPassword changes only the input type between password and text. The
        // typed value is kept.
        builder.AddAttribute(827, "type", showCsvPassword ? "text" : "password");
        builder.AddAttribute(828, "class", "form-control");
        builder.AddAttribute(829, "placeholder", L["Creation_CsvPasswordPlaceholder"].Value);
        builder.AddAttribute(830, "value", BindConverter.FormatValue(csvPasswordInput));
        builder.AddAttribute(831, "oninput", EventCallback.Factory.CreateBinder(this, value => csvPasswordInput = value, csvPasswordInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(832, "button");
        builder.AddAttribute(833, "class", "btn btn-outline-secondary");
        builder.AddAttribute(834, "type", "button");
        // The lambda flips the flag. The re-render that follows swaps both the input type and the
        // eye icon.
        builder.AddAttribute(835, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showCsvPassword = !showCsvPassword));
        builder.OpenElement(836, "span");
        builder.AddAttribute(837, "class", "bi " + (showCsvPassword ? "bi-eye-slash" : "bi-eye"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(csvPasswordError))
        {
            builder.OpenElement(838, "div");
            builder.AddAttribute(839, "class", "alert alert-danger mt-2 mb-0 py-2");
            builder.AddContent(840, csvPasswordError);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(841, "div");
        builder.AddAttribute(842, "class", "modal-footer");
        builder.OpenElement(843, "button");
        builder.AddAttribute(844, "class", "btn btn-secondary");
        builder.AddAttribute(845, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCsvPassword));
        builder.AddContent(846, L["Confirm_Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(847, "button");
        builder.AddAttribute(848, "class", "btn btn-primary");
        builder.AddAttribute(849, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifyCsvPassword));
        // Verify is disabled for empty or whitespace input, matching the first guard in
        // VerifyCsvPassword.
        builder.AddAttribute(850, "disabled", string.IsNullOrWhiteSpace(csvPasswordInput));
        builder.AddMarkupContent(851, "<span class=\"bi bi-check-circle\"></span> ");
        builder.AddContent(852, L["Creation_CsvPasswordVerify"].Value);
        builder.CloseElement();
        builder.CloseElement();

        CloseModal(builder);
    }

    /// <summary>
    /// Runs once when the component starts. Because it awaits storage, the framework can render
    /// once before LoadEntries finishes, showing an empty list until the entries arrive. Key names
    /// are read only here and are never refreshed in this class.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        encKeyNames = EncKeySvc.GetKeyNames();
        await LoadEntries();
    }

    /// <summary>
    /// Both lists come from storage in sequence; group names are fetched rather than derived from
    /// the entries here.
    /// </summary>
    private async Task LoadEntries()
    {
        savedEntries = await StorageSvc.GetAllAsync();
        groupNames = await StorageSvc.GetGroupNamesAsync();
    }

    /// <summary>
    /// Returns false only when a key exists but reading it or encrypting fails; encryptionError
    /// holds the message to show.
    /// </summary>
    private async Task<bool> AutoEncrypt()
    {
        encryptionError = string.Empty;
        // Earlier ciphertext and key name are cleared first. A failed or keyless run therefore
        // never leaves an old result attached to text that has since been edited.
        currentEntry.EncryptedText = string.Empty;
        currentEntry.EncryptionKeyName = string.Empty;

        // With no keys the result is true and the entry stays plain text. Callers read success as
        // "may continue", not as "was encrypted".
        if (encKeyNames.Count == 0)
        {
            return true;
        }

        // Only the first key name is ever used, for encrypting here and for the CSV password check
        // and import.
        var keyName = encKeyNames[0];
        try
        {
            // GetKeyAsync returns the stored password for the name, or null when none is found.
            // Exceptions from it or from EncryptAsync end in the catch below, which records the
            // exception message.
            var password = await EncKeySvc.GetKeyAsync(keyName);
            if (password is null)
            {
                encryptionError = L["Creation_EncKeyNotFound"];
                return false;
            }
            // The ciphertext is computed from the current text on every run. Editing the text and
            // then saving therefore stores ciphertext that matches the newest text.
            currentEntry.EncryptedText = await AesSvc.EncryptAsync(currentEntry.Text, password);
            currentEntry.EncryptionKeyName = keyName;
            return true;
        }
        catch (Exception ex)
        {
            encryptionError = string.Format(L["Creation_EncError"], ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Re-encrypts the text now in the form and shows the result, changing only currentEntry in
    /// memory. Nothing reaches storage until SaveEntry, which runs AutoEncrypt again in any case.
    /// </summary>
    private async Task ReEncrypt()
    {
        if (string.IsNullOrWhiteSpace(currentEntry.Text))
        {
            return;
        }

        if (await AutoEncrypt())
        {
            // An empty ciphertext after success means no key was set up, so no message is shown.
            // The button is only rendered when keys exist, though.
            if (!string.IsNullOrEmpty(currentEntry.EncryptedText))
            {
                statusMessage = L["Creation_ReEncrypted"];
                statusCss = "alert-success";
            }
        }
    }

    /// <summary>
    /// Saves the form in this order: encrypt when a key exists, store the entry, fill the preview
    /// with what was saved, reload the list, clear the form and show success.
    /// </summary>
    private async Task SaveEntry()
    {
        if (string.IsNullOrWhiteSpace(currentEntry.Text))
        {
            return;
        }

        // Saving is blocked when encryption was expected and failed, so text never gets stored
        // without its ciphertext while a key is set up.
        if (!await AutoEncrypt())
        {
            return;
        }

        try
        {
            // A storage failure lands in the catch. ResetForm is not reached, so the form keeps
            // its contents and the ciphertext set by AutoEncrypt, and Save can be pressed again.
            await StorageSvc.SaveAsync(currentEntry);
            // The code holds the ciphertext when one exists, and the plain text otherwise.
            // Scanning an encrypted entry gives ciphertext only.
            var shareContent = !string.IsNullOrEmpty(currentEntry.EncryptedText)
                ? currentEntry.EncryptedText
                : currentEntry.Text;
            // The preview fields are copied from currentEntry before ResetForm replaces it, which
            // is why the preview survives the reset.
            qrCodeSvg = QRCodeSvgGenerator.GenerateSvg(shareContent, 4);
            previewEncryptedText = currentEntry.EncryptedText;
            previewShareText = shareContent;
            previewName = currentEntry.Name;
            previewPlainText = currentEntry.Text;
            // Entries are reloaded before ResetForm, so the list and the group suggestions include
            // the entry just saved. ResetForm also clears statusMessage, so the success message
            // is set after it.
            await LoadEntries();
            ResetForm();
            statusMessage = L["Creation_SaveSuccess"];
            statusCss = "alert-success";
        }
        catch (Exception ex)
        {
            statusMessage = string.Format(L["Creation_SaveError"], ex.Message);
            statusCss = "alert-danger";
        }
    }

    /// <summary>
    /// Shows a stored entry's code in the preview without touching the form or storage. A failure
    /// in the generator is reported with the save error text.
    /// </summary>
    private void ShowQRCode(QRCodeEntry entry)
    {
        try
        {
            var shareContent = !string.IsNullOrEmpty(entry.EncryptedText) ? entry.EncryptedText : entry.Text;
            qrCodeSvg = QRCodeSvgGenerator.GenerateSvg(shareContent, 4);
            previewEncryptedText = entry.EncryptedText;
            previewShareText = shareContent;
            previewName = entry.Name;
            previewPlainText = entry.Text;
        }
        catch (Exception ex)
        {
            statusMessage = string.Format(L["Creation_SaveError"], ex.Message);
            statusCss = "alert-danger";
        }
    }

    /// <summary>
    /// Loads a stored entry into the form for editing. The status banner is cleared so that an
    /// earlier message does not appear to refer to this entry.
    /// </summary>
    private void EditEntry(QRCodeEntry entry)
    {
        // The form edits a copy, so typing does not change the row in savedEntries until it is
        // saved and reloaded.
        currentEntry = new QRCodeEntry
        {
            Id = entry.Id,
            Name = entry.Name,
            Text = entry.Text,
            EncryptedText = entry.EncryptedText,
            EncryptionKeyName = entry.EncryptionKeyName,
            Group = entry.Group,
            Note = entry.Note,
            CreatedAt = entry.CreatedAt,
            UpdatedAt = entry.UpdatedAt
        };
        isEditing = true;
        statusMessage = string.Empty;
    }

    /// <summary>
    /// Leaves edit mode by giving the form a fresh entry. The preview stays as it was.
    /// </summary>
    private void CancelEdit()
    {
        ResetForm();
    }

    /// <summary>
    /// Only records the target and opens the modal. Nothing is removed until ConfirmDeleteEntry
    /// runs.
    /// </summary>
    private void RequestDeleteEntry(QRCodeEntry entry)
    {
        deleteTargetEntry = entry;
        showDeleteConfirm = true;
    }

    private void CancelDeleteEntry()
    {
        showDeleteConfirm = false;
        deleteTargetEntry = null;
    }

    /// <summary>
    /// The modal flag is cleared before the await, so the dialog closes while the delete is still
    /// running.
    /// </summary>
    private async Task ConfirmDeleteEntry()
    {
        // The target is kept until the delete finishes, and only then cleared.
        if (deleteTargetEntry is null) return;
        showDeleteConfirm = false;
        await DeleteEntry(deleteTargetEntry);
        deleteTargetEntry = null;
    }

    /// <summary>
    /// Deletes by Id, then reloads the list and group names. The preview fields are not changed
    /// here.
    /// </summary>
    private async Task DeleteEntry(QRCodeEntry entry)
    {
        try
        {
            await StorageSvc.DeleteAsync(entry.Id);
            await LoadEntries();
            // If the entry open in the form was just deleted, the form is reset. A later save
            // would otherwise write that Id back into storage.
            if (isEditing && currentEntry.Id == entry.Id)
            {
                ResetForm();
            }
            statusMessage = L["Creation_DeleteSuccess"];
            statusCss = "alert-success";
        }
        catch (Exception ex)
        {
            statusMessage = string.Format(L["Creation_SaveError"], ex.Message);
            statusCss = "alert-danger";
        }
    }

    /// <summary>
    /// Share, like email, works from the preview fields, not from currentEntry, so it still uses
    /// the last shown code after the form is reset.
    /// </summary>
    private async Task ShareQRCode()
    {
        // There is nothing to share until a preview exists.
        if (string.IsNullOrEmpty(previewShareText))
        {
            return;
        }

        try
        {
            // Shared text contains the plain text as well as the ciphertext whenever both exist.
            var shareText = BuildShareText(previewName, previewPlainText, previewEncryptedText);
            // The share title is a fixed localized text here, while ShareEntry uses the entry name
            // instead.
            await ShareSvc.ShareTextAsync(shareText, L["Creation_ShareTitle"]);
        }
        catch (Exception)
        {
            // ignore share errors
        }
    }

    /// <summary>
    /// Shares one row directly, with its name as the share title. The text is built by
    /// BuildShareText, as in the preview share, and there is no empty-content check.
    /// </summary>
    private async Task ShareEntry(QRCodeEntry entry)
    {
        try
        {
            var shareText = BuildShareText(entry.Name, entry.Text, entry.EncryptedText);
            await ShareSvc.ShareTextAsync(shareText, entry.Name);
        }
        catch (Exception)
        {
            // ignore share errors
        }
    }

    /// <summary>
    /// Emails a PNG of previewShareText, which is the same content the preview QR encodes. The PNG
    /// is written to the temp folder first and then attached.
    /// </summary>
    private async Task SendEmailWithQRCode()
    {
        if (string.IsNullOrEmpty(previewShareText))
        {
            return;
        }

        try
        {
            // "QR" is used when the preview has no name. That name is used for the PNG label and
            // for the email subject and body.
            var displayName = previewName;
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = "QR";
            }
            var pngBytes = QRCodeSvgGenerator.GeneratePng(previewShareText, 10, displayName);
            // The file name has one-second resolution, so two sends within the same second reuse
            // the same path and overwrite the earlier file. The file is not deleted here.
            var tempFile = Path.Combine(Path.GetTempPath(), $"qrcode_{DateTime.Now:yyyyMMddHHmmss}.png");
            // The PNG must be on disk before SendEmailWithAttachmentAsync runs, since that call
            // receives only the path and the MIME type.
            await File.WriteAllBytesAsync(tempFile, pngBytes);

            var subject = string.Format(L["Creation_EmailSubject"], displayName);
            var body = string.Format(L["Creation_EmailBody"], displayName);
            await EmailSvc.SendEmailWithAttachmentAsync(subject, body, tempFile, "image/png");
        }
        catch (Exception)
        {
            // ignore email errors
        }
    }

    /// <summary>
    /// Emails one row's code, encoding the ciphertext when present and the plain text otherwise.
    /// Unlike SendEmailWithQRCode, an empty name is passed on as it is, with no fallback, to the
    /// PNG label, subject and body.
    /// </summary>
    private async Task SendEmailEntry(QRCodeEntry entry)
    {
        try
        {
            var content = !string.IsNullOrEmpty(entry.EncryptedText) ? entry.EncryptedText : entry.Text;
            var pngBytes = QRCodeSvgGenerator.GeneratePng(content, 10, entry.Name);
            var tempFile = Path.Combine(Path.GetTempPath(), $"qrcode_{DateTime.Now:yyyyMMddHHmmss}.png");
            await File.WriteAllBytesAsync(tempFile, pngBytes);

            var subject = string.Format(L["Creation_EmailSubject"], entry.Name);
            var body = string.Format(L["Creation_EmailBody"], entry.Name);
            await EmailSvc.SendEmailWithAttachmentAsync(subject, body, tempFile, "image/png");
        }
        catch (Exception)
        {
            // ignore email errors
        }
    }

    /// <summary>
    /// Empties all five preview fields. With qrCodeSvg empty the preview card is no longer
    /// rendered, and share and email from the preview return early.
    /// </summary>
    private void ClearPreview()
    {
        qrCodeSvg = string.Empty;
        previewEncryptedText = string.Empty;
        previewShareText = string.Empty;
        previewName = string.Empty;
        previewPlainText = string.Empty;
    }

    /// <summary>
    /// Returns the form to a new, empty entry and leaves edit mode. The preview fields, the list
    /// and the filter are kept.
    /// </summary>
    private void ResetForm()
    {
        currentEntry = new QRCodeEntry();
        encryptionError = string.Empty;
        isEditing = false;
        statusMessage = string.Empty;
    }

    /// <summary>
    /// Joins the non-empty parts as labeled lines, each with a localized label. For name A, plain
    /// text x and no ciphertext, the result is two lines: the name label with A, then the
    /// plain-text label with x. The final TrimEnd also strips any trailing whitespace that belongs
    /// to the last value itself.
    /// </summary>
    private string BuildShareText(string name, string plainText, string encryptedText)
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(name))
        {
            sb.AppendLine($"{L["Creation_ShareName"]}: {name}");
        }

        if (!string.IsNullOrEmpty(plainText))
        {
            sb.AppendLine($"{L["Creation_SharePlainText"]}: {plainText}");
        }

        if (!string.IsNullOrEmpty(encryptedText))
        {
            sb.AppendLine($"{L["Creation_ShareEncrypted"]}: {encryptedText}");
        }

        // TrimEnd removes the trailing newline from the last AppendLine. With all three parts
        // empty the result is an empty string.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Starts a CSV export. It returns at once when nothing is stored.
    /// </summary>
    private async Task RequestExportCsv()
    {
        if (savedEntries.Count == 0)
        {
            return;
        }

        // When keys exist, export goes through the password modal first, and VerifyCsvPassword
        // then runs the export. Without keys it starts right away.
        if (encKeyNames.Count > 0)
        {
            // The modal fields are reset so that no earlier input or error is shown when it opens.
            csvPasswordAction = CsvPasswordAction.Export;
            csvPasswordInput = string.Empty;
            csvPasswordError = string.Empty;
            showCsvPassword = false;
            showCsvPasswordModal = true;
        }
        else
        {
            await ExportCsvCore();
        }
    }

    /// <summary>
    /// Exports all of savedEntries and ignores the group filter. The file name is SecretQR_
    /// followed by the local date, an underscore and the time to the second.
    /// </summary>
    private async Task ExportCsvCore()
    {
        // isCsvExporting disables the export button while it runs. The finally block clears it
        // even when saving fails.
        isCsvExporting = true;
        try
        {
            var csvBytes = QRCodeCsvHelper.Export(savedEntries);
            var fileName = $"SecretQR_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
            var shareTitle = L["Creation_CsvExport"];

            // SaveAndShareAsync receives the bytes along with the text/csv type. If it fails, the
            // catch shows the export error with the exception message.
            await FileSaver.SaveAndShareAsync(fileName, csvBytes, "text/csv", shareTitle);
            statusMessage = L["Creation_CsvExportSuccess"];
            statusCss = "alert-success";
        }
        catch (Exception ex)
        {
            statusMessage = string.Format(L["Creation_CsvExportError"], ex.Message);
            statusCss = "alert-danger";
        }
        finally
        {
            isCsvExporting = false;
        }
    }

    /// <summary>
    /// Handles a picked CSV file. It reads and parses the file, then either reports that the file
    /// is empty or holds the rows and opens the password or confirm modal. Storage is not changed
    /// here.
    /// </summary>
    private async Task OnCsvFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            var file = e.File;
            if (file == null)
                return;

            // Reading stops at 10 MiB (10 × 1024 × 1024 = 10,485,760 bytes). A larger file throws,
            // and the error is shown as an import error.
            const long maxFileSize = 10 * 1024 * 1024;
            using var stream = file.OpenReadStream(maxFileSize);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            // The file is read as UTF-8; the StreamReader still honours a byte order mark if one
            // is present.
            var content = await reader.ReadToEndAsync();

            // The parser turns the text into entries. A parse exception shows as the import error.
            var entries = QRCodeCsvHelper.Parse(content);
            // A file with no parsed rows never reaches a modal and leaves storage as it was.
            if (entries.Count == 0)
            {
                statusMessage = L["Creation_CsvImportEmpty"];
                statusCss = "alert-warning";
                return;
            }

            // Rows are kept here until the password check and the confirm dialog are done.
            // Cancelling either one drops them.
            csvImportPending = entries;
            csvImportEntryCount = entries.Count;

            // With keys configured, import needs the password first. Without keys it goes straight
            // to the confirm dialog.
            if (encKeyNames.Count > 0)
            {
                csvPasswordAction = CsvPasswordAction.Import;
                csvPasswordInput = string.Empty;
                csvPasswordError = string.Empty;
                showCsvPassword = false;
                showCsvPasswordModal = true;
            }
            else
            {
                showCsvImportConfirm = true;
            }
        }
        catch (Exception ex)
        {
            statusMessage = string.Format(L["Creation_CsvImportError"], ex.Message);
            statusCss = "alert-danger";
        }
    }

    /// <summary>
    /// Cancelling the confirm drops the parsed rows and leaves storage unchanged.
    /// </summary>
    private void CancelCsvImport()
    {
        showCsvImportConfirm = false;
        csvImportPending = null;
    }

    /// <summary>
    /// Cancelling the password modal clears its input and error and drops any pending import rows.
    /// A waiting export simply does not start.
    /// </summary>
    private void CancelCsvPassword()
    {
        showCsvPasswordModal = false;
        csvPasswordInput = string.Empty;
        csvPasswordError = string.Empty;
        csvPasswordAction = CsvPasswordAction.None;
        csvImportPending = null;
    }

    /// <summary>
    /// Checks the typed password against the first key's stored value and, on a match, runs the
    /// waiting action.
    /// </summary>
    private async Task VerifyCsvPassword()
    {
        if (string.IsNullOrWhiteSpace(csvPasswordInput))
        {
            return;
        }

        // If every key was removed after the modal opened, it closes without running the pending
        // action, and csvPasswordAction is left as it was.
        if (encKeyNames.Count == 0)
        {
            showCsvPasswordModal = false;
            return;
        }

        var keyName = encKeyNames[0];
        var password = await EncKeySvc.GetKeyAsync(keyName);

        // The typed password must equal the stored value of the first key exactly, with no
        // trimming. A missing key counts as a mismatch, so the modal stays open with the error
        // shown.
        if (password is null || csvPasswordInput != password)
        {
            csvPasswordError = L["Creation_CsvPasswordMismatch"];
            return;
        }

        // On a match the modal closes and its input is wiped before the action runs.
        showCsvPasswordModal = false;
        csvPasswordInput = string.Empty;
        csvPasswordError = string.Empty;

        switch (csvPasswordAction)
        {
            case CsvPasswordAction.Export:
                // The action is reset before the work runs, so a repeated verify cannot run it
                // twice.
                csvPasswordAction = CsvPasswordAction.None;
                await ExportCsvCore();
                break;
            case CsvPasswordAction.Import:
                csvPasswordAction = CsvPasswordAction.None;
                // Import still needs the second confirm modal after the password check, because it
                // wipes existing entries.
                showCsvImportConfirm = true;
                break;
        }
    }

    /// <summary>
    /// Replaces all stored entries with the pending rows. Each row is re-encrypted with the first
    /// key when that key can be read, and the old entries are restored if any storage step throws.
    /// </summary>
    private async Task ConfirmCsvImport()
    {
        // The confirm modal closes before the null check runs, so a confirm with nothing pending
        // just closes it quietly.
        showCsvImportConfirm = false;
        if (csvImportPending == null || csvImportPending.Count == 0)
            return;

        // Stays null if GetAllAsync itself throws. In that case storage was never cleared and the
        // catch skips the restore.
        List<QRCodeEntry>? previousEntries = null;
        try
        {
            // All stored entries are cleared before any row is saved. If a save throws partway
            // through, the catch below puts the old entries back; the status then shows the import
            // error.
            previousEntries = await StorageSvc.GetAllAsync();
            // From here on storage stays empty until the loop saves rows, which is why the catch
            // restores the earlier entries.
            await StorageSvc.ClearAllAsync();

            // The key is read once before the loop starts. A null password here means no key is
            // configured or the first key could not be read; in both cases every row is saved
            // unencrypted.
            string? password = null;
            string keyName = string.Empty;
            if (encKeyNames.Count > 0)
            {
                keyName = encKeyNames[0];
                // A failure in this key read also goes to the outer catch, which then restores the
                // old entries.
                password = await EncKeySvc.GetKeyAsync(keyName);
            }

            var successCount = 0;
            foreach (var entry in csvImportPending)
            {
                // Each row is re-encrypted with the first key when that key can be read, whatever
                // the CSV held for it. Rows with blank text are saved without encrypting.
                if (password is not null && !string.IsNullOrWhiteSpace(entry.Text))
                {
                    try
                    {
                        // Encryption failures are caught for each row, so one bad row falls back
                        // to plain text and the import goes on. A failure in SaveAsync still
                        // aborts the whole import.
                        entry.EncryptedText = await AesSvc.EncryptAsync(entry.Text, password);
                        entry.EncryptionKeyName = keyName;
                    }
                    catch
                    {
                        entry.EncryptedText = string.Empty;
                        entry.EncryptionKeyName = string.Empty;
                    }
                }

                await StorageSvc.SaveAsync(entry);
                // This counts rows saved, not rows encrypted. A row that fell back to plain text
                // still adds one.
                successCount++;
            }

            // The list is reloaded and the form reset, since the entry being edited may no longer
            // exist once storage was cleared.
            await LoadEntries();
            ResetForm();
            // For example, five rows where two fail to encrypt still report five.
            statusMessage = string.Format(L["Creation_CsvImportSuccess"], successCount);
            statusCss = "alert-success";
        }
        catch (Exception ex)
        {
            // The list on screen was not reloaded, so it shows the entries put back here. If
            // storage fails again, the import error is still shown.
            if (previousEntries != null)
            {
                try
                {
                    // The restore clears storage again first, dropping any rows the import had
                    // already saved, and then saves each earlier entry.
                    await StorageSvc.ClearAllAsync();
                    foreach (var previous in previousEntries)
                    {
                        await StorageSvc.SaveAsync(previous);
                    }
                }
                catch
                {
                }
            }
            statusMessage = string.Format(L["Creation_CsvImportError"], ex.Message);
            statusCss = "alert-danger";
        }
        finally
        {
            // The pending rows are dropped whether the import succeeded or failed, so a retry
            // needs the file to be picked again.
            csvImportPending = null;
        }
    }
}
