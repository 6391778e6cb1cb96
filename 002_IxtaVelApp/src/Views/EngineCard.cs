using System.Windows;
using System.Windows.Controls;
using SelviVan.Engine;
using SelviVan.Render;

namespace IxtaVel.App.Views;

/// <summary>
/// The setup window's Remotion licence card. Ticking it records the consent that rendering checks
/// (<see cref="EngineChoice.DaXacNhan"/>); a machine that already consented starts ticked.
/// </summary>
public sealed class EngineCard : UserControl
{
    private const string Engine = "remotion";
    private readonly CheckBox box = new()
    {
        Content = new TextBlock { Text = "Tôi đã đọc và đồng ý với giấy phép sử dụng Remotion.", TextWrapping = TextWrapping.Wrap },
        Margin = new Thickness(0, 8, 0, 8),
    };

    public EngineCard()
    {
        box.IsChecked = EngineChoice.DaXacNhan(EngineContext.Current, Engine);
        box.Checked += (_, _) => OnChanged(true);
        box.Unchecked += (_, _) => OnChanged(false);
        Content = box;
    }

    public event Action? ConsentChanged;

    public bool Consented => box.IsChecked == true;

    private void OnChanged(bool consented)
    {
        if (consented)
        {
            var engine = EngineContext.Current;
            EngineChoice.XacNhan(engine, Engine, EngineChoice.RemotionVersionOfPack(engine));
        }
        ConsentChanged?.Invoke();
    }
}
