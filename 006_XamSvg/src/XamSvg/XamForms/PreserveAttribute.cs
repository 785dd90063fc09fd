using System;

namespace XamSvg.XamForms
{
    /// <summary>
    /// Tells the Xamarin linker (which matches attributes by the name PreserveAttribute) to keep
    /// the marked member, e.g. SvgImageSource's constructor that is only called by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class PreserveAttribute : Attribute
    {
    }
}
