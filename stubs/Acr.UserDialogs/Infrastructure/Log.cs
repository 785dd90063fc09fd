// Stand-in for the namespace Acr.UserDialogs.Infrastructure, which the Android head imports but calls nothing from.
namespace Acr.UserDialogs.Infrastructure
{
    internal static class NamespaceHolder
    {
    }
}
