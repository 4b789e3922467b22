/*
 * Blazor page component at "/Encryption" that builds its markup by hand with a RenderTreeBuilder
 * and lets the user encrypt and decrypt text with one shared password through an injected AES
 * service. On initialization it pre-fills the password from the first saved key, if the key
 * service returns one. The Encrypt, Decrypt and copy handlers read and write the same private
 * fields that BuildRenderTree renders, so each event's changes show up in the next render. Each
 * handler starts by clearing both message fields, so the alerts reflect only the latest action.
 * Decrypt maps specific exception types to distinct localized messages.
 */
using System.Security.Cryptography;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using SecretQR.Shared.Localization;
using SecretQR.Shared.Services;

namespace SecretQR.Shared.Components.Pages;

/// <summary>
/// Handles encryption and decryption logic for the Encryption page.
/// </summary>
[Route("/Encryption")]
public class Encryption : ComponentBase
{
    #region Injected Services

    /// <summary>
    /// Does the actual encryption and decryption from plain text or cipher text and the password;
    /// its exceptions are caught and reported by Encrypt and Decrypt.
    /// </summary>
    [Inject] private IAesEncryptionService AesSvc { get; set; } = default!;
    [Inject] private IClipboardService ClipboardSvc { get; set; } = default!;
    /// <summary>
    /// Used only in OnInitializedAsync, to list saved key names and fetch the first key's value.
    /// </summary>
    [Inject] private IEncryptionKeyService EncKeyService { get; set; } = default!;
    /// <summary>
    /// Resolves "Enc_*" resource keys; the error entries are used as string.Format templates whose
    /// {0} receives an exception message or key name.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    #endregion

    #region Private Fields

    /// <summary>
    /// Switches the password input between type "text" and "password" and swaps the eye icon on the
    /// toggle button.
    /// </summary>
    private bool showPassword;
    /// <summary>
    /// One password serves both encryption and decryption; it is set by typing, by
    /// GenerateRandomPassword, or by the saved key loaded at startup.
    /// </summary>
    private string password = string.Empty;
    private string plainText = string.Empty;
    /// <summary>
    /// Output of the last successful Encrypt; kept apart from cipherText so the decrypt box can
    /// hold cipher text pasted from elsewhere.
    /// </summary>
    private string encryptedText = string.Empty;
    private string cipherText = string.Empty;
    private string decryptedText = string.Empty;
    /// <summary>
    /// Handlers set at most one of these two fields after ClearMessages, so normally only one alert
    /// shows.
    /// </summary>
    private string errorMessage = string.Empty;
    private string successMessage = string.Empty;
    /// <summary>
    /// Non-empty only when OnInitializedAsync loaded a key, and nothing in this class clears it
    /// afterwards, so the "key loaded" banner stays even after the password is edited or
    /// regenerated.
    /// </summary>
    private string loadedKeyName = string.Empty;

    #endregion

    #region Rendering

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are hard-coded and increase through the method, which is what Blazor's
        // diffing expects; each source position needs its own fixed number, so insert new frames
        // with fresh numbers rather than renumbering or reusing existing ones.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, L["Enc_PageTitle"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");

