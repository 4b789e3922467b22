/*
 * Declares TestRoot, a component whose render method adds nothing, so it shows nothing.
 */
namespace SecretQR.Components
{
    public class TestRoot : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
