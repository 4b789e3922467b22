/*
 * Builds the app's single window and routes process-wide unhandled exceptions and unobserved task
 * exceptions to debug output. The constructor and CreateWindow each log their own failures and
 * then rethrow.
 */
using System;
using System.Diagnostics;

namespace SecretQR;

/// <summary>
/// .NET MAUI アプリケーション クラス。
/// アプリ全体で未処理例外が発生した場合は捕捉し、クラッシュを防ぎます。
/// （Android 等ではネイティブ層で未捕捉例外がクラッシュの原因になるのを防ぎます。）
/// </summary>
public partial class App : Application
{
    public App()
    {
        try
        {
            InitializeComponent();
            // These subscriptions run only after InitializeComponent succeeds, so a failure there
            // leaves both global handlers unattached.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[App] コンストラクタ: {ex.GetType().Name} - {ex.Message}");
            Debug.WriteLine($"[App] スタック: {ex.StackTrace}");
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        try
        {
            // Each call builds a fresh MainPage inside a new window.
            return new Window(new MainPage { }) { Title = "SecretQR" };
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[App] CreateWindow: {ex.GetType().Name} - {ex.Message}");
            Debug.WriteLine($"[App] CreateWindow スタック: {ex.StackTrace}");
            throw;
        }
    }

    private void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception; then ex is null and the log line shows empty
        // type and message.
        var ex = e.ExceptionObject as Exception;
        Debug.WriteLine($"[SecretQR] アプリ未処理例外: {ex?.GetType().Name}: {ex?.Message}");
        if (ex?.StackTrace != null)
            Debug.WriteLine($"[SecretQR] スタック: {ex.StackTrace}");
        if (ex?.InnerException != null)
        {
            Debug.WriteLine($"[SecretQR] 内部例外: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
            if (ex.InnerException.StackTrace != null)
                Debug.WriteLine($"[SecretQR] 内部スタック: {ex.InnerException.StackTrace}");
        }
        // ネイティブ層でクラッシュしないよう、ログに残すのみで終了プロセスは行わない
    }

    private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
        Debug.WriteLine($"[SecretQR] 未観測のタスク例外（捕捉済み）: {e.Exception.GetType().Name}: {e.Exception.Message}");
        // Marking it observed stops the runtime from escalating this task exception further.
        e.SetObserved(); // 未観測として扱わず黙らせる
    }

}
