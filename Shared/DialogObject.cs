/*
 * Pairs a WPF Window with an Action to run for it; both are fixed at construction and not checked
 * for null.
 */
namespace Shared
{
    using System;
    using System.Windows;

    public class DialogObject
    {
        public DialogObject(Window window, Action execute)
        {
            Window = window;
            Execute = execute;
        }

        public Window Window { get; }
        public Action Execute { get; }
    }
}
