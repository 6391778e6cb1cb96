/*
 * Code-behind that only loads the StartView markup.
 */
using System.Windows.Controls;

namespace IxtaVel.App.Views;

public partial class StartView : UserControl
{
    public StartView()
    {
        InitializeComponent();
    }
}
