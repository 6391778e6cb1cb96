using System.Windows;
using System.Windows.Controls;
using SelviVan.Engine;
using SelviVan.Render;

namespace IxtaVel.App.Views;

/// <summary>
/// The setup window's Remotion licence card: the licence summary above the confirmation box.
/// Ticking it records the consent that rendering checks (<see cref="EngineChoice.DaXacNhan"/>)
/// under the working engine's code; a machine that already consented starts ticked.
/// </summary>
public sealed class EngineCard : UserControl
{
    private readonly string engineCode = RenderEngines.DanhSach.First(e => e.DaCo).Ma;
    private readonly CheckBox box = new()
    {
        Content = new TextBlock { Text = RenderEngines.CauXacNhan, TextWrapping = TextWrapping.Wrap },
        Margin = new Thickness(0, 8, 0, 8),
    };

    public EngineCard()
    {
        box.IsChecked = EngineChoice.DaXacNhan(EngineContext.Current, engineCode);
        box.Checked += (_, _) => OnChanged(true);
        box.Unchecked += (_, _) => OnChanged(false);
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = RenderEngines.TomTatGiayPhep, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(box);
        Content = panel;
    }

    public event Action? ConsentChanged;

    public bool Consented => box.IsChecked == true;

    private void OnChanged(bool consented)
    {
        if (consented)
        {
            var engine = EngineContext.Current;
            EngineChoice.XacNhan(engine, engineCode, EngineChoice.RemotionVersionOfPack(engine));
        }
        ConsentChanged?.Invoke();
    }
}
