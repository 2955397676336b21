// Stand-in for the maker's RSG framework (RSG.Editor.Controls): the message box, answering as
// WPF's own does.
using System;
using System.Windows;

namespace RSG.Editor.Controls
{
    public static class RsMessageBox
    {
        public static MessageBoxResult Show(Window owner, String text, String caption, MessageBoxButton buttons)
        {
            // WPF's box refuses a null owner, so an ownerless call shows a box of its own.
            if (owner == null)
            {
                return Show(text, caption, buttons);
            }
            return MessageBox.Show(owner, text, caption, buttons);
        }

        public static MessageBoxResult Show(String text, String caption, MessageBoxButton buttons)
        {
            return MessageBox.Show(text, caption, buttons);
        }
    }
}
