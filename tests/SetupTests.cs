/*
 * Runs the installer two ways. Silent runs go through Mono as a child process with its own HOME
 * and are judged by their console line, logs, unpacked files and registry values. Form runs open
 * SetupForm on an STA thread in this process, click 开始安装, and record each message box and the
 * status label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BugaSetup;
using Xunit;

public class SilentSetupTests {
  static readonly string Setup = typeof(SetupForm).Assembly.Location;
  static readonly string ExeDir = Path.GetDirectoryName(Setup);

  [Fact]
  public void UnpacksTheInstallFolderAndWritesTheUninstallEntry() {
    string dir = Path.Combine(Mono.TempDir(), "布嘎"), home = Mono.TempDir();
    // The log is appended to, so it is deleted first to hold only this run's lines.
    File.Delete(Path.Combine(ExeDir, "安装日志.txt"));
    // The whole /D= argument is quoted so the path stays one argument, and success prints exactly
    // OK followed by the folder.
    Assert.Equal("OK " + dir, Mono.Run(Setup, "/S \"/D=" + dir + "\" /OFFLINE", home).Trim());
    foreach (string f in new[] { "布嘎.exe", "app/agent.py", "runtime/python/pythonw.exe", "安装离线AI.bat", "卸载.bat", "布嘎使用教程.docx" })
      Assert.True(File.Exists(Path.Combine(dir, f)), f);
    Assert.Contains("资源：payload.zip", File.ReadAllText(Path.Combine(ExeDir, "安装日志.txt")));
    // The uninstall entry is read back from the values.xml file that Mono's registry keeps, at
    // this lower-case path, under the HOME passed to Run.
    var values = XElement.Load(Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/布嘎/values.xml"))
      .Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
    Assert.Equal(dir, values["InstallLocation"]);
    Assert.Equal("\"" + Path.Combine(dir, "卸载.bat") + "\"", values["UninstallString"]);
  }

  [Fact]
  public void AFolderThatCannotBeMadeFails() {
    // A plain file sits where a folder is needed, so creating blocker/布嘎 throws inside Silent's
    // try and FAIL is printed. The failure log is deleted first, so its presence shows this run
    // wrote it.
    string blocker = Path.Combine(Mono.TempDir(), "file");
    File.WriteAllText(blocker, "");
    File.Delete(Path.Combine(ExeDir, "安装失败日志.txt"));
    Assert.StartsWith("FAIL", Mono.Run(Setup, "/S \"/D=" + blocker + "/布嘎\"", Mono.TempDir()));
    Assert.True(File.Exists(Path.Combine(ExeDir, "安装失败日志.txt")));
  }
}

// The form runs in this process, under the display that the test command starts.
public class SetupFormTests {
  class Run {
    public List<string> Boxes = new List<string>();
    public string Status;
    public bool InstallEnabled;
  }

  static T Find<T>(Form form, string text) where T : Control {
    return form.Controls.OfType<T>().First(c => c.Text.Contains(text));
  }

  // Sets the form's controls, clicks 开始安装, then changes them as a user may, records and closes
  // each box it shows, and closes the form once a box has come and gone if it has not closed itself.
  static Run Install(Action<SetupForm> set, Action<SetupForm> change = null) {
    Run run = new Run();
    Thread t = new Thread(delegate() {
      SetupForm form = new SetupForm();
      Button install = Find<Button>(form, "开始安装");
      Label status = (Label)typeof(SetupForm).GetField("lblStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
      // Mono's message box text is read through its private msgbox_text field, which ties these
      // tests to Mono's WinForms.
      FieldInfo boxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
      System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
      timer.Interval = 200;
      timer.Tick += delegate {
        // Every open form other than the setup form is taken to be a message box, and the status
        // is recorded at the moment a box is seen.
        Form[] boxes = Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray();
        foreach (Form box in boxes) {
          run.Boxes.Add((string)boxText.GetValue(box));
          run.Status = status.Text;
          box.Close();
        }
        // After a successful install the form closes itself once its box is closed. After a
        // validation box it stays open, so the button state is read and the form is closed here.
        if (boxes.Length == 0 && run.Boxes.Count > 0) { run.InstallEnabled = install.Enabled; timer.Stop(); form.Close(); }
      };
      // change runs right after the click, on the UI thread. StartInstall has already copied the
      // folder, options and model choice, so later edits cannot reach the worker.
      form.Shown += delegate { set(form); timer.Start(); install.PerformClick(); if (change != null) change(form); };
      Application.Run(form);
    });
    t.SetApartmentState(ApartmentState.STA);
    t.Start();
    Assert.True(t.Join(60000), "the form did not close");
    return run;
  }

  static string StubsOnPath() {
    string d = AppDomain.CurrentDomain.BaseDirectory;
    while (!Directory.Exists(Path.Combine(d, "stubs"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
    return Path.Combine(d, "stubs");
  }

  [Fact]
  public void InstallsWithTheOfflineTierAndRunsBuga() {
    string dir = Path.Combine(Mono.TempDir(), "布嘎"), xdg = Mono.TempDir();
    Directory.CreateDirectory(Path.Combine(xdg, "Desktop"));
    Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(xdg, "Desktop"));
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
    Environment.SetEnvironmentVariable("PATH", StubsOnPath() + ":" + Environment.GetEnvironmentVariable("PATH"));
    Run run = Install(form => {
      form.Controls.OfType<TextBox>().Single().Text = dir;
      Find<RadioButton>(form, "②").Checked = true;
      form.Controls.OfType<ComboBox>().Single().SelectedIndex = 3;
      Find<CheckBox>(form, "看图模型").Checked = true;
    }, form => {
      form.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
      Find<CheckBox>(form, "看图模型").Checked = false;
    });
    Assert.Equal("安装完成", run.Status);
    Assert.StartsWith("布嘎 安装完成！", run.Boxes.Single());
    Assert.True(File.Exists(Path.Combine(dir, "runtime/python/pythonw.exe")));
    Assert.True(File.Exists(Path.Combine(xdg, "Desktop/布嘎使用教程.docx")));
    // Index 3 gives qwen2.5:7b through ModelArg. The change step then picks index 0 and clears
    // vision, yet the line stays qwen2.5:7b /vision because both values were read at the click.
    Assert.Equal("/c " + dir + "/安装离线AI.bat qwen2.5:7b /vision", Mono.WaitForFile(Path.Combine(dir, "cmd.log")).Trim());
    Assert.StartsWith(Path.Combine(dir, "app"), Mono.WaitForFile(Path.Combine(xdg, "Buga/handoff/started.txt")));
  }

  [Fact]
  public void AnEmptyFolderIsAskedFor() {
    // An empty folder is refused before any control is disabled, so the only box is the prompt,
    // the status keeps its first text and 开始安装 stays enabled.
    Run run = Install(form => form.Controls.OfType<TextBox>().Single().Text = "");
    Assert.Equal(new[] { "请填写安装位置" }, run.Boxes);
    Assert.Equal("准备就绪", run.Status);
    Assert.True(run.InstallEnabled);
  }
}
