// Stand-in for WPF-UI's TitleBar: a bar that shows the window title.
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class TitleBar : ContentControl
{
    private string? title;

    public string? Title
    {
        get => title;
        set
        {
            title = value;
            Content = value;
        }
    }

    public bool ShowHelp { get; set; }
}
