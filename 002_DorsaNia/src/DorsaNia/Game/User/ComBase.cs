/*
 * Moves a player's view offset (AllScreenX, AllScreenY) when the mouse nears a screen edge or an
 * arrow key is held, and also moves the view to a clicked minimap point. Scrolling is kept inside
 * limits on X alone, Y alone, and the diagonal sums X+2Y and X-2Y, all scaled by the map size.
 * ComBase fills the one shared message from its ai on each update.
 */
using System;
using umw;

using DorsaNia.Game.Main;

namespace DorsaNia.Game.User
{
    abstract class UserBase
    {

        public const int Screen_RightX = 700;
        public const int Screen_LeftX = 100;
        public const int Screen_MiddleX = 400;

        public const int Screen_MiddleY = 250;
        public const int Screen_DonwY = 400;

        public const int Move_LeftX = 20;
        public const int Move_RightX = 780;

        public const int Move_UpY = 20;
        public const int Move_DownY = 580;

        /// <summary>
        /// Width of the edge band where mouse scrolling slows down. On the left, x=0 scrolls at
        /// full Speed, x=5 at Speed/3 and x=15 at Speed/4.
        /// </summary>
        public const int Move_Range = 19;

        /// <summary>
        /// One instance is reused for every update, so its contents are overwritten on the next
        /// call.
        /// </summary>
        protected UserMessage message = new UserMessage();

        public int AllScreenX = -Screen_MiddleX;
        public int AllScreenY = -Screen_MiddleX;

        public GameMain main;
        internal ComAI ai;

        public abstract UserMessage Update(int n, GameMain g, ScnGame G);

