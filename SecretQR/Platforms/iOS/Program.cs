using UIKit;

namespace SecretQR;

public class Program
{
    /// <summary>
    /// The iOS entry point; AppDelegate then builds the app through MauiProgram.
    /// </summary>
    static void Main(string[] args)
    {
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
