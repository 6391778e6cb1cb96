// Stand-in for WPF-UI's FluentWindow: a plain Window with the two settings the app sets.
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
    public bool ExtendsContentIntoTitleBar { get; set; }

    public WindowBackdropType WindowBackdropType { get; set; }
}
