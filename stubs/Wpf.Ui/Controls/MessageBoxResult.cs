// Stand-in for WPF-UI's MessageBoxResult: None when the box is closed, Primary for its primary button.
namespace Wpf.Ui.Controls;

public enum MessageBoxResult
{
    None,
    Primary,
}
