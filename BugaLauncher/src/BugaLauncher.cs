/*
 * Launches a bundled Python script with the bundled windowless interpreter, taking every path from
 * the executable's folder. If the script or the interpreter is missing, it shows a warning and
 * quits; otherwise it starts the child without waiting and shows any start error in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

internal class BugaLauncher {
  static string Base {
    get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'); }
  }

  static void Main() {
    string root = Base;
    string script = Path.Combine(root, "app\\agent.py");
    string py = Path.Combine(root, "runtime\\python\\pythonw.exe");
    string libs = Path.Combine(root, "runtime\\python\\Lib\\site-packages");
    string model = Path.Combine(root, "models\\paraformer-zh-small");

    if (!File.Exists(script)) {
      MessageBox.Show("找不到程序文件：\n" + script + "\n\n请确认整个文件夹都在，不要只复制 exe。", "布嘎", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }
    if (!File.Exists(py)) {
      MessageBox.Show("找不到内置运行环境：\n" + py + "\n\n请解压完整压缩包后再运行。", "布嘎", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    try {
      ProcessStartInfo psi = new ProcessStartInfo();
      psi.FileName = py;
      // The path is quoted so a folder name with spaces stays one argument.
      psi.Arguments = "\"" + script + "\"";
      psi.WorkingDirectory = Path.Combine(root, "app");
      // Must be false, or EnvironmentVariables is not applied to the child.
      psi.UseShellExecute = false;
      psi.CreateNoWindow = true;
      string handoff = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Buga\\handoff");
      // Creates the folder only if it is missing, so the child can rely on it.
      Directory.CreateDirectory(handoff);
      psi.EnvironmentVariables["BUGA_HOME"] = handoff;
      psi.EnvironmentVariables["BUGA_LIBS"] = libs;
      psi.EnvironmentVariables["SHERPA_MODEL"] = model;
      psi.EnvironmentVariables["PYTHONPATH"] = libs;
      psi.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
      // The launcher exits right after the start and does not watch the child.
      Process.Start(psi);
    } catch (Exception e) {
      MessageBox.Show("布嘎启动失败：\n" + e.Message, "布嘎", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
  }
}
