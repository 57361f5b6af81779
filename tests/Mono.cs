using System;
using System.Diagnostics;
using System.IO;

static class Mono {
  public static string TempDir() {
    string d = Path.Combine(Path.GetTempPath(), "buga-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(d);
    return d;
  }

  // Runs a program under Mono as the README starts it, with HOME pointed at home; returns what it
  // printed.
  public static string Run(string exe, string args, string home, bool display = true) {
    ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
    psi.UseShellExecute = false;
    psi.RedirectStandardOutput = true;
    psi.EnvironmentVariables["MONO_IOMAP"] = "all";
    psi.EnvironmentVariables["HOME"] = home;
    psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
    if (!display) psi.EnvironmentVariables.Remove("DISPLAY");
    using (Process p = Process.Start(psi)) {
      string output = p.StandardOutput.ReadToEnd();
      if (!p.WaitForExit(60000)) p.Kill();
      return output;
    }
  }

  // The launcher does not wait for the assistant, so its file is waited for.
  public static string WaitForFile(string path) {
    for (int i = 0; i < 300 && !File.Exists(path); i++) System.Threading.Thread.Sleep(100);
    System.Threading.Thread.Sleep(200);
    return File.ReadAllText(path);
  }
}
