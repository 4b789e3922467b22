/*
 * Declares an empty class with no members or behavior.
 */
namespace SecretQR.Shared.Localization;

public class AppStrings
{
}
