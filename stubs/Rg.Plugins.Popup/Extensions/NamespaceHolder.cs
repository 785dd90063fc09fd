// Stand-in for the namespace Rg.Plugins.Popup.Extensions, which the app imports but calls nothing from.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceHolder
    {
    }
}
