/*
 * Edits the settings file through a fixed-size Windows Forms dialog. The constructor loads a
 * ConfigData, falling back to a fresh one if loading throws, and copies each value into a control.
 * OnSave copies every control back into that same object, validates and writes it through Store,
 * and may then register the player name with the server. Row places controls at a shared vertical
 * cursor, so the order of Row calls is the order on screen. OnApply can fill the key box with a
 * newly obtained key, but that key reaches the file only when Save is pressed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using ConfigDLL;
using NetMatchingClient;
using NetMatchingClientTools;

namespace ConfigTool
{
	// GameConfig.dat の設定ツール。キー設定は編集せず、ConfigData の値をそのまま保存する。
	public class ConfigForm : Form
	{
		// 名前の上限（UTF-16で16バイト=8文字、ConfigFunctions.Load と同じ）
		public const int NameMax = 16;

		/// <summary>
		/// Loaded once and written back whole, so fields that have no control in the dialog keep
		/// their loaded values across a save.
		/// </summary>
		ConfigData data;
		TextBox name = new TextBox { Width = 200 }, serial = new TextBox { Width = 200 };
		CheckBox fullScreen = new CheckBox { Width = 400 }, bgm = new CheckBox { Width = 200 }, se = new CheckBox { Width = 200 }, sendInfo = new CheckBox { Width = 400 };
		// 音量はSEが /40 で 1.0 になる 40 まで
		NumericUpDown bgmVolume = new NumericUpDown { Maximum = 40, Width = 60 }, seVolume = new NumericUpDown { Maximum = 40, Width = 60 };
		/// <summary>
		/// Vertical cursor for Row. It starts at 12 and grows by 32 per row, so the six setting
		/// rows sit at 12, 44, 76, 108, 140 and 172.
		/// </summary>
		int y = 12;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new ConfigForm());
		}

		// 名前を確かめて保存する。保存できなかったときは利用者に見せる文を返す。
		public static string Store(ConfigData data, string filename)
		{
			// Returns null on success. On a rejected name nothing is written, and an exception
			// thrown by Save is not caught here.
			if (!ConfigFunctions.CheckName(data, NameMax)) return "プレイヤー名は1～8文字で入力してください。";
			ConfigFunctions.Save(data, filename);
			return null;
		}

		public ConfigForm()
		{
			try {
				data = ConfigFunctions.Load(ConfigData.FileName);
			} catch (Exception) {
				data = new ConfigData();
			}
			Text = "東方蟒酒宴～Age of Ethanols～ 設定";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			ClientSize = new Size(440, 250);

			Row(new Label { Text = "プレイヤー名", Width = 100 }, name);
			name.Text = data.PlayerName;
			var apply = new Button { Text = "新規取得", Width = 95 };
			apply.Click += OnApply;
			Row(new Label { Text = "認証キー", Width = 100 }, serial, apply);
			serial.Text = data.Serial;
			Row(fullScreen);
			fullScreen.Text = "全画面で起動する";
			fullScreen.Checked = data.IsFullScreen;
			Row(bgm, new Label { Text = "音量", Width = 40 }, bgmVolume);
			bgm.Text = "BGMを再生する";
			bgm.Checked = data.PlayBGM;
			// Clamped because NumericUpDown.Value throws for values outside 0 to 40. A stored 55
			// shows as 40, and -3 shows as 0.
			bgmVolume.Value = Math.Min(Math.Max(data.BGMVolume, 0), 40);
			Row(se, new Label { Text = "音量", Width = 40 }, seVolume);
			se.Text = "効果音を再生する";
			se.Checked = data.PlaySE;
			seVolume.Value = Math.Min(Math.Max(data.SEVolume, 0), 40);
			Row(sendInfo);
			sendInfo.Text = "動作環境の情報（OS・CPU・GPU・メモリ）を送信する";
			sendInfo.Checked = data.SendsUserInformation == true;
			var save = new Button { Text = "保存", Width = 95 };
			var cancel = new Button { Text = "キャンセル", Width = 95 };
			save.Click += OnSave;
			cancel.Click += (s, e) => Close();
			// The extra 10 pixels put the button row at y 214. The blank 212-wide label pushes
			// Save to x 232 and Cancel to x 335, ending at 430 inside the 440-wide client area.
			y += 10;
			Row(new Label { Width = 212 }, save, cancel);
			AcceptButton = save;
			CancelButton = cancel;
		}

		// 一行に左から並べる
		void Row(params Control[] controls)
		{
			int x = 12;
			foreach (var c in controls) {
				c.SetBounds(x, y, c.Width, 24);
				Controls.Add(c);
				x += c.Width + 8;
			}
			y += 32;
		}

		void OnSave(object sender, EventArgs e)
		{
			data.PlayerName = name.Text;
			data.Serial = serial.Text.Trim();
			data.IsFullScreen = fullScreen.Checked;
			data.PlayBGM = bgm.Checked;
			data.BGMVolume = (int)bgmVolume.Value;
			data.PlaySE = se.Checked;
			data.SEVolume = (int)seVolume.Value;
			data.SendsUserInformation = sendInfo.Checked;
			// On a validation failure the warning is shown and the dialog stays open with nothing
			// written.
			string error = Store(data, ConfigData.FileName);
			if (error != null) {
				MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Registration runs only after the file is written. An empty answer from setNick is
			// shown as a connection failure, and the dialog closes whatever the answer was.
			if (data.Serial != "") {
				// 認証キーがあればアカウント名をサーバーに登録する
				Core.Instance.setSerial(data.Serial);
				string answer = Account.Instance.setNick(data.PlayerName);
				MessageBox.Show(answer != "" ? answer : "サーバーに接続できませんでした。", "アカウント名の登録");
			}
			MessageBox.Show("設定を保存しました。", Text);
			Close();
		}

		void OnApply(object sender, EventArgs e)
		{
			var core = Core.Instance;
			// When setSerial returns true for the typed key, no new key is requested.
			if (core.setSerial(serial.Text.Trim())) {
				MessageBox.Show("認証キーは設定済みです。", "認証キーの取得");
				return;
			}
			string message;
			// The wait cursor is restored in finally, so it is reset even when Apply throws.
			Cursor = Cursors.WaitCursor;
			try {
				new ApplyForSerial().Apply(name.Text);
				serial.Text = core.getSerial();
				message = core.hasSerial() ? "認証キーを取得しました。\n「保存」で設定を保存してください。" : "認証キーを取得できませんでした。";
			} catch (Exception ex) {
				message = "認証キーを取得できませんでした。\n" + ex.Message;
				// サーバーが断ったときはその返答を見せる
				var response = (ex as WebException)?.Response;
				if (response != null) {
					using (var reader = new StreamReader(response.GetResponseStream())) message += "\n" + reader.ReadToEnd();
				}
			} finally {
				Cursor = Cursors.Default;
			}
			MessageBox.Show(message, "認証キーの取得");
		}
	}
}
