/*
 * Code-behind that only loads the StepsView markup.
 */
using System.Windows.Controls;

namespace IxtaVel.App.Views;

public partial class StepsView : UserControl
{
    public StepsView()
    {
        InitializeComponent();
    }
}
