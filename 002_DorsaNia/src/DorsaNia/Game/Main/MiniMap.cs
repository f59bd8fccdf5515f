/*
 * Draws the minimap overlays. Two sprites show the locked minimap textures and are hidden while
 * the game is recording. There are thirteen mciv painters: indexes 0 to 7 for players, 8 for the
 * selection, and 9 to 12 for Forest, Beer, Faith and Cave. Each painter copies its color when it
 * is built, so LoadColor must run before the MiniMap constructor to change the markers. Each
 * painter turns map coordinates into minimap pixels and fills small squares on the scene's
 * MiniMapInfo or MiniMapSelectedInfo surfaces. Selection markers are remembered in two buffers
 * chosen by frame parity, so a later SelectClear with the same parity can erase them.
 */
using System;
using umw;
using System.Text;
using System.Collections.Generic;


namespace DorsaNia.Game.Main
{
    class MiniMap
    {
        private MiniMapTex tex;
        private MiniMapSelectedTex texSelected;
        public mciv[] civ = new mciv[13];

        public MiniMap(ScnGame gg)
        {
            // The order of this array fixes which index each caller uses. Note that it differs
            // from the line order in LoadColor, where Beer comes last.
            civ[0] = new mciv(10, gg, 0, Player1);
            civ[1] = new mciv(10, gg, 1, Player2);
            civ[2] = new mciv(10, gg, 2, Player3);
            civ[3] = new mciv(10, gg, 3, Player4);
            civ[4] = new mciv(10, gg, 4, Player5);
            civ[5] = new mciv(10, gg, 5, Player6);
            civ[6] = new mciv(10, gg, 6, Player7);
            civ[7] = new mciv(10, gg, 7, Player8);
            civ[8] = new mciv(10, gg, 8, Selected);
            civ[9] = new mciv(10, gg, 9, Forest);
            civ[10] = new mciv(10, gg, 10, Beer);
            civ[11] = new mciv(10, gg, 11, Faith);
            civ[12] = new mciv(10, gg, 12, Cave);
            tex = new MiniMapTex(10, gg.SceneUI);
            gg.SceneUI.AddActor(tex);
            texSelected = new MiniMapSelectedTex(10, gg.SceneUI);
            gg.SceneUI.AddActor(texSelected);
        }

        #region ミニマップ表示色
        public static uint Player1 = 0xff0000ff;
        public static uint Player2 = 0xffff0000;
        public static uint Player3 = 0xffffff00;
        public static uint Player4 = 0xff00ff00;
        public static uint Player5 = 0xffff00ff;
        public static uint Player6 = 0xffff8000;
        public static uint Player7 = 0xff00ffff;
        public static uint Player8 = 0xff9c9b9a;
        public static uint Selected = 0xffffffff;

        public static uint Grass = 0xff407008;
        public static uint BlackGrass = 0xff2b5006;
        public static uint Unexplored = 0xff000000;

        public static uint Forest = 0xff004400;
        public static uint Faith = 0xff5e3a30;
        public static uint Cave = 0xff444444;
        public static uint Beer = 0xff30585f;


        #endregion
        #region ミニマップ表示/Asset/Color

