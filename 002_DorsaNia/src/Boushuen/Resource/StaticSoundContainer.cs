/*
 * Holds named static sound effects read from an SE XML file; Create is the only way to build one
 * because the constructor is private. The static GetSound looks a name up across several
 * containers in the order given, so earlier containers take precedence.
 */
using System.Collections.Generic;
using System.Xml;
using umw;
using System.IO;
using System.Windows.Forms;

namespace DorsaNia
{
    public class StaticSoundContainer
    {
        public static StaticSoundContainer Create(string xmlpath)
        {
            XmlDocument doc = Utl.CreateXmlDocument(xmlpath, true);
            if (doc == null)
            {
                // A missing XML yields null, which the static GetSound skips.
                return null;
            }

            var ssc = new StaticSoundContainer();

            foreach (XmlElement seElem in doc["SE"].GetElements("SE"))
            {
                var name = seElem.GetText("Name");
                // Paths are relative to the XML file's folder, e.g. "Sound/SE.xml" with Path
                // "hit.wav" gives "Sound/hit.wav".
                var path = Path.GetDirectoryName(xmlpath) + "/" + seElem.GetText("Path");
                var volume = seElem.GetTextAsFloat("Volume");
                var count = seElem.GetTextAsInt("Count");

                // A later duplicate name replaces the earlier sound.
                if (ssc.m_sounds.ContainsKey(name))
                {
                    ssc.m_sounds.Remove(name);
                }

                var sound = SoundManager.CreateStaticSound(path, count, volume, false);

                ssc.m_sounds.Add(name, sound);

            }

            return ssc;
        }

        Dictionary<string, StaticSound> m_sounds = new Dictionary<string, StaticSound>();

        StaticSoundContainer() { }

        public StaticSound GetSound(string name)
        {
            if (m_sounds.ContainsKey(name))
            {
                return m_sounds[name];
            }
            return null;
        }

        public static StaticSound GetSound(string name, params StaticSoundContainer[] containers)
        {
            // Null containers are skipped and the first container holding the name wins; null
            // means no container has it.
            foreach (var cont in containers)
            {
                if (cont != null)
                {
                    var sound = cont.GetSound(name);
                    if (sound != null)
                    {
                        return sound;
                    }
                }
            }

            return null;
        }
    }
}
