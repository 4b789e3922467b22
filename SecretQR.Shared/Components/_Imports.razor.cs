/*
 * Declares an empty class whose only method, Execute, has no body.
 */
namespace SecretQR.Shared.Components
{
    public class _Imports
    {

        protected void Execute()
        {
        }
    }
}