        /// <summary>ファイルからミニマップ色情報を読み込みます</summary>
        /// <param name="path">Colorファイルのパス</param>
        internal static void LoadColor(string path)
        {
            // If the file is missing, the static defaults above stay in place. Otherwise the file
            // must have at least 16 lines, in the order of the assignments below.
            string[] lines = null;
            if (FileManager.Exists(path))
            {
                lines = FileManager.ReadAllLines(path, Encoding.GetEncoding(932));
            }
            if (lines == null)
            {
                return;
            }
            // Each line skips its first byte, and the next eight bytes are read as a hexadecimal
            // uint.
            Player1 = Convert.ToUInt32(GetString(lines[0], 1, 8), 16);
            Player2 = Convert.ToUInt32(GetString(lines[1], 1, 8), 16);
            Player3 = Convert.ToUInt32(GetString(lines[2], 1, 8), 16);
            Player4 = Convert.ToUInt32(GetString(lines[3], 1, 8), 16);
            Player5 = Convert.ToUInt32(GetString(lines[4], 1, 8), 16);
            Player6 = Convert.ToUInt32(GetString(lines[5], 1, 8), 16);
            Player7 = Convert.ToUInt32(GetString(lines[6], 1, 8), 16);
            Player8 = Convert.ToUInt32(GetString(lines[7], 1, 8), 16);
            Selected = Convert.ToUInt32(GetString(lines[8], 1, 8), 16);
            Grass = Convert.ToUInt32(GetString(lines[9], 1, 8), 16);
            BlackGrass = Convert.ToUInt32(GetString(lines[10], 1, 8), 16);
            Unexplored = Convert.ToUInt32(GetString(lines[11], 1, 8), 16);
            Forest = Convert.ToUInt32(GetString(lines[12], 1, 8), 16);
            Faith = Convert.ToUInt32(GetString(lines[13], 1, 8), 16);
            Cave = Convert.ToUInt32(GetString(lines[14], 1, 8), 16);
            Beer = Convert.ToUInt32(GetString(lines[15], 1, 8), 16);

        }

        /// <summary>
        /// Start is a 1-based byte offset, not a character index. The string is first turned into
        /// Shift_JIS bytes, so multibyte characters take up more than one position.
        /// </summary>
        internal static string GetString(string str, int Start, int ByteSize)
        {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            byte[] buf = enc.GetBytes(str);
            return enc.GetString(buf, Start - 1, ByteSize);
        }
        #endregion

        internal class MiniMapTex : umw.Actor2DSprite
        {
            ScnUI scnUI;
            public MiniMapTex(byte priority, ScnUI scnUI)
            {
                Priority = priority;
                DrawingPriority = 1;
                AlphaBlend = AlphaBlend.Transparent;
                Position.X = SystemData.MiniMap_X;
                Position.Y = SystemData.MiniMap_Y;
                CenterPosition = CenterPosition.LeftTop; //描画位置をどこにもってくるか
                this.scnUI = scnUI;
            }

            public override void OnUpdate()
            {
                Texture = scnUI.MiniMapLocked;
                // The sprite is hidden while scnUI.Game.IsRecording is true.
                IsShown = !scnUI.Game.IsRecording;
            }
        }

        internal class MiniMapSelectedTex : umw.Actor2DSprite
        {
            ScnUI scnUI;
            public MiniMapSelectedTex(byte priority, ScnUI scnUI)
            {
                Priority = priority;
                DrawingPriority = 1;
                AlphaBlend = AlphaBlend.Transparent;
                Position.X = SystemData.MiniMap_X;
                Position.Y = SystemData.MiniMap_Y;
                CenterPosition = CenterPosition.LeftTop; //描画位置をどこにもってくるか
                this.scnUI = scnUI;
            }

            public override void OnUpdate()
            {
                Texture = scnUI.MiniMapSelectedLocked;
                IsShown = !scnUI.Game.IsRecording;
            }
        }

        internal class mciv
        {
            public Map map;
            private Texture tex;
            public int Drawx;
            public int Drawy;
            private UInt32 m_color;
            private ScnUI scnUI;
            /// <summary>
            /// Two lists, one for even frames and one for odd frames, each holding the marker
            /// positions drawn under that parity.
            /// </summary>
            private List<Point2D>[] selectedPositions = new List<Point2D>[2];
            public mciv(byte priority, ScnGame gg, int pnum, uint color)
            {
                selectedPositions[0] = new List<Point2D>();
                selectedPositions[1] = new List<Point2D>();
                scnUI = gg.SceneUI;
                // The 3x3 square of a MiniMapObj texture is filled only when pnum has an entry in
                // SystemData.MiniMapObj. Otherwise the painter still works but touches no texture.
                if (pnum >= 0 && pnum < SystemData.MiniMapObj.Length)
                {
                    TextureLockInfo tl = new TextureLockInfo();
                    tex = SystemData.MiniMapObj[pnum];

                    if (tex.Lock(ref tl))
                    {
                        tl.FillRectangle(new RectI(0, 0, 3, 3), color);
                        tex.Unlock();
                    }
                }

                m_color = color;
                map = gg.Main.map;
                // The offset from the minimap sprite's position to the drawing area. It is added
                // to every converted coordinate.
                Drawx = SystemData.MiniMap_XM - SystemData.MiniMap_X;
                Drawy = SystemData.MiniMap_YD - SystemData.MiniMap_Y;
            }

