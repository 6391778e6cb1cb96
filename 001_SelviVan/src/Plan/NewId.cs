using System.Security.Cryptography;
using System.Text;

namespace SelviVan.Plan;

/// <summary>Short random ids: the prefix then eight hex digits.</summary>
public static class NewId
{
    public static string Short(string prefix) => prefix + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
}

/// <summary>The cache key of one scene's clip: the scene, the plan settings it renders with, and the engine key.</summary>
public static class PlanHash
{
    public static string ForScene(PlanDoc plan, int sceneIndex, string engineKey)
    {
        var scene = plan.ScenesArray[sceneIndex]!;
        var text = string.Join("\n", engineKey, plan.Fps, plan.Layout,
            plan.Root["meta"]?.ToJsonString() ?? "", scene.ToJsonString());
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..12];
    }
}
