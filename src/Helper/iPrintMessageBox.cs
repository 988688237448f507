using System;
using System.Windows;

namespace iPrint.Common.Helper
{
    public static class iPrintMessageBox
    {
        /// <summary>
        /// Static Message box method to allow restriction on all Message box objects from any class in the product.
        /// Message Box is actually very invasive and should not be used unless required.
        /// </summary>
        public static MessageBoxResult Show(String messageBoxText, string caption, MessageBoxButton button)
        {
            // Modal: returns only after the user dismisses the box, giving the button that was
            // chosen.
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
