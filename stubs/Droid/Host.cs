// Stand-in for the Android head's activity (MainActivity and the Forms platform it starts): sets Forms up,
// starts the app on a main thread, shows its pages as text (Screen) and plays the user's taps, typing,
// picks and the back key from text commands; alerts, action sheets and prompts are answered from the
// next input line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.Droid
{
    public sealed partial class Host
    {
        /// <summary>
        /// How long the main queue must stay empty before the screen counts as settled.
        /// </summary>
        static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(150);

        /// <summary>
        /// How long to wait for a busy page (spinner running) before showing it anyway.
        /// </summary>
        static readonly TimeSpan BusyLimit = TimeSpan.FromSeconds(60);

        static readonly PropertyInfo PlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        readonly TextReader _input;
        readonly TextWriter _output;
        readonly bool _echo;
        readonly object _outputLock = new object();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        MainThread _main;
        Application _app;
        Screen _screen;
        List<Page> _displayed = new List<Page>();
        bool _closing;

        public Host(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            // Commands read from a file or a test are echoed so the output reads as a session.
            _echo = !(input == Console.In && !Console.IsInputRedirected);
        }

        /// <summary>
        /// The host running now, for the platform services (CloseApp, files written, prompts).
        /// </summary>
        public static Host Current { get; private set; }

        public int Run(Func<Application> createApp)
        {
            var previousContext = SynchronizationContext.Current;
            Current = this;
            _main = new MainThread(Thread.CurrentThread) { OnError = ShowError };
            SynchronizationContext.SetSynchronizationContext(_main.Context);
            PlatformServices.Install(_main, Report, Close);
            SubscribeDialogs();
            Xamarin.Essentials.Host.HostPrompt = AskAsync;
            var log = new LogOutput(Write);
            Log.Listeners.Add(log);
            try
            {
                _main.Run(() =>
                {
                    _app = createApp();
                    _app.SendStart();
                });
                if (_app == null)
                {
                    return 1;
                }
                WaitUntilIdle();
                return Loop();
            }
            finally
            {
                UnsubscribeDialogs();
                Log.Listeners.Remove(log);
                Xamarin.Essentials.Host.HostPrompt = null;
                SynchronizationContext.SetSynchronizationContext(previousContext);
                Current = null;
            }
        }

        int Loop()
        {
            while (!_closing)
            {
                Dialog dialog;
                lock (_dialogs)
                {
                    dialog = _dialogs.FirstOrDefault();
                }
                if (dialog != null)
                {
                    Write(dialog.Text);
                    var answer = ReadLine();
                    if (answer == null || answer.Trim() == "quit")
                    {
                        return 0;
                    }
                    lock (_dialogs)
                    {
                        _dialogs.Remove(dialog);
                    }
                    _main.Run(() => dialog.Answer(answer.Trim()));
                    WaitUntilIdle();
                    continue;
                }

                _screen = Screen.Capture(_app);
                Write(_screen.Text);
                var line = ReadLine();
                if (line == null)
                {
                    return 0;
                }
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line == "quit")
                {
                    return 0;
                }
                _main.Run(() => Execute(line));
                WaitUntilIdle();
            }
            return 0;
        }

        string ReadLine()
        {
            var line = _input.ReadLine();
            if (line != null && _echo)
            {
                Write("> " + line);
            }
            return line;
        }

        /// <summary>
        /// Runs the main queue until it has stayed empty for a moment, no async void method started
        /// on it is still running and no page shows a running spinner (up to a limit), or a dialog
        /// waits for an answer. Pages that came into view get
        /// Appearing, pages that left get Disappearing, as the platform sends them.
        /// </summary>
        void WaitUntilIdle()
        {
            var busySince = DateTime.UtcNow;
            while (!_closing)
            {
                _main.RunPending();
                _main.Run(UpdateAppearing);
                if (_main.RunPending())
                {
                    continue;
                }
                lock (_dialogs)
                {
                    if (_dialogs.Count > 0)
                    {
                        return;
                    }
                }
                if (_main.WaitForWork(Settle))
                {
                    continue;
                }
                var busy = _main.Operations > 0;
                if (!busy)
                {
                    _main.Run(() => busy = Screen.Capture(_app).IsBusy);
                }
                // A device takes the next touch whenever it comes; here the next command waits
                // while an async operation or a page spinner is running. It waits at most
                // BusyLimit, 60 seconds counted from when this wait began, and then the screen is
                // shown anyway.
                if (busy && DateTime.UtcNow - busySince < BusyLimit)
                {
                    _main.WaitForWork(TimeSpan.FromMilliseconds(100));
                    continue;
                }
                return;
            }
        }

        void UpdateAppearing()
        {
            var now = Screen.DisplayedPages(_app);
            foreach (var page in now)
            {
                // A page with a renderer: from now on its alerts and sheets are sent, not held back.
                PlatformEnabled.SetValue(page, true);
            }
            foreach (var page in _displayed.Where(p => !now.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Where(p => !_displayed.Contains(p)))
            {
                page.SendAppearing();
            }
            _displayed = now;
        }

        void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts[0].ToLowerInvariant();
            if (command == "back")
            {
                Back();
                return;
            }
            if (command != "tap" && command != "type" && command != "pick")
            {
                Write("? commands: tap N, type N text, pick N index, back, quit");
                return;
            }
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > _screen.Targets.Count)
            {
                Write("? no item with that number");
                return;
            }
            var target = _screen.Targets[number - 1];
            var argument = parts.Length > 2 ? parts[2] : "";
            switch (command)
            {
                case "tap":
                    Tap(target);
                    break;
                case "type":
                    Type(target, argument);
                    break;
                case "pick":
                    // Index -1 clears the selection, a choice the device's picker dialog does not
                    // offer; focus changes are raised around it as the dialog would.
                    if (target.Element is Picker picker && int.TryParse(argument, out var index) && index >= -1 && index < picker.Items.Count)
                    {
                        // The picker's dialog focuses it, an item is chosen, then focus leaves it.
                        ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        picker.SelectedIndex = index;
                        ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    }
                    else
                    {
                        Write("? pick N index: N must be a picker and index one of its items");
                    }
                    break;
            }
        }

        void Tap(Target target)
        {
            switch (target.Kind)
            {
                // Only Clicked is raised; a finger on a device's button also raises Pressed and
                // Released first.
                case TargetKind.Button when target.Element is Button button:
                    if (button.IsEnabled) button.SendClicked();
                    return;
                case TargetKind.Button when target.Element is ImageButton imageButton:
                    if (imageButton.IsEnabled) ((IButtonController)imageButton).SendClicked();
                    return;
                case TargetKind.Tappable:
                case TargetKind.Label:
                    TapArea((View)target.Element);
                    return;
                case TargetKind.ListItem:
                    TapRow(target.List, target.Group, target.Index, target.Cell);
                    return;
                case TargetKind.TableCell:
                    typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(target.Cell, null);
                    return;
                case TargetKind.Switch when target.Element is Switch toggle:
                    if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled;
                    return;
                case TargetKind.Switch when target.Element is SwitchCell switchCell:
                    switchCell.On = !switchCell.On;
                    return;
                case TargetKind.CheckBox when target.Element is CheckBox check:
                    if (check.IsEnabled) check.IsChecked = !check.IsChecked;
                    return;
                case TargetKind.Picker when target.Element is Picker picker:
                    if (picker.IsEnabled) OpenPicker(picker);
                    return;
                case TargetKind.Tab:
                    var multiPage = target.Page;
                    multiPage.GetType().GetProperty("CurrentPage")?.SetValue(multiPage, target.Element);
                    return;
                case TargetKind.ToolbarItem:
                    var item = (ToolbarItem)target.Element;
                    if (item.IsEnabled) ((IMenuItemController)item).Activate();
                    return;
                default:
                    Write("? use type N text for that");
                    return;
            }
        }

        /// <summary>
        /// A tap goes to the nearest element under the finger that takes taps: a tap gesture of the
        /// element or a layout around it, or the list row it sits in.
        /// </summary>
        void TapArea(View view)
        {
            Element element = view;
            while (element != null && !(element is Page))
            {
                if (element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    if (!v.IsEnabled)
                    {
                        return;
                    }
                    foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(v);
                    }
                    return;
                }
                if (element is Cell cell && cell.Parent is ListView list)
                {
                    var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    var position = templated.GetGroupAndIndexOfItem(cell.BindingContext);
                    TapRow(list, list.IsGroupingEnabled ? position.Item1 : -1, position.Item2, cell);
                    return;
                }
                element = element.Parent;
            }
            Write("(nothing there takes a tap)");
        }

        static void TapRow(ListView list, int group, int index, Cell cell)
        {
            if (!list.IsEnabled || !cell.IsEnabled)
            {
                return;
            }
            if (group >= 0)
            {
                list.NotifyRowTapped(group, index, cell);
            }
            else
            {
                list.NotifyRowTapped(index, cell);
            }
        }

        void Type(Target target, string text)
        {
            switch (target.Element)
            {
                case InputView input:
                    if (!input.IsEnabled || input.IsReadOnly)
                    {
                        return;
                    }
                    // The keyboard focuses the field, the text changes, then focus leaves it.
                    ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    // The whole text arrives in one assignment, so TextChanged fires once, where
                    // typing on a device fires it for each key.
                    input.Text = text;
                    ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    return;
                case EntryCell entryCell:
                    entryCell.Text = text;
                    return;
                case DatePicker date when DateTime.TryParse(text, out var day):
                    date.Date = day.Date;
                    return;
                case TimePicker time when TimeSpan.TryParse(text, out var clock):
                    time.Time = clock;
                    return;
                default:
                    Write("? type N text: N must be an entry, editor, date or time");
                    return;
            }
        }

        /// <summary>
        /// Android's back key: the top modal page first, else the main page, which hands it on to
        /// the page shown. When no page takes it the activity ends.
        /// </summary>
        void Back()
        {
            var modal = _app.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    _app.MainPage.Navigation.PopModalAsync();
                }
                return;
            }
            if (_app.MainPage == null || !_app.MainPage.SendBackButtonPressed())
            {
                Write("(the app is closed)");
                Close();
            }
        }

        void OpenPicker(Picker picker)
        {
            var lines = new List<string> { "--- " + (string.IsNullOrEmpty(picker.Title) ? "Pick one" : picker.Title) + " ---" };
            lines.AddRange(picker.Items.Select((item, i) => i + ". " + item));
            lines.Add("(answer with a number or the text; empty to cancel)");
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            Show(string.Join(Environment.NewLine, lines), answer =>
            {
                var index = int.TryParse(answer, out var i) ? i : picker.Items.IndexOf(answer);
                if (index >= 0 && index < picker.Items.Count)
                {
                    picker.SelectedIndex = index;
                }
                // The dialog closes: focus leaves the picker.
                ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var text = "--- alert: " + args.Title + " ---" + Environment.NewLine + args.Message + Environment.NewLine;
                if (args.Accept == null)
                {
                    Show(text + "[" + args.Cancel + "]", answer => args.SetResult(false));
                    return;
                }
                Show(text + "[" + args.Accept + "] (y) / [" + args.Cancel + "] (n)", answer =>
                {
                    var yes = answer.Equals("y", StringComparison.OrdinalIgnoreCase) || answer.Equals("yes", StringComparison.OrdinalIgnoreCase)
                        || answer.Equals(args.Accept, StringComparison.OrdinalIgnoreCase);
                    args.SetResult(yes);
                });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Destruction != null) buttons.Add(args.Destruction);
                buttons.AddRange(args.Buttons.Where(b => b != null));
                if (args.Cancel != null) buttons.Add(args.Cancel);
                var text = "--- choose: " + args.Title + " ---" + Environment.NewLine
                    + string.Join(Environment.NewLine, buttons.Select((b, i) => (i + 1) + ". " + b));
                Show(text, answer =>
                {
                    var chosen = int.TryParse(answer, out var n) && n >= 1 && n <= buttons.Count
                        ? buttons[n - 1]
                        : buttons.FirstOrDefault(b => b.Equals(answer, StringComparison.OrdinalIgnoreCase));
                    // Anything else dismisses the sheet, which answers the cancel button.
                    args.SetResult(chosen ?? args.Cancel);
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                var text = "--- prompt: " + args.Title + " ---" + Environment.NewLine + args.Message + Environment.NewLine
                    + "(type the text; a lone n answers [" + args.Cancel + "])";
                // A lone n always means cancel and gives null, so the one-letter text n cannot be
                // entered, unlike a device's prompt, which returns whatever was typed when the
                // accept button is pressed.
                Show(text, answer => args.SetResult(answer == "n" ? null : answer));
            });
        }

        void UnsubscribeDialogs()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        void Show(string text, Action<string> answer)
        {
            lock (_dialogs)
            {
                _dialogs.Add(new Dialog { Text = text, Answer = answer });
            }
            // Wakes the main loop if it waits for the queue.
            _main.Post(() => { });
        }

        /// <summary>
        /// Asks the user for a line of text (the device's pickers: a file, a photo).
        /// </summary>
        public Task<string> AskAsync(string prompt)
        {
            var answer = new TaskCompletionSource<string>();
            Show("--- " + prompt + " ---", line => answer.TrySetResult(line));
            return answer.Task;
        }

        /// <summary>
        /// Writes a line about something the device did (a file written, a page opened).
        /// </summary>
        public void Report(string text) => Write(text);

        /// <summary>
        /// Ends the app (the activity finishes): the loop stops and Run returns 0.
        /// </summary>
        public void Close()
        {
            _closing = true;
            _main?.Post(() => { });
        }

        /// <summary>
        /// Only writes the innermost exception, past reflection and aggregate wrappers, to the
        /// output and its full trace to standard error. It neither rethrows nor sets _closing,
        /// unlike a device, where an unhandled exception on the UI thread ends the app.
        /// </summary>
        void ShowError(Exception e)
        {
            while (e is TargetInvocationException || e is AggregateException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Write("! " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        void Write(string text)
        {
            lock (_outputLock)
            {
                _output.WriteLine(text);
                _output.Flush();
            }
        }

        sealed class Dialog
        {
            public string Text { get; set; }
            public Action<string> Answer { get; set; }
        }
    }
}
