namespace SelviVan.Engine;

/// <summary>
/// What the rig tool is told about the rig it replaces (<c>XAC_MINH_RIG_SO_PLAY</c>).
/// </summary>
public static class XacMinhBridge
{
    /// <summary>"1" when the channel already has a rig to compare the new one with, else "0".</summary>
    public static string PreviousMode(Channel channel) =>
        File.Exists(ChannelMascot.RigFile(channel)) ? "1" : "0";
}