            /// <summary>OnDraw内で呼び出してミニマップにマーカーを表示します</summary>
            /// <param name="mx">ゲーム内のX座標</param>
            /// <param name="my">ゲーム内のY座標</param>
            public void Draw(float mx, float my)
            {
                int x = 0, y = 0;

                Utls.MapPostoMiniMapPos(ref x, ref y, mx, my, map.MaptoMiniX, map.MaptoMiniY);

                // Plain marker: a 2x2 square whose top-left corner is the converted point.
                scnUI.MiniMapInfo.FillRectangle(new RectI(Drawx + x, Drawy + y, 2, 2), m_color);
            }

            public void ResourceDraw(float mx, float my, int size)
            {
                int x = 0, y = 0;

                Utls.MapPostoMiniMapPos(ref x, ref y, mx, my, map.MaptoMiniX, map.MaptoMiniY);

                // The square starts one pixel up and to the left and is size + 2 wide. For
                // example, size 4 at point (10, 5) fills 6x6 from (9, 4) after adding Drawx/Drawy.
                scnUI.MiniMapInfo.FillRectangle(new RectI(Drawx + x - 1, Drawy + y - 1, size + 2, size + 2), m_color);
            }

            /// <summary>OnDraw内で呼び出してミニマップにマーカーを表示します</summary>
            /// <param name="mx">ゲーム内のX座標</param>
            /// <param name="my">ゲーム内のY座標</param>
            public void ObjDraw(float mx, float my)
            {
                int x = 0, y = 0;

                Utls.MapPostoMiniMapPos(ref x, ref y, mx, my, map.MaptoMiniX, map.MaptoMiniY);

                // A 3x3 square centred on the converted point.
                scnUI.MiniMapInfo.FillRectangle(new RectI(Drawx + x - 1, Drawy + y - 1, 3, 3), m_color);
            }

            /// <summary>
            /// Paints 0x00000000 over every 3x3 square recorded under this frame parity on the
            /// selection surface, then forgets them. Call it with the same frame value that
            /// SelectDraw used.
            /// </summary>
            public void SelectClear(int frame)
            {
                frame %= 2;
                for (int n = 0; n < selectedPositions[frame].Count; ++n)
                {
                    Point2D p = selectedPositions[frame][n];
                    scnUI.MiniMapSelectedInfo.FillRectangle(new RectI(Drawx + p.X - 1, Drawy + p.Y - 1, 3, 3), 0x00000000);
                }
                selectedPositions[frame].Clear();
            }

            /// <summary>ミニマップにユニット選択状態を表示します</summary>
            /// <param name="mx">ゲーム内のX座標</param>
            /// <param name="my">ゲーム内のY座標</param>
            public void SelectDraw(float mx, float my, int frame)
            {
                frame %= 2;
                int x = 0, y = 0;

                Utls.MapPostoMiniMapPos(ref x, ref y, mx, my, map.MaptoMiniX, map.MaptoMiniY);
                // Stores the minimap point before Drawx/Drawy are added. SelectClear adds that
                // offset back when it erases the square.
                selectedPositions[frame].Add(new Point2D(x, y));
                scnUI.MiniMapSelectedInfo.FillRectangle(new RectI(Drawx + x - 1, Drawy + y - 1, 3, 3), m_color);
            }
        }

    }
}
