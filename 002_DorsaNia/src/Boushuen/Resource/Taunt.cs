/*
 * Loads the taunt sound container lazily on the first Play call. After that, it looks up a sound
 * by the cleaned chat text for each call.
 */
using umw;

namespace DorsaNia.Resource
{
    /// <summary>
    /// 定型チャット（番号など）に対応する挑発ボイス。Sound/Taunt/Taunt.xml（SE.xml と同じ形式、Name が定型文）
    /// </summary>
    static class Taunt
    {
        const string TauntPath = "Sound/Taunt/Taunt.xml";

        static bool loaded = false;
        static StaticSoundContainer sounds;

        /// <summary>チャットが定型文ならボイスを鳴らして true を返す</summary>
        public static bool Play(string chatText)
        {
            if (!loaded)
            {
                sounds = StaticSoundContainer.Create(TauntPath);
                // Set even when Create returns null, so a failed load is not retried and every
                // later call returns false.
                loaded = true;
            }
            if (sounds == null || chatText == null)
            {
                return false;
            }
            // 全体チャットの * や同盟チャットの ; は除く
            StaticSound sound = sounds.GetSound(chatText.TrimStart('*', '＊', ';').Trim());
            if (sound == null)
            {
                return false;
            }
            sound.Play(false);
            return true;
        }
    }
}
