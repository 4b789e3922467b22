/*
 * Disables warning 1591 (missing XML comment) for _Imports, whose Execute method does nothing.
 */
#pragma warning disable 1591

namespace SecretQR.Components
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
