/*
 * Thin static wrapper that forwards to the WPF MessageBox.Show and returns the user's choice.
 */
namespace iPrint.Common.Helper
{
    using System.Windows;

    public static class iPrintMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
