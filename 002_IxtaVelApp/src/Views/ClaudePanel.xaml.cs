/*
 * Hosts the terminal control and passes focus requests on to it.
 */
using AppText = IxtaVel.App.Resources.AppText;

namespace IxtaVel.App.Views;

public partial class ClaudePanel : System.Windows.Controls.UserControl {

	public ClaudePanel() => InitializeComponent();
	public void FocusTerminal() => terminal.FocusTerminal();

}
