// Stand-in for Rg.Plugins.Popup's popup navigation: a real popup stack (nothing is drawn). Push adds the
// page on top, lays it out over the screen and sends it Appearing; Pop/PopAll/Remove take pages off and send them Disappearing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigationImpl : IPopupNavigation
    {
        readonly object _gate = new object();
        readonly List<PopupPage> _stack = new List<PopupPage>();
        readonly ReadOnlyCollection<PopupPage> _readOnly;

        public PopupNavigationImpl()
        {
            _readOnly = _stack.AsReadOnly();
        }

        /// <summary>The popups shown, bottom first; the last one is on top.</summary>
        public IReadOnlyList<PopupPage> PopupStack => _readOnly;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_gate)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }
            // Shown over the application, so the app's resources and styles reach it.
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            // A popup covers the screen, as the main page does.
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_gate)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
            }
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (_gate)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                pages = _stack.ToList();
                _stack.Clear();
            }
            for (int i = pages.Count - 1; i >= 0; i--)
                pages[i].SendDisappearing();
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_gate)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}
