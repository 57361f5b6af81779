// Stand-in for the Python runtime that 布嘎 bundles as runtime\python\pythonw.exe (not in this
// repository): hands the script and its arguments on to this machine's python3, in the folder and
// environment it was given, with Windows backslashes mapped to '/'.
using System.Diagnostics;
using System.Linq;

internal class Pythonw {
  static int Main(string[] args) {
    ProcessStartInfo psi = new ProcessStartInfo("python3", string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\"")));
    psi.UseShellExecute = false;
    using (Process p = Process.Start(psi)) {
      p.WaitForExit();
      return p.ExitCode;
    }
  }
}
