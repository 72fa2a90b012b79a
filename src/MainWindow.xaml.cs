/*
 * Each time Enter is released in the editor, every paragraph of the rich text document is scanned
 * and web-address tokens are wrapped in hyperlinks that open outside the window. The key handler
 * snapshots the paragraph list and passes each paragraph to an extension method. That method
 * splits the paragraph's text on whitespace and keeps well-formed absolute tokens that contain
 * "//". It then finds each kept token inside a text run and builds a link over it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace w10mu
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Editor_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter triggers linking, so an address typed mid-line becomes a link once the
            // line is finished.
            if (e.Key != Key.Enter) return;
            // ToList: linking changes the document, which would break a live enumeration.
            foreach (var paragraph in Editor.Document.Blocks.OfType<Paragraph>().ToList())
            {
                paragraph.EnableHyperlinks();
            }
        }
    }

    internal static class RichEditExtensions
    {
        public static void EnableHyperlinks(this Paragraph p)
        {
            var textRange = new TextRange(p.ContentStart, p.ContentEnd);
            var uris = textRange.Text.Split(new[] { ' ', '\r', '\n', '\t' }).ToList();

            foreach (var uriString in uris)
            {
                if (uriString.IndexOf("//") == -1) continue;
                if (!Uri.IsWellFormedUriString(uriString, UriKind.Absolute)) continue;

                var uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri)
                {
                    uri = new Uri("http://" + uriString, UriKind.Absolute);
                }

                for (TextPointer tp = p.ContentStart; tp != null && tp.CompareTo(p.ContentEnd) < 0;
                     tp = tp.GetNextContextPosition(LogicalDirection.Forward))
                {
                    // GetTextInRun reads within one run only, so an address split across runs with
                    // different formatting is not found.
                    if (tp.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.Text) continue;
                    // Skipping text already inside a Hyperlink keeps repeated Enter presses from
                    // nesting links. A token listed twice links two separate occurrences.
                    if (tp.Parent is Run run && run.Parent is Hyperlink) continue;
                    var index = tp.GetTextInRun(LogicalDirection.Forward).IndexOf(uriString);
                    if (index >= 0)
                    {
                        var start = tp.GetPositionAtOffset(index);
                        var end = start.GetPositionAtOffset(uriString.Length);
                        var link = new Hyperlink(start, end) { NavigateUri = uri };
                        // Navigation passes the address to Process.Start instead of navigating
                        // inside the window.
                        link.RequestNavigate += (sender, args) => Process.Start(args.Uri.ToString());
                        // Each token links the next occurrence not yet linked; the walk stops here
                        // because creating the Hyperlink changes the content this pointer walks.
                        break;
                    }
                }
            }
        }
    }
}