        /*Scroll**********************************************************************************/
        public virtual void Draw(int n, GameMain g, ScnUI scnUI) { }
        public void ScrollWindow(int n, GameMain g, int x, int y)
        {
            if (g.IsPaused()) return;
            int Speed = SystemData.cdata.ScrollSpeed;
            if (SystemData.cdata.IsScrollSpeedDependentsGameSpeed)
            {
                // Ties scroll speed to game speed. For example, ScrollSpeed 12 with
                // GameSetting.FPS at half of DefaultFPS gives 6 per frame.
                Speed = (int)Math.Round(((double)Speed / Program.DefaultFPS) * GameSetting.FPS);
            }

            bool KeyUp = Keyborad.GetState(KeyCode.UpArrow) == KeyState.Down;
            bool KeyDown = Keyborad.GetState(KeyCode.DownArrow) == KeyState.Down;
            bool KeyLeft = Keyborad.GetState(KeyCode.LeftArrow) == KeyState.Down;
            bool KeyRight = Keyborad.GetState(KeyCode.RightArrow) == KeyState.Down;

            bool Active = Core.IsWindowActive;
            if (Active)
            {

                // Set when a sideways scroll has already changed Y to stay within a diagonal
                // limit. The up and down branches then skip their own Y move for this frame.
                bool y_move = false;

                if (x < Move_LeftX || KeyLeft)
                {
                    int speed = Speed;
                    // The checks run from coarse to fine, so the later, slower value wins deeper
                    // inside the band. Arrow keys always use full speed.
                    if (x > Move_LeftX - Move_Range && !KeyLeft) { speed = (Speed / 3); }
                    if (x > Move_LeftX - Move_Range + 10 && !KeyLeft) { speed = (Speed / 4); }

                    // X moves twice as far as Y. Shifting Y by speed in the limit checks keeps
                    // X-2Y or X+2Y unchanged, so the view slides along a diagonal edge instead of
                    // stopping.
                    AllScreenX -= speed * 2;
                    // This limit grows with the map. MapSize 64 gives MinX = -100 - 2048 = -2148.
                    int MinX = -100 - g.map.MapSize * 32;
                    if (AllScreenX < MinX) AllScreenX = MinX;//左端 

                    int MinY = 400;//左上端
                    if (AllScreenX - 2 * AllScreenY < MinY)
                    {//切り上げ
                        AllScreenY -= speed;
                        y_move = true;
                    }

                    // With MapSize 64 this is -2148 - 2*(250+1024) = -4696.
                    MinY = MinX - 2 * (Screen_MiddleY + g.map.MapSize * 16);//左下端
                    if (AllScreenX + 2 * AllScreenY < MinY)
                    {//切り捨て
                        AllScreenY += speed;
                        y_move = true;
                    }

                }

                if (x > Move_RightX || KeyRight)
                {
                    int speed = Speed;
                    // For mouse input, x of 781 to 787 scrolls at Speed/4, x of 788 to 797 at
                    // Speed/3, and x of 798 or more at full Speed.
                    if (x < Move_RightX + Move_Range - 1 && !KeyRight) { speed = (Speed / 3); }
                    if (x < Move_RightX + Move_Range - 1 - 10 && !KeyRight) { speed = (Speed / 4); }

                    AllScreenX += speed * 2;
                    // MapSize 64 gives MaxX = -700 + 2048 = 1348.
                    int MaxX = -Screen_RightX + g.map.MapSize * 32;
                    if (AllScreenX > MaxX) AllScreenX = MaxX; //右端

                    int MaxY = -1200;//右上端
                    if (AllScreenX + 2 * AllScreenY > MaxY)
                    {//切り下げ
                        AllScreenY -= speed;
                        y_move = true; 
                    }

                    MaxY = MaxX + 2 * (Screen_MiddleY + g.map.MapSize * 16);//右下端 
                    if (AllScreenX - 2 * AllScreenY > MaxY)
                    {//切り上げ
                        AllScreenY += speed;
                        y_move = true; 
                    }
                }

                if (y > Move_DownY || KeyDown)//下端
                {
                    if (!y_move)
                    {
                        int speed = Speed;
                        // For mouse input, y of 581 to 588 uses Speed/4, y of 589 to 598 uses
                        // Speed/3, and y of 599 or more uses full Speed.
                        if (y < Move_DownY + Move_Range && !KeyDown) { speed = (Speed / 3); }
                        if (y < Move_DownY + Move_Range - 10 && !KeyDown) { speed = (Speed / 4); }

                        AllScreenY += speed;
                        if (AllScreenY > -Screen_DonwY) AllScreenY = -Screen_DonwY;//下端

                        int MaxY = -1200;//右下
                        // If the new Y crosses a diagonal limit, X is pushed sideways by twice the
                        // speed so the view slides along that edge.
                        if (AllScreenX + 2 * AllScreenY > MaxY) AllScreenX -= speed * 2;                        

                        MaxY = 400;//左下
                        if (AllScreenX - 2 * AllScreenY < MaxY) AllScreenX += speed * 2;
                    }//Y方向に移動していない場合
                }

                if (y < Move_UpY || KeyUp)//上端
                {
                    if (!y_move)//Y方向に移動していない場合
                    {
                        int speed = Speed;
                        if (y > Move_UpY - Move_Range && !KeyUp) { speed = (Speed / 3); }
                        if (y > Move_UpY - Move_Range + 10 && !KeyUp) { speed = (Speed / 4); }

                        AllScreenY -= speed;
                        int MinY = -100 - g.map.MapSize * 32;
                        if (AllScreenY < MinY) AllScreenY = MinY;//上

                        // Same bound as the right-side limit MaxX + 2*(250 + MapSize*16), applied
                        // here to X-2Y while moving up.
                        MinY = -Screen_RightX + g.map.MapSize * 32 +
                               2 * (Screen_MiddleY + g.map.MapSize * 16);//左上端
                        if (AllScreenX - 2 * AllScreenY > MinY)
                        {
                            AllScreenX -= speed * 2;
                            y_move = true;
                        }

                        // Mirrors the left-side bound MinX - 2*(250 + MapSize*16) for X+2Y, but
                        // uses -Screen_LeftX (-100).
                        MinY = -Screen_LeftX - g.map.MapSize * 32 - 2 * (Screen_MiddleY + g.map.MapSize * 16);//右上端
                        if (AllScreenX + 2 * AllScreenY < MinY)
                        {
                            AllScreenX += speed * 2;
                            y_move = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts the click, taken relative to the minimap origin (MiniMap_XM, MiniMap_YD), into
        /// map coordinates. It then centres player n's sight there unless the point is off the map.
        /// The out-of-map check uses the main field, not g, so main must already be set.
        /// </summary>
        public void ScrollWindowUsingMinimap(int n, GameMain g, ScnGame G, int x, int y)
        {
            if (g.IsPaused()) return;
            if (UserBase.IsSafeMiniMapClick(x, y) == true)//ユーザー側のX,Yをしようするのでセーフかどうか
            {
                float pos_x = 0;
                float pos_y = 0;

                Utls.MiniMapPostoMapPos(x - SystemData.MiniMap_XM, y - SystemData.MiniMap_YD, ref pos_x, ref pos_y, g.map.MiniXtoMap, g.map.MiniYtoMap);
                if (main.Calculator.outMap(pos_x, pos_y) == false)
                {
                    G.SetSight(n, pos_x, pos_y);
                }
            }
        }
        /// <summary>
        /// Inclusive rectangle test, so clicks exactly on the minimap border count as inside.
        /// </summary>
        public static bool IsSafeMiniMapClick(int x, int y)
        {
            if (x >= SystemData.MiniMap_X && x <= SystemData.MiniMap_XR &&
                y >= SystemData.MiniMap_Y && y <= SystemData.MiniMap_YD)
                return true;
            else
                return false;

        }


    }
    /// <summary>
    /// 依存関係 ComAI
    /// </summary>
    class ComBase : UserBase
    {
        /// <summary>
        /// The message is reset before the ai writes to it. With no ai, the reset message is
        /// returned, and the same object is handed back on every call.
        /// </summary>
        public override UserMessage Update(int n, GameMain g, ScnGame G)
        {
            this.message.Reset();
            if (this.ai != null)
            {
                this.ai.Update(this.message);
            }
            return this.message;
        }
    }


}
