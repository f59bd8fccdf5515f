/*
 * Loads named streamed BGM tracks from Sound/BGM.xml into a static dictionary, and manages one
 * separate battle track read from a civilization's Config.xml. Initialize fills the dictionary;
 * SetBGM stops and replaces Battle_BGM, and ChangeBattleBGM adjusts its volume once one exists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using umw;

namespace DorsaNia
{
    class ResourceSound
    {
        /// <summary>
        /// Keyed by each entry's Name element; GetStreamSound returns null for unknown names.
        /// </summary>
        static Dictionary<string, StreamSound> m_streamSounds = new Dictionary<string, StreamSound>();

        const string PluginPath = "Plugin/Sound/";
        const string ConfigPath = "Sound/Config.xml";
        const string BGMPath = "Sound/BGM.xml";

        public static StreamSound Battle_BGM { get; private set; }

        public static StreamSound GetStreamSound(string name)
        {
            if (m_streamSounds.ContainsKey(name))
            {
                return m_streamSounds[name];
            }
            return null;
        }

        public static void Initialize()
        {
            // Sound/BGM.xml
            XmlDocument doc = Utl.CreateXmlDocument(BGMPath, true);

            // A missing BGM.xml is logged, then thrown as an exception; outside a debugger,
            // Program's Main turns it into error.txt.
            if (doc == null)
            {
                ErrorLog.WriteLine("Not found : Sound/BGM.xml");
                throw new Exception();
            }

            foreach (XmlElement sound in doc["BGM"].GetElements("BGM"))
            {
                bool hasLoop = false;
                float loopStart = 0;
                float loopEnd = 0;

                var soundName = sound["Name"].GetText();
                // Path is relative to the Sound folder.
                var soundPath = "Sound/" + sound["Path"].GetText();
                var soundVolume = sound["Volume"].GetTextAsFloat();

                // Either loop element turns looping on, and the absent one stays 0, so LoopStart
                // 12.5 alone gives SetLoop(12.5, 0).
                if (sound["LoopStart"] != null)
                {
                    hasLoop = true;
                    loopStart = sound["LoopStart"].GetTextAsFloat();
                }

                if (sound["LoopEnd"] != null)
                {
                    hasLoop = true;
                    loopEnd = sound["LoopEnd"].GetTextAsFloat();
                }

                // A repeated name replaces the earlier entry; if the new sound then comes back
                // null, that name has no entry at all.
                if (m_streamSounds.ContainsKey(soundName))
                {
                    m_streamSounds.Remove(soundName);
                }

                var streamSound = SoundManager.CreateStreamSound(soundPath, soundVolume);

                if (streamSound != null)
                {
                    if (hasLoop)
                    {
                        streamSound.SetLoop(loopStart, loopEnd);
                    }

                    m_streamSounds.Add(soundName, streamSound);
                }
            }
        }

        // バトルＢＧＭ音量の変更
        public static void ChangeBattleBGM(float volume)
        {
            // Does nothing before the first SetBGM has set a track.
            if (Battle_BGM == null) return;

            Battle_BGM.SetVolume(volume);
        }

        // ＢＧＭの変更
        public static void SetBGM(string FilePath)
        {
            // 文明のBGMパス
            var xmlPath = "Civilization/" + FilePath + "/" + "Config.xml";

            // A missing civilization config shows a message box and throws.
            XmlDocument doc = Utl.CreateXmlDocument(xmlPath, true);
            if (doc == null)
            {
                System.Windows.Forms.MessageBox.Show(xmlPath + " が見つかりません。");
                throw new Exception();
            }

            // メニュー用
            XmlElement BGM = doc["Config"]["BGM"];

            // The previous battle track is stopped and dropped before the new one is created.
            if (Battle_BGM != null)
            {
                Battle_BGM.Stop();
                Battle_BGM = null;
            }

            bool hasLoop = false;
            float loopStart = 0;
            float loopEnd = 0;

            if (BGM["BGMLoopStart"] != null)
            {
                hasLoop = true;
                loopStart = BGM["BGMLoopStart"].GetTextAsFloat();
            }

            if (BGM["BGMLoopEnd"] != null)
            {
                hasLoop = true;
                loopEnd = BGM["BGMLoopEnd"].GetTextAsFloat();
            }

            // BaseBGM is relative to the civilization folder; the track is created at volume 1,
            // with the same loop rule as Initialize.
            var p2 = "Civilization/" + FilePath + "/" + BGM["BaseBGM"].GetText();

            Battle_BGM = SoundManager.CreateStreamSound(p2, 1f);

            if (hasLoop)
            {
                Battle_BGM.SetLoop(loopStart, loopEnd);
            }
        }
    }
}
