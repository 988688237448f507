// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework), which Mono does not have.
// Only the members the library names. No user is present here, so Show writes the caption and
// the text to standard error and answers MessageBoxResult.None.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        YesNo = 4
    }

    public enum MessageBoxResult
    {
        None = 0,
        Yes = 6
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.Error.WriteLine("[" + caption + "] " + messageBoxText);
            return MessageBoxResult.None;
        }
    }
}
