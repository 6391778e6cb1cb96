/*
 * Windows-only P/Invoke helpers that apply one ntdll call to a set of root pids plus all their
 * descendants. The parent links come from a single snapshot, so processes started after it are not
 * reached.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace SelviVan.Processes;

/// <summary>
/// Suspend/resume a whole process tree by pid — Toolhelp32 snapshot for the descendant
/// closure, then <c>NtSuspendProcess</c>/<c>NtResumeProcess</c> per pid.
/// </summary>
public static class ProcessTree
{
    private const uint TH32CS_SNAPPROCESS  = 0x00000002;
    private const uint PROCESS_SUSPEND_RESUME = 0x0800;

    [DllImport("ntdll.dll")] private static extern int NtSuspendProcess(IntPtr h);
    [DllImport("ntdll.dll")] private static extern int NtResumeProcess(IntPtr h);
    [DllImport("kernel32.dll", SetLastError = true)] private static extern IntPtr CreateToolhelp32Snapshot(uint f, uint pid);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern bool Process32FirstW(IntPtr h, ref ProcessEntry e);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern bool Process32NextW(IntPtr h, ref ProcessEntry e);
    [DllImport("kernel32.dll")] private static extern IntPtr OpenProcess(uint access, bool inherit, int pid);
    [DllImport("kernel32.dll")] private static extern bool CloseHandle(IntPtr h);

    /// <summary>Suspends <paramref name="roots"/> and all their descendants. Returns how many were suspended.</summary>
    public static int Suspend(IEnumerable<int> roots) => ApplyToTree(roots, h => NtSuspendProcess(h));
    public static int Resume(IEnumerable<int> roots) => ApplyToTree(roots, h => NtResumeProcess(h));

    private static int ApplyToTree(IEnumerable<int> roots, Action<IntPtr> op)
    {
        var tree = CollectTree(roots.Distinct().ToHashSet());
        int n = 0;
        foreach (var pid in tree)
        {
            var h = OpenProcess(PROCESS_SUSPEND_RESUME, false, pid);
            if (h == IntPtr.Zero) continue;
            // A pid that cannot be opened, such as one that exited after the snapshot, is skipped.
            // n counts processes the call was made on, because the lambda discards the status the
            // ntdll function returns.
            try { op(h); n++; } finally { CloseHandle(h); }
        }
        return n;
    }

    /// <summary>Snapshot once; returns <paramref name="roots"/> plus every transitive child.</summary>
    private static HashSet<int> CollectTree(HashSet<int> roots)
    {
        var parent = new Dictionary<int, int>();
        var snap = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
        // -1 is INVALID_HANDLE_VALUE. On failure the roots come back unexpanded and unchecked.
        if (snap == IntPtr.Zero || snap == new IntPtr(-1)) return roots;
        try
        {
            // Size must be set before the first call, or the enumeration fails.
            var e = new ProcessEntry { Size = (uint)Marshal.SizeOf<ProcessEntry>() };
            if (Process32FirstW(snap, ref e))
                do { parent[(int)e.ProcessId] = (int)e.ParentProcessId; } while (Process32NextW(snap, ref e));
        }
        finally { CloseHandle(snap); }

        // Roots that are absent from the snapshot are dropped here.
        var all = roots.Where(parent.ContainsKey).ToHashSet();
        bool grew = true;
        // Passes repeat until one adds nothing. With roots {10} and parents 20→10 and 30→20, one
        // pass adds 20, and also 30 if it is visited after 20; otherwise 30 is added on the next
        // pass, and a final pass confirms there is no more growth.
        while (grew)
        {
            grew = false;
            foreach (var (pid, ppid) in parent)
                if (!all.Contains(pid) && all.Contains(ppid)) grew = all.Add(pid) || grew;
        }
        return all;
    }

    /// <summary>
    /// Mirrors PROCESSENTRY32W field by field. nint keeps the heap id pointer-sized, and ExeFile is
    /// stored inline as 260 wide chars.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ProcessEntry
    {
        public uint Size, Usage, ProcessId;
        public nint DefaultHeapId;
        public uint ModuleId, ThreadCount, ParentProcessId;
        public int PriorityClassBase;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ExeFile;
    }
}
