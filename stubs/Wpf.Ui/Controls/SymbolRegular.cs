// Stand-in for WPF-UI's SymbolRegular icon set: only the symbols the app uses.
namespace Wpf.Ui.Controls;

public enum SymbolRegular
{
    Play24,
    Pause24,
}
