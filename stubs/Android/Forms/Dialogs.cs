// Stands in for the Forms Android platform's alert, action sheet and prompt dialogs: a caller's queue answers them.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class DialogRecord
    {
        /// <summary>
        /// "Alert", "ActionSheet" or "Prompt".
        /// </summary>
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; set; } = new List<string>();
        /// <summary>
        /// The answer taken from the queue, or null when the dialog was cancelled.
        /// </summary>
        public string Answer { get; set; }

        public override string ToString()
        {
            return Kind + ": " + Title + " | " + Message + " [" + string.Join(", ", Buttons) + "] -> " + (Answer ?? "(cancel)");
        }
    }

    /// <summary>
    /// Answers each dialog with the next answer from Answers: an alert is true when the answer
    /// equals its accept text; an action sheet gets the answer text; a prompt gets the answer text.
    /// An empty queue cancels (false, the cancel text, null). Each dialog is recorded in Shown.
    /// </summary>
    public static class Dialogs
    {
        private static readonly object subscriber = new object();
        private static bool subscribed;

        public static Queue<string> Answers { get; } = new Queue<string>();
        public static List<DialogRecord> Shown { get; } = new List<DialogRecord>();

        public static void Clear()
        {
            lock (Answers)
            {
                Answers.Clear();
            }
            lock (Shown)
            {
                Shown.Clear();
            }
        }

        internal static void Subscribe()
        {
            if (subscribed)
            {
                return;
            }
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                string answer = Next(new DialogRecord { Kind = "Alert", Title = args.Title, Message = args.Message, Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList() });
                args.SetResult(answer != null && answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                List<string> buttons = new List<string>();
                if (args.Destruction != null)
                {
                    buttons.Add(args.Destruction);
                }
                if (args.Buttons != null)
                {
                    buttons.AddRange(args.Buttons);
                }
                if (args.Cancel != null)
                {
                    buttons.Add(args.Cancel);
                }
                string answer = Next(new DialogRecord { Kind = "ActionSheet", Title = args.Title, Buttons = buttons });
                args.SetResult(answer ?? args.Cancel);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) =>
            {
                string answer = Next(new DialogRecord { Kind = "Prompt", Title = args.Title, Message = args.Message, Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList() });
                args.SetResult(answer);
            });
        }

        private static string Next(DialogRecord record)
        {
            lock (Answers)
            {
                record.Answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            }
            lock (Shown)
            {
                Shown.Add(record);
            }
            return record.Answer;
        }
    }
}
