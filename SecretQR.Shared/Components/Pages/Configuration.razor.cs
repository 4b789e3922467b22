/*
 * Builds a settings page entirely in code through BuildRenderTree. It has cards for language, a
 * single encryption key, scan feedback, biometric sign-in, history and device details, then Reset
 * and Save buttons and a delete-confirmation modal. OnInitializedAsync copies the stored
 * preferences, the key names and the biometric state into private fields, and the bound inputs
 * change only those fields. SaveSettings later writes the scan and history fields to Prefs and
 * applies the language, restarting the app when the language differs. The biometric switch and the
 * key actions write to their services at once, and key update and delete first load every stored
 * QR code and refuse while any of them names the key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SecretQR.Shared.Localization;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Shared.Components.Pages;

/// <summary>
/// The page is served at the /Configuration route and takes no parameters, so all of its state
/// comes from the injected services and the private fields below.
/// </summary>
[Route("/Configuration")]
public class Configuration : ComponentBase
{
    /// <summary>
    /// Each injected service is assigned by the framework after construction and before
    /// OnInitializedAsync runs. The default! initialiser only quiets the nullable warning, so none
    /// of these may be read from a constructor or a field initialiser.
    /// </summary>
    [Inject]
    private IAppRestartService AppRestart { get; set; } = default!;

    [Inject]
    private IDeviceInfoService DeviceInfoSvc { get; set; } = default!;

    [Inject]
    private IPreferencesService Prefs { get; set; } = default!;

    [Inject]
    private IBiometricSettingsService BiometricSettings { get; set; } = default!;

    [Inject]
    private IBiometricAuthService BiometricService { get; set; } = default!;

    [Inject]
    private IQRCodeStorageService QRCodeStorage { get; set; } = default!;

    [Inject]
    private IEncryptionKeyService EncKeyService { get; set; } = default!;

    [Inject]
    private ILocalizationService Localization { get; set; } = default!;

    /// <summary>
    /// Indexing L by a resource key yields a LocalizedString. Assigning it straight to a string
    /// field, as the key handlers do, uses its implicit conversion to string. The string.Format
    /// calls pass .Value so that the template text itself is what gets formatted.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// These four fields are the page's working copy of the scan and history preferences. The
    /// inputs bind to them directly, so an edit lives only in the component until SaveSettings
    /// copies it to Prefs. Leaving the page without saving drops it.
    /// </summary>
    private bool playSoundOnScan = true;
    private bool vibrateOnScan = true;
    private bool saveHistory = true;
    private int historyLimit = 50;
    /// <summary>
    /// Drives the success banner under the buttons. SaveSettings keeps it true for about three
    /// seconds, and the banner's close button can clear it earlier.
    /// </summary>
    private bool showSaveMessage = false;
    /// <summary>
    /// Stays false until the awaited availability check in OnInitializedAsync returns. It decides
    /// whether the security card shows the switch or the warning.
    /// </summary>
    private bool biometricAvailable = false;
    /// <summary>
    /// Mirrors BiometricSettings.IsBiometricAuthEnabled. It is read once during initialisation and
    /// pushed back on every toggle of the switch, never through SaveSettings.
    /// </summary>
    private bool enableBiometricAuth = false;

    /// <summary>
    /// This is the single password buffer behind both the Add and the Update form, which never
    /// render together. A successful add or update empties it, and a failure leaves it as typed.
    /// </summary>
    private string newKeyPassword = string.Empty;
    /// <summary>
    /// Only AddEncryptionKey uses this name. Update and delete work on whatever name GetKeyNames
    /// returns first.
    /// </summary>
    private const string FixedKeyName = "SecretQR_AES256";
    /// <summary>
    /// LoadKeyNames replaces this list as a whole rather than editing it in place. Its count picks
    /// the registered or the Add layout of the key card, and only index 0 is ever shown, updated or
    /// deleted.
    /// </summary>
    private List<string> savedKeyNames = new();
    /// <summary>
    /// One banner is shared by add, update and delete. Each of those handlers empties it first, an
    /// empty string hides the alert, and the alert's close button sets it back to empty.
    /// </summary>
    private string encKeyMessage = string.Empty;
    private string encKeyMessageCss = "alert-success";
    /// <summary>
    /// Switches both password inputs between the text and password types. It is cleared after a
    /// successful add or update, so the next entry starts hidden.
    /// </summary>
    private bool showNewKeyPassword = false;
    /// <summary>
    /// Holds the language code chosen in the select. OnInitializedAsync seeds it from
    /// CurrentLanguage, and SaveSettings compares the two to decide whether to restart.
    /// </summary>
    private string selectedLanguage = string.Empty;
    /// <summary>
    /// This flag and the target name below drive the delete modal. RequestDeleteKey sets both,
    /// Cancel and Confirm clear both, and the modal text reads the name.
    /// </summary>
    private bool showDeleteConfirm = false;
    private string deleteTargetKeyName = string.Empty;

    /// <summary>
    /// The whole page is emitted here on each render from the current field values. Every sequence
    /// number is a fixed literal so the renderer can pair frames between renders. A new element
    /// needs fresh unique numbers at its own call site, and the existing numbers stay as they are.
    /// Opens and closes must balance exactly, and each section ends with a run of CloseElement
    /// calls that unwinds its nesting.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle takes its text through a ChildContent fragment, so the localized title becomes
        // the browser document title while the h1 below repeats it on the page.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, L["Config_PageTitle"]);
        }));
        builder.CloseComponent();
        // Markup strings made only of line breaks and spaces carry layout whitespace between
        // elements and have no effect on behaviour.
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");
        builder.OpenElement(6, "h1");
        builder.AddContent(7, L["Config_PageTitle"]);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n\r\n    \r\n    ");

        // Language
        builder.OpenElement(9, "div");
        // Every card follows the same nesting of row, column, card, header and body. The closing
        // run after each card body must match that depth.
        builder.AddAttribute(10, "class", "row mt-4");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col-12");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "card-header bg-warning text-dark");
        builder.OpenElement(17, "h4");
        builder.AddAttribute(18, "class", "mb-0");
        builder.AddMarkupContent(19, "🌐 ");
        builder.AddContent(20, L["Config_Language"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n                ");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card-body");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "mb-3");
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "form-label");
        builder.AddContent(28, L["Config_LanguageDescription"]);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                        ");
        builder.OpenElement(30, "select");
        builder.AddAttribute(31, "class", "form-select");
        // BindConverter formats the current code as the select's value. SetUpdatesAttributeName
        // after the binder marks value as the attribute this handler updates, which lets the
        // renderer keep its copy of the attribute in step with the browser.
        builder.AddAttribute(32, "value", BindConverter.FormatValue(selectedLanguage));
        // The selection is kept here only. It is applied in SaveSettings, and the app restarts if
        // the language changed.
        builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => selectedLanguage = value, selectedLanguage));
        builder.SetUpdatesAttributeName("value");
        // Each supported language becomes an option whose value is the code and whose text is the
        // display name. The chosen code is what SaveSettings later passes to SetLanguage and
        // RestartWithNewCulture. The loop reuses sequence numbers 34 to 36 for every option, which
        // is how repeated content inside a loop is numbered.
        foreach (var (code, name) in Localization.SupportedLanguages)
        {
            builder.OpenElement(34, "option");
            builder.AddAttribute(35, "value", code);
            builder.AddContent(36, name);
            builder.CloseElement();
        }
        // Closes the select, the mb-3 wrapper, the card body, the card, the column and the row, in
        // that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n\r\n    \r\n    ");

        // Encryption keys
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "row mt-4");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "col-12");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "card");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "card-header bg-dark text-white");
        builder.OpenElement(46, "h4");
        builder.AddAttribute(47, "class", "mb-0");
        // Icon spans go in as raw markup and are only ever constant strings. Localized text and
        // key names go through AddContent, which encodes them as text.
        builder.AddMarkupContent(48, "<span class=\"bi bi-key\"></span> ");
        builder.AddContent(49, L["Config_EncKeys"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n                ");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "card-body");
        builder.OpenElement(53, "p");
        builder.AddAttribute(54, "class", "text-muted mb-3");
        builder.AddContent(55, L["Config_EncKeysDescription"]);
        builder.CloseElement();

        // A registered key shows only the first name, with Delete and Update controls. With no
        // key, the Add form appears instead. Both branches share newKeyPassword and
        // showNewKeyPassword.
        if (savedKeyNames.Count > 0)
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "alert alert-success mb-3");
            builder.AddMarkupContent(58, "<span class=\"bi bi-check-circle\"></span> ");
            builder.AddContent(59, L["Config_EncKeyRegistered"]);
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n                        ");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "list-group mb-3");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "list-group-item d-flex justify-content-between align-items-center");
            builder.OpenElement(65, "span");
            builder.AddMarkupContent(66, "<span class=\"bi bi-key-fill text-warning me-2\"></span> ");
            // Only the first name gets a row. If the key service returned more than one name, the
            // others would have no row, Delete button or Update path on this page.
            builder.AddContent(67, savedKeyNames[0]);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                                ");
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "class", "btn btn-sm btn-outline-danger");
            // The lambda reads savedKeyNames[0] at click time, not at render time.
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteKey(savedKeyNames[0])));
            builder.AddMarkupContent(72, "<span class=\"bi bi-trash\"></span> ");
            builder.AddContent(73, L["Config_EncKeyDelete"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(74, "h6");
            builder.AddAttribute(75, "class", "mt-3");
            builder.AddMarkupContent(76, "<span class=\"bi bi-pencil-square\"></span> ");
            builder.AddContent(77, L["Config_EncKeyUpdate"]);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n                        ");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "row g-2 align-items-end");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "col-12 col-md-8");
            builder.OpenElement(83, "label");
            builder.AddAttribute(84, "class", "form-label");
            builder.AddContent(85, L["Config_EncKeyPassword"]);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n                                ");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "input-group");
            builder.OpenElement(89, "input");
            // Both password inputs read the same showNewKeyPassword flag, so the eye toggle in
            // either form reveals or hides the typed text.
            builder.AddAttribute(90, "type", showNewKeyPassword ? "text" : "password");
            builder.AddAttribute(91, "class", "form-control");
            builder.AddAttribute(92, "placeholder", L["Config_EncKeyPasswordPlaceholder"].Value);
            builder.AddAttribute(93, "value", BindConverter.FormatValue(newKeyPassword));
            // The binding uses oninput rather than onchange. That way the disabled state of the
            // Update button follows each keystroke.
            builder.AddAttribute(94, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => newKeyPassword = value, newKeyPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n                                    ");
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "class", "btn btn-outline-secondary");
            builder.AddAttribute(98, "type", "button");
            // The type attribute of button keeps this toggle from acting as a submit button. The
            // lambda flips the flag, and the next render changes both the input type and the icon.
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showNewKeyPassword = !showNewKeyPassword));
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "bi " + (showNewKeyPassword ? "bi-eye-slash" : "bi-eye"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(102, "\r\n                            ");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "col-12 col-md-4");
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "class", "btn btn-warning w-100");
            // The method group is wrapped in an EventCallback, so the component re-renders after
            // the awaited update finishes and the result banner appears.
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEncryptionKey));
            // A password that is only whitespace keeps the button disabled. The handler checks the
            // same condition again.
            builder.AddAttribute(108, "disabled", string.IsNullOrWhiteSpace(newKeyPassword));
            builder.AddMarkupContent(109, "<span class=\"bi bi-arrow-repeat\"></span> ");
            builder.AddContent(110, L["Config_EncKeyUpdateButton"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // With no key saved, the same password input and eye toggle appear next to an Add
            // button. They carry their own sequence numbers because the two branches are separate
            // call sites.
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "row g-2 align-items-end mb-3");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "col-12 col-md-8");
            builder.OpenElement(115, "label");
            builder.AddAttribute(116, "class", "form-label");
            builder.AddContent(117, L["Config_EncKeyPassword"]);
            builder.CloseElement();
            builder.AddMarkupContent(118, "\r\n                                ");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "input-group");
            builder.OpenElement(121, "input");
            builder.AddAttribute(122, "type", showNewKeyPassword ? "text" : "password");
            builder.AddAttribute(123, "class", "form-control");
            builder.AddAttribute(124, "placeholder", L["Config_EncKeyPasswordPlaceholder"].Value);
            builder.AddAttribute(125, "value", BindConverter.FormatValue(newKeyPassword));
            builder.AddAttribute(126, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => newKeyPassword = value, newKeyPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(127, "\r\n                                    ");
            builder.OpenElement(128, "button");
            builder.AddAttribute(129, "class", "btn btn-outline-secondary");
            builder.AddAttribute(130, "type", "button");
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showNewKeyPassword = !showNewKeyPassword));
            builder.OpenElement(132, "span");
            builder.AddAttribute(133, "class", "bi " + (showNewKeyPassword ? "bi-eye-slash" : "bi-eye"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(134, "\r\n                            ");
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "col-12 col-md-4");
            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "class", "btn btn-primary w-100");
            // Clicking runs AddEncryptionKey, which saves under FixedKeyName and reloads the names
            // so that the next render can switch to the registered layout.
            builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddEncryptionKey));
            builder.AddAttribute(140, "disabled", string.IsNullOrWhiteSpace(newKeyPassword));
            builder.AddMarkupContent(141, "<span class=\"bi bi-plus-circle\"></span> ");
            builder.AddContent(142, L["Config_EncKeyAdd"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The result banner sits after both branches. It stays visible when an add or a delete
        // flips the card from one layout to the other.
        if (!string.IsNullOrEmpty(encKeyMessage))
        {
            builder.OpenElement(143, "div");
            // encKeyMessageCss is set beside every message and is either alert-success or
            // alert-danger.
            builder.AddAttribute(144, "class", "alert " + encKeyMessageCss + " alert-dismissible fade show mt-3");
            builder.AddAttribute(145, "role", "alert");
            builder.AddContent(146, encKeyMessage);
            builder.AddMarkupContent(147, "\r\n                            ");
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "type", "button");
            builder.AddAttribute(150, "class", "btn-close");
            // Dismissing clears only the text. encKeyMessageCss keeps its old value until the next
            // handler sets a new one alongside a message.
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => encKeyMessage = string.Empty));
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the key card's body, card, column and row.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(152, "\r\n\r\n    ");

        // Scan settings
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "row mt-4");
        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "col-12");
        builder.OpenElement(157, "div");
        builder.AddAttribute(158, "class", "card");
        builder.OpenElement(159, "div");
        builder.AddAttribute(160, "class", "card-header bg-primary text-white");
        builder.OpenElement(161, "h4");
        builder.AddAttribute(162, "class", "mb-0");
        builder.AddContent(163, L["Config_ScanSettings"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(164, "\r\n                ");
        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "card-body");
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "form-check form-switch mb-3");
        builder.OpenElement(169, "input");
        builder.AddAttribute(170, "class", "form-check-input");
        builder.AddAttribute(171, "type", "checkbox");
        builder.AddAttribute(172, "id", "soundSwitch");
        // Checkbox switches bind through checked rather than value, using a bool binder on
        // onchange. The change lives in playSoundOnScan until Save is clicked.
        builder.AddAttribute(173, "checked", BindConverter.FormatValue(playSoundOnScan));
        builder.AddAttribute(174, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => playSoundOnScan = value, playSoundOnScan));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(175, "\r\n                        ");
        builder.OpenElement(176, "label");
        builder.AddAttribute(177, "class", "form-check-label");
        builder.AddAttribute(178, "for", "soundSwitch");
        builder.AddContent(179, L["Config_Sound"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(180, "\r\n\r\n                    ");
        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "form-check form-switch mb-3");
        builder.OpenElement(183, "input");
        builder.AddAttribute(184, "class", "form-check-input");
        builder.AddAttribute(185, "type", "checkbox");
        builder.AddAttribute(186, "id", "vibrationSwitch");
        builder.AddAttribute(187, "checked", BindConverter.FormatValue(vibrateOnScan));
        builder.AddAttribute(188, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => vibrateOnScan = value, vibrateOnScan));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(189, "\r\n                        ");
        builder.OpenElement(190, "label");
        builder.AddAttribute(191, "class", "form-check-label");
        builder.AddAttribute(192, "for", "vibrationSwitch");
        builder.AddContent(193, L["Config_Vibration"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(194, "\r\n\r\n    \r\n    ");

        // Security settings
        builder.OpenElement(195, "div");
        builder.AddAttribute(196, "class", "row mt-4");
        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "col-12");
        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "card");
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "card-header bg-success text-white");
        builder.OpenElement(203, "h4");
        builder.AddAttribute(204, "class", "mb-0");
        builder.AddMarkupContent(205, "<span class=\"bi bi-shield-check\"></span> ");
        builder.AddContent(206, L["Config_SecuritySettings"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(207, "\r\n                ");
        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "card-body");
        // Before the awaited check returns, and on devices where it reports false, the warning
        // shows and the stored biometric setting can't be changed here.
        if (biometricAvailable)
        {
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "form-check form-switch mb-3");
            builder.OpenElement(212, "input");
            builder.AddAttribute(213, "class", "form-check-input");
            builder.AddAttribute(214, "type", "checkbox");
            builder.AddAttribute(215, "id", "biometricAuthSwitch");
            builder.AddAttribute(216, "checked", BindConverter.FormatValue(enableBiometricAuth));
            // The binder lambda sets the field and then pushes it to the settings service in the
            // same call, so the stored value changes the moment the switch flips.
            builder.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
            {
                enableBiometricAuth = value;
                OnBiometricSettingChanged();
            }, enableBiometricAuth));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(218, "\r\n                            ");
            builder.OpenElement(219, "label");
            builder.AddAttribute(220, "class", "form-check-label");
            builder.AddAttribute(221, "for", "biometricAuthSwitch");
            builder.OpenElement(222, "strong");
            builder.AddContent(223, L["Config_BiometricAuth"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(224, "\r\n                        ");
            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "form-text");
            builder.AddMarkupContent(227, "<span class=\"bi bi-info-circle\"></span> ");
            builder.AddContent(228, L["Config_BiometricAuthDescription"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "alert alert-warning");
            builder.AddMarkupContent(231, "<span class=\"bi bi-exclamation-triangle\"></span> ");
            builder.AddContent(232, L["Config_BiometricNotAvailable"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(233, "\r\n\r\n    ");

        // History settings
        builder.OpenElement(234, "div");
        builder.AddAttribute(235, "class", "row mt-4");
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "col-12");
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "card");
        builder.OpenElement(240, "div");
        builder.AddAttribute(241, "class", "card-header bg-secondary text-white");
        builder.OpenElement(242, "h4");
        builder.AddAttribute(243, "class", "mb-0");
        builder.AddContent(244, L["Config_HistorySettings"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(245, "\r\n                ");
        builder.OpenElement(246, "div");
        builder.AddAttribute(247, "class", "card-body");
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "mb-3");
        builder.OpenElement(250, "label");
        builder.AddAttribute(251, "for", "historyLimit");
        builder.AddAttribute(252, "class", "form-label");
        builder.AddContent(253, L["Config_HistoryLimit"]);
        builder.AddContent(254, " ");
        builder.OpenElement(255, "strong");
        // The limit is printed beside its label and re-renders while the slider moves, because the
        // slider binds on oninput.
        builder.AddContent(256, historyLimit);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(257, "\r\n                        ");
        builder.OpenElement(258, "input");
        builder.AddAttribute(259, "type", "range");
        builder.AddAttribute(260, "class", "form-range");
        builder.AddAttribute(261, "id", "historyLimit");
        // The slider allows 5 to 100 in steps of 5. A stored value outside that range is still
        // shown as the number but can't be placed on the track.
        builder.AddAttribute(262, "min", "5");
        builder.AddAttribute(263, "max", "100");
        builder.AddAttribute(264, "step", "5");
        builder.AddAttribute(265, "value", BindConverter.FormatValue(historyLimit));
        // The int binder converts the slider's string value. Dragging changes only the field, and
        // the new limit is written by SaveSettings.
        builder.AddAttribute(266, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => historyLimit = value, historyLimit));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(267, "\r\n\r\n                    ");
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "form-check form-switch mb-3");
        builder.OpenElement(270, "input");
        builder.AddAttribute(271, "class", "form-check-input");
        builder.AddAttribute(272, "type", "checkbox");
        builder.AddAttribute(273, "id", "saveHistorySwitch");
        builder.AddAttribute(274, "checked", BindConverter.FormatValue(saveHistory));
        // Turning history off is held in saveHistory like the other switches and written only on
        // Save. historyLimit keeps whatever value it was given either way.
        builder.AddAttribute(275, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => saveHistory = value, saveHistory));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(276, "\r\n                        ");
        builder.OpenElement(277, "label");
        builder.AddAttribute(278, "class", "form-check-label");
        builder.AddAttribute(279, "for", "saveHistorySwitch");
        builder.AddContent(280, L["Config_SaveHistory"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(281, "\r\n\r\n    ");

        // App info
        builder.OpenElement(282, "div");
        builder.AddAttribute(283, "class", "row mt-4");
        builder.OpenElement(284, "div");
        builder.AddAttribute(285, "class", "col-12");
        builder.OpenElement(286, "div");
        builder.AddAttribute(287, "class", "card");
        builder.OpenElement(288, "div");
        builder.AddAttribute(289, "class", "card-header bg-info text-white");
        builder.OpenElement(290, "h4");
        builder.AddAttribute(291, "class", "mb-0");
        builder.AddContent(292, L["Config_AppInfo"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(293, "\r\n                ");
        builder.OpenElement(294, "div");
        builder.AddAttribute(295, "class", "card-body");
        builder.OpenElement(296, "p");
        builder.OpenElement(297, "strong");
        builder.AddContent(298, L["Config_AppName"]);
        builder.CloseElement();
        builder.AddContent(299, " ");
        builder.AddContent(300, L["Config_AppNameValue"]);
        builder.CloseElement();
        builder.AddMarkupContent(301, "\r\n                    ");
        builder.OpenElement(302, "p");
        builder.OpenElement(303, "strong");
        builder.AddContent(304, L["Config_Platform"]);
        builder.CloseElement();
        builder.AddContent(305, " ");
        // Platform, model and OS version are read from DeviceInfoSvc on every render instead of
        // being cached in fields.
        builder.AddContent(306, DeviceInfoSvc.Platform);
        builder.CloseElement();
        builder.AddMarkupContent(307, "\r\n                    ");
        builder.OpenElement(308, "p");
        builder.OpenElement(309, "strong");
        builder.AddContent(310, L["Config_DeviceModel"]);
        builder.CloseElement();
        builder.AddContent(311, " ");
        builder.AddContent(312, DeviceInfoSvc.Model);
        builder.CloseElement();
        builder.AddMarkupContent(313, "\r\n                    ");
        builder.OpenElement(314, "p");
        builder.OpenElement(315, "strong");
        builder.AddContent(316, L["Config_OSVersion"]);
        builder.CloseElement();
        builder.AddContent(317, " ");
        builder.AddContent(318, DeviceInfoSvc.VersionString);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(319, "\r\n\r\n    ");

        // Buttons
        builder.OpenElement(320, "div");
        builder.AddAttribute(321, "class", "row mt-4 mb-4");
        builder.OpenElement(322, "div");
        builder.AddAttribute(323, "class", "col-12");
        builder.OpenElement(324, "button");
        builder.AddAttribute(325, "class", "btn btn-outline-danger");
        // Reset changes only the four working fields. The page re-renders with the defaults, and a
        // later Save is needed to store them.
        builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSettings));
        builder.AddMarkupContent(327, "<span class=\"bi bi-arrow-counterclockwise\"></span> ");
        builder.AddContent(328, L["Config_Reset"]);
        builder.CloseElement();
        builder.AddMarkupContent(329, "\r\n            ");
        builder.OpenElement(330, "button");
        builder.AddAttribute(331, "class", "btn btn-success ms-2");
        // SaveSettings runs as an EventCallback, and its own StateHasChanged calls drive the
        // banner while the three-second delay is pending.
        builder.AddAttribute(332, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
        builder.AddMarkupContent(333, "<span class=\"bi bi-check-circle\"></span> ");
        builder.AddContent(334, L["Config_Save"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The saved banner renders under the buttons, inside the container, only while
        // showSaveMessage is true.
        if (showSaveMessage)
        {
            builder.OpenElement(335, "div");
            builder.AddAttribute(336, "class", "alert alert-success alert-dismissible fade show");
            builder.AddAttribute(337, "role", "alert");
            builder.AddContent(338, L["Config_Saved"]);
            builder.AddMarkupContent(339, "\r\n            ");
            builder.OpenElement(340, "button");
            builder.AddAttribute(341, "type", "button");
            builder.AddAttribute(342, "class", "btn-close");
            builder.AddAttribute(343, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSaveMessage = false));
            builder.CloseElement();
            builder.CloseElement();
        }
        // This closes the container-fluid opened at the top of the page, so the delete modal below
        // is emitted as its sibling rather than inside the layout.
        builder.CloseElement();

        // Delete confirmation dialog
        if (showDeleteConfirm)
        {
            // The modal is shown purely by classes: show and d-block make it visible, and the
            // inline style dims the page behind it. No backdrop click handler is attached, so only
            // Cancel or Yes closes it.
            builder.OpenElement(344, "div");
            builder.AddAttribute(345, "class", "modal fade show d-block");
            builder.AddAttribute(346, "tabindex", "-1");
            builder.AddAttribute(347, "style", "background-color:rgba(0,0,0,0.5);");
            builder.OpenElement(348, "div");
            builder.AddAttribute(349, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(350, "div");
            builder.AddAttribute(351, "class", "modal-content");
            builder.OpenElement(352, "div");
            builder.AddAttribute(353, "class", "modal-header bg-danger text-white");
            builder.OpenElement(354, "h5");
            builder.AddAttribute(355, "class", "modal-title");
            builder.AddMarkupContent(356, "<span class=\"bi bi-exclamation-triangle\"></span> ");
            builder.AddContent(357, L["Config_EncKeyDelete"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(358, "\r\n                ");
            builder.OpenElement(359, "div");
            builder.AddAttribute(360, "class", "modal-body");
            builder.OpenElement(361, "p");
            // The localized template takes the key name as argument {0}.
            builder.AddContent(362, string.Format(L["Config_EncKeyDeleteConfirm"].Value, deleteTargetKeyName));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(363, "\r\n                ");
            builder.OpenElement(364, "div");
            builder.AddAttribute(365, "class", "modal-footer");
            builder.OpenElement(366, "button");
            builder.AddAttribute(367, "class", "btn btn-secondary");
            // Cancel clears both the flag and the target name without calling the key service.
            builder.AddAttribute(368, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteKey));
            builder.AddContent(369, L["Confirm_Cancel"]);
            builder.CloseElement();
            builder.AddMarkupContent(370, "\r\n                    ");
            builder.OpenElement(371, "button");
            builder.AddAttribute(372, "class", "btn btn-danger");
            // Yes runs ConfirmDeleteKey, which hides the dialog before trying the delete. A
            // refusal or error therefore appears in the key card's banner, not in the modal.
            builder.AddAttribute(373, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteKey));
            builder.AddMarkupContent(374, "<span class=\"bi bi-trash\"></span> ");
            builder.AddContent(375, L["Confirm_Yes"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The language is captured first so SaveSettings can later tell whether it changed. The
    /// biometric availability check is the only awaited step, so the first render may still show
    /// the not-available warning until it completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        selectedLanguage = Localization.CurrentLanguage;
        // Settings and key names load synchronously before the first await, so the very first
        // render already shows the stored preferences and the right key layout.
        LoadSettings();
        LoadKeyNames();
        
        // After this await the rest of OnInitializedAsync runs and the framework renders again
        // with the real availability.
        biometricAvailable = await BiometricService.IsBiometricAvailableAsync();
        // The stored biometric flag is loaded whether or not biometrics turned out to be
        // available. The switch that edits it is rendered only when they are.
        enableBiometricAuth = BiometricSettings.IsBiometricAuthEnabled;
        
    }

    private void OnBiometricSettingChanged()
    {
        // The biometric setting is written straight through when the switch changes. It does not
        // wait for the Save button, unlike the scan and history options.
        BiometricSettings.IsBiometricAuthEnabled = enableBiometricAuth;
    }

    private void LoadKeyNames()
    {
        // Whatever list the service returns replaces savedKeyNames. This runs at start and after a
        // successful add or delete, but not after an update, where the name stays the same.
        savedKeyNames = EncKeyService.GetKeyNames();
    }

    private async Task AddEncryptionKey()
    {
        // The old banner is cleared first, so a stale success message never stays up beside a new
        // failure.
        encKeyMessage = string.Empty;

        // A blank or whitespace-only password is rejected with a message, even though the Add
        // button is already disabled in that state.
        if (string.IsNullOrWhiteSpace(newKeyPassword))
        {
            encKeyMessage = L["Config_EncKeyPasswordRequired"];
            encKeyMessageCss = "alert-danger";
            return;
        }

        // Only one key is allowed. The render path already hides the Add button once a key exists,
        // so this check covers a stale click or a direct call.
        if (savedKeyNames.Count > 0)
        {
            encKeyMessage = L["Config_EncKeyLimitOne"];
            encKeyMessageCss = "alert-danger";
            return;
        }

        try
        {
            // Every key is saved under the same FixedKeyName. Update and delete then find it again
            // as savedKeyNames[0].
            await EncKeyService.SaveKeyAsync(FixedKeyName, newKeyPassword);
            encKeyMessage = L["Config_EncKeyAdded"];
            encKeyMessageCss = "alert-success";
            // The password field and the show-password toggle are cleared only after a successful
            // save. On failure the typed text stays so the user can retry.
            newKeyPassword = string.Empty;
            showNewKeyPassword = false;
            // Reloading picks up the newly saved key, so the next render can show the registered
            // view in place of the Add form.
            LoadKeyNames();
        }
        catch (Exception ex)
        {
            // The exception message is formatted into the localized template as argument {0}.
            // Nothing is rethrown.
            encKeyMessage = string.Format(L["Config_EncKeyError"].Value, ex.Message);
            encKeyMessageCss = "alert-danger";
        }
    }

    private async Task UpdateEncryptionKey()
    {
        // Cleared first like the other key handlers, so the guard below returns with no banner at
        // all.
        encKeyMessage = string.Empty;

        // Guard for a call that bypasses the disabled button. With no saved key or a blank
        // password there is nothing to replace, so it returns without a message.
        if (savedKeyNames.Count == 0 || string.IsNullOrWhiteSpace(newKeyPassword))
            return;

        try
        {
            // The name comes from the loaded list, not from FixedKeyName, so the update targets
            // whichever key is displayed.
            string keyName = savedKeyNames[0];

            // A key that still has QR codes bound to it by name is never overwritten. Those codes
            // would be left under a password different from the one they were saved with. Two
            // linked codes, for example, block the update and show the count 2.
            var allQRCodes = await QRCodeStorage.GetAllAsync();
            // GetAllAsync loads every stored code and the filter runs in memory with
            // case-sensitive name equality, so the work grows with the number of stored codes.
            var associated = allQRCodes.Where(e => e.EncryptionKeyName == keyName).ToList();

            if (associated.Count > 0)
            {
                encKeyMessage = string.Format(L["Config_EncKeyUpdateHasQRCodes"].Value, associated.Count);
                encKeyMessageCss = "alert-danger";
                return;
            }

            // The existing key name is reused, so saved codes keep matching by name. SaveKeyAsync
            // is expected to replace the stored password for that name.
            await EncKeyService.SaveKeyAsync(keyName, newKeyPassword);
            encKeyMessage = L["Config_EncKeyUpdated"];
            encKeyMessageCss = "alert-success";
            newKeyPassword = string.Empty;
            showNewKeyPassword = false;
        }
        catch (Exception ex)
        {
            // A failure in either GetAllAsync or SaveKeyAsync lands here and is shown through the
            // same error template that AddEncryptionKey uses.
            encKeyMessage = string.Format(L["Config_EncKeyError"].Value, ex.Message);
            encKeyMessageCss = "alert-danger";
        }
    }

    /// <summary>
    /// This method only opens the confirmation dialog. No key is removed until ConfirmDeleteKey
    /// runs.
    /// </summary>
    private void RequestDeleteKey(string keyName)
    {
        // The name is captured now, so the modal text and the later delete both use the key that
        // was shown when Delete was clicked.
        deleteTargetKeyName = keyName;
        showDeleteConfirm = true;
    }

    private void CancelDeleteKey()
    {
        // Clearing the name here leaves no target behind, and the next RequestDeleteKey sets a
        // fresh one.
        showDeleteConfirm = false;
        deleteTargetKeyName = string.Empty;
    }

    private async Task ConfirmDeleteKey()
    {
        // The dialog is hidden before the awaited delete, so a second click can't fire while it
        // runs. The target name is cleared only after DeleteEncryptionKey finishes, because the
        // name is passed into that call.
        showDeleteConfirm = false;
        await DeleteEncryptionKey(deleteTargetKeyName);
        deleteTargetKeyName = string.Empty;
    }

    private async Task DeleteEncryptionKey(string keyName)
    {
        // Cleared first so that the banner reflects only this attempt.
        encKeyMessage = string.Empty;

        try
        {
            // Deletion is refused while any stored QR code names this key, because those codes
            // could no longer be decrypted without it. The check matches the key name exactly,
            // with case-sensitive string equality.
            var allQRCodes = await QRCodeStorage.GetAllAsync();
            var associated = allQRCodes.Where(e => e.EncryptionKeyName == keyName).ToList();

            if (associated.Count > 0)
            {
                // The count fills argument {0} of the template. With three linked codes, for
                // example, the message reports 3 and the key stays in place.
                encKeyMessage = string.Format(L["Config_EncKeyDeleteHasQRCodes"].Value, associated.Count);
                encKeyMessageCss = "alert-danger";
                return;
            }

            // DeleteKey is synchronous and runs only when no codes reference the key. The list is
            // reloaded afterwards so the render switches back to the Add form.
            EncKeyService.DeleteKey(keyName);
            encKeyMessage = L["Config_EncKeyDeleted"];
            encKeyMessageCss = "alert-success";
            LoadKeyNames();
        }
        catch (Exception ex)
        {
            // Errors from the QR code load or from DeleteKey are caught and shown. savedKeyNames
            // is not reloaded on this path, so the card keeps its current layout.
            encKeyMessage = string.Format(L["Config_EncKeyError"].Value, ex.Message);
            encKeyMessageCss = "alert-danger";
        }
    }

    /// <summary>
    /// Each Prefs.Get supplies its default inline, so a key that was never saved loads as that
    /// default. If a read throws, the remaining reads are skipped and those fields keep their
    /// initialiser values.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            // The defaults here match the field initialisers and ResetSettings: sound, vibration
            // and history on, with a limit of 50. Change all three places together.
            playSoundOnScan = Prefs.Get("playSoundOnScan", true);
            vibrateOnScan = Prefs.Get("vibrateOnScan", true);
            saveHistory = Prefs.Get("saveHistory", true);
            // historyLimit is loaded as stored, with no clamping to the slider's range.
            historyLimit = Prefs.Get("historyLimit", 50);
        }
        catch (Exception)
        {
            // Ignore settings loading errors
        }
    }

    private async Task SaveSettings()
    {
        try
        {
            // The four preferences are written first, each under the same key that LoadSettings
            // reads. If any write throws, the later writes and the language step are skipped, and
            // no banner is shown.
            Prefs.Set("playSoundOnScan", playSoundOnScan);
            Prefs.Set("vibrateOnScan", vibrateOnScan);
            Prefs.Set("saveHistory", saveHistory);
            Prefs.Set("historyLimit", historyLimit);

            // The language is compared before SetLanguage runs. Once SetLanguage runs,
            // CurrentLanguage would already equal the selection and no change could be detected.
            var cultureChanged = selectedLanguage != Localization.CurrentLanguage;
            // The language is saved as the default even when it hasn't changed. That keeps the
            // stored default in step with the current language.
            Localization.SetLanguage(selectedLanguage, save: true);

            if (cultureChanged)
            {
                // A changed culture restarts the app instead of showing the saved banner. Strings
                // that are already rendered would not pick up the new language on their own.
                AppRestart.RestartWithNewCulture(selectedLanguage);
            }
            else
            {
                // The confirmation shows for 3000 ms and then hides. StateHasChanged is called on
                // both sides of the delay because this handler renders in the middle of its own
                // run.
                showSaveMessage = true;
                StateHasChanged();
                // A second Save within these three seconds starts its own delay. Whichever delay
                // finishes first hides the banner, so after a quick second click it can vanish
                // sooner than three seconds.
                await Task.Delay(3000);
                showSaveMessage = false;
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            // Ignore settings saving errors
        }
    }

    /// <summary>
    /// This only resets the fields on screen. Nothing reaches Prefs until Save is clicked.
    /// Language, key and biometric settings are not touched.
    /// </summary>
    private void ResetSettings()
    {
        playSoundOnScan = true;
        vibrateOnScan = true;
        saveHistory = true;
        historyLimit = 50;
    }
}
