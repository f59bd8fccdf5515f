/*
 * Main runs Exec, and when no debugger is attached it turns any escaping exception into error.txt,
 * written from the ErrorLog buffer. Exec first checks the required files and the framework, then
 * logs file sizes and environment details and loads save data, scripts and the game config. It may
 * gather hardware details into an authentication string, authenticates, starts the umw core and
 * checks the pack version. It then loads shared resources and runs the frame loop, which confines
 * the mouse to the client area each frame and updates the engine and the GC counters. After the
 * loop ends, resources are released and the save is written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;

using ConfigDLL;

namespace DorsaNia
{
    class Program
    {
        /// <summary>
        /// Copied into umw.Core.TargetFPS on every loop iteration, so a change here takes effect on
        /// the next frame and overrides any other value written to TargetFPS.
        /// </summary>
        public static int DefaultFPS = 30;

        /// <summary>
        /// Matches the Win32 RECT layout of four ints in left, top, right, bottom order, so
        /// GetWindowRect can fill it directly; the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Win32Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Fills rect with the window's outer bounds in screen coordinates, border and title bar
        /// included; the caller ignores the return value.
        /// </summary>
        [DllImport("User32.Dll", EntryPoint = "GetWindowRect")]
        private static extern int GetWindowRect(
            IntPtr hWnd,
            out Win32Rect rect
        );

        // 使用しているファイルのフォルダ構造を定義
        static void InitFilePath()
        {
            // Registers the three data packs with their keys; this must run before the first
            // umw.FileManager read, which is the Version.txt check in Exec.
            umw.FileManager.SetRootDirectories(
                new umw.PathAndKey("Data02.pack", "PACK_KEY_PLACEHOLDER"),
                new umw.PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
                new umw.PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER")
            );
        }

        [STAThread]
        static void Main(string[] args)
        {
            // デバッグ時には、アプリケーション内で未ハンドルの例外
            // はキャッチしない
            if (Debugger.IsAttached)
            {
                // With a debugger attached, exceptions are left to propagate, so the debugger
                // stops where they are thrown.
                Exec(args);
                return;
            }

            // 以下の処理が実行されるのは、デバッグ時に例外を発生
            // させていない場合のみ
            try
            {
                Exec(args);
            }
            catch (Exception ex)
            {
                // Releases the mouse confinement set by the main loop first, so the user can reach
                // the message boxes.
                Cursor.Clip = new System.Drawing.Rectangle(0, 0, 0, 0);
                MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
                try
                {
                    // The exception text is appended after whatever Exec already logged (version,
                    // file sizes, OS, framework results), and the whole buffer goes to error.txt
                    // in the current working directory.
                    ErrorLog.WriteLine(ex.ToString());
                    ErrorLog.WriteLine();

                    File.WriteAllLines("error.txt", ErrorLog.GetLog());
                    MessageBox.Show("error.txt にログを書き込みました。Dorsarexの掲示板かメールに送信お願いします。");
                }
                catch
                {
                    // A failure while writing the log only shows this message; the original
                    // exception is not rethrown and the process ends.
                    MessageBox.Show("error.txt に書き込むことができません。");
                }
            }
        }

        private static void Exec(string[] args)
        {
            // アプリケーションのバージョン
            String appVersion = string.Empty;
            // This string is written to the log and passed to umw.Core.Initialize.
            appVersion = "東方蟒酒宴～Age of Ethanols～ 1.23";

            // 実行ファイル位置の取得
            var a = Assembly.GetEntryAssembly();
            // Every path below is built next to the executable, while the replay folder and
            // error.txt use paths relative to the working directory.
            var exePath = a.Location;

            // エラー確認用にファイル情報をログファイルに書き込む
            var prog = Path.GetDirectoryName(exePath) + "/" + "Boushuen.exe";
            var conf = Path.GetDirectoryName(exePath) + "/" + "ConfigTool.exe";
            var gconf = Path.GetDirectoryName(exePath) + "/" + "GameConfig.dat";
            var umwPath = Path.GetDirectoryName(exePath) + "/" + "umw.dll";
            var umwU = Path.GetDirectoryName(exePath) + "/" + "umw_unmanaged.dll";
            var data0 = Path.GetDirectoryName(exePath) + "/" + "Data00.pack";
            var data1 = Path.GetDirectoryName(exePath) + "/" + "Data01.pack";
            var data2 = Path.GetDirectoryName(exePath) + "/" + "Data02.pack";
            var ipython = Path.GetDirectoryName(exePath) + "/" + "IronPython.dll";
            var sound = Path.GetDirectoryName(exePath) + "/" + "Plugin/Sound/" + "OggVorbis.dll";

            // Without GameConfig.dat, the configuration tool is started and Exec returns before
            // anything is loaded.
            if (!File.Exists(gconf))
            {
                MessageBox.Show("「GameConfig.dat」が見つかりません。\n「ConfigTool.exe」を起動し、設定を行ってください。");
                Process.Start(conf);
                return;
            }

            // .NetFramework 4.0
            if (CheckDotNetFramework40.IsInstalled() == false)
            {
                MessageBox.Show(".NetFramework4.0がインストールされていません。\n.NetFrameworkの最新版をインストールするようお願いします。");
                return;
            }

            // Data00.pack and Data01.pack must both exist here; Data02.pack is only logged below,
            // not required.
            if (!File.Exists(data0))
            {
                System.Windows.Forms.MessageBox.Show("パッチファイルは製品版に上書きして使用してください。");
                return;
            }

            if (!File.Exists(data1))
            {
                System.Windows.Forms.MessageBox.Show("先に1.xx→1.20パッチを適用してから、その後にこのパッチを適用してください。");
                return;
            }



            // Logs each path as found with its size in bytes, or as not found; a missing file is
            // recorded, not treated as an error.
            Action<String> r = (String s) =>
                {
                    if (System.IO.File.Exists(s))
                    {
                        var fi = new System.IO.FileInfo(s);
                        ErrorLog.WriteLine(System.IO.Path.GetFileName(s) + " is found. FileSize = " + fi.Length + ".");
                    }
                    else
                    {
                        ErrorLog.WriteLine(System.IO.Path.GetFileName(s) + " is not found.");
                    }
                };

            // The log starts with the version, then the file list, OS and framework results, so
            // that error.txt carries them if a later step throws.
            ErrorLog.WriteLine("Application Version = " + appVersion);
            ErrorLog.WriteLine();

            r(prog);
            r(conf);
            r(gconf);
            r(umwPath);
            r(umwU);
            r(data0);
            r(data1);
            r(data2);
            r(ipython);
            r(sound);

            ErrorLog.WriteLine();
            ErrorLog.WriteLine("OS = " + Environment.OSVersion);
            ErrorLog.WriteLine();

            // Records zy.Environment.IsInstalled for the 4.0 client and full profiles as extra
            // diagnostics; the results do not affect startup.
            Action<zy.Environment.FrameworkVersion> r2 =
                (zy.Environment.FrameworkVersion v) =>
                {
                    ErrorLog.WriteLine(v.ToString() + " = " + zy.Environment.IsInstalled(v));
                };
            r2(zy.Environment.FrameworkVersion.DotNetFramework40Client);
            r2(zy.Environment.FrameworkVersion.DotNetFramework40Full);

            ErrorLog.WriteLine();

            // リプレイファイルフォルダの作成
            System.IO.Directory.CreateDirectory("replay");

            // セーブデータの読み込み
            SaveData.Load();

            // Pythonスクリプト読み込み
            ScriptManager.Initialize();

            // マウスは非表示
            Cursor.Hide();

            // ゲーム設定の読み込み
            SystemData.LoadGameConfig(gconf);

            // 初期化処理
            string firststring = string.Empty;
            string osInfo = string.Empty;
            string windowsName = string.Empty;
            string displayInfo = string.Empty;
            string memoryInfo = string.Empty;

            // Hardware details are gathered only when the config allows sending user information;
            // otherwise every part stays empty and the key passed to authAccount is ";;;".
            if (SystemData.cdata.SendsUserInformation == true)
            {
                // Any WMI or parsing failure is swallowed; the parts filled before it are kept and
                // startup continues.
                try
                {
                    // The OS version string followed by "(64)" or "(32)".
                    osInfo += Environment.OSVersion;
                    if (Environment.Is64BitOperatingSystem)
                        osInfo += "(64)";
                    else
                        osInfo += "(32)";
                    {
                        // Only the Name of the first Win32_Processor result is kept; the break
                        // leaves the loop after one object.
                        var win32_1 = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                        foreach (System.Management.ManagementObject obj in win32_1.Get())
                        {
                            windowsName += obj.Properties["Name"].Value.ToString();
                            break;
                        }

                        // Takes the Caption of the first video controller only: the inner loop
                        // scans its properties for Caption, and the outer break stops after one
                        // controller.
                        var win32_2 = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                        foreach (System.Management.ManagementObject obj in win32_2.Get())
                        {
                            foreach (System.Management.PropertyData property in obj.Properties)
                            {
                                if (property.Name == "Caption")
                                {
                                    displayInfo += property.Value.ToString();
                                    break;
                                }
                            }
                            break;
                        }

                        var win32_3 = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                        foreach (System.Management.ManagementObject obj in win32_3.Get())
                        {
                            // TotalVisibleMemorySize is given in kilobytes; dividing by 1000 gives
                            // a rough megabyte figure, e.g. 8388608 becomes 8388.
                            var a2 = obj.Properties["TotalVisibleMemorySize"].Value;
                            var value = int.Parse(a2.ToString());
                            memoryInfo += (value / 1000).ToString();
                            break;
                        }



                        for (int i = 0; i < 5; i++)
                        {
                            firststring = firststring.Replace("\t", " ");
                            firststring = firststring.Replace("\r", " ");
                            firststring = firststring.Replace("　", " ");
                            firststring = firststring.Replace("  ", " ");
                            firststring = firststring.Replace("  ", " ");
                        }
                    }
                }
                catch
                {

                }
            }


            // キー情報=[OS情報];[プロセッサ情報];[グラフィックボード情報];[メモリ容量情報]
            firststring = osInfo + ";" + windowsName + ";" + displayInfo + ";" + memoryInfo;

            // NetMatching認証
            {
                // 認証キーの確認
                if (NetMatchingClient.Core.Instance.hasSerial() == false)
                {
                    // The cursor is shown so the dialog can be answered, and hidden again if the
                    // user declines.
                    Cursor.Show();
                    var btn = MessageBox.Show("認証キーが設定されていません。\n認証キーが設定されていない場合、オートマッチおよびレート値を使用できません。\nConfigTool.exe を起動して認証キーを設定しますか？\n※新規認証キーの取得にはインターネットへの接続が必要です。\n", "認証キーが未設定", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // Yes opens the configuration tool and ends the game; No continues without a
                    // key.
                    if (btn == DialogResult.Yes)
                    {
                        Process.Start(conf);
                        return;
                    }

                    Cursor.Hide();
                }
                else
                {
                    // 認証の実行
                    if (NetMatchingClient.Account.Instance.authAccount(firststring) == false)
                    {
                        // Reached when authAccount rejects the hardware key string built above;
                        // this gives the same choice as the missing-key case.
                        Cursor.Show();
                        var btn = MessageBox.Show("アカウント認証に失敗しました。\nアカウント名と認証キーが正しく設定されていない場合、オートマッチおよびレート値を使用できません。\nConfigTool.exe を起動してアカウント名と認証キーを設定しますか？\n※アカウント名及びシリアルの設定にはインターネットへの接続が必要です。\n", "認証に失敗しました", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (btn == DialogResult.Yes)
                        {
                            Process.Start(conf);
                            return;
                        }

                        Cursor.Hide();
                    }
                }
            }
            {
                // Starts the engine with appVersion and an 800 by 600 size; on failure Exec
                // returns without calling FinalizeCore.
                bool success = umw.Core.Initialize(appVersion, new umw.Point2D(800, 600), false);
                if (success == false)
                {
                    MessageBox.Show("初期化に失敗しました。コンポーネントが揃ってるか、動作環境を満たしているかチェックをお願いします。\n最新のDirectXがインストールされていないケースが非常に多いです。DirectX EndUserRuntimeのインストールをお願いします。");
                    return;
                }

                // The engine starts windowed and switches to full screen only when the config asks
                // for it.
                if (SystemData.cdata.IsFullScreen)
                {
                    umw.Core.ChangeScreenMode();
                }
            }

            // ファイルパスを定義する
            InitFilePath();

            // Versionを調べる
            var verstr = umw.FileManager.ReadAllLines("Version.txt");
            // The first line of Version.txt must be an integer; otherwise int.Parse throws and
            // Main's handler writes error.txt.
            int verX = int.Parse(verstr[0]);

            // バージョンを調べる
            if ((2031 - verX) % 1000 != 0)
            {
                // Reached when verX does not differ from 2031 by a multiple of 1000: 2031 or 1031
                // pass, 2030 leaves remainder 1 and fails. The core is finalized here because it
                // was already initialized.
                MessageBox.Show("ファイルパッケージのバージョンが違います。差分の当て方を間違えている可能性があります。");
                umw.Core.FinalizeCore();
                return;
            }
            else
            {
                // NetMatchingのバージョンを,2031に固定する
                NetMatchingClient.Core.Instance.version = 2031.ToString();
            }

            // 共通リソースの捕捉

            // 共通フォントの定義
            CommonResource.Font = umw.GraphicsManager.CreateFont("System/Font.sff");
            // Fonts are read through the pack paths set by InitFilePath, so they must come after
            // it.
            CommonResource.BigFont = umw.GraphicsManager.CreateFont("System/FontBig.sff");
            CommonResource.TalkingFont = umw.GraphicsManager.CreateFont("System/FontTalking.sff");

            // フレームレートは30で固定する
            umw.Core.TargetFPS = 30;

            // システムリソース
            SystemData.Initialize("System");

            // 共有リソース
            CommonResource.Initialize();

            // サウンド
            ResourceSound.Initialize();

            // 最初のシーンはロゴシーンにする

            umw.Core.AddScene(new Scene.Logo());

            // 　メインループ
            while (umw.Core.DoEvent())
            {
                // Device.Present()でコケるのでフレームをスキップする
                if (SystemData.cdata.FrameSkip == true)
                {
                    // With FrameSkip on, IsRendering flips on every iteration, so only every other
                    // frame is rendered.
                    umw.Core.IsRendering = !umw.Core.IsRendering;
                }

                // マウスを拘束する
                {
                    // Confinement applies only while the window is active, not being moved, and on
                    // an NT platform; otherwise the clip is cleared so the mouse is free while
                    // dragging or using another window.
                    if (umw.Core.IsWindowActive && umw.Core.IsWindowMoving == false && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        var rect = new Win32Rect();
                        GetWindowRect(umw.Core.WindowHandle, out rect);
                        // w is the width of one side border, e.g. outer width 816 and display 800
                        // give 8. The top edge assumes a bottom border of w and treats the rest of
                        // the extra height as title bar: top 50, bottom 689 gives 50 + (639 − 8 −
                        // 600) = 81.
                        var w = (rect.right - rect.left - umw.Core.DisplaySize.X) / 2;

                        Cursor.Clip = new System.Drawing.Rectangle(
                            rect.left + w, rect.top + (rect.bottom - rect.top - w - umw.Core.DisplaySize.Y),
                            umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
                    }
                    else
                    {
                        // An empty rectangle lifts the cursor confinement.
                        Cursor.Clip = new System.Drawing.Rectangle(0, 0, 0, 0);
                    }
                }

                // サウンドを更新する
                umw.Core.Update();

                // フレーム数を30に固定する
                umw.Core.TargetFPS = DefaultFPS;

                //GCの世代カウント表示
                GCDrawer.Update();
            }

            // 後始末をする

            // P2Pを切断する
            Scene.P2P.Disconnect();

            // バージョン差分を取得しているスレッドを強制終了する
            Version.EndGettingLatestVersion();

            // リソースを解放する
            CommonResource.Release();

            // セーブする
            SaveData.Save();

            // Python後始末
            ScriptManager.Finalize();

            // 終了
            umw.Core.FinalizeCore();

            // マウスを移動可能にする
            Cursor.Clip = new System.Drawing.Rectangle(0, 0, 0, 0);
        }
    }
}
