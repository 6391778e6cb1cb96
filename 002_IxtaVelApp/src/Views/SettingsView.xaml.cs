/*
 * Code-behind for the settings view that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace IxtaVel.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
