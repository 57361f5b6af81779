/*
 * Unpacks the installer's own embedded payload into a fresh folder, starts the 布嘎.exe found there
 * under Mono with a separate HOME, and checks what the launched assistant leaves under that HOME.
 */
using System.IO;
using System.IO.Compression;
using BugaSetup;
using Xunit;

public class LauncherTests {
  // An install folder: the installer's own payload, unpacked.
  static string InstallFolder() {
    string dir = Mono.TempDir();
    using (Stream s = typeof(SetupForm).Assembly.GetManifestResourceStream("payload.zip"))
    using (ZipArchive zip = new ZipArchive(s)) zip.ExtractToDirectory(dir);
    return dir;
  }

  [Fact]
  public void StartsTheAssistantWithItsSettings() {
    string dir = InstallFolder(), home = Mono.TempDir();
    Mono.Run(Path.Combine(dir, "布嘎.exe"), "", home);
    // The launcher does not wait, so started.txt is polled for. Its first line is the working
    // folder and the other lines are environment settings, whose values keep the backslashes after
    // their first part.
    string[] started = Mono.WaitForFile(Path.Combine(home, ".local/share/Buga/handoff/started.txt")).Split('\n');
    Assert.Equal(Path.Combine(dir, "app"), started[0]);
    Assert.Contains("BUGA_HOME=" + home + "/.local/share/Buga\\handoff", started);
    Assert.Contains("BUGA_LIBS=" + dir + "/runtime\\python\\Lib\\site-packages", started);
    Assert.Contains("PYTHONPATH=" + dir + "/runtime\\python\\Lib\\site-packages", started);
    Assert.Contains("SHERPA_MODEL=" + dir + "/models\\paraformer-zh-small", started);
    Assert.Contains("PYTHONIOENCODING=utf-8", started);
  }

  [Fact]
  public void WithoutTheAssistantStartsNothing() {
    string dir = InstallFolder(), home = Mono.TempDir();
    // With app/agent.py removed and DISPLAY unset, not even the Buga data folder under HOME may
    // appear.
    File.Delete(Path.Combine(dir, "app/agent.py"));
    Mono.Run(Path.Combine(dir, "布嘎.exe"), "", home, display: false);
    Assert.False(Directory.Exists(Path.Combine(home, ".local/share/Buga")));
  }
}
