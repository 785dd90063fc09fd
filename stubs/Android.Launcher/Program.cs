// Stands in for a phone running the app: starts the app's launcher activity as Android would
// (the [Activity(MainLauncher = true)] class, SplashActivity, which starts MainActivity, which
// loads the Forms App), runs the main loop, prints the page shown whenever it changes, and reads
// commands from standard input in place of the screen and touch:
//   show              the current page: type, title, and its visible named views with their text
//   type NAME TEXT    puts TEXT into the entry/editor named NAME
//   tap NAME          taps the button or tappable view named NAME
//   back              presses Back
//   quit              ends
// Options: --seconds N (stop after N seconds; end of input then does not stop it),
//          --app ASSEMBLY (the Android head's assembly name, default DranoZo.Droid),
//          --data DIR (the app's private storage: its database, settings and files; default
//          DranoZo under the local application data folder), --fresh (empties it first: a fresh install).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace Android.Launcher
{
    static class Program
    {
        static string lastShown;

        static int Main(string[] args)
        {
            double? seconds = null;
            string appName = "DranoZo.Droid";
            string data = Xamarin.Essentials.FileSystem.AppDataDirectory;
            bool fresh = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length) seconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                else if (args[i] == "--app" && i + 1 < args.Length) appName = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--fresh") fresh = true;
            }

            // The app's private storage, as a device gives each app: its files (the database that
            // FileHelper names by the Personal folder) and Essentials' settings live there.
            data = System.IO.Path.GetFullPath(data);
            if (fresh && System.IO.Directory.Exists(data)) System.IO.Directory.Delete(data, true);
            System.IO.Directory.CreateDirectory(data);
            System.IO.Directory.SetCurrentDirectory(data);
            AndroidHost.DataDirectory = data;
            Xamarin.Essentials.FileSystem.AppDataDirectory = data;
            Console.WriteLine("data: " + data);

            var server = System.Environment.GetEnvironmentVariable("DRANOZO_SERVER_URL");
            Console.WriteLine("server: " + (string.IsNullOrEmpty(server) ? "(DRANOZO_SERVER_URL not set)" : server));

            using var stop = new CancellationTokenSource();
            if (seconds.HasValue) stop.CancelAfter(TimeSpan.FromSeconds(seconds.Value));
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };

            Looper.PrepareMainLooper();
            Looper.UnhandledException = ex => Console.Error.WriteLine("unhandled on main thread: " + ex);

            Assembly app;
            try { app = Assembly.Load(new AssemblyName(appName)); }
            catch (Exception ex) { Console.Error.WriteLine($"cannot load {appName}: {ex.Message}"); return 2; }

            Looper.RunOnMain(() => AndroidHost.Launch(app));
            Looper.Post(ReportPage);

            // Standard input stands in for the touch screen; lines are acted on in the main thread.
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line;
                    Looper.Post(() => { if (!Run(command)) stop.Cancel(); });
                }
                if (!seconds.HasValue) Looper.Post(stop.Cancel);
            }) { IsBackground = true, Name = "stdin" };
            input.Start();

            // The main loop: queued work, timers, and a look at the screen every 100 ms.
            while (!stop.IsCancellationRequested)
            {
                Looper.RunPending();
                ReportPage();
                stop.Token.WaitHandle.WaitOne(100);
            }
            Looper.RunPending();
            Console.WriteLine("bye");
            return 0;
        }

        static bool Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "quit": case "exit": return false;
                    case "show": Show(); break;
                    case "back": AndroidHost.PressBack(); break;
                    case "type":
                        if (parts.Length < 2) { Console.WriteLine("usage: type NAME TEXT"); break; }
                        Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                    case "tap":
                        if (parts.Length < 2) { Console.WriteLine("usage: tap NAME"); break; }
                        Tap(parts[1]); break;
                    default: Console.WriteLine("commands: show | type NAME TEXT | tap NAME | back | quit"); break;
                }
            }
            catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
            return true;
        }

        /// <summary>The page the user sees: top popup, else top modal, else the main page followed through navigation/flyout/tabs.</summary>
        static Page VisiblePage()
        {
            var popup = Rg.Plugins.Popup.Services.PopupNavigation.Instance?.PopupStack?.LastOrDefault();
            if (popup != null) return popup;
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (main == null) return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            return Follow(modal ?? main);
        }

        static Page Follow(Page page)
        {
            for (int guard = 0; page != null && guard < 20; guard++)
            {
                Page next = page switch
                {
                    NavigationPage nav => nav.CurrentPage,
                    FlyoutPage flyout => flyout.Detail, // MasterDetailPage is a FlyoutPage
                    TabbedPage tabs => tabs.CurrentPage,
                    _ => null,
                };
                if (next == null || next == page) return page;
                page = next;
            }
            return page;
        }

        static string Describe(Page page) => page == null ? "(none)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");

        static void ReportPage()
        {
            var now = Describe(VisiblePage());
            if (now == lastShown) return;
            lastShown = now;
            Console.WriteLine("page: " + now);
        }

        /// <summary>Views the page names (x:Name fields), with the visible ones' text.</summary>
        static IEnumerable<(string name, Element element)> NamedViews(Page page)
        {
            for (var t = page.GetType(); t != null && t != typeof(Page) && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element e)
                        yield return (f.Name, e);
        }

        static bool IsShown(Element e)
        {
            for (var x = e; x != null; x = x.Parent) if (x is VisualElement v && !v.IsVisible) return false;
            return true;
        }

        static string TextOf(Element e) => e switch
        {
            Label l => l.Text ?? string.Concat(l.FormattedText?.Spans.Select(s => s.Text) ?? Enumerable.Empty<string>()),
            Entry en => string.IsNullOrEmpty(en.Text) ? (en.Placeholder == null ? "" : $"[{en.Placeholder}]") : (en.IsPassword ? new string('*', en.Text.Length) : en.Text),
            Editor ed => ed.Text ?? (ed.Placeholder == null ? "" : $"[{ed.Placeholder}]"),
            Button b => b.Text,
            SearchBar sb => sb.Text,
            Picker p => p.SelectedItem?.ToString() ?? (p.Title == null ? "" : $"[{p.Title}]"),
            Switch sw => sw.IsToggled ? "on" : "off",
            CheckBox cb => cb.IsChecked ? "checked" : "unchecked",
            DatePicker dp => dp.Date.ToString(dp.Format),
            _ => null,
        };

        static void Show()
        {
            var page = VisiblePage();
            Console.WriteLine("page: " + Describe(page));
            if (page == null) return;
            foreach (var (name, e) in NamedViews(page))
            {
                if (!IsShown(e)) continue;
                var text = TextOf(e);
                Console.WriteLine($"  {name} ({e.GetType().Name})" + (text == null ? "" : ": " + text));
            }
            foreach (var d in AndroidHost.Dialogs) Console.WriteLine($"  dialog: {d.Title}: {d.Message}");
        }

        static Element Find(string name)
        {
            var page = VisiblePage() ?? throw new InvalidOperationException("no page shown");
            var hit = NamedViews(page).FirstOrDefault(v => v.name == name).element ?? page.FindByName<Element>(name);
            return hit ?? throw new InvalidOperationException($"{name}: no such view on {page.GetType().Name}");
        }

        static void Type(string name, string text)
        {
            switch (Find(name))
            {
                case Entry e: e.Focus(); e.Text = text; e.SendCompleted(); break;
                case Editor ed: ed.Text = text; ed.SendCompleted(); break;
                case SearchBar sb: sb.Text = text; break;
                case var other: throw new InvalidOperationException($"{name} is a {other.GetType().Name}, not an entry");
            }
        }

        static void Tap(string name)
        {
            var e = Find(name);
            if (e is Button b) { ((IButtonController)b).SendClicked(); return; }
            if (e is ImageButton ib) { ((IButtonController)ib).SendClicked(); return; }
            if (e is View v)
            {
                var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count == 0) throw new InvalidOperationException($"{name} cannot be tapped");
                var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var t in taps) send.Invoke(t, new object[] { v });
                return;
            }
            throw new InvalidOperationException($"{name} cannot be tapped");
        }
    }
}
