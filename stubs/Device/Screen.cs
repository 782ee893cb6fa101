// Stands in for the phone's display (the Android head project's renderers): prints the screen as text and numbers what can be touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorraTra;
using DorraTra.Views;
using Lottie.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

static class Screen
{
    // A list row as the user sees it: row Index of List.
    public sealed class Row { public ListView List; public int Index; }

    static readonly List<object> items = new List<object>();
    static readonly List<Page> tabs = new List<Page>();
    static readonly HashSet<ExtendedEntry> keyboardHooked = new HashSet<ExtendedEntry>();
    static readonly StringBuilder text = new StringBuilder();

    public static object Item(int n) => n >= 1 && n <= items.Count ? items[n - 1] : null;
    public static Page Tab(int n) => n >= 1 && n <= tabs.Count ? tabs[n - 1] : null;

    public static void Print()
    {
        items.Clear();
        tabs.Clear();
        text.Clear();
        foreach (var note in Phone.TakeNotes()) Line("* " + note);

        var chain = new List<Page>();
        for (var p = Application.Current?.TopPage; p != null; p = p.VisiblePage) chain.Add(p);
        if (chain.Count == 0) Line("(no page)");
        else
        {
            var page = chain.Last();
            var bars = new List<string>();
            if (Phone.Bars.Status != null) bars.Add("status bar " + Phone.Bars.Status);
            if (Phone.Bars.Navigation != null) bars.Add("navigation bar " + Phone.Bars.Navigation);
            if (Phone.Keyboard.IsKeyboardVisible) bars.Add("keyboard shown");
            // The navigation bar shows the title of its NavigationPage's current page (a TabbedPage's own title, not its tab's).
            var titled = chain.OfType<NavigationPage>().LastOrDefault()?.CurrentPage ?? page;
            Line("==== " + (Clean(titled.Title) ?? titled.GetType().Name) + " ====" + (bars.Count > 0 ? "   (" + string.Join(", ", bars) + ")" : ""));

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
            {
                foreach (var tp in chain.OfType<TabbedPage>())
                    Line("tabs: " + string.Join("  ", tp.Children.Select(c =>
                    {
                        tabs.Add(c);
                        return "[tab " + tabs.Count + "] " + Clean(c.Title ?? (c as NavigationPage)?.RootPage?.Title) + (c == tp.CurrentPage ? " *" : "");
                    })));
                foreach (var t in chain.SelectMany(p => p.ToolbarItems))
                    Number(t, t.IsEnabled ? null : "disabled", Clean(t.Text));
                Walk(page, false);
            }
            else
            {
                Line("---- popup: " + (Clean(popup.Title) ?? popup.GetType().Name) + " (covers the page) ----");
                Walk(popup, false);
            }
        }

        if (Phone.Camera.IsOpen) Line("(camera open: `scan TEXT` scans, `back` cancels)");
        var d = Phone.Modal ?? Phone.Dialogs.LastOrDefault();
        if (d != null)
        {
            Line("---- " + d.Kind + (d.Title != null ? ": " + Clean(d.Title) : "") + " ----");
            if (!string.IsNullOrEmpty(d.Message)) Line("   " + Clean(d.Message));
            for (int i = 0; i < d.Choices.Count; i++) Line("   " + (i + 1) + ") " + Clean(d.Choices[i]));
            if (d.Kind == "Prompt") Line("   (`answer TEXT` answers it)");
        }
        Console.Write(text.ToString());
        Console.Out.Flush();
    }

