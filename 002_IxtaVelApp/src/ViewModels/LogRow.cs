using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>One line of text in a log list.</summary>
public sealed partial class LogRow : ObservableObject
{
    [ObservableProperty] private string text;

    /// <summary>
    /// Sets the field directly because no change event is needed during construction.
    /// </summary>
    public LogRow(string text) => this.text = text;
}
