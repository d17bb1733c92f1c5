// Stand-in for the phone that runs the app (Xamarin.Forms on Android), which cannot run here. It does
// the platform's part and no more: one UI thread with its SynchronizationContext, the platform
// services Xamarin.Forms asks for, pages appearing and disappearing as they come to the top, alerts
// and action sheets answered by the user, a text screen of the page on top whose numbered
// elements the user taps or types into, and the app's Application.Properties kept in the file
// PropertyStore.forms of the app data folder (MIBETEC_DATA; unset, nothing is kept).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : IPlatformServices, IDisposable
    {
        public class Item
        {
            public string Text;
            public bool Enabled = true;
            public Action Tap;
            public Action<string> Type;
            public Func<string, bool> Takes = t => true;
        }

        private class Context : SynchronizationContext
        {
            private readonly Phone phone;
            public Context(Phone phone) { this.phone = phone; }
            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => phone.OnUi(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref phone.operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref phone.operations);
            public override SynchronizationContext CreateCopy() => this;
        }

        private class Dialog
        {
            public string Text;
            public string[] Buttons;
            public Action<int> Answer;
        }

        private class PhoneTicker : Ticker
        {
            private readonly Phone phone;
            private Timer timer;
            public PhoneTicker(Phone phone) { this.phone = phone; }
            protected override void EnableTimer() => timer = new Timer(_ => phone.Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        public class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This gives an empty dictionary, while Xamarin.Forms on Android fills the system
            /// resources with the platform's text styles behind the Device.Styles keys. Styles such
            /// as Device.Styles.TitleStyle therefore find nothing here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        public class PropertyStore : IDeserializer
        {
            private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            private static string Path => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MIBETEC_DATA")) ? null
                : System.IO.Path.Combine(Environment.GetEnvironmentVariable("MIBETEC_DATA"), "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (Path == null || !File.Exists(Path))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var file = File.OpenRead(Path))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(file));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                if (Path != null)
                    using (var file = File.Create(Path))
                        serializer.WriteObject(file, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread ui;
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private int pending;
        private int operations;
        private Page top;

        /// <summary>Every alert and action sheet shown, as "title: message".</summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>Exceptions that reached the UI thread: on a phone, the app would have stopped.</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        public Phone()
        {
            ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Context(this));
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Crashes.Add(e); Console.WriteLine("O app parou: " + e); }
                    finally { Interlocked.Decrement(ref pending); }
                }
            }) { IsBackground = true, Name = "UI" };
            ui.Start();
            Device.PlatformServices = this;
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Show(args.Title + ": " + args.Message,
                args.Accept == null ? new[] { args.Cancel } : new[] { args.Accept, args.Cancel },
                i => args.SetResult(args.Accept != null && i == 0)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).Where(b => b != null).ToArray();
                Show(args.Title, buttons, i => args.SetResult(buttons[i]));
            });
        }

        /// <summary>Creates the real App, makes it current and starts it, as the phone does on launch.</summary>
        public void Start()
        {
            OnUi(() =>
            {
                var app = new mibeTec.App();
                Application.Current = app;
                app.MainPage.IsPlatformEnabled = true;
                app.SendStart();
            });
            Settle();
        }

        public Page Top => top;

        /// <summary>Runs an action on the UI thread, then waits until the app settles.</summary>
        public void Do(Action action)
        {
            OnUi(action);
            Settle();
        }

        public T OnUi<T>(Func<T> func)
        {
            T result = default;
            OnUi(() => { result = func(); });
            return result;
        }

        public void OnUi(Action action)
        {
            if (Thread.CurrentThread == ui)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        private void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        private void Show(string text, string[] buttons, Action<int> answer)
        {
            Shown.Add(text);
            dialogs.Add(new Dialog { Text = text, Buttons = buttons, Answer = answer });
        }

        /// <summary>
        /// Waits until the UI thread has nothing queued and no async handler is still running (or
        /// one waits on an open dialog), bringing the page on top to appear.
        /// </summary>
        public bool Settle(int timeoutMs = 60000)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (pending != 0 || operations != 0 && dialogs.Count == 0)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds >= 30 && !OnUi(BringTopUp))
                    return true;
                Thread.Sleep(5);
            }
            return false;
        }

        private static Page Leaf(Page page) => page is IPageContainer<Page> container && container.CurrentPage != null ? Leaf(container.CurrentPage) : page;

        private bool BringTopUp()
        {
            var app = Application.Current;
            var modals = app.MainPage.Navigation.ModalStack;
            foreach (var page in modals.Concat(app.MainPage.Navigation.NavigationStack).Append(app.MainPage))
                page.IsPlatformEnabled = true;
            var now = Leaf(modals.Count > 0 ? modals.Last() : app.MainPage);
            if (now == top)
                return false;
            top?.SendDisappearing();
            top = now;
            top.IsPlatformEnabled = true;
            top.SendAppearing();
            return true;
        }

        /// <summary>The screen: the open dialog, or the page on top with its elements.</summary>
        public List<Item> Screen()
        {
            return OnUi(() =>
            {
                var items = new List<Item>();
                if (dialogs.Count > 0)
                {
                    var dialog = dialogs[0];
                    items.Add(new Item { Text = "*** " + dialog.Text });
                    for (int i = 0; i < dialog.Buttons.Length; i++)
                    {
                        int answer = i;
                        items.Add(new Item { Text = dialog.Buttons[i], Tap = () => { dialogs.Remove(dialog); dialog.Answer(answer); } });
                    }
                    return items;
                }
                items.Add(new Item { Text = "=== " + (string.IsNullOrEmpty(top.Title) ? top.GetType().Name : top.Title) + " ===" });
                foreach (var tool in top.ToolbarItems)
                    items.Add(new Item { Text = "[" + tool.Text + "]", Enabled = tool.IsEnabled, Tap = ((IMenuItemController)tool).Activate });
                Walk(top, true, items);
                return items;
            });
        }

        private static string Source(ImageSource source) => source is StreamImageSource ? "foto" : (source as FileImageSource)?.File;

        private static string Text(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        private static IEnumerable<string> Labels(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<string>();
            if (element is Label label)
                return new[] { Text(label) };
            if (element is Image image && Source(image.Source) != null)
                return new[] { "<" + Source(image.Source) + ">" };
            return ((IElementController)element).LogicalChildren.SelectMany(Labels);
        }

        private static void Walk(Element element, bool enabled, List<Item> items)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                enabled &= visual.IsEnabled;
            }
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                items.Add(new Item { Text = string.Join(" ", Labels(element)), Enabled = enabled, Tap = () => tap.SendTapped((View)element) });
                return;
            }
            switch (element)
            {
                case Label label:
                    items.Add(new Item { Text = Text(label) });
                    return;
                case Image image:
                    if (Source(image.Source) != null)
                        items.Add(new Item { Text = "<" + Source(image.Source) + ">" });
                    return;
                case Entry entry:
                    items.Add(new Item { Text = entry.Placeholder + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text), Enabled = enabled, Type = t => entry.Text = t });
                    return;
                case Editor editor:
                    items.Add(new Item { Text = editor.Placeholder + ": " + editor.Text, Enabled = enabled, Type = t => editor.Text = t });
                    return;
                case SearchBar search:
                    items.Add(new Item { Text = search.Placeholder + ": " + search.Text, Enabled = enabled, Type = t => search.Text = t });
                    return;
                case Picker picker:
                    var options = picker.Items.Select((o, i) => (i + 1) + "." + o);
                    items.Add(new Item { Text = picker.Title + ": " + picker.SelectedItem + "  {" + string.Join(" ", options) + "}", Enabled = enabled, Type = t => picker.SelectedIndex = int.Parse(t) - 1, Takes = t => int.TryParse(t, out _) });
                    return;
                case DatePicker date:
                    items.Add(new Item { Text = "Data: " + date.Date.ToString("dd/MM/yyyy"), Enabled = enabled, Type = t => date.Date = DateTime.ParseExact(t, "dd/MM/yyyy", CultureInfo.InvariantCulture),
                        Takes = t => DateTime.TryParseExact(t, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _) });
                    return;
                case Button button:
                    items.Add(new Item { Text = "(" + (string.IsNullOrEmpty(button.Text) ? "<" + Source(button.ImageSource) + ">" : button.Text) + ")", Enabled = enabled, Tap = ((IButtonController)button).SendClicked });
                    return;
                case ImageButton image:
                    items.Add(new Item { Text = "<" + Source(image.Source) + ">", Enabled = enabled, Tap = image.Command == null ? null : ((IButtonController)image).SendClicked });
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        int row = i;
                        var text = cell is ImageCell image ? "<" + Source(image.ImageSource) + "> " + image.Text + " | " + image.Detail
                            : cell is TextCell textCell ? textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail)
                            : string.Join(" | ", Labels(((ViewCell)cell).View));
                        items.Add(new Item { Text = text, Enabled = enabled, Tap = () => list.NotifyRowTapped(row, cell) });
                        foreach (var action in cell.ContextActions)
                            items.Add(new Item { Text = "    " + action.Text, Enabled = enabled && action.IsEnabled, Tap = ((IMenuItemController)action).Activate });
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, enabled, items);
        }

        /// <summary>
        /// One line of the user's input: "N" taps element N, "N text" types into it ("N \"\"" empties
        /// it), "back" is the phone's back button and "up" the back arrow of the navigation bar. False
        /// when not understood.
        /// </summary>
        public bool Input(string line)
        {
            line = line.Trim();
            if (line == "back")
            {
                Do(() =>
                {
                    var modals = Application.Current.MainPage.Navigation.ModalStack;
                    var page = modals.Count > 0 ? modals.Last() : Application.Current.MainPage;
                    if (!page.SendBackButtonPressed() && modals.Count > 0)
                        page.Navigation.PopModalAsync();
                });
                return true;
            }
            if (line == "up")
            {
                Do(() =>
                {
                    if (Application.Current.MainPage.Navigation.ModalStack.Count == 0 && Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
                        Application.Current.MainPage.Navigation.PopAsync();
                });
                return true;
            }
            var parts = line.Split(new[] { ' ' }, 2);
            var numbered = Screen().Where(i => i.Tap != null || i.Type != null).ToList();
            if (!int.TryParse(parts[0], out var n) || n < 1 || n > numbered.Count)
                return false;
            var item = numbered[n - 1];
            if (!item.Enabled)
                return true;
            var text = parts.Length > 1 && parts[1] == "\"\"" ? "" : parts.ElementAtOrDefault(1);
            if (text != null && item.Type != null)
            {
                if (!item.Takes(text))
                    return false;
                Do(() => item.Type(text));
            }
            else if (item.Tap != null)
                Do(item.Tap);
            else
                return false;
            return true;
        }

        public string Print()
        {
            var text = new StringBuilder();
            int n = 0;
            foreach (var item in Screen())
            {
                var number = item.Tap != null || item.Type != null ? "[" + ++n + "] " : "    ";
                text.AppendLine(number + item.Text + (item.Enabled ? "" : " (desabilitado)"));
            }
            return text.ToString();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            queue.CompleteAdding();
        }

        // IPlatformServices: what Xamarin.Forms asks of the platform.
        public bool IsInvokeRequired => Thread.CurrentThread != ui;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is always Light, while on Android the theme follows the phone's dark mode setting,
        /// so AppThemeBinding values always take their light side here.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Post(action);
        public Ticker CreateTicker() => new PhoneTicker(this);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// This throws NotSupportedException, unlike Xamarin.Forms on Android, which hands out the
        /// app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("O telefone simulado não tem armazenamento isolado.");
        /// <summary>
        /// This only writes the address to the console, while Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Abrindo " + uri);
        public void QuitApplication() => queue.CompleteAdding();
        /// <summary>
        /// Every native size is 0 by 0 here, while Android measures the native view, so any size
        /// that comes from measuring is empty.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 22,
            NamedSize.Title => 20,
            NamedSize.Subtitle => 18,
            NamedSize.Header => 24,
            _ => 14,
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (!callback() && timers.Remove(timer))
                    timer.Dispose();
            }), null, interval, interval);
            timers.Add(timer);
        }
    }
}
