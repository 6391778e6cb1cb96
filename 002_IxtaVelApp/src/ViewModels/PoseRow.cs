namespace IxtaVel.App.ViewModels;

/// <summary>
/// 姿势列表的一行：文件、名称、类型、SHA1 以及绑定是否已确认。
/// </summary>
public sealed record PoseRow(string File, string Name, string Kind, string Sha1, bool RigGood);
