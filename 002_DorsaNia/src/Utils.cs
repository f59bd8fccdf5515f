/*
 * Helpers for loading assets through FileManager and GraphicsManager.
 */
using System;
using System.Xml;

using umw;

namespace DorsaNia
{
    class Utl
    {
        /// <summary>
        /// XmlDocumentのパースに失敗した場合、 path を例外メッセージに含める。
        /// </summary>
        public static XmlDocument CreateXmlDocument(string path, bool checkExists = false)
        {
            try
            {
                // With checkExists, a missing file returns null; without it, a missing file fails
                // in OpenRead and is rethrown with the path added.
                if (checkExists && !FileManager.Exists(path)) return null;
                XmlDocument doc = new XmlDocument();
                doc.Load(FileManager.OpenRead(path));
                return doc;
            }
            catch (Exception e)
            {
                // The new exception carries only the text of the original, not the exception
                // object itself.
                throw new Exception(e.ToString() + " path = " + path);
            }
        }

        /// <summary>
        /// path + ".dds" があればそれを、なければ path + ".png" を読み込む。
        /// </summary>
        public static Texture LoadTextureDDSorPNG(string path)
        {
            if (FileManager.Exists(path + ".dds")) return GraphicsManager.CreateTexture(path + ".dds");
            return GraphicsManager.CreateTexture(path + ".png");
        }
    }
}
