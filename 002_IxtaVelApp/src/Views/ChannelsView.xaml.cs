/*
 * Code-behind for the channels view; it only loads its markup.
 */
using IxtaVel.App.Services;
using System.Windows;
using System.Windows.Controls;

namespace IxtaVel.App.Views;

public partial class ChannelsView : UserControl
{
    public ChannelsView() => InitializeComponent();
}