    // quiet: inside a list row or a tappable view, whose texts are already on its line; only touchable things get lines.
    static void Walk(Element e, bool quiet)
    {
        if (e is VisualElement v && !v.IsVisible) return;
        if (e is ExtendedEntry x && keyboardHooked.Add(x))
        {
            x.ShowKeyboardRequested += (s, a) => Phone.Keyboard.IsKeyboardVisible = true;
            x.HideKeyboardRequested += (s, a) => Phone.Keyboard.IsKeyboardVisible = false;
        }
        switch (e)
        {
            case OverviewViewTile t:
                Number(t, null, Clean(t.Title), Clean(t.Value));
                return;
            case ListView l:
                var rows = l.Rows;
                if (!quiet && rows.Count == 0) Line("(empty list)");
                for (int i = 0; i < rows.Count; i++)
                {
                    Number(new Row { List = l, Index = i }, null, string.Join(" | ", Texts(rows[i])));
                    foreach (var c in rows[i].LogicalChildren) Walk(c, true);
                }
                return;
            case Label l:
                if (!quiet && !string.IsNullOrEmpty(Clean(LabelText(l)))) Line("     " + Clean(LabelText(l)));
                return;
            case Entry en:
                Number(en, Flags(en), EntryText(en));
                return;
            case Button b:
                Number(b, Flags(b), Clean(b.Text));
                return;
            case ImageButton ib:
                Number(ib, Flags(ib), Source(ib.Source));
                return;
            case Picker p:
                Number(p, Flags(p), Clean(p.Title) + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Clean(p.Items[p.SelectedIndex]) : "-"));
                return;
            case Image im:
                if (!quiet) Line("     image " + Source(im.Source));
                return;
            case AnimationView _:
                if (!quiet) Line("     (animation: busy)");
                return;
        }
        if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
        {
            Number(view, null, string.Join(" | ", Texts(view)));
            quiet = true;
        }
        foreach (var c in e.LogicalChildren.ToList()) if (c != null) Walk(c, quiet);
    }

    // The texts a row or a tappable view shows on its line (its touchable parts get their own lines).
    static IEnumerable<string> Texts(Element e)
    {
        if (e is VisualElement v && !v.IsVisible) yield break;
        string s = null;
        switch (e)
        {
            case Label l: s = Clean(LabelText(l)); break;
            case TextCell tc: s = string.Join(" | ", new[] { Clean(tc.Text), Clean(tc.Detail) }.Where(x => !string.IsNullOrEmpty(x))); break;
            case OverviewViewTile _: case Entry _: case Button _: case Picker _: case ImageButton _: case Image _: case AnimationView _: yield break;
        }
        if (s != null) { if (s != "") yield return s; yield break; }
        foreach (var c in e.LogicalChildren.ToList())
            if (c != null) foreach (var t in Texts(c)) yield return t;
    }

    static string LabelText(Label l) => l.FormattedText != null ? l.FormattedText.ToString() : l.Text;

    static string EntryText(Entry en)
    {
        if (string.IsNullOrEmpty(en.Text)) return "(" + Clean(en.Placeholder) + ")";
        return en.IsPassword ? new string('*', en.Text.Length) : "\"" + Clean(en.Text) + "\"";
    }

    static string Flags(VisualElement v) => string.Join(", ", new[] { v.IsEnabled ? null : "disabled", v.IsFocused ? "focused" : null }.Where(f => f != null));

    static string Source(ImageSource s) => s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s?.ToString() ?? "(none)";

    static void Number(object item, string flags, params string[] texts)
    {
        items.Add(item);
        var kind = item is Row ? "row" : item.GetType().Name;
        var shown = string.Join("  ", texts.Where(t => !string.IsNullOrEmpty(t)));
        Line(items.Count.ToString().PadLeft(3) + ". " + kind.PadRight(18) + " " + shown + (string.IsNullOrEmpty(flags) ? "" : "   [" + flags + "]"));
    }

    // Icon-font glyphs (private use area) are shown by their code; line breaks as " / ".
    static string Clean(string s)
    {
        if (s == null) return null;
        var sb = new StringBuilder();
        foreach (var ch in s.Trim())
        {
            if (ch >= '\uE000' && ch <= '\uF8FF') sb.Append("[icon " + ((int)ch).ToString("x") + "]");
            else if (ch == '\n') sb.Append(" / ");
            else if (ch != '\r') sb.Append(ch);
        }
        return sb.ToString();
    }

    static void Line(string s) => text.AppendLine(s);
}
