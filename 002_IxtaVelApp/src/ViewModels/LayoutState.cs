using IxtaVel.App.Services;
using SelviVan.Engine;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// The window adapting to its size: what may show, how large the example
/// pictures are, how wide the panel is. The breakpoints themselves are
/// <see cref="LayoutRules"/>'.
/// </summary>
public sealed partial class LayoutState : ObservableObject
{
    private readonly AppSettings settings;
    private double windowWidth, windowHeight;

    /// <summary>
    /// Upward travel gathered while the strip is compact; once it is far
    /// enough, the strip expands.
    /// </summary>
    private double dragTravel;

    public LayoutState(AppSettings settings)
    {
        this.settings = settings;
        // Defaults until the window has been sized.
        StripHeight = 136;
        PanelWidth = 380;
    }

    /// <summary>
    /// The agent tab's label, shorter once the top bar is narrow; and the strip
    /// toggle's: "Compact" while it is expanded, "Expand" once it is compact.
    /// </summary>
    public string AgentTabText => TopBarNarrow ? "Agent" : "Agent Selections";
    public string StripToggleText => StripCompact ? "Expand" : "Compact";

    /// <summary>
    /// How tall the example picture is: fixed tiles in the compact strip;
    /// expanded, what the strip's height leaves it, never under 40.
    /// </summary>
    public double ThumbHeight => StripCompact ? 64 : Math.Max(40, StripHeight - 52);

    /// <summary>
    /// The picture's width, declared before it decodes so the layout stays
    /// still: the width of a 16:9 picture of <see cref="ThumbHeight"/>.
    /// </summary>
    public double ThumbWidth => ThumbHeight * 16 / 9;

    /// <summary>
    /// Raised with the panel's default open state while the user has not
    /// chosen one.
    /// </summary>
    public event Action<bool>? PanelDefaultChanged;

    /// <summary>
    /// The window has been sized. <paramref name="width"/> is the window's;
    /// with a custom panel shown, the top bar's steps read the width left
    /// beside it.
    /// </summary>
    public void WindowSized(double width, double height)
    {
        windowWidth = width;
        windowHeight = height;
        // The custom panel takes a fixed width of 420.
        double customWidth = EngineContext.Current.IsCustomer ? width - 420 : width;
        TopBarCompact  = LayoutRules.TopBarCompact(customWidth);
        TabsTight      = LayoutRules.TabsTight(customWidth);
        LightsCompact  = LayoutRules.LightsCompact(customWidth);
        TopBarNarrow   = LayoutRules.TopBarNarrow(width);
        CombosNarrow   = LayoutRules.CombosNarrow(width);
        PanelWidth     = LayoutRules.PanelWidth(settings.PanelWidth ?? 380, width);
        // The panel's default applies only while the user has not opened or
        // closed it by hand.
        if (settings.PanelOpen is null)
            PanelDefaultChanged?.Invoke(LayoutRules.DefaultPanelOpen(width));
        Fit();
    }

    /// <summary>
    /// The left column's own width and the room the strip may fill (height).
    /// </summary>
    public void SideSized(double width, double room)
    {
        leftRoom = room;
        TransportCompact = LayoutRules.TransportCompact(width);
        Fit();
    }

    private double leftRoom;

    /// <summary>
    /// Re-derive the strip's size from its room and the remembered (or
    /// default) compact state and height.
    /// </summary>
    private void Fit()
    {
        // Before the side column reports its height, room is effectively unbounded so the
        // remembered or default state wins; halving MaxValue leaves headroom for arithmetic in Fit
        // without overflow to infinity.
        double room = leftRoom > 0 ? leftRoom : double.MaxValue / 2;
        var fit = LayoutRules.Fit(room,
            settings.StripCompact ?? LayoutRules.DefaultStripCompact(windowHeight),
            settings.StripHeight  ?? LayoutRules.DefaultStripHeight(windowHeight));
        StripCompact = fit.StripCompact;
        StripHeight  = fit.StripHeight;
    }

    [RelayCommand]
    private void ToggleStrip()
    {
        // Stored before Fit so the remembered choice, not the room, drives the new state; Fit may
        // still override it if the room is too small.
        settings.StripCompact = !StripCompact;
        Fit();
    }

    /// <summary>
    /// Dragging the strip's handle; <paramref name="dy"/> is the cursor's
    /// travel, positive down. A compact strip expands to its default height
    /// once dragged 60 up; an expanded one turns compact when its height
    /// would drop under 106, and otherwise takes the dragged height, between
    /// 136 and 360.
    /// </summary>
    public void DragStrip(double dy)
    {
        if (StripCompact)
        {
            dragTravel -= dy;
            // Travel accumulates across calls, so several small upward moves add up; downward
            // moves subtract and delay the expansion.
            if (dragTravel < 60) return;
            // Reset so the next compact spell starts counting from zero.
            dragTravel = 0;
            settings.StripCompact = false;
            // Expanding by drag always lands on 136, not the height remembered before collapsing.
            settings.StripHeight = 136;
            Fit();
        }
        else
        {
            var newHeight = StripHeight - dy;
            // Between 106 and 136 the strip stays expanded but is clamped up to 136, so a small
            // downward drag there does not shrink it.
            if (newHeight < 106)
            {
                // Cleared so the drag that just collapsed the strip does not count toward
                // expanding it again.
                dragTravel = 0;
                settings.StripCompact = true;
            }
            else
            {
                settings.StripCompact = false;
                settings.StripHeight = Math.Clamp(newHeight, 136, 360);
            }
            Fit();
        }
    }

    /// <summary>
    /// Dragging the panel's inner edge: its width within what the window
    /// allows, remembered.
    /// </summary>
    public void DragPanel(double dx)
    {
        // dx is subtracted because the handle is the panel's inner edge: dragging toward the
        // window's middle widens it.
        PanelWidth = LayoutRules.PanelWidth(PanelWidth - dx, windowWidth);
        // Stores the clamped width, so a later WindowSized starts from a width that was valid at
        // drag time.
        settings.PanelWidth = PanelWidth;
    }

    /// <summary>
    /// The panel opened or closed by hand; the choice is remembered.
    /// </summary>
    public void PanelChosen(bool open)
    {
        settings.PanelOpen = open;
    }

    [ObservableProperty] private bool topBarCompact;
    [ObservableProperty] private bool tabsTight;
    [ObservableProperty] private bool lightsCompact;
    [ObservableProperty] private bool combosNarrow;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AgentTabText))] private bool topBarNarrow;
    [ObservableProperty] private bool transportCompact;
    /// <summary>
    /// ThumbHeight and ThumbWidth are computed, so both strip properties must notify them or the
    /// picture keeps its old size.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StripToggleText), nameof(ThumbHeight), nameof(ThumbWidth))]
    private bool stripCompact;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ThumbHeight), nameof(ThumbWidth))] private double stripHeight;
    [ObservableProperty] private double panelWidth;
}
