// Stands in for a phone running the app: starts the app's launcher activity as Android would
// (the [Activity(MainLauncher = true)] class, SplashActivity, which starts MainActivity, which
// loads the Forms App), runs the main loop, prints the page shown whenever it changes and every
// alert, confirm, toast, tray notification and address opened outside the app, and reads commands
// from standard input in place of the screen, touch and the phone's system (a WHAT with spaces is
// written in quotes; a view is found by its name, else as said):
//   show              the current page: type, title, its visible named views with their text, and
//                     the unnamed buttons, entries, pickers, switches, list rows and map pins
//   type WHAT TEXT    puts TEXT into the entry/editor named WHAT, or with that placeholder or label beside it
//   tap WHAT [#N]     taps (toggles a switch or check box) the view named WHAT, the gesture so named,
//                     the map pin so labelled, or the button, tappable view, switch, check box or
//                     list row showing the text WHAT, else the tappable view beside it (#N: the N-th)
//   pick WHAT ITEM    chooses ITEM in the picker named WHAT, or with that title or label beside it
//   slide [TEXT]      drags the first visible slide bar (or the one showing TEXT) to the end
//   sign              draws a stroke on the visible signature pad
//   menu              opens the side menu
//   no                answers No (cancel) to the next confirm or alert (else they are accepted)
//   push KEY=VALUE..  a push arrives with these data keys and values (now: the UTC time, as the server stamps it)
//   sms TEXT          an SMS arrives with TEXT
//   move LAT LON      the phone is now at LAT, LON
//   home / resume     presses Home / comes back to the app
//   notification      taps the newest tray notification
//   back              presses Back (closes the side menu first)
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
        static bool answerNo;
        static int toastsSeen, notificationsSeen, urisSeen, linksSeen, appsSeen;
        static readonly object screen = new object();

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

            // What the app shows in dialogs is printed with the answer given.
            var dialogs = (Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance;
            dialogs.DialogShown += (s, d) =>
            {
                if (d.Kind == "Loading") return;
                Console.WriteLine("dialog: " + d);
                if (d.Kind == "Confirm" && answerNo) { answerNo = false; Xamarin.Forms.Platform.Android.PageAlerts.Answers.Clear(); }
            };
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(screen, Page.AlertSignalName, (p, a) => a.Result.Task.ContinueWith(t =>
            {
                Console.WriteLine($"alert: {a.Title}: {a.Message} -> {(t.Result ? a.Accept : a.Cancel) ?? a.Cancel ?? a.Accept}");
                if (answerNo) { answerNo = false; dialogs.ConfirmAnswers.Clear(); }
            }));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(screen, Page.ActionSheetSignalName, (p, a) => a.Result.Task.ContinueWith(t =>
                Console.WriteLine($"sheet: {a.Title}: {string.Join(", ", a.Buttons ?? Enumerable.Empty<string>())} -> {t.Result}")));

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
            // Words split at spaces outside quotes, the quotes dropped.
            var words = System.Text.RegularExpressions.Regex.Matches(line, "(?:\"[^\"]*\"|[^\\s\"])+").Select(m => m.Value.Replace("\"", "")).ToArray();
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "quit": case "exit": return false;
                    case "show": Show(); break;
                    case "back":
                        if (Flyout() is FlyoutPage open && open.IsPresented) open.IsPresented = false;
                        else AndroidHost.PressBack();
                        break;
                    case "type":
                        if (words.Length < 2) { Console.WriteLine("usage: type WHAT TEXT"); break; }
                        Type(words[1], string.Join(" ", words.Skip(2))); break;
                    case "tap":
                        if (words.Length < 2) { Console.WriteLine("usage: tap WHAT [#N]"); break; }
                        bool counted = words.Length > 2 && words[^1].StartsWith("#") && int.TryParse(words[^1].Substring(1), out _);
                        Tap(string.Join(" ", words.Skip(1).SkipLast(counted ? 1 : 0)), counted ? int.Parse(words[^1].Substring(1)) : 1); break;
                    case "pick":
                        if (words.Length < 3) { Console.WriteLine("usage: pick WHAT ITEM"); break; }
                        Pick(words[1], string.Join(" ", words.Skip(2))); break;
                    case "slide": Slide(words.Length > 1 ? string.Join(" ", words.Skip(1)) : null); break;
                    case "sign": Sign(); break;
                    case "menu":
                        (Flyout() ?? throw new InvalidOperationException("no side menu on this page")).IsPresented = true; break;
                    case "no":
                        if (!answerNo) { ((Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance).ConfirmAnswers.Enqueue(false); Xamarin.Forms.Platform.Android.PageAlerts.Answers.Enqueue(false); }
                        answerNo = true; break;
                    case "push":
                        Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(words.Skip(1).Select(w => w.Split('=', 2))
                            .ToDictionary(kv => kv[0], kv => kv.Length < 2 ? "" : kv[1] == "now" ? DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") : kv[1]))); break;
                    case "sms":
                        if (parts.Length < 2) { Console.WriteLine("usage: sms TEXT"); break; }
                        Android.Gms.Auth.Api.Phone.SmsRetriever.DeliverSms(line.Trim().Substring(parts[0].Length).Trim()); break;
                    case "move":
                        if (words.Length < 3) { Console.WriteLine("usage: move LAT LON"); break; }
                        Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "home": AndroidHost.PressHome(); break;
                    case "resume": AndroidHost.BringToForeground(); break;
                    case "notification":
                        var tray = AndroidHost.NotificationManager;
                        var newest = tray.History.LastOrDefault(h => tray.Active.ContainsKey(h.id));
                        if (newest.notification == null) { Console.WriteLine("no notification in the tray"); break; }
                        tray.Tap(newest.id); break;
                    default: Console.WriteLine("commands: show | type WHAT TEXT | tap WHAT [#N] | pick WHAT ITEM | slide [TEXT] | sign | menu | no | push KEY=VALUE.. | sms TEXT | move LAT LON | home | resume | notification | back | quit"); break;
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
                    FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail, // MasterDetailPage is a FlyoutPage
                    TabbedPage tabs => tabs.CurrentPage,
                    _ => null,
                };
                if (next == null || next == page) return page;
                page = next;
            }
            return page;
        }

        /// <summary>The side menu's page among those shown, if any.</summary>
        static FlyoutPage Flyout()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            for (Page page = main?.Navigation.ModalStack.LastOrDefault() ?? main; page != null; page = (page as NavigationPage)?.CurrentPage ?? (page as TabbedPage)?.CurrentPage)
                if (page is FlyoutPage flyout) return flyout;
            return null;
        }

        static string Describe(Page page) => page == null ? "(none)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");

        static void ReportPage()
        {
            foreach (var toast in AndroidHost.Toasts.Skip(toastsSeen)) { toastsSeen++; Console.WriteLine("toast: " + toast); }
            foreach (var (id, n) in AndroidHost.NotificationManager.History.Skip(notificationsSeen)) { notificationsSeen++; Console.WriteLine($"notification: {n.Title ?? n.BigTitle}: {n.Text}"); }
            foreach (var uri in Xamarin.Essentials.Launcher.Opened.Skip(urisSeen)) { urisSeen++; Console.WriteLine("opened: " + uri); }
            foreach (var uri in Forms.PlatformServices?.OpenedUris.Skip(linksSeen) ?? Enumerable.Empty<Uri>()) { linksSeen++; Console.WriteLine("opened: " + uri); }
            foreach (var intent in AndroidHost.ExternalActivities.Skip(appsSeen)) { appsSeen++; Console.WriteLine("opened: " + (intent.Data?.ToString() ?? intent.Action)); }
            var now = AndroidHost.CurrentActivity != null && !AndroidHost.IsInForeground ? "(home screen: the app is in the background)" : Describe(VisiblePage());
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
            Picker p => p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : (p.Title == null ? "" : $"[{p.Title}]"),
            Switch sw => sw.IsToggled ? "on" : "off",
            CheckBox cb => cb.IsChecked ? "checked" : "unchecked",
            DatePicker dp => dp.Date.ToString(dp.Format),
            TextCell tc => tc.Text,
            Image i => (i.Source as FileImageSource)?.File,
            WebView w => (w.Source as UrlWebViewSource)?.Url,
            _ => null,
        };

        /// <summary>The element and the visible views under it, depth first, a list's rows included.</summary>
        static IEnumerable<Element> Shown(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) return Enumerable.Empty<Element>();
            var under = ((IElementController)e).LogicalChildren.AsEnumerable();
            if (e is ListView list) under = under.Concat(Rows(list)).Distinct();
            return under.SelectMany(Shown).Prepend(e);
        }

        static IEnumerable<Cell> Rows(ListView list) => Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]);

        static bool Tappable(Element e) => e is Button || e is ImageButton || e is Switch || e is CheckBox || e is Cell
            || e is Xamarin.Forms.View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Says(Element e) => e is Cell cell ? string.Join(" | ", Shown(cell).Skip(1).Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t))) : TextOf(e);

        static bool InRow(Element e) { for (; e != null; e = e.Parent) if (e is Cell) return true; return false; }

        static bool Matches(string text, string what) => text != null && text.Trim().Equals(what, StringComparison.OrdinalIgnoreCase);

        /// <summary>The view that passes beside the element (in its row, or next to it in a column; nearest and later first), looking a level further out each time.</summary>
        static Element Beside(Element e, Func<Element, bool> ok)
        {
            for (; e?.Parent != null && !(e.Parent is Page) && !(e is Cell); e = e.Parent)
            {
                var row = ((IElementController)e.Parent).LogicalChildren.ToList();
                int at = row.IndexOf(e);
                var found = row.Where(x => x != e && (e.Parent is Grid ? Grid.GetRow(x) == Grid.GetRow(e)
                    : e.Parent is StackLayout { Orientation: StackOrientation.Horizontal } || Math.Abs(row.IndexOf(x) - at) == 1))
                    .OrderBy(x => Math.Abs(row.IndexOf(x) - at) * 2 - (row.IndexOf(x) > at ? 1 : 0)).SelectMany(Shown).FirstOrDefault(ok);
                if (found != null) return found;
            }
            return null;
        }

        static void Show()
        {
            var page = VisiblePage();
            Console.WriteLine("page: " + Describe(page));
            if (page == null) return;
            var views = NamedViews(page).ToList();
            foreach (var (name, e) in views)
            {
                if (!IsShown(e)) continue;
                var text = TextOf(e);
                Console.WriteLine($"  {name} ({e.GetType().Name})" + (text == null ? "" : ": " + text));
            }
            var named = new HashSet<Element>(views.Select(v => v.element));
            foreach (var e in Shown(page))
            {
                if (e is Cell) Console.WriteLine("  row: " + Says(e));
                else if (!named.Contains(e) && !e.GetType().IsSubclassOf(typeof(Layout)) && (Tappable(e) || e is Entry || e is Editor || e is Picker || e is Label && !string.IsNullOrWhiteSpace(TextOf(e))) && !InRow(e))
                    Console.WriteLine($"  ({e.GetType().Name}): {TextOf(e)}");
                foreach (var pin in (e as Xamarin.Forms.GoogleMaps.Map)?.Pins ?? Enumerable.Empty<Xamarin.Forms.GoogleMaps.Pin>()) Console.WriteLine("  pin: " + pin.Label);
                foreach (var pin in (e as Xamarin.Forms.Maps.Map)?.Pins ?? Enumerable.Empty<Xamarin.Forms.Maps.Pin>()) Console.WriteLine("  pin: " + pin.Label);
            }
            foreach (var d in AndroidHost.Dialogs) Console.WriteLine($"  dialog: {d.Title}: {d.Message}");
        }

        static Element Find(string name)
        {
            var page = VisiblePage() ?? throw new InvalidOperationException("no page shown");
            return NamedViews(page).FirstOrDefault(v => v.name == name).element ?? page.FindByName<Element>(name);
        }

        /// <summary>The view named so, else the first visible one that passes and has the text (placeholder, title), else the one beside the label with it.</summary>
        static Element Field(string what, Func<Element, bool> ok, Func<Element, string> text)
        {
            var shown = Shown(VisiblePage() ?? throw new InvalidOperationException("no page shown")).ToList();
            return Find(what) ?? shown.FirstOrDefault(e => ok(e) && Matches(text(e), what))
                ?? shown.Where(e => e is Label && Matches(TextOf(e), what)).Select(l => Beside(l, ok)).FirstOrDefault(e => e != null)
                ?? throw new InvalidOperationException($"{what}: no such view on {VisiblePage().GetType().Name}");
        }

        static void Type(string what, string text)
        {
            switch (Field(what, e => e is Entry || e is Editor || e is SearchBar, e => (e as InputView)?.Placeholder ?? (e as SearchBar)?.Placeholder))
            {
                case Entry e: e.Focus(); e.Text = text; e.SendCompleted(); break;
                case Editor ed: ed.Text = text; ed.SendCompleted(); break;
                case SearchBar sb: sb.Text = text; break;
                case var other: throw new InvalidOperationException($"{what} is a {other.GetType().Name}, not an entry");
            }
        }

        static void Pick(string what, string item)
        {
            if (!(Field(what, e => e is Picker, e => (e as Picker)?.Title) is Picker picker)) throw new InvalidOperationException($"{what} is not a picker");
            int index = picker.Items.ToList().FindIndex(i => Matches(i, item));
            if (index < 0) throw new InvalidOperationException($"{what} has no item {item}: {string.Join(", ", picker.Items)}");
            picker.SelectedIndex = index;
        }

        static void Tap(string what, int nth = 1)
        {
            var page = VisiblePage() ?? throw new InvalidOperationException("no page shown");
            var e = Find(what);
            if (e is GestureRecognizer named) e = named.Parent;
            if (e != null) { Act(e, what); return; }
            var shown = Shown(page).ToList();
            var pin = shown.OfType<Xamarin.Forms.GoogleMaps.Map>().SelectMany(m => m.Pins.Where(p => Matches(p.Label, what)).Select(p => (m, p))).ElementAtOrDefault(nth - 1);
            if (pin.p != null) { pin.m.SendPinClicked(pin.p); return; }
            // The view showing the text, and the tappable one it stands in or beside.
            var hits = shown.Where(x => Tappable(x) && Matches(TextOf(x), what))
                .Concat(shown.Where(x => !Tappable(x) && Matches(TextOf(x), what))
                    .Select(x => { var up = x.Parent; while (up != null && !(up is Page) && !(up is Cell) && !Tappable(up)) up = up.Parent; return Tappable(up) && !(up is Cell) ? up : Beside(x, Tappable) ?? (up as Cell); }))
                .Where(x => x != null).Distinct().ToList();
            if (hits.Count < nth) throw new InvalidOperationException($"{what}: nothing to tap on {page.GetType().Name}");
            Act(hits[nth - 1], what);
        }

        static void Act(Element e, string what)
        {
            switch (e)
            {
                case Button b: ((IButtonController)b).SendClicked(); break;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); break;
                case Switch sw: sw.IsToggled = !sw.IsToggled; break;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; break;
                case Cell cell when cell.Parent is ListView list: list.NotifyRowTapped(Rows(list).ToList().IndexOf(cell), cell); break;
                case Xamarin.Forms.View v when Tappable(v):
                    foreach (var t in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(v);
                    break;
                default: throw new InvalidOperationException($"{what} cannot be tapped");
            }
        }

        /// <summary>A finger drags the slide bar's thumb all the way to the right.</summary>
        static void Slide(string text)
        {
            var bar = Shown(VisiblePage()).OfType<DranoZo.Controls.SlideToActView>()
                .FirstOrDefault(v => text == null || Shown(v).Any(x => x is Label && TextOf(x)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                ?? throw new InvalidOperationException("no slide bar" + (text == null ? "" : " showing " + text));
            var pan = (IPanGestureController)bar.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            pan.SendPanStarted(bar, 1);
            pan.SendPan(bar, 1000, 0, 1);
            pan.SendPanCompleted(bar, 1);
        }

        /// <summary>A finger signs across the visible signature pad.</summary>
        static void Sign()
        {
            var pad = Shown(VisiblePage()).OfType<SignaturePad.Forms.SignaturePadView>().FirstOrDefault() ?? throw new InvalidOperationException("no signature pad");
            double w = pad.Width > 0 ? pad.Width : 300, h = pad.Height > 0 ? pad.Height : 100;
            pad.AddStroke(Enumerable.Range(0, 9).Select(i => new Point(w * (0.1 + 0.1 * i), h * (i % 2 == 0 ? 0.6 : 0.4))));
        }
    }
}
