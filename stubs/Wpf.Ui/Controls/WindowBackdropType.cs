// Stand-in for WPF-UI's WindowBackdropType: only the value the app uses.
namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    None,
}
