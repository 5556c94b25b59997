// Part of the Xamarin.Forms.Platform.Android stand-in: the dialogs a phone shows for
// Page.DisplayAlert ("Xamarin.SendAlert") and Page.DisplayActionSheet ("Xamarin.ShowActionSheet").
// Every dialog shown is kept in Shown; the user's answers come from AlertAnswers / ActionSheetAnswers,
// which a test fills. With the queue empty the alert is accepted (its only button pressed when it
// has no accept button) and the action sheet's first button is chosen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public enum DialogKind { Alert, ActionSheet }

    public sealed class ShownDialog
    {
        public DialogKind Kind { get; internal set; }
        public string Title { get; internal set; }
        /// <summary>The alert's message; null for an action sheet.</summary>
        public string Message { get; internal set; }
        /// <summary>The buttons as shown: alert [accept, cancel]; action sheet [destruction, buttons…, cancel] (absent ones left out).</summary>
        public IReadOnlyList<string> Buttons { get; internal set; }
        /// <summary>The text of the button the user pressed (null: the action sheet was dismissed).</summary>
        public string Answer { get; internal set; }

        public override string ToString() => $"{Kind} '{Title}' '{Message}' [{string.Join(", ", Buttons)}] -> {Answer}";
    }

    public static class PhoneDialogs
    {
        static readonly object Subscriber = new object(); // MessagingCenter holds subscribers weakly
        static readonly ConcurrentQueue<ShownDialog> _shown = new ConcurrentQueue<ShownDialog>();
        static bool _attached;

        /// <summary>Answers for the next alerts, in order: true = accept, false = cancel.</summary>
        public static ConcurrentQueue<bool> AlertAnswers { get; } = new ConcurrentQueue<bool>();

        /// <summary>Answers for the next action sheets, in order: the text of the button pressed (null = dismissed).</summary>
        public static ConcurrentQueue<string> ActionSheetAnswers { get; } = new ConcurrentQueue<string>();

        /// <summary>Every dialog shown so far, oldest first.</summary>
        public static IReadOnlyList<ShownDialog> Shown => _shown.ToArray();

        /// <summary>Empties the log and both answer queues.</summary>
        public static void Clear()
        {
            while (_shown.TryDequeue(out _)) { }
            while (AlertAnswers.TryDequeue(out _)) { }
            while (ActionSheetAnswers.TryDequeue(out _)) { }
        }

        internal static void Attach()
        {
            if (_attached) return;
            _attached = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, OnActionSheet);
        }

        static void OnAlert(Page page, AlertArguments args)
        {
            bool accepted = AlertAnswers.TryDequeue(out var queued) ? queued : args.Accept != null;
            var dialog = new ShownDialog
            {
                Kind = DialogKind.Alert,
                Title = args.Title,
                Message = args.Message,
                Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray(),
                Answer = accepted ? args.Accept : args.Cancel,
            };
            _shown.Enqueue(dialog);
            // The user taps later, on the main thread.
            MainThread.Post(() => args.SetResult(accepted));
        }

        static void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel })
                .Where(b => b != null).ToArray();
            var answer = ActionSheetAnswers.TryDequeue(out var queued)
                ? queued
                : (args.Buttons?.FirstOrDefault(b => b != null) ?? buttons.FirstOrDefault());
            var dialog = new ShownDialog { Kind = DialogKind.ActionSheet, Title = args.Title, Buttons = buttons, Answer = answer };
            _shown.Enqueue(dialog);
            if (answer != null && !buttons.Contains(answer))
            {
                var error = new InvalidOperationException($"The action sheet '{args.Title}' has no button '{answer}' (it has: {string.Join(", ", buttons)}).");
                MainThread.Post(() => args.Result.TrySetException(error));
                return;
            }
            MainThread.Post(() => args.SetResult(answer));
        }
    }
}
