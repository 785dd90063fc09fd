// Stand-in for Acr.UserDialogs' platform implementation: shows nothing, records what would have been
// shown, and answers confirms from a queue that tests or the launcher fill (empty queue: DefaultConfirmAnswer).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>One dialog that would have been shown to the user.</summary>
    public sealed class ShownDialog
    {
        public ShownDialog(string kind, string title, string message, string answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Answer = answer;
        }

        /// <summary>"Alert", "Confirm", "Toast" or "Loading".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        /// <summary>The button the user pressed (ok/cancel text), null for a loading dialog.</summary>
        public string Answer { get; }

        public override string ToString() => Kind + ": " + Title + " | " + Message + (Answer == null ? "" : " -> " + Answer);
    }

    public class HeadlessUserDialogs : IUserDialogs
    {
        readonly object _gate = new object();
        readonly List<ShownDialog> _shown = new List<ShownDialog>();
        ProgressDialog _loading;

        /// <summary>Answers for the next confirm dialogs, taken in order (true = OK button).</summary>
        public ConcurrentQueue<bool> ConfirmAnswers { get; } = new ConcurrentQueue<bool>();

        /// <summary>Answer when the queue is empty: a user plainly presses OK.</summary>
        public bool DefaultConfirmAnswer { get; set; } = true;

        /// <summary>Every alert, confirm, toast and loading dialog shown so far, oldest first.</summary>
        public IReadOnlyList<ShownDialog> Shown
        {
            get { lock (_gate) return _shown.ToArray(); }
        }

        /// <summary>True while a loading dialog is up.</summary>
        public bool IsLoading
        {
            get { lock (_gate) return _loading != null && _loading.IsShowing; }
        }

        /// <summary>Title of the loading dialog that is up, or null.</summary>
        public string LoadingTitle
        {
            get { lock (_gate) return _loading != null && _loading.IsShowing ? _loading.Title : null; }
        }

        public event EventHandler<ShownDialog> DialogShown;

        public void ClearShown()
        {
            lock (_gate) _shown.Clear();
        }

        void Record(ShownDialog dialog)
        {
            lock (_gate) _shown.Add(dialog);
            DialogShown?.Invoke(this, dialog);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            // As in the package, one shared loading dialog: showing again only changes its title.
            ProgressDialog dialog;
            lock (_gate)
            {
                if (_loading == null)
                    _loading = new ProgressDialog(this);
                dialog = _loading;
            }
            dialog.Title = title;
            dialog.Show();
        }

        public void HideLoading()
        {
            ProgressDialog dialog;
            lock (_gate) dialog = _loading;
            dialog?.Hide();
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(this) { Title = title };
            lock (_gate) _loading = dialog;
            if (show)
                dialog.Show();
            return dialog;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Record(new ShownDialog("Alert", title, message, okText ?? "OK"));
            return new Dismissal();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Record(new ShownDialog("Alert", title, message, okText ?? "OK"));
            return Task.CompletedTask;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Record(new ShownDialog("Toast", title, null, null));
            return new Dismissal();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
                return Task.FromCanceled<bool>(cancelToken.Value);
            bool answer;
            if (!ConfirmAnswers.TryDequeue(out answer))
                answer = DefaultConfirmAnswer;
            Record(new ShownDialog("Confirm", title, message, answer ? (okText ?? "OK") : (cancelText ?? "Cancel")));
            return Task.FromResult(answer);
        }

        /// <summary>Dismisses an alert or toast; it is already answered or gone, so nothing is left to do.</summary>
        sealed class Dismissal : IDisposable
        {
            public void Dispose()
            {
            }
        }

        sealed class ProgressDialog : IProgressDialog
        {
            readonly HeadlessUserDialogs _owner;

            public ProgressDialog(HeadlessUserDialogs owner)
            {
                _owner = owner;
            }

            public string Title { get; set; }
            public bool IsShowing { get; private set; }

            public void Show()
            {
                if (IsShowing)
                    return;
                IsShowing = true;
                _owner.Record(new ShownDialog("Loading", Title, null, null));
            }

            public void Hide()
            {
                IsShowing = false;
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
