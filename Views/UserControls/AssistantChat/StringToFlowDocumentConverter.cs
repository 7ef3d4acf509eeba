/*
 * Renders a markdown string as a WPF FlowDocument. Markdig.Wpf converts the text to XAML with its
 * supported extensions, and the XAML is then loaded back into objects. Every Hyperlink found in
 * the document's logical tree gets a command that opens only absolute http or https targets.
 * Non-string input, or XAML that does not load as a FlowDocument, gives null.
 */
using Markdig;
using Markdig.Wpf;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Xaml;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows.Markup;
using System.IO;
using ViewModel;

namespace Views.UserControls.AssistantChat
{
    class StringToFlowDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as string;

            if (val != null)
            {
                StringBuilder builder = new StringBuilder(val);

                // Turn every newline into a markdown line break
                if (builder.ToString().Contains("\n"))
                {
                    // Markdown reads a single newline as a space, while two trailing spaces force
                    // a break. For example, "a\nb" becomes "a  \nb" and renders on two lines.
                    builder.Replace("\n", "  \n");
                }

                string xaml = Markdig.Wpf.Markdown.ToXaml(builder.ToString(), BuildPipeline());

                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
                {
                    // The UTF-8 XAML is parsed through the custom schema context. Any result other
                    // than a FlowDocument falls through to null.
                    if (System.Windows.Markup.XamlReader.Load(new XamlXmlReader(stream, new MyXamlSchemaContext())) is FlowDocument document)
                    {
                        foreach (Hyperlink item in GetVisuals(document).OfType<Hyperlink>())
                        {
                            // The command parameter is the link target. A relative link does
                            // nothing when clicked, and so does a link like "mailto:x", which is
                            // absolute but has the wrong scheme.
                            item.Command = new RelayCommand(a =>
                            {
                                if (Uri.TryCreate(a?.ToString(), UriKind.Absolute, out Uri uri)
                                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                                {
                                    Process.Start(new ProcessStartInfo(a?.ToString()));
                                }
                            });
                        }

                        return document;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the logical tree depth-first, yielding each descendant but not the root. The
        /// recursion is needed because Hyperlinks sit inside paragraphs and other inlines, not
        /// directly under the document.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;
                foreach (DependencyObject descendants in GetVisuals(child))
                    yield return descendants;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static MarkdownPipeline BuildPipeline()
        {
            return new MarkdownPipelineBuilder()
                .UseSupportedExtensions()
                .Build();
        }
    }
}
