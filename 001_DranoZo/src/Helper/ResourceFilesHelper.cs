using DranoZo.Resx;

namespace DranoZo.Helper
{
    /// <summary>
    /// Reads an AppResources text by its key name, in the current AppResources culture.
    /// </summary>
    public static class ResourceFilesHelper
    {
        public static string GetStringResourceByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            return AppResources.ResourceManager.GetString(name, AppResources.Culture) ?? name;
        }
    }
}
