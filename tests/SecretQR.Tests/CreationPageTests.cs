/*
 * Drives the Creation page through bUnit over the app's services. The tests cover saving with and
 * without a key, editing and deleting behind a confirmation, and CSV export and import behind the
 * key's password. PageTestBase clears codes and keys before each test, so each test sets up its
 * own entries and key.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using SecretQR.Shared.Components.Pages;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Tests;

public class CreationPageTests : PageTestBase
{
    [Fact]
    public async Task Save_EncryptsUnderTheKey_PlainWithoutOne_AndNothingWhenEmpty()
    {
        // An existing entry makes the page render its table, which the wait below depends on, and
        // gives the CSV export something to write.
        await Storage.SaveAsync(new QRCodeEntry { Name = "Existing", Text = "e" });
        var cut = Render<Creation>();
        cut.WaitForElement("table");
        // Save stays disabled while the text is empty.
        Assert.True(Button(cut, "Save").HasAttribute("disabled"));
        cut.Find("#qrText").Input("plain text");
        await Button(cut, "Save").ClickAsync(new MouseEventArgs());
        Assert.Equal("Saved.", cut.Find(".alert.mt-3").TextContent);
        // With no key saved, the entry is stored with an empty EncryptedText.
        Assert.Equal("", (await Storage.GetAllAsync()).Single(e => e.Text == "plain text").EncryptedText);
        // Without a key, the export runs directly, with no password prompt.
        await Button(cut, "Export CSV").ClickAsync(new MouseEventArgs());
        Assert.Equal("The CSV was exported.", cut.Find(".alert.mt-3").TextContent);
        Assert.False(Button(cut, "Export CSV").HasAttribute("disabled"));

        await Keys.SaveKeyAsync(KeyName, "pw");
        // The page is rendered again so that it picks up the key saved just before.
        cut = Render<Creation>();
        cut.WaitForElement("table");
        cut.Find("#entryName").Input("Door");
        cut.Find("#qrText").Input("code 1234");
        await Button(cut, "Save").ClickAsync(new MouseEventArgs());

        var saved = (await Storage.GetAllAsync()).Single(e => e.Name == "Door");
        Assert.Equal(KeyName, saved.EncryptionKeyName);
        Assert.Equal("code 1234", AesEncryptionHelper.Decrypt(saved.EncryptedText, "pw"));
        Assert.Contains("<svg", cut.Find(".card-body.text-center").InnerHtml);
    }

    [Fact]
    public async Task Delete_AsksFirst_AndEdit_KeepsTheId()
    {
        var entry = new QRCodeEntry { Name = "Old", Text = "1" };
        await Storage.SaveAsync(entry);
        var cut = Render<Creation>();
        cut.WaitForElement("table");

        // Edit loads the entry into the form, and Save then keeps its Id, so the storage still
        // holds one entry.
        await cut.FindAll("a").Single(a => a.TextContent == "Edit").ClickAsync(new MouseEventArgs());
        cut.Find("#entryName").Input("New");
        await Button(cut, "Save").ClickAsync(new MouseEventArgs());
        var edited = Assert.Single(await Storage.GetAllAsync());
        Assert.Equal((entry.Id, "New"), (edited.Id, edited.Name));

        cut.FindAll("a").Single(a => a.TextContent == "Edit").Click();
        cut.FindAll("a").Single(a => a.TextContent == "Delete").Click();
        Assert.Contains("Delete \"New\"?", cut.Find(".modal-body").TextContent);
        // The dialog alone deletes nothing; the entry goes only after Yes.
        Assert.Single(await Storage.GetAllAsync());
        await Button(cut, "Yes").ClickAsync(new MouseEventArgs());
        Assert.Empty(await Storage.GetAllAsync());
        Assert.Equal("The entry was deleted.", cut.Find(".alert.mt-3").TextContent);
    }

    [Fact]
    public async Task Csv_ExportAsksThePassword_ImportReplacesEntriesEncrypted()
    {
        // This registration takes precedence over the app's storage behind the fallback provider.
        // Storage still reads the app's own storage, so the assertions see what was actually
        // written.
        Services.AddSingleton<IQRCodeStorageService>(new FailingStorage(Storage));
        await Keys.SaveKeyAsync(KeyName, "pw");
        await Storage.SaveAsync(new QRCodeEntry { Name = "Kept", Text = "k" });
        var cut = Render<Creation>();
        cut.WaitForElement("table");

        await Button(cut, "Export CSV").ClickAsync(new MouseEventArgs());
        cut.Find(".modal input").Input("wrong");
        await Button(cut, "Verify").ClickAsync(new MouseEventArgs());
        // The wrong password is rejected before any file is written.
        Assert.Contains("does not match", cut.Find(".modal").TextContent);
        cut.Find(".modal input").Input("pw");
        await Button(cut, "Verify").ClickAsync(new MouseEventArgs());
        // Files are ordered by their time-stamped names, so Last is this export.
        var csv = await File.ReadAllTextAsync(OutboxFiles("*_SecretQR_*.csv").Last());
        // An exported row starts with the name and the text, followed by further columns.
        Assert.Contains("Kept,k,", csv);

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Name,Text\nA,alpha\nB,beta\n", "in.csv"));
        cut.WaitForElement(".modal input").Input("pw");
        await Button(cut, "Verify").ClickAsync(new MouseEventArgs());
        await Button(cut, "Yes").ClickAsync(new MouseEventArgs());
        // After confirmation, the import replaces the entries: "Kept" is gone and only A and B
        // remain.
        Assert.Equal("2 entries were imported.", cut.Find(".alert.mt-3").TextContent);

        var imported = await Storage.GetAllAsync();
        Assert.Equal(["A", "B"], imported.Select(e => e.Name));
        // Imported text is encrypted under the key's password.
        Assert.Equal("beta", AesEncryptionHelper.Decrypt(imported[1].EncryptedText, "pw"));
        Assert.All(imported, e => Assert.Equal(KeyName, e.EncryptionKeyName));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Name,Text\nC,gamma\nFails,x\n", "in.csv"));
        cut.WaitForElement(".modal input").Input("pw");
        await Button(cut, "Verify").ClickAsync(new MouseEventArgs());
        await Button(cut, "Yes").ClickAsync(new MouseEventArgs());
        // The second row throws in FailingStorage.
        Assert.Equal("CSV import failed: disk full", cut.Find(".alert.mt-3").TextContent);
        // After the failure, the earlier A and B are expected to remain and C is not expected to
        // be kept, so a failed import leaves the previous entries.
        Assert.Equal(["A", "B"], (await Storage.GetAllAsync()).Select(e => e.Name));
    }

    /// <summary>
    /// The app's storage, except that saving an entry named "Fails" throws.
    /// </summary>
    private sealed class FailingStorage(IQRCodeStorageService inner) : IQRCodeStorageService
    {
        public Task<List<QRCodeEntry>> GetAllAsync() => inner.GetAllAsync();
        public Task<QRCodeEntry?> GetByIdAsync(string id) => inner.GetByIdAsync(id);
        /// <summary>
        /// Only SaveAsync differs from the wrapped storage; every other member passes straight
        /// through.
        /// </summary>
        public Task SaveAsync(QRCodeEntry entry) =>
            entry.Name == "Fails" ? throw new IOException("disk full") : inner.SaveAsync(entry);
        public Task DeleteAsync(string id) => inner.DeleteAsync(id);
        public Task<List<string>> GetGroupNamesAsync() => inner.GetGroupNamesAsync();
        public Task ClearAllAsync() => inner.ClearAllAsync();
    }
}
