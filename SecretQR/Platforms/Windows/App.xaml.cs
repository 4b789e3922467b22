namespace SecretQR.WinUI;

/// <summary>
/// Windows starts here (unpackaged); the shared MauiProgram builds the app for every platform.
/// </summary>
public partial class App : MauiWinUIApplication
{
    public App()
    {
        this.InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
