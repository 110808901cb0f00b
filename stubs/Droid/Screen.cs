// Stand-in for what the Android head draws (its renderers): the current page as text, with a number for
// each visible label, button, entry, picker, switch, list item, tab and toolbar item, so that the host
// can act on them by number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace BRADAVEL.Droid
{
    public enum TargetKind
    {
        Label,
        Button,
        Tappable,
        Entry,
        Picker,
        DatePicker,
        TimePicker,
        Switch,
        CheckBox,
        ListItem,
        TableCell,
        Tab,
        ToolbarItem
    }

    /// <summary>
    /// One numbered thing on the screen.
    /// </summary>
    public sealed class Target
    {
        public int Number { get; set; }
        public TargetKind Kind { get; set; }
        public Element Element { get; set; }
        public string Text { get; set; }
        public ListView List { get; set; }
        public int Group { get; set; } = -1;
        public int Index { get; set; }
        public Cell Cell { get; set; }
        public Page Page { get; set; }
    }

    public sealed class Screen
    {
        // Cells the host made for list items, kept while their item is listed, as a list keeps the
        // rows it shows.
        static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> CellCache =
            new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

        static Dictionary<string, string> _glyphNames;

        readonly StringBuilder _text = new StringBuilder();
        int _indent;

        public List<Target> Targets { get; } = new List<Target>();

        public bool IsBusy { get; private set; }

        public string Text => _text.ToString();

        /// <summary>
        /// The pages shown now, outermost first: the top modal page, or the main page, with the pages
        /// each container shows.
        /// </summary>
        public static List<Page> DisplayedPages(Application app)
        {
            var pages = new List<Page>();
            var root = app?.MainPage;
            var modal = root?.Navigation.ModalStack.LastOrDefault();
            AddDisplayed(modal ?? root, pages);
            return pages;
        }

        static void AddDisplayed(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            switch (page)
            {
                case MasterDetailPage md:
                    AddDisplayed(md.Master, pages);
                    AddDisplayed(md.Detail, pages);
                    break;
                case FlyoutPage fp:
                    AddDisplayed(fp.Flyout, pages);
                    AddDisplayed(fp.Detail, pages);
                    break;
                case IPageContainer<Page> container:
                    AddDisplayed(container.CurrentPage, pages);
                    break;
            }
        }

        public static Screen Capture(Application app)
        {
            var screen = new Screen();
            var root = app?.MainPage;
            var modal = root?.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? root;
            if (page == null)
            {
                screen.Line("(no page)");
                return screen;
            }
            screen.Line("=== " + (TitleOf(page) ?? "") + " ===");
            screen.WalkPage(page, true);
            return screen;
        }

        /// <summary>
        /// The title of the innermost page shown, as the action bar shows it.
        /// </summary>
        static string TitleOf(Page page)
        {
            switch (page)
            {
                case MasterDetailPage md when md.Detail != null:
                    return TitleOf(md.Detail) ?? md.Title;
                case FlyoutPage fp when fp.Detail != null:
                    return TitleOf(fp.Detail) ?? fp.Title;
                case IPageContainer<Page> container when container.CurrentPage != null:
                    return TitleOf(container.CurrentPage) ?? page.Title;
            }
            return string.IsNullOrEmpty(page.Title) ? null : page.Title;
        }

        void WalkPage(Page page, bool top)
        {
            if (page.IsBusy)
            {
                IsBusy = true;
                Line("(busy)");
            }
            switch (page)
            {
                case MasterDetailPage md:
                    // The side menu is listed whether it is open or not, where Android shows it
                    // only while it is open.
                    Line("--- side menu ---");
                    if (md.Master != null) WalkPage(md.Master, false);
                    Line("---");
                    if (md.Detail != null) WalkPage(md.Detail, false);
                    return;
                case FlyoutPage fp:
                    Line("--- side menu ---");
                    if (fp.Flyout != null) WalkPage(fp.Flyout, false);
                    Line("---");
                    if (fp.Detail != null) WalkPage(fp.Detail, false);
                    return;
                case NavigationPage nav:
                    Toolbar(nav);
                    if (nav.CurrentPage != null) WalkPage(nav.CurrentPage, false);
                    return;
                case IPageContainer<Page> container:
                    var children = ((IElementController)page).LogicalChildren.OfType<Page>().ToList();
                    foreach (var child in children)
                    {
                        var current = child == container.CurrentPage;
                        Add(new Target { Kind = TargetKind.Tab, Element = child, Page = page },
                            "Tab: " + (child.Title ?? "") + (current ? " (shown)" : ""));
                    }
                    if (container.CurrentPage != null) WalkPage(container.CurrentPage, false);
                    return;
            }

            if (!top && !string.IsNullOrEmpty(page.Title))
            {
                Line("## " + page.Title);
            }
            Toolbar(page);
            if (page is ContentPage content)
            {
                if (content.Content != null) Walk(content.Content, false);
                return;
            }
            foreach (var child in ((IElementController)page).LogicalChildren)
            {
                Walk(child, false);
            }
        }

        void Toolbar(Page page)
        {
            foreach (var item in page.ToolbarItems)
            {
                Add(new Target { Kind = TargetKind.ToolbarItem, Element = item }, "[" + (item.Text ?? "") + "]" + Disabled(item.IsEnabled));
            }
        }

        /// <summary>
        /// Lists the element and what it holds. Inside a tappable area (or a list row) plain labels
        /// are not numbered on their own: their text belongs to the area.
        /// </summary>
        void Walk(Element element, bool inArea)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View view && HasTap(view) && !(element is Button))
            {
                var text = CollectText(view);
                Add(new Target { Kind = TargetKind.Tappable, Element = view }, "[" + text + "]" + Disabled(view.IsEnabled));
                _indent++;
                WalkChildren(element, true);
                _indent--;
                return;
            }
            switch (element)
            {
                case Label label:
                    var labelText = LabelText(label);
                    if (string.IsNullOrWhiteSpace(labelText) || inArea)
                    {
                        return;
                    }
                    Add(new Target { Kind = TargetKind.Label, Element = label }, labelText);
                    return;
                case Button button:
                    Add(new Target { Kind = TargetKind.Button, Element = button }, "[" + Glyphs(button.Text ?? "") + "]" + IconColor(button) + Disabled(button.IsEnabled));
                    return;
                case ImageButton imageButton:
                    Add(new Target { Kind = TargetKind.Button, Element = imageButton }, "[image button]" + Disabled(imageButton.IsEnabled));
                    return;
                case Entry entry:
                    Add(new Target { Kind = TargetKind.Entry, Element = entry },
                        "Entry" + Quoted(entry.Placeholder) + ": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + ReadOnly(entry) + Disabled(entry.IsEnabled));
                    return;
                case Editor editor:
                    Add(new Target { Kind = TargetKind.Entry, Element = editor },
                        "Editor" + Quoted(editor.Placeholder) + ": " + editor.Text + ReadOnly(editor) + Disabled(editor.IsEnabled));
                    return;
                case SearchBar search:
                    Add(new Target { Kind = TargetKind.Entry, Element = search }, "Search" + Quoted(search.Placeholder) + ": " + search.Text);
                    return;
                case Picker picker:
                    // Every item is printed inline with its index, e.g. "{0 Red | 1 Blue}", where
                    // Android shows the items only in a dialog that opens on a tap.
                    var items = picker.Items.Select((item, i) => i + " " + item).ToList();
                    Add(new Target { Kind = TargetKind.Picker, Element = picker },
                        "Picker" + Quoted(picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")
                        + " {" + string.Join(" | ", items) + "}" + Disabled(picker.IsEnabled));
                    return;
                case DatePicker date:
                    Add(new Target { Kind = TargetKind.DatePicker, Element = date }, "Date: " + date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format) + Disabled(date.IsEnabled));
                    return;
                case TimePicker time:
                    // Always 24-hour hh:mm, ignoring the picker's Format, which Android's time
                    // picker uses to show the time.
                    Add(new Target { Kind = TargetKind.TimePicker, Element = time }, "Time: " + time.Time.ToString(@"hh\:mm") + Disabled(time.IsEnabled));
                    return;
                case Switch toggle:
                    Add(new Target { Kind = TargetKind.Switch, Element = toggle }, "Switch " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle.IsEnabled));
                    return;
                case CheckBox check:
                    Add(new Target { Kind = TargetKind.CheckBox, Element = check }, "CheckBox " + (check.IsChecked ? "[x]" : "[ ]") + Disabled(check.IsEnabled));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        IsBusy = true;
                        Line("(busy)");
                    }
                    return;
                case ProgressBar progress:
                    // A plain percentage in place of a drawn bar, e.g. Progress 0.456 prints
                    // "(progress 46%)".
                    Line("(progress " + Math.Round(progress.Progress * 100) + "%)");
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case TableView table:
                    WalkTable(table);
                    return;
            }
            WalkChildren(element, inArea);
        }

        void WalkChildren(Element element, bool inArea)
        {
            if (element is ContentPage page)
            {
                if (page.Content != null) Walk(page.Content, inArea);
                return;
            }
            var children = ((IElementController)element).LogicalChildren.ToList();
            if (element is Grid)
            {
                // Read a grid as a person does: row by row, left to right.
                children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            }
            foreach (var child in children)
            {
                Walk(child, inArea);
            }
        }

        void WalkList(ListView list)
        {
            if (list.Header is View header) Walk(header, false);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cache = CellCache.GetOrCreateValue(list);
            var used = new Dictionary<object, Cell>();
            if (list.IsGroupingEnabled)
            {
                var groups = templated.ListProxy;
                for (var g = 0; g < groups.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    if (headerCell != null) Line("# " + CellText(headerCell));
                    var proxy = group.ListProxy;
                    for (var i = 0; i < proxy.Count; i++)
                    {
                        ListRow(list, group, proxy[i], g, i, cache, used);
                    }
                }
            }
            else
            {
                var proxy = templated.ListProxy;
                for (var i = 0; i < proxy.Count; i++)
                {
                    ListRow(list, templated, proxy[i], -1, i, cache, used);
                }
            }
            cache.Clear();
            foreach (var pair in used)
            {
                cache[pair.Key] = pair.Value;
            }
            if (list.Footer is View footer) Walk(footer, false);
        }

        void ListRow(ListView list, ITemplatedItemsList<Cell> templated, object item, int group, int index,
            Dictionary<object, Cell> cache, Dictionary<object, Cell> used)
        {
            // Every item in the list gets a cell and a number, not only the rows that would fit on
            // the screen, whereas Android creates rows only for the items in view and recycles
            // them as they scroll. A cell is kept per item between captures; a null item or an
            // item listed twice gets a fresh cell each time.
            var key = item ?? new object();
            if (!cache.TryGetValue(key, out var cell) || used.ContainsKey(key))
            {
                cell = templated.ActivateContent(index, item);
                cell.SendAppearing();
            }
            if (!used.ContainsKey(key))
            {
                used[key] = cell;
            }
            if (cell is ViewCell viewCell && viewCell.View != null && !viewCell.View.IsVisible)
            {
                return;
            }
            Add(new Target { Kind = TargetKind.ListItem, Element = cell, List = list, Group = group, Index = index, Cell = cell },
                "> " + CellText(cell) + Disabled(cell.IsEnabled));
            _indent++;
            WalkCellControls(cell);
            _indent--;
        }

        void WalkCellControls(Cell cell)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    WalkChildrenOfRow(viewCell.View);
                    break;
                case SwitchCell switchCell:
                    Add(new Target { Kind = TargetKind.Switch, Element = switchCell }, "Switch " + (switchCell.On ? "on" : "off"));
                    break;
                case EntryCell entryCell:
                    Add(new Target { Kind = TargetKind.Entry, Element = entryCell }, "Entry" + Quoted(entryCell.Placeholder) + ": " + entryCell.Text);
                    break;
            }
        }

        void WalkChildrenOfRow(View view)
        {
            // The row's own labels make up its text; its controls get numbers of their own.
            Walk(view, true);
        }

        void WalkTable(TableView table)
        {
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title)) Line("# " + section.Title);
                foreach (var cell in section)
                {
                    switch (cell)
                    {
                        case ViewCell viewCell when viewCell.View != null:
                            Walk(viewCell.View, false);
                            break;
                        case SwitchCell switchCell:
                            Add(new Target { Kind = TargetKind.Switch, Element = switchCell }, (switchCell.Text ?? "") + " Switch " + (switchCell.On ? "on" : "off"));
                            break;
                        case EntryCell entryCell:
                            Add(new Target { Kind = TargetKind.Entry, Element = entryCell }, (entryCell.Label ?? "") + " Entry" + Quoted(entryCell.Placeholder) + ": " + entryCell.Text);
                            break;
                        default:
                            Add(new Target { Kind = TargetKind.TableCell, Element = cell, Cell = cell }, "> " + CellText(cell));
                            break;
                    }
                }
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return Join(text.Text, text.Detail);
                case SwitchCell sw:
                    return Join(sw.Text, sw.On ? "on" : "off");
                case EntryCell entry:
                    return Join(entry.Label, entry.Text);
                case ViewCell view when view.View != null:
                    return CollectText(view.View);
            }
            return cell.ToString();
        }

        static string Join(params string[] parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

        /// <summary>
        /// The texts a visible view shows, in order.
        /// </summary>
        static string CollectText(Element element)
        {
            var parts = new List<string>();
            Collect(element, parts);
            return string.Join(" ", parts);
        }

        static void Collect(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text)) parts.Add(text);
                    return;
                case Button button:
                    if (!string.IsNullOrWhiteSpace(button.Text)) parts.Add(Glyphs(button.Text));
                    return;
                case Entry entry:
                    if (!string.IsNullOrWhiteSpace(entry.Text)) parts.Add(entry.Text);
                    return;
                case Picker picker:
                    if (picker.SelectedItem != null) parts.Add(picker.Items.ElementAtOrDefault(picker.SelectedIndex));
                    return;
                case ListView _:
                    return;
            }
            var children = ((IElementController)element).LogicalChildren.ToList();
            if (element is Grid)
            {
                children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            }
            foreach (var child in children)
            {
                Collect(child, parts);
            }
        }

        static string LabelText(Label label)
        {
            string text;
            if (label.FormattedText != null)
            {
                text = string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }
            else
            {
                text = label.Text ?? "";
            }
            // Tags are stripped, and br and closing p tags become line breaks, where Android
            // renders the markup's formatting.
            if (label.TextType == TextType.Html || label.GetType().Name == "HtmlLabel")
            {
                text = Regex.Replace(text, "<br\\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
                text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", ""));
            }
            return Glyphs(text).Trim();
        }

        static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>
        /// Icon-font letters (Unicode private use) shown by their name in the app's icon class.
        /// </summary>
        static string Glyphs(string text)
        {
            // Private-use letters are written in braces by their field name in a FontAwesome class
            // (or as U+ and four hex digits when no field holds that letter), where Android draws
            // them with the icon font.
            if (text.All(c => c < '\uE000' || c > '\uF8FF'))
            {
                return text;
            }
            var names = GlyphNames();
            var result = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    result.Append("{" + (names.TryGetValue(c.ToString(), out var name) ? name : "U+" + ((int)c).ToString("X4")) + "}");
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        static Dictionary<string, string> GlyphNames()
        {
            if (_glyphNames != null)
            {
                return _glyphNames;
            }
            var names = new Dictionary<string, string>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => t.Name == "FontAwesome"))
                {
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(string)))
                    {
                        if (field.GetValue(null) is string glyph && !names.ContainsKey(glyph))
                        {
                            names[glyph] = field.Name;
                        }
                    }
                }
            }
            return _glyphNames = names;
        }

        static string Quoted(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " '" + placeholder + "'";

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        /// <summary>
        /// The colour of an icon-only button, as apps mark a state by it (a note written, a favourite).
        /// </summary>
        static string IconColor(Button button) =>
            !string.IsNullOrEmpty(button.Text) && button.Text.All(c => c >= '\uE000' && c <= '\uF8FF') && button.TextColor != Color.Default
                ? " (" + button.TextColor.ToHex() + ")"
                : "";

        static string ReadOnly(InputView input) => input.IsReadOnly ? " (read-only)" : "";

        void Add(Target target, string text)
        {
            target.Number = Targets.Count + 1;
            target.Text = text;
            Targets.Add(target);
            Line(target.Number + ". " + text);
        }

        void Line(string text)
        {
            var pad = new string(' ', _indent * 3);
            var lines = text.Replace("\r", "").Split('\n');
            _text.Append(pad).AppendLine(lines[0]);
            foreach (var more in lines.Skip(1))
            {
                _text.Append(pad).Append("    ").AppendLine(more);
            }
        }
    }
}
