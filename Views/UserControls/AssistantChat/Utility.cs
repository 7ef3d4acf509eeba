using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Views.UserControls.AssistantChat
{
    /// <summary>
    /// Tree walks and file paths of the assistant chat's templates.
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// The nearest visual ancestor of <paramref name="child"/> that is a <typeparamref name="T"/>, or null.
        /// </summary>
        public static T FindParentOfType<T>(DependencyObject child) where T : DependencyObject
        {
            // A null child gives null at once, without a walk.
            var parent = child == null ? null : GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }

            // When no ancestor matches, the walk ends past the root and this gives null.
            return parent as T;
        }

        /// <summary>
        /// Every visual descendant of <paramref name="parent"/> that is a <typeparamref name="T"/>, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }

                // A match is yielded before its own descendants, which are still searched, so
                // nested matches all appear.
                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Where a message's file lies: the assistant directory, a folder named after the message id, the file name.
        /// </summary>
        public static string GetFilePathFromAssistantDirectory(string assistantDirectory, string messageId, string fileName)
        {
            // Example: ("C:\chat", "m42", "a.png") gives C:\chat\m42\a.png.
            return Path.Combine(assistantDirectory, messageId, fileName);
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            // VisualTreeHelper.GetParent throws for elements that are not visuals, such as a Run
            // inside text, so those climb the logical tree until they reach a visual again.
            return child is Visual || child is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(child)
                : LogicalTreeHelper.GetParent(child);
        }
    }
}
