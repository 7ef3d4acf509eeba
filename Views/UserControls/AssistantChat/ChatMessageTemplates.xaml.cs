/*
 * Handles clicks and hover feedback in the chat message templates. A click looks up the message
 * bound to the element and walks up the tree to the main chat control to get the view model's user
 * data folder. It then opens the message's file from the folder named by the message id. Mouse
 * enter and leave act as a pair on clickable borders: enter applies the hover brush and hand
 * cursor, and leave restores the resting brushes and clears the cursor.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Shared.Assistant;
using System.Diagnostics;

namespace Views.UserControls.AssistantChat
{
    public partial class ChatMessageTemplates
    {
        public ChatMessageTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles Item Open in Assistant message if clicked
        /// </summary>
        private void OpenAssistantFile(object sender, MouseButtonEventArgs e)
        {
            // If any link in the chain (message, parent control, view model, folder) is missing,
            // the click is silently ignored.
            MessageModel message = (sender as FrameworkElement)?.DataContext as MessageModel;
            if (message == null)
            {
                return;
            }

            // The template's own DataContext is the message, so the view model is taken from the
            // enclosing AssistantChatMainUC.
            AssistantChatMainUC control = Utility.FindParentOfType<AssistantChatMainUC>(sender as DependencyObject);
            if (control == null)
            {
                return;
            }

            ViewModel.AssistantVm vm = control.DataContext as ViewModel.AssistantVm;
            if (vm == null)
            {
                return;
            }

            string assistantDirectory = vm.UserDataFolderPath;
            if (string.IsNullOrWhiteSpace(assistantDirectory))
            {
                return;
            }

            // The path is built the same way as in the bitmap converter, so the file opened is the
            // one whose image was shown. Process.Start opens it with its associated program.
            Process.Start(Utility.GetFilePathFromAssistantDirectory(
                    assistantDirectory,
                    message.Id.ToString(),
                    message.FileName));
        }

        /// <summary>
        /// A border is clickable if it shows an image background or its message carries a file
        /// name. A null message counts as having no file.
        /// </summary>
        private bool IsClickableElement(Border border, MessageModel message)
        {
            return (border.Background as ImageBrush != null) || !string.IsNullOrEmpty(message?.FileName);
        }

        private void Border_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            MessageModel message = border.DataContext as MessageModel;

            if (!IsClickableElement(border, message))
            {
                return;
            }

            // Only image borders change their outline colour; text links instead recolour their
            // first TextBlock.
            if (border.Background as ImageBrush != null)
            {
                border.BorderBrush = Application.Current.Resources["Default.Chat.Link.Highlight.Hover"] as Brush;
            }

            TextBlock textBlock = Utility.FindVisualChildren<TextBlock>(border).FirstOrDefault();
            if (textBlock != null)
            {
                textBlock.Foreground = Application.Current.Resources["Default.Chat.Link.Highlight.Hover"] as Brush;
                // Mouse.OverrideCursor applies to the whole application. It is set only when a
                // TextBlock is found, which is the same case in which leave clears it.
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Border_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            MessageModel message = border.DataContext as MessageModel;

            if (!IsClickableElement(border, message))
            {
                return;
            }

            if (border.Background as ImageBrush != null)
            {
                // Returns the image border to its resting splitter colour.
                border.BorderBrush = Application.Current.Resources["Default.Chat.Splitter.Color"] as Brush;
            }

            TextBlock textBlock = Utility.FindVisualChildren<TextBlock>(border).FirstOrDefault();
            if (textBlock != null)
            {
                textBlock.Foreground = Application.Current.Resources["Default.Chat.Link.Highlight.Enabled"] as Brush;
                Mouse.OverrideCursor = null;
            }
        }
    }
}
