/*
 * Supplies an action-mode callback with no behaviour of its own: each callback that returns a bool
 * reports true, so the mode is created and prepared, and item clicks count as handled.
 */
using System;
using Android.Views;

namespace DranoZo.Droid.Services
{
    public class BaseServices : Java.Lang.Object, ActionMode.ICallback
    {
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return true;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Nothing is released when the mode ends.
        /// </summary>
        public void OnDestroyActionMode(ActionMode mode)
        {
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }
    }
}
