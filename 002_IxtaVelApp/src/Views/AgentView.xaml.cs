/*
 * Code-behind for the agent view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using IxtaVel.App.Services;

namespace IxtaVel.App.Views;

public partial class AgentView : UserControl
{
    public AgentView() => InitializeComponent();
}
