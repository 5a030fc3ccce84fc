// Stand-in for the outside TS.UI library: its window base and message-box result.
using System.Windows;

namespace TS.UI.Controls
{
    public class ModernWindow : Window
    {
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
