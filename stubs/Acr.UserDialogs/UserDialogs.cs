// Stand-in for the Acr.UserDialogs package (not served by the registry): the dialog API the app calls; nothing is drawn, answers come as a person would give them.
using System;

namespace Acr.UserDialogs
{
    /// <summary>Entry point the app uses: <c>UserDialogs.Instance</c>. Tests may replace it.</summary>
    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new HeadlessUserDialogs();
    }

    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }
}
