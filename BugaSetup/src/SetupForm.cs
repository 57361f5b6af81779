/*
 * Installs the application from a zip archive embedded in the executable, either through a dialog
 * or, when /S is passed, with no window at all. Main chooses between the two. The silent path runs
 * Silent on the calling thread. The dialog path builds this form, and its install button hands a
 * snapshot of the chosen options to DoInstall on a background thread. Both paths unpack into the
 * chosen folder, create shortcuts through the WScript.Shell COM object and register an entry under
 * the current user's Uninstall key. The worker thread reaches the form only through SetStatus,
 * SetProgress and BeginInvoke, which move each update back onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace BugaSetup
{
    /// <summary>
    /// A fixed-size dialog whose controls are all laid out in code at 96-DPI coordinates and then
    /// scaled by the factor measured in the constructor.
    /// </summary>
    public class SetupForm : Form
    {
        TextBox txtPath;
        CheckBox chkDesktop, chkStartup, chkRun, chkOffline;
        /// <summary>
        /// The three radio buttons share the form as their container, so checking one clears the
        /// other two; only rbOffline is read when installing.
        /// </summary>
        RadioButton rbLocal, rbOffline, rbKey;
        ComboBox cmbModel;
        CheckBox chkVision;
        /// <summary>
        /// Maps the combo box index to the tag passed to the offline-AI script, so this array's
        /// order must match the items added to cmbModel in the constructor. A null combo box, or an
        /// index outside 0..5 such as -1 when nothing is selected, falls back to index 2.
        /// </summary>
        string ModelArg() {
            string[] tag = { "qwen2.5:0.5b", "qwen2.5:1.5b", "qwen2.5:3b", "qwen2.5:7b", "qwen2.5:14b", "qwen2.5:32b" };
            int i = cmbModel != null ? cmbModel.SelectedIndex : 2;
            if (i < 0 || i >= tag.Length) i = 2; // 默认标准 3B
            return tag[i];
        }
        Label lblModelHint;
        Button btnInstall, btnCancel;
        ProgressBar bar;
        Label lblStatus, lblTitle, lblSub;

        /// <summary>
        /// Win32 function from shcore; Main calls it with 1, which asks for system-wide DPI
        /// awareness.
        /// </summary>
        [DllImport("shcore.dll")]
        static extern int SetProcessDpiAwareness(int value);

        /// <summary>
        /// Set once in the constructor, before any control is placed; if measuring fails it stays
        /// 1.
        /// </summary>
        float scale = 1.0f;
        /// <summary>
        /// Multiplies each coordinate by scale and truncates toward zero, so callers always pass
        /// 96-DPI layout values.
        /// </summary>
        void SetScaledBounds(Control c, int x, int y, int w, int h) {
            c.SetBounds((int)(x * scale), (int)(y * scale), (int)(w * scale), (int)(h * scale));
        }

        /// <summary>
        /// A per-user folder under local application data; Silent builds the same path itself as
        /// its default.
        /// </summary>
        string DefaultDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\布嘎"); }
        }

        public SetupForm()
        {
            // Every size and position is scaled by hand through SetScaledBounds, so WinForms' own
            // scaling stays off.
            AutoScaleMode = AutoScaleMode.None;
            // A Graphics object for the zero handle measures the screen's device context; any
            // failure leaves the scale at 1.
            try {
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero)) {
                    // The ratio to the 96 DPI baseline, e.g. 144 DPI gives 1.5, so
                    // SetScaledBounds(c, 100, 117, 320, 24) places c at 150, 175 with size 480 x 36.
                    scale = g.DpiX / 96f;
                }
            } catch { scale = 1.0f; }

            this.Text = "布嘎 安装程序";
            // The client area is scaled too, so the 560 x 676 design size grows with DPI along
            // with the controls inside it.
            ClientSize = new Size((int)(560 * scale), (int)(676 * scale));
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = Color.FromArgb(24, 26, 30);
            ForeColor = Color.FromArgb(230, 235, 235);
            Font = new Font("微软雅黑", 9f);

            lblTitle = new Label();
            lblTitle.Text = "布嘎 · 语音桌面助手";
            lblTitle.Font = new Font("微软雅黑", 15f, FontStyle.Bold);
            lblTitle.ForeColor = Color.FromArgb(61, 245, 176);
            SetScaledBounds(lblTitle, 24, 20, 500, 34);
            Controls.Add(lblTitle);

            lblSub = new Label();
            lblSub.Text = "按住 Ctrl+Alt+空格 说话，松手就干活。\n自带运行环境，不用另装 Python。";
            lblSub.ForeColor = Color.FromArgb(150, 160, 160);
            SetScaledBounds(lblSub, 26, 58, 500, 46);
            Controls.Add(lblSub);

            Label lblPath = new Label();
            lblPath.Text = "安装到：";
            SetScaledBounds(lblPath, 26, 120, 70, 22);
            Controls.Add(lblPath);

            txtPath = new TextBox();
            txtPath.Text = DefaultDir;
            SetScaledBounds(txtPath, 100, 117, 320, 24);
            txtPath.BackColor = Color.FromArgb(34, 37, 42);
            txtPath.ForeColor = Color.FromArgb(230, 235, 235);
            txtPath.BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(txtPath);

            Button btnBrowse = new Button();
            btnBrowse.Text = "浏览";
            SetScaledBounds(btnBrowse, 430, 116, 62, 26);
            btnBrowse.FlatStyle = FlatStyle.Flat;
            btnBrowse.FlatAppearance.BorderColor = Color.FromArgb(70, 80, 80);
            btnBrowse.BackColor = Color.FromArgb(34, 37, 42);
            // The dialog starts at the typed folder only when that folder exists. Cancelling
            // leaves the text unchanged.
            btnBrowse.Click += delegate {
                using (var fb = new FolderBrowserDialog()) {
                    fb.Description = "选择安装位置";
                    if (Directory.Exists(txtPath.Text)) fb.SelectedPath = txtPath.Text;
                    if (fb.ShowDialog() == DialogResult.OK) txtPath.Text = fb.SelectedPath;
                }
            };
            Controls.Add(btnBrowse);

            chkDesktop = new CheckBox();
            chkDesktop.Text = "在桌面创建快捷方式";
            chkDesktop.Checked = true;
            SetScaledBounds(chkDesktop, 100, 152, 300, 22);
            Controls.Add(chkDesktop);

            chkStartup = new CheckBox();
            chkStartup.Text = "开机自动启动（可选）";
            SetScaledBounds(chkStartup, 100, 176, 300, 22);
            Controls.Add(chkStartup);

            chkRun = new CheckBox();
            chkRun.Text = "安装完成后立即运行布嘎";
            chkRun.Checked = true;
            SetScaledBounds(chkRun, 100, 200, 300, 22);
            Controls.Add(chkRun);

            chkOffline = new CheckBox();

            // ---- 「赋能」选项：让布嘎有脑子 ----
            Label lblBrain = new Label();
            lblBrain.Text = "让布嘎怎么「思考」？（本机功能如开程序/音量/算数/建文件，任何选项都不用联网）";
            lblBrain.ForeColor = Color.FromArgb(160,170,175);
            SetScaledBounds(lblBrain, 26, 236, 500, 22);
            Controls.Add(lblBrain);

            // Checked by default, so no model is installed unless the user picks the second
            // option.
            rbLocal = new RadioButton();
            rbLocal.Text = "① 只用本机功能（不装任何模型，最省事，130MB）";
            rbLocal.Checked = true;
            SetScaledBounds(rbLocal, 40, 262, 480, 22);
            Controls.Add(rbLocal);

            rbOffline = new RadioButton();
            rbOffline.Text = "② 再装一个离线 AI（下载量看下面档位，断网也能问答，不用填 Key）";
            SetScaledBounds(rbOffline, 40, 288, 500, 22);
            Controls.Add(rbOffline);

            rbKey = new RadioButton();
            rbKey.Text = "③ 我用自己的 API Key（装完在右键「AI 接口设置」里填，回答质量最好）";
            SetScaledBounds(rbKey, 40, 314, 500, 22);
            Controls.Add(rbKey);

            lblModelHint = new Label();
            lblModelHint.Text = "本地模型档位（吃不准就选「标准」）：";
            lblModelHint.ForeColor = Color.FromArgb(160,170,175);
            SetScaledBounds(lblModelHint, 40, 344, 300, 22);
            Controls.Add(lblModelHint);

            cmbModel = new ComboBox();
            cmbModel.DropDownStyle = ComboBoxStyle.DropDownList;
            // These six entries line up one for one with the tag array in ModelArg; adding,
            // removing or reordering one here needs the same change there.
            cmbModel.Items.AddRange(new object[]{
                "极简 qwen2.5:0.5b（0.4G，核显/低配）",
                "轻量 qwen2.5:1.5b（1G，核显推荐）",
                "标准 qwen2.5:3b（2G，6G显存以上）",
                "进阶 qwen2.5:7b（4.7G，8G显存）",
                "高性能 qwen2.5:14b（9G，12-16G显存）",
                "顶级 qwen2.5:32b（20G，24G显存 4090/5090）"});
            // Index 2 is also ModelArg's fallback, so the default shown and the default used when
            // nothing valid is selected agree.
            cmbModel.SelectedIndex = 2;
            SetScaledBounds(cmbModel, 40, 368, 420, 26);
            Controls.Add(cmbModel);

            // Adds /vision to the script arguments when checked; like the combo box, it only has
            // an effect when the offline option is chosen.
            chkVision = new CheckBox();
            chkVision.Text = "同时装一个看图模型（+3.2GB，能让它看懂屏幕画面）";
            chkVision.ForeColor = Color.FromArgb(170,180,185);
            chkVision.BackColor = Color.Transparent;
            chkVision.Checked = false;
            SetScaledBounds(chkVision, 40, 400, 470, 26);
            Controls.Add(chkVision);

            Label lblBrainTip = new Label();
            lblBrainTip.Text = "选①现在就能用；想让它回答复杂问题，随时可以右键补装离线 AI 或填 Key。";
            lblBrainTip.ForeColor = Color.FromArgb(120,130,135);
            SetScaledBounds(lblBrainTip, 40, 434, 500, 22);
            Controls.Add(lblBrainTip);

            // Runs from 0 to 100. DoInstall fills it by bytes unpacked, not by file count.
            bar = new ProgressBar();
            SetScaledBounds(bar, 26, 466, 500, 12);
            bar.Style = ProgressBarStyle.Continuous;
            Controls.Add(bar);

            lblStatus = new Label();
            lblStatus.Text = "准备就绪";
            lblStatus.ForeColor = Color.FromArgb(150, 160, 160);
            SetScaledBounds(lblStatus, 26, 484, 500, 22);
            Controls.Add(lblStatus);

            btnInstall = new Button();
            btnInstall.Text = "开始安装";
            SetScaledBounds(btnInstall, 330, 520, 100, 32);
            btnInstall.FlatStyle = FlatStyle.Flat;
            btnInstall.BackColor = Color.FromArgb(31, 169, 122);
            btnInstall.ForeColor = Color.White;
            btnInstall.FlatAppearance.BorderSize = 0;
            // StartInstall checks the folder before it disables anything.
            btnInstall.Click += delegate { StartInstall(); };
            Controls.Add(btnInstall);

            btnCancel = new Button();
            btnCancel.Text = "取消";
            SetScaledBounds(btnCancel, 438, 520, 96, 32);
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.FlatAppearance.BorderColor = Color.FromArgb(70, 80, 80);
            btnCancel.BackColor = Color.FromArgb(34, 37, 42);
            // Closing the form this way is only possible while no install is running, because
            // StartInstall disables this button.
            btnCancel.Click += delegate { Close(); };
            Controls.Add(btnCancel);
        }

        /// <summary>
        /// Can be called from the worker thread. Off the UI thread it queues itself with
        /// BeginInvoke and returns without waiting, so the label may change a moment after the
        /// call.
        /// </summary>
        void SetStatus(string s) {
            if (InvokeRequired) { BeginInvoke(new Action<string>(SetStatus), s); }
            else lblStatus.Text = s;
        }
        /// <summary>
        /// Moves to the UI thread the same way as SetStatus, then clamps to 0..100, because
        /// assigning a value outside the bar's range throws.
        /// </summary>
        void SetProgress(int v) {
            if (InvokeRequired) { BeginInvoke(new Action<int>(SetProgress), v); }
            else {
                if (v < 0) v = 0; if (v > 100) v = 100;
                bar.Value = v;
            }
        }

        void StartInstall()
        {
            // Checkbox states and the model choice are read here on the UI thread and passed to the
            // worker as plain values. The folder is created before any control is disabled, so a bad
            // path is reported while the form is still usable.
            string dir = txtPath.Text.Trim();
            // Read here rather than in DoInstall, because WinForms controls must only be touched
            // from the thread that created them.
            bool desk = chkDesktop.Checked, startup = chkStartup.Checked, run = chkRun.Checked, offline = rbOffline.Checked;
            // For example, the third combo entry with the vision box checked gives the tag at
            // index 2 followed by " /vision".
            string modelArgs = ModelArg() + (chkVision != null && chkVision.Checked ? " /vision" : "");
            if (dir.Length == 0) { MessageBox.Show("请填写安装位置"); return; }
            // CreateDirectory succeeds on a folder that already exists, so reinstalling into the
            // same place passes; only a path that cannot be created stops here.
            try { Directory.CreateDirectory(dir); } catch (Exception ex) { MessageBox.Show("这个位置写不进去：\n" + ex.Message); return; }

            // Disabling the buttons keeps a second worker thread from starting while the first one
            // runs.
            btnInstall.Enabled = false; btnCancel.Enabled = false; txtPath.Enabled = false;
            chkDesktop.Enabled = false; chkStartup.Enabled = false; chkRun.Enabled = false;

            // Marked as a background thread, so closing the form ends the process even if
            // unpacking is still under way.
            Thread t = new Thread(delegate() { DoInstall(dir, desk, startup, run, offline, modelArgs); });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It unpacks the archive, creates the optional shortcuts, may
        /// start the offline-AI script, writes the uninstall entry and then reports back on the UI
        /// thread. An exception while reading or unpacking reaches the catch, which shows the
        /// message and re-enables the buttons so the user can try again.
        /// </summary>
        void DoInstall(string dir, bool desk, bool startup, bool run, bool offline, string modelArgs)
        {
            try {
                SetStatus("正在释放程序文件…");
                Assembly asm = Assembly.GetExecutingAssembly();
                // The name must match the one the archive was embedded under; a missing resource
                // comes back as null instead of throwing, hence the check.
                Stream zipStream = asm.GetManifestResourceStream("payload.zip");
                if (zipStream == null) throw new Exception("安装包损坏：找不到程序数据");

                // A first pass sums the uncompressed sizes so progress can be shown as a share of
                // bytes. An empty archive sets total to 1 to avoid dividing by zero.
                long total = 0;
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read)) {
                    foreach (var entry in archive.Entries) total += entry.Length;
                    if (total <= 0) total = 1;

                    long done = 0;
                    foreach (var entry in archive.Entries) {
                        // Zip names use forward slashes, and converting them keeps the folder
                        // layout. Names ending in a separator are folder entries with no data, so
                        // they are skipped.
                        string rel = entry.FullName.Replace('/', '\\');
                        if (rel.EndsWith("\\")) continue;
                        string fp = Path.Combine(dir, rel);
                        // Each parent folder is created on demand, since an archive need not
                        // contain explicit folder entries.
                        Directory.CreateDirectory(Path.GetDirectoryName(fp));
                        using (Stream es = entry.Open())
                        using (FileStream fs = new FileStream(fp, FileMode.Create, FileAccess.Write)) {
                            byte[] buf = new byte[128 * 1024];
                            int n;
                            while ((n = es.Read(buf, 0, buf.Length)) > 0) {
                                fs.Write(buf, 0, n);
                                done += n;
                                // For example, with 200 MB in total and 50 MB written, this
                                // reports 25. The multiplication is done in long before dividing,
                                // so large sizes do not overflow int.
                                SetProgress((int)(done * 100 / total));
                            }
                        }
                    }
                }

                // The archive is expected to hold this executable at its root; the shortcuts and
                // the uninstall icon point at it.
                string exePath = Path.Combine(dir, "布嘎.exe");

                SetStatus("正在创建快捷方式…");
                if (desk) MakeShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎.lnk"), exePath, dir);
                if (startup) MakeShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "布嘎.lnk"), exePath, dir);

                string docx = Path.Combine(dir, "布嘎使用教程.docx");
                // The tutorial is copied to the desktop only when the desktop shortcut was chosen.
                // An earlier copy is overwritten, and a failed copy is ignored.
                if (desk && File.Exists(docx)) {
                    try { File.Copy(docx, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎使用教程.docx"), true); } catch { }
                }

                string offBat = Path.Combine(dir, "安装离线AI.bat");
                if (offline && File.Exists(offBat)) MakeShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎-安装离线AI.lnk"), offBat, dir);

                // Runs through cmd /c, for example the quoted script path followed by the tag and,
                // if chosen, /vision. With shell execute the script opens in its own console
                // window and is not waited for.
                if (offline && File.Exists(offBat)) {
                    try {
                        var psi = new System.Diagnostics.ProcessStartInfo();
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/c \"" + offBat + "\" " + modelArgs;
                        psi.WorkingDirectory = dir;
                        psi.UseShellExecute = true;
                        System.Diagnostics.Process.Start(psi);
                    } catch { }
                }
                // Written only after the files and shortcuts, so a failure while unpacking leaves
                // no uninstall entry behind.
                WriteUninstallEntry(dir, exePath);
                SetStatus("安装完成");
                SetProgress(100);

                // Failures when starting the program are ignored, so they never turn a finished
                // install into an error.
                if (run) { try { System.Diagnostics.Process.Start(exePath); } catch { } }
                // The closing message and Close run on the UI thread; the form closes only after
                // the user dismisses the message box.
                this.BeginInvoke(new Action(delegate {
                    MessageBox.Show("布嘎 安装完成！\n\n安装位置：" + dir + "\n\n用法：按住 Ctrl+Alt+空格 说话，松手执行。\n点一下小球可以展开面板打字。\n右键小球有菜单（换形态、换颜色、换热键）。" + (offline ? "\n\n离线 AI 正在另一个窗口安装，装完会提示你重启布嘎。" : ""), "安装完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.Close();
                }));
            } catch (Exception ex) {
                // The delegate captures ex and shows it on the UI thread.
                this.BeginInvoke(new Action(delegate {
                    MessageBox.Show("安装失败：\n" + ex.Message, "布嘎", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    btnInstall.Enabled = true; btnCancel.Enabled = true; SetStatus("安装失败");
                }));
            }
        }

        // "静默安装"：不弹窗，安装完即退。/D=指定目录 /OFFLINE=顺带创建离线AI安装快捷方式
        public static bool Silent(string[] args)
        {
            // Same default as DefaultDir. A /D= argument replaces it with its surrounding quotes
            // trimmed, and the last /D= given wins.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\布嘎");
            foreach (string a in args) {
                if (a.StartsWith("/D=")) dir = a.Substring(3).Trim('"');
            }
            // 日志记到 exe 所在目录（静默模式不弹窗，出错看这里）
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "安装日志.txt");
            // Each line is appended with a time stamp. Errors while logging are swallowed so they
            // can never stop the install.
            Action<string> Log = delegate(string m) { try { File.AppendAllText(logPath, DateTime.Now.ToString("HH:mm:ss") + "  " + m + Environment.NewLine); } catch { } };
            Log("=== 开始静默安装 dir=" + dir);
            try {
                Assembly asm = Assembly.GetExecutingAssembly();
                Log("程序集：" + asm.Location);
                Log("资源：" + string.Join(",", asm.GetManifestResourceNames()));
                using (Stream zipStream = asm.GetManifestResourceStream("payload.zip"))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read)) {
                    // Unlike DoInstall, nothing reports progress here, and ExtractToFile with
                    // overwrite set to true replaces existing files.
                    foreach (var entry in archive.Entries) {
                        string rel = entry.FullName.Replace('/', '\\');
                        if (rel.EndsWith("\\")) continue;
                        string fp = Path.Combine(dir, rel);
                        Directory.CreateDirectory(Path.GetDirectoryName(fp));
                        entry.ExtractToFile(fp, true);
                    }
                }
                string exePath = Path.Combine(dir, "布嘎.exe");
                // Silent mode always makes the desktop shortcut and copies the tutorial; it never
                // creates a startup shortcut or starts the program.
                MakeShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎.lnk"), exePath, dir);
                string docx = Path.Combine(dir, "布嘎使用教程.docx");
                if (File.Exists(docx)) { try { File.Copy(docx, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎使用教程.docx"), true); } catch { } }
                bool offline = false;
                // /OFFLINE, in any case, only adds a desktop shortcut to the script; unlike the
                // dialog path, it does not run the script.
                foreach (string a in args) { if (a.Equals("/OFFLINE", StringComparison.OrdinalIgnoreCase)) offline = true; }
                string offBat = Path.Combine(dir, "安装离线AI.bat");
                if (offline && File.Exists(offBat)) MakeShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "布嘎-安装离线AI.lnk"), offBat, dir);
                WriteUninstallEntry(dir, exePath);
                // The OK or FAIL prefix on standard output lets a calling script tell the two
                // outcomes apart; Main ignores the return value.
                Console.WriteLine("OK " + dir);
                return true;
            } catch (Exception ex) {
                // 静默模式失败也要留证据（写到 exe 目录）
                try { File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "安装失败日志.txt"), DateTime.Now + "\n" + ex.ToString()); } catch { }
                Console.WriteLine("FAIL " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Late-binds to the WScript.Shell COM object, so no interop assembly is needed.
        /// CreateShortcut returns a shortcut object whose properties are set by name, and Save
        /// writes it to the .lnk path, taking the icon from the target's first icon. Any failure,
        /// including a missing COM class, is swallowed, so a shortcut may silently not appear.
        /// </summary>
        static void MakeShortcut(string lnk, string target, string workDir) {
            try {
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                object sc = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
                Type scType = sc.GetType();
                scType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { target });
                scType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { workDir });
                scType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { target + ",0" });
                scType.InvokeMember("Description", BindingFlags.SetProperty, null, sc, new object[] { "布嘎 · 语音桌面助手" });
                scType.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
            } catch { }
        }

        /// <summary>
        /// Registers the program under the current user's Uninstall key, where Windows reads
        /// per-user entries for its installed-programs list. CreateSubKey opens the key if it
        /// already exists, so a reinstall overwrites the values. NoModify and NoRepair set to 1
        /// hide the change and repair actions, and all errors are swallowed.
        /// </summary>
        static void WriteUninstallEntry(string dir, string exe) {
            try {
                string keyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\布嘎";
                var k = Registry.CurrentUser.CreateSubKey(keyName);
                if (k == null) return;
                k.SetValue("DisplayName", "布嘎 · 语音桌面助手");
                k.SetValue("DisplayIcon", exe);
                k.SetValue("InstallLocation", dir);
                k.SetValue("DisplayVersion", "1.0");
                k.SetValue("Publisher", "布嘎");
                string unbat = Path.Combine(dir, "卸载.bat");
                // The uninstall command is the quoted path of a script expected in the install
                // folder; the quotes keep spaces in the path intact.
                k.SetValue("UninstallString", "\"" + unbat + "\"");
                k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                k.Close();
            } catch { }
        }

        /// <summary>
        /// WinForms dialogs such as the folder browser, and the COM shortcut calls, need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            // Must run before any window is created, or DpiX reads the virtualized 96 and scale stays
            // 1. shcore.dll is missing before Windows 8.1, so failure is ignored.
            try { SetProcessDpiAwareness(1); } catch { }
            bool isSilent = false;
            // /S anywhere in the arguments, in any case, selects silent mode; Silent reads the
            // other arguments itself.
            foreach (string a in args) if (a.Equals("/S", StringComparison.OrdinalIgnoreCase)) isSilent = true;
            if (isSilent) {
                Silent(args);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm());
        }
    }
}
