using AppText = IxtaVel.App.Resources.AppText;

namespace IxtaVel.App.Views;

/// <summary>
/// Groups a status ellipse with the terminal view. Focus requests are forwarded to the terminal.
/// </summary>
public class ClaudePanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
	internal System.Windows.Shapes.Ellipse statusIndicator;
	internal IxtaVel.App.Views.ClaudeTerminal terminal;
	private bool _contentLoaded;

	public ClaudePanel() => InitializeComponent();
	/// <summary>
	/// Depends on Connect having assigned terminal, so it is valid only after InitializeComponent.
	/// </summary>
	public void FocusTerminal() => terminal.FocusTerminal();

	[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
	public void InitializeComponent() { if (_contentLoaded) return;  _contentLoaded = true; System.Windows.Application.LoadComponent(this, new System.Uri(AppText.De(), System.UriKind.Relative)); }
	[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0"), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, System.Object target) { if (connectionId == 1) { statusIndicator = (System.Windows.Shapes.Ellipse)target; } else if (connectionId == 2) { terminal = (ClaudeTerminal)target; } else { _contentLoaded = true; } }
}
