/*
 * Rebuilds the worker's workspace folder on every call. It creates a nested rules folder, writes
 * an index file listing the fixed skill names, writes one file per rule-table entry, deletes a
 * leftover file from the workspace root, and writes an indented settings JSON built by
 * ClaudeLaunch. Every file is overwritten whole as UTF-8 without a byte-order mark.
 */
using SelviVan.Processes;
using Resources;
namespace SelviVan.Engine;

/// Thư mục làm việc của worker: file hướng dẫn, file quy tắc và file cấu hình.
public static class Workspace
{
	/// File name of the MCP server program the workspace registers.
	public const string FileName = "IxtaVel.exe";

	/// <summary>
	/// Each name becomes one line of the index file, in array order.
	/// </summary>
	static readonly string[] Skills = [StringTable.CachedText1919(), StringTable.CachedText1920(), StringTable.CachedText1921(), StringTable.CachedText1922(), StringTable.CachedText1923(), StringTable.CachedText1924(), StringTable.CachedText1925(), StringTable.CachedText1926()];
	/// <summary>
	/// Each key is a file name that gets an extension appended on write, and its value is the file
	/// body; every entry is rewritten on each call.
	/// </summary>
	static readonly Dictionary<string, string> RuleFiles = new()
	{
		[StringTable.CachedText193()] = StringTable.CachedText1927(),
		[StringTable.CachedText1928()] = StringTable.CachedText1929(),
		[StringTable.CachedText217()] = StringTable.CachedText1930(),
		[StringTable.CachedText221()] = StringTable.CachedText1931(),
		[StringTable.CachedText375()] = StringTable.CachedText1932(),
		[StringTable.CachedText377()] = StringTable.CachedText1933(),
		[StringTable.CachedText181()] = StringTable.CachedText1934(),
		[StringTable.CachedText399()] = StringTable.CachedText1935(),
		[StringTable.CachedText401()] = StringTable.CachedText1936(),
		[StringTable.CachedText1937()] = StringTable.CachedText1938(),
	};

	/// Dựng lại thư mục làm việc mỗi lần khởi động; xoá file cũ còn sót.
	public static string Ensure(EngineContext engine, string mcpExe)
	{
		var dir = engine.WorkspaceDir;
		var skills = Path.Combine(dir, StringTable.CachedText1914(), StringTable.CachedText1915());
		Directory.CreateDirectory(skills);
		var text = new System.Text.StringBuilder(StringTable.CachedText1916());
		foreach (var r in Skills) text.Append(StringTable.CachedText347()).Append(r).Append('\n');
		// UTF8Encoding(false) leaves out the byte-order mark.
		File.WriteAllText(Path.Combine(dir, StringTable.CachedText1917()), text.ToString(), new System.Text.UTF8Encoding(false));
		foreach (var (name, body) in RuleFiles)
			File.WriteAllText(Path.Combine(skills, name + StringTable.CachedText183()), body.Trim() + StringTable.CachedText70(), new System.Text.UTF8Encoding(false));
		var legacy = Path.Combine(dir, StringTable.CachedText1918());
		// The file is deleted only if present, so repeated runs do not throw.
		if (File.Exists(legacy)) File.Delete(legacy);
		File.WriteAllText(Path.Combine(dir, StringTable.CachedText1914(), StringTable.CachedText887()), ClaudeLaunch.Settings(ClaudeLaunch.Folders(engine.UserDir, [dir])).ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) + StringTable.CachedText70(), new System.Text.UTF8Encoding(false));
		return dir;
	}
}