        builder.OpenElement(6, "h1");
        builder.AddContent(7, L["Enc_PageTitle"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n\r\n    \r\n    ");

        // Key settings card
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card mt-4");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card-header bg-secondary text-white");
        builder.OpenElement(13, "h5");
        builder.AddAttribute(14, "class", "mb-0");
        builder.AddMarkupContent(15, "<span class=\"bi bi-key\"></span> ");
        builder.AddContent(16, L["Enc_KeySettings"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "card-body");
        // The two branches use separate sequence ranges (20–23 and 24–28) so the diff can tell the
        // loaded-key banner from the no-keys hint.
        if (!string.IsNullOrEmpty(loadedKeyName))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "alert alert-success mb-3");
            builder.AddMarkupContent(22, "<span class=\"bi bi-check-circle\"></span> ");
            // loadedKeyName fills placeholder {0} in the localized "key loaded" template.
            builder.AddContent(23, string.Format(L["Enc_KeyLoaded"].Value, loadedKeyName));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "alert alert-light mb-3");
            builder.OpenElement(26, "small");
            builder.AddMarkupContent(27, "<span class=\"bi bi-info-circle\"></span> ");
            builder.AddContent(28, L["Enc_NoSavedKeys"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "mb-3");
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "for", "password");
        builder.AddAttribute(33, "class", "form-label");
        builder.AddContent(34, L["Enc_PasswordLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n                ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "input-group");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "type", showPassword ? "text" : "password");
        builder.AddAttribute(40, "class", "form-control");
        builder.AddAttribute(41, "id", "password");
        builder.AddAttribute(42, "placeholder", L["Enc_PasswordPlaceholder"].Value);
        // Hand-written two-way binding: the value is formatted from the field, and the binder
        // assigns the field when the event fires.
        builder.AddAttribute(43, "value", BindConverter.FormatValue(password));
        // Bound to "onchange", which for a text input fires on commit or blur, so the Encrypt and
        // Decrypt disabled checks see a typed password only after the input loses focus.
        builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => password = value!, password));
        // Tells the renderer that the "value" attribute is updated by the preceding event handler,
        // so the browser's current value is not overwritten on rerender.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n                    ");

        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "class", "btn btn-outline-secondary");
        builder.AddAttribute(48, "type", "button");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
        builder.OpenElement(50, "span");
        builder.AddAttribute(51, "class", "bi " + (showPassword ? "bi-eye-slash" : "bi-eye"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n                ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "form-text");
        builder.AddContent(55, L["Enc_PasswordHint"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n            ");

        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "class", "btn btn-sm btn-outline-primary");
        // Replaces the password on click; see GenerateRandomPassword.
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateRandomPassword));
        builder.AddMarkupContent(60, "<span class=\"bi bi-shuffle\"></span> ");
        builder.AddContent(61, L["Enc_RandomPassword"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(62, "\r\n\r\n    \r\n    ");

        // Encrypt card
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "card mt-4");
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "card-header bg-primary text-white");
        builder.OpenElement(67, "h5");
        builder.AddAttribute(68, "class", "mb-0");
        builder.AddMarkupContent(69, "<span class=\"bi bi-lock\"></span> ");
        builder.AddContent(70, L["Enc_Encrypt"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(71, "\r\n        ");

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "card-body");
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "mb-3");
        builder.OpenElement(76, "label");
        builder.AddAttribute(77, "for", "plainText");
        builder.AddAttribute(78, "class", "form-label");
        builder.AddContent(79, L["Enc_PlainTextLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(80, "\r\n                ");

        builder.OpenElement(81, "textarea");
        builder.AddAttribute(82, "class", "form-control");
        builder.AddAttribute(83, "id", "plainText");
        builder.AddAttribute(84, "rows", "4");
        builder.AddAttribute(85, "placeholder", L["Enc_PlainTextPlaceholder"].Value);
        builder.AddAttribute(86, "value", BindConverter.FormatValue(plainText));
        // Unlike the password, the text areas bind on "oninput", so plainText changes on every
        // keystroke and the Encrypt button's disabled state updates as the user types.
        builder.AddAttribute(87, "oninput", EventCallback.Factory.CreateBinder(this, value => plainText = value!, plainText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(88, "\r\n            ");

        builder.OpenElement(89, "button");
        builder.AddAttribute(90, "class", "btn btn-primary btn-lg");
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Encrypt));
        // Disabled while either value is empty or whitespace only; for example plainText "   "
        // disables the button even with a password set. A false value makes Blazor omit the
        // attribute.
        builder.AddAttribute(92, "disabled", string.IsNullOrWhiteSpace(plainText) || string.IsNullOrWhiteSpace(password));
        builder.AddMarkupContent(93, "<span class=\"bi bi-lock\"></span> ");
        builder.AddContent(94, L["Enc_Encrypt"].Value);
        builder.CloseElement();

        // Shown once any encryption has succeeded; because Encrypt does not clear encryptedText,
        // an earlier result stays visible after a later failed attempt.
        if (!string.IsNullOrEmpty(encryptedText))
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "mt-3");
            builder.OpenElement(97, "label");
            builder.AddAttribute(98, "class", "form-label fw-bold");
            builder.AddContent(99, L["Enc_EncryptedResult"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n                    ");

            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "input-group");
            builder.OpenElement(103, "textarea");
            builder.AddAttribute(104, "class", "form-control font-monospace");
            builder.AddAttribute(105, "rows", "4");
            // Added with no value, so Blazor renders it as a boolean attribute that is present.
            builder.AddAttribute(106, "readonly");
            builder.AddContent(107, encryptedText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(108, "\r\n                    ");

            builder.OpenElement(109, "button");
            builder.AddAttribute(110, "class", "btn btn-sm btn-outline-secondary mt-2");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyEncrypted));
            builder.AddMarkupContent(112, "<span class=\"bi bi-clipboard\"></span> ");
            builder.AddContent(113, L["Enc_Copy"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(114, "\r\n                    ");

            builder.OpenElement(115, "button");
            builder.AddAttribute(116, "class", "btn btn-sm btn-outline-info mt-2 ms-2");
            // Copies the result into the decrypt input for a round trip without decrypting it.
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveToDecrypt));
            builder.AddMarkupContent(118, "<span class=\"bi bi-arrow-down\"></span> ");
            builder.AddContent(119, L["Enc_MoveToDecrypt"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n\r\n    \r\n    ");

        // Decrypt card
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "card mt-4");
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "card-header bg-success text-white");
        builder.OpenElement(125, "h5");
        builder.AddAttribute(126, "class", "mb-0");
        builder.AddMarkupContent(127, "<span class=\"bi bi-unlock\"></span> ");
        builder.AddContent(128, L["Enc_Decrypt"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(129, "\r\n        ");

        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "card-body");
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "mb-3");
        builder.OpenElement(134, "label");
        builder.AddAttribute(135, "for", "cipherText");
        builder.AddAttribute(136, "class", "form-label");
        builder.AddContent(137, L["Enc_CipherTextLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(138, "\r\n                ");

        builder.OpenElement(139, "textarea");
        builder.AddAttribute(140, "class", "form-control font-monospace");
        builder.AddAttribute(141, "id", "cipherText");
        builder.AddAttribute(142, "rows", "4");
        builder.AddAttribute(143, "placeholder", L["Enc_CipherTextPlaceholder"].Value);
        builder.AddAttribute(144, "value", BindConverter.FormatValue(cipherText));
        // Same oninput binding as the plain text area, so the Decrypt button's disabled state
        // follows each keystroke.
        builder.AddAttribute(145, "oninput", EventCallback.Factory.CreateBinder(this, value => cipherText = value!, cipherText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(146, "\r\n            ");

        builder.OpenElement(147, "button");
        builder.AddAttribute(148, "class", "btn btn-success btn-lg");
        builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Decrypt));
        // Same whitespace rule as the Encrypt button, applied to cipherText and the password.
        builder.AddAttribute(150, "disabled", string.IsNullOrWhiteSpace(cipherText) || string.IsNullOrWhiteSpace(password));
        builder.AddMarkupContent(151, "<span class=\"bi bi-unlock\"></span> ");
        builder.AddContent(152, L["Enc_Decrypt"].Value);
        builder.CloseElement();

        // Decrypt empties decryptedText before trying, so this section disappears when decryption
        // fails instead of showing stale text.
        if (!string.IsNullOrEmpty(decryptedText))
        {
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "mt-3");
            builder.OpenElement(155, "label");
            builder.AddAttribute(156, "class", "form-label fw-bold");
            builder.AddContent(157, L["Enc_DecryptedResult"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(158, "\r\n                    ");

            builder.OpenElement(159, "textarea");
            builder.AddAttribute(160, "class", "form-control");
            builder.AddAttribute(161, "rows", "4");
            builder.AddAttribute(162, "readonly");
            builder.AddContent(163, decryptedText);
            builder.CloseElement();
            builder.AddMarkupContent(164, "\r\n                    ");

            builder.OpenElement(165, "button");
            builder.AddAttribute(166, "class", "btn btn-sm btn-outline-secondary mt-2");
            builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyDecrypted));
            builder.AddMarkupContent(168, "<span class=\"bi bi-clipboard\"></span> ");
            builder.AddContent(169, L["Enc_Copy"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Messages
        if (!string.IsNullOrEmpty(errorMessage))
        {
            // The error and success alerts render independently below all cards; each handler sets
            // at most one of the two.
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "alert alert-danger mt-4");
            builder.AddAttribute(172, "role", "alert");
            builder.AddMarkupContent(173, "<span class=\"bi bi-exclamation-triangle\"></span> ");
            builder.AddContent(174, errorMessage);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(successMessage))
        {
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "alert alert-success mt-4");
            builder.AddAttribute(177, "role", "alert");
            builder.AddMarkupContent(178, "<span class=\"bi bi-check-circle\"></span> ");
            builder.AddContent(179, successMessage);
            builder.CloseElement();
        }

        // Technical specification card
        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "card mt-4 mb-4");
        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "card-header bg-info text-white");
        builder.OpenElement(184, "h5");
        builder.AddAttribute(185, "class", "mb-0");
        builder.AddContent(186, L["Enc_TechSpec"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(187, "\r\n        ");

        builder.OpenElement(188, "div");
        builder.AddAttribute(189, "class", "card-body");
        builder.OpenElement(190, "ul");

        builder.OpenElement(191, "li");
        builder.OpenElement(192, "strong");
        builder.AddContent(193, L["Enc_Algorithm"].Value);
        builder.CloseElement();
        // The specification lines are fixed text and localized labels; nothing here queries
        // AesSvc, so they must be edited by hand if the service changes.
        builder.AddContent(194, " AES-256-CBC");
        builder.CloseElement();
        builder.AddMarkupContent(195, "\r\n                ");

        builder.OpenElement(196, "li");
        builder.OpenElement(197, "strong");
        builder.AddContent(198, L["Enc_KeyDerivation"].Value);
        builder.CloseElement();
        builder.AddContent(199, " ");
        builder.AddContent(200, L["Enc_KeyDerivationValue"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(201, "\r\n                ");

        builder.OpenElement(202, "li");
        builder.AddMarkupContent(203, "<strong>IV:</strong> ");
        builder.AddContent(204, L["Enc_IVValue"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(205, "\r\n                ");

        builder.OpenElement(206, "li");
        builder.AddMarkupContent(207, "<strong>Salt:</strong> ");
        builder.AddContent(208, L["Enc_SaltValue"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(209, "\r\n                ");

        builder.OpenElement(210, "li");
        builder.OpenElement(211, "strong");
        builder.AddContent(212, L["Enc_OutputFormat"].Value);
        builder.CloseElement();
        builder.AddContent(213, " ");
        builder.AddContent(214, L["Enc_OutputFormatValue"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(215, "\r\n                ");

        builder.OpenElement(216, "li");
        builder.OpenElement(217, "strong");
        builder.AddContent(218, L["Enc_Padding"].Value);
        builder.CloseElement();
        builder.AddContent(219, " PKCS7");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Closes, in order, the list, the card body, the specification card and the outer
        // container div.
        builder.CloseElement();
    }

    #endregion

    #region Lifecycle Methods

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        // Runs once when the component initializes; only the first name in the returned list is
        // tried, and other saved keys are ignored.
        var keyNames = EncKeyService.GetKeyNames();
        if (keyNames.Count > 0)
        {
            var firstKeyName = keyNames[0];
            var key = await EncKeyService.GetKeyAsync(firstKeyName);
            // If the lookup returns null, password and loadedKeyName stay empty and the page shows
            // the no-saved-keys hint even though names exist.
            if (key != null)
            {
                password = key;
                loadedKeyName = firstKeyName;
            }
        }
    }

    #endregion


    #region Event Handlers

    /// <summary>
    /// Toggles password visibility.
    /// </summary>
    private void TogglePasswordVisibility()
    {
        // Only flips the flag; the next render changes the input type and the icon.
        showPassword = !showPassword;
    }

    #endregion

    #region Password Methods

    /// <summary>
    /// Generates a random secure password.
    /// </summary>
    private void GenerateRandomPassword()
    {
        // Draws 24 bytes (192 bits) from the cryptographic random number generator; because 24 is
        // a multiple of 3, the Base64 string is exactly 32 characters and has no '=' padding.
        var randomBytes = RandomNumberGenerator.GetBytes(24);
        // Overwrites any typed or loaded password; loadedKeyName is left as it was.
        password = Convert.ToBase64String(randomBytes);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Clears error and success messages.
    /// </summary>
    private void ClearMessages()
    {
        // Called first by every handler that reports an outcome, so an old success or error does
        // not linger beside a new one.
        errorMessage = string.Empty;
        successMessage = string.Empty;
    }

    /// <summary>
    /// Encrypts the plain text using AES-256-CBC.
    /// </summary>
    private async Task Encrypt()
    {
        // The handler does no input check of its own; blank input is stopped only by the disabled
        // button, and encryptedText is left unchanged when encryption throws.
        ClearMessages();

        try
        {
            encryptedText = await AesSvc.EncryptAsync(plainText, password);
            // The LocalizedString converts implicitly to its string value.
            successMessage = L["Enc_EncryptSuccess"];
        }
        catch (Exception ex)
        {
            // Any exception from the service is shown with its message in the {0} placeholder.
            errorMessage = string.Format(L["Enc_EncryptError"], ex.Message);
        }
    }

    /// <summary>
    /// Decrypts the cipher text using AES-256-CBC.
    /// </summary>
    private async Task Decrypt()
    {
        ClearMessages();
        // Cleared before the attempt so a failed decryption leaves no earlier plaintext on screen.
        decryptedText = string.Empty;

        try
        {
            decryptedText = await AesSvc.DecryptAsync(cipherText, password);
            successMessage = L["Enc_DecryptSuccess"];
        }
        catch (FormatException)
        {
            // C# requires the specific catch clauses to come before the general Exception clause;
            // a FormatException from the service is reported with the invalid-Base64 message.
            errorMessage = L["Enc_InvalidBase64"];
        }
        catch (CryptographicException)
        {
            // Every CryptographicException is reported as a wrong-password message, whatever
            // inside the service raised it.
            errorMessage = L["Enc_WrongPassword"];
        }
        catch (Exception ex)
        {
            // Any other failure falls through to the generic template with the exception message.
            errorMessage = string.Format(L["Enc_DecryptError"], ex.Message);
        }
    }

    /// <summary>
    /// Moves the encrypted text to the cipher text field for round-trip testing.
    /// </summary>
    private void MoveToDecrypt()
    {
        // Does not run Decrypt or clear decryptedText; the user still presses Decrypt with the
        // current password.
        cipherText = encryptedText;
    }

    /// <summary>
    /// Copies the encrypted text to the clipboard.
    /// </summary>
    private async Task CopyEncrypted()
    {
        // Copies whatever encryptedText currently holds; the button is rendered only while it is
        // non-empty.
        ClearMessages();
        try
        {
            await ClipboardSvc.SetTextAsync(encryptedText);
            successMessage = L["Enc_CopyEncrypted"];
        }
        catch (Exception ex)
        {
            // Clipboard failures are shown using the same error template as CopyDecrypted.
            errorMessage = string.Format(L["Enc_CopyError"], ex.Message);
        }
    }

    /// <summary>
    /// Copies the decrypted text to the clipboard.
    /// </summary>
    private async Task CopyDecrypted()
    {
        // Mirrors CopyEncrypted for the decrypted result, which is likewise shown only while
        // non-empty.
        ClearMessages();
        try
        {
            await ClipboardSvc.SetTextAsync(decryptedText);
            successMessage = L["Enc_CopyDecrypted"];
        }
        catch (Exception ex)
        {
            errorMessage = string.Format(L["Enc_CopyError"], ex.Message);
        }
    }

    #endregion
}
