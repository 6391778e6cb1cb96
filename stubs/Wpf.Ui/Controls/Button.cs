// Stand-in for WPF-UI's Button: the WPF button under WPF-UI's name.
namespace Wpf.Ui.Controls;

public class Button : System.Windows.Controls.Button
{
}
