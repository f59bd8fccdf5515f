/*
 * Turns the mouse and keyboard state into one UserMessage per call. Update resets the inherited
 * message and runs a fixed sequence of checks: pause and chat box, Cancel, flare, left-button drag
 * and click, right click, pending building placement, shortcut keys, then give-up. It returns
 * early at many of these steps. Fields carry state from one call to the next: the drag corners and
 * flags, the icon-grid cell under the cursor, the minimap-drag flag and the chat box actor. The
 * nested MessageBoxActor passes finished chat text back through inputedMessage and sendsMessage,
 * and the next Update sends it. Draw reads the same drag fields to outline the selection
 * rectangle. The shortcut helpers all write into the shared message and do nothing once its Type
 * is no longer None.
 */
using System;
using umw;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game.Main;
using Unit = DorsaNia.Game.Main.Unit;
using Building = DorsaNia.Game.Main.Building;
using DorsaNia.Game.User;
using DorsaNia.Game.User.ShortCut;
using Object = DorsaNia.Game.User.ShortCut.Object;

namespace DorsaNia.Game.User
{
    using Utl = DorsaNia.Game.User.ShortCut.Utl;
    /// <summary>ユーザからの入力</summary>
    class Human:UserBase
    {
        /// <summary>
        /// Set by GiveUp and read near the end of Update. It becomes a GiveUp message only on a
        /// call that produced nothing else, while the civilization at index n is in the Normal
        /// state and the game is not over. Until then it stays set.
        /// </summary>
        private bool givesUp = false;
        /// <summary>
        /// Written by MessageBoxActor when Enter is pressed on non-blank text. The next Update
        /// sends inputedMessage by itself and then clears both fields.
        /// </summary>
        private bool sendsMessage = false;
        private string inputedMessage = string.Empty;
        /// <summary>
        /// Raised inside a frame when a held left press lies on the icon grid, the middle panel or
        /// a right-panel button, so the minimap jump further down is skipped. The else branches
        /// after the left-Push and right-Push blocks reset it whenever either button is not in its
        /// Push state.
        /// </summary>
        private bool isClicking = false;
        /// <summary>
        /// Column and row of the icon-grid cell under the cursor, or -1 when the cursor is outside
        /// the grid. mpx_2 and mpy_2 hold that cell's right and bottom pixel edges.
        /// </summary>
        internal int mpx_1 {get; private set;}
        private int mpx_2;
        internal int mpy_1 {get; private set;}
        private int mpy_2;
        /// <summary>
        /// Filled by the Calculator lookups (by ref or out) and copied into message.ID[0].
        /// </summary>
        private int m_id = -1;//example:moved unit
        /// <summary>
        /// True while a left drag is in progress, or after the first press of a wall placement.
        /// Every left release clears it.
        /// </summary>
        private bool isSelectingArea = false;
        /// <summary>
        /// True once the drag's start corner has been captured. A right press clears it, so the
        /// following left release selects nothing and Draw stops outlining the rectangle.
        /// </summary>
        private bool isGetClickPoint = false;
        /// <summary>
        /// areaEdgeStart is the press point in screen pixels. areaEdgeStartAbs and areaEdgeEnd have
        /// the scroll offset added, so the anchor stays on the same ground if the view scrolls
        /// during a drag.
        /// </summary>
        private Point2D areaEdgeStart = new Point2D();
        private Point2D areaEdgeStartAbs = new Point2D();
        private Point2D areaEdgeEnd = new Point2D();
        /// <summary>
        /// True while a left press that began on the minimap keeps scrolling the view. While it is
        /// set, ScrollWindow is not called.
        /// </summary>
        private bool isminimap = false;

        /// <summary>
        /// The battlefield covers screen rows 0 to 419, because isSafeBattleAreaClick uses a strict
        /// upper bound. The drag-end clamp still allows Y to equal 420.
        /// </summary>
        internal const int m_Battle_Field_top = 0;
        internal const int battleFieldBottom = 420;
        private const int m_Bar_Btn_width = 39;
        private const int m_Bar_Btn_height = 20;
        private const int m_Bar_Btn_LeftX = 597;
        private const int m_Bar_Btn_LeftY = 0;
        private const int m_Bar_Btn_RightX = 792;
        private const int m_Bar_Btn_RightY = 20;

        private int BarBtnNum;
        /// <summary>
        /// Records which middle or right panel list the last press hit: 1, 3, 5 or 7. It is reset
        /// to 0 once the press is turned into a message.
        /// </summary>
        internal byte MButtonKind {get; private set;}
        internal int MButtonID {get; private set;}
        /// <summary>
        /// Page offset into btn.bs. Each page spans 15 cells in the pixel-to-index formula.
        /// </summary>
        private int Btnpage;
        /// <summary>
        /// Map position under the cursor, recomputed on each Update. SearchObject and
        /// SelectNumbering may overwrite it by ref with the found object's position.
        /// </summary>
        private float mx;
        private float my;

        private MessageBoxActor messageBoxA;
        internal DorsaNia.Game.Main.Button btn;

        internal ShortcutMsg shortcut = ShortcutMsg.Instance;
        /// <summary>
        /// The last shortcut object whose key produced a message. Group shortcuts reset it to null.
        /// ButtonShortcut uses it to ignore a double press of a key shared by two shortcuts.
        /// </summary>
        internal Object LastShortcutObject = null;

        /// <summary>
        /// True only while a chat box exists and is still alive. Update uses the same test to skip
        /// all other input.
        /// </summary>
        public bool IsInputing
        {
            get
            {
                if (messageBoxA == null)
                {
                    return false;
                }
                if (!messageBoxA.IsAlive)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Static, so every Human instance shares them. They change only on frames where the button
        /// state is Push, and otherwise keep the last press position.
        /// </summary>
        public static int MouseLeftClickedPositionX {get; private set;}
        public static int MouseLeftClickedPositionY {get; private set;}
        public static int MouseRightClickedPositionX {get; private set;}
        public static int MouseRightClickedPositionY {get; private set;}

        // Human the Interface
        internal Human()
        {
            // -1 means the cursor is on no icon-grid cell until the first Update computes one.
            mpx_1 = -1;
            mpy_1 = -1;
        }

        //ユーザ操作受け付け部
        public override UserMessage Update(int n,GameMain g,ScnGame G)
        {
            // Each step either returns the message or leaves Type as it is for the next step. The
            // left-button blocks never return, so a later right-press or placement step can
            // replace their result in the same call.
            Civilization[] c = g.Civilizations;
            // Message用の変数の初期化
            message.Reset();
            // The scroll offset is copied into every message, including the empty ones returned
            // early.
            message.ScreenX = AllScreenX;
            message.ScreenY = AllScreenY;

            // While paused, any chat box is closed and an empty message is returned, so no other
            // input is read.
            if ( g.IsPaused() )
            {
                if (messageBoxA != null && messageBoxA.IsAlive)
                {
                    messageBoxA.BeVanished();
                }
                messageBoxA = null;
                return message;
            }

            // On game over the chat box is closed but processing continues, so selection and
            // camera input still work.
            if ( g.IsGameOver() )
            {
                if (messageBoxA != null && messageBoxA.IsAlive)
                {
                    messageBoxA.BeVanished();
                }
                messageBoxA = null;
            }
            // While the chat box is open, its own actor handles the keyboard. Here nothing is read
            // and the empty message goes back.
            if (messageBoxA != null && messageBoxA.IsAlive)
            {
                return message;
            }

            // Text confirmed in the chat box during an earlier frame is sent alone. The rest of
            // this frame's input is ignored.
            if ( sendsMessage )
            {
                message.Type = UserMessage.MessageType.SendMessage;
                message.Message = inputedMessage;
                sendsMessage = false;
                inputedMessage = string.Empty;
                return message;
            }

            // チャット用MessageBox表示
            if ( Keyborad.GetState(KeyCode.Enter) == KeyState.Down )
            {
                // Enter replaces any live box with a new one. The box is placed horizontally
                // centered for its 512-pixel width: with a display 800 wide, X = (800-512)/2 =
                // 144, at Y 380.
                if (messageBoxA != null && messageBoxA.IsAlive)
                {
                    messageBoxA.BeVanished();
                }
                messageBoxA = new MessageBoxActor(G.SceneUI,this);
                messageBoxA.Position = new Vector2D((Core.DisplaySize.X-512)/2,380);
                G.SceneUI.AddActor(messageBoxA);
                return message;
            }

            // Stop button
            if ( shortcut.stop.IsPressed() )
            {
                // The stop shortcut overrides all mouse handling for this frame.
                message.Reset();
                message.Type = UserMessage.MessageType.Cancel;
                return message;
            }

            // The press position is saved on the Push frame. On that frame ls_px and ls_py
            // therefore equal the current cursor.
            if ( umw.Mouse.LeftState == MouseState.Push )
            {
                MouseLeftClickedPositionX = umw.Mouse.Position.X;
                MouseLeftClickedPositionY = umw.Mouse.Position.Y;
            }
            if ( umw.Mouse.RightState == MouseState.Push )
            {
                MouseRightClickedPositionX = umw.Mouse.Position.X;
                MouseRightClickedPositionY = umw.Mouse.Position.Y;
            }

            // The rs_m values are the live cursor, while ls_p and rs_p are the last left and right
            // press points. Edge scrolling via ScrollWindow is skipped while isminimap is set.
            int rs_mx = umw.Mouse.Position.X;
            int rs_my = umw.Mouse.Position.Y;
            int ls_px = MouseLeftClickedPositionX;
            int ls_py = MouseLeftClickedPositionY;
            int rs_px = MouseRightClickedPositionX;
            int rs_py = MouseRightClickedPositionY;

            //screen scroll ok
            if( isminimap == false )
                ScrollWindow(n,g,rs_mx,rs_my);

            //マウスの位置座標を算出 ok
            Utls.ScreenPostoMapPos(rs_mx+AllScreenX,rs_my+AllScreenY,out mx,out my);
            // The message position defaults to the ground under the cursor. Most later branches
            // keep or restate this position.
            message.PositionX = mx;
            message.PositionY = my;

            //ボタンマネージャの処理 ok
            if (btn != null)
            btn.UpdateofHuman(n,g);

            //ボタン内のクリックPosition取得
            if(isSafeBtnClick(rs_mx,rs_my))
            {
                // The cell pitch is a 40-pixel icon plus the margin. With a margin of 4, a cursor
                // 100 pixels right of IconBoxX gives column 100/44 = 2, and mpx_2 = IconBoxX +
                // 3*44, which is that cell's right edge. The row is computed the same way.
                mpx_1 = (rs_mx - SystemData.BattleUI_IconBoxX)/(40 + SystemData.BattleUI_IconBoxMarginX);
                mpx_2 = SystemData.BattleUI_IconBoxX + (mpx_1 + 1) * (40 + SystemData.BattleUI_IconBoxMarginX);

                mpy_1 = (rs_my - SystemData.BattleUI_IconBoxY)/(40 + SystemData.BattleUI_IconBoxMarginY);
                mpy_2 = SystemData.BattleUI_IconBoxY + (mpy_1 + 1) * (40 + SystemData.BattleUI_IconBoxMarginY);
            }else
            {
                mpx_1 = -1;
                mpy_1 = -1;
            }

            // Flare ok
            if (Utl.IsPushed(SystemData.cdata.Flare))
            {
                // The flare goes to the minimap point when the cursor is over the minimap and that
                // point lies on the map. Otherwise it goes to the battlefield point under the
                // cursor. An off-map minimap point produces no flare at all.
                bool isFlareBattle = false;
                if (IsSafeMiniMapClick(rs_mx, rs_my))
                {
                    float mx = 0,my = 0;
                    Utls.MiniMapPostoMapPos(rs_mx - SystemData.MiniMap_XM, rs_my - SystemData.MiniMap_YD, ref mx, ref my, g.map.MiniXtoMap, g.map.MiniYtoMap);
                    if (!main.Calculator.outMap(mx, my))
                    {
                        isFlareBattle = true;
                        message.PositionX = mx;
                        message.PositionY = my;
                    }
                }
                else if (isSafeBattleAreaClick(rs_my))
                {
                    isFlareBattle = true;
                    message.PositionX = this.mx;
                    message.PositionY = this.my;
                }
                if (isFlareBattle)
                {
                    message.Type = UserMessage.MessageType.Flare;
                    return message;
                }
            }

            //左クリック ok
            if( umw.Mouse.LeftState==MouseState.Down && isClicking==false )
            {
                // A press held on the icon grid or middle panel marks isClicking. A held press
                // elsewhere clears MButtonKind.
                if(isSafeBtnClick(rs_mx,rs_my))
                {
                    isClicking = true;
                }else
                {
                    MButtonKind = 0;
                    if(isSafeMiddleClick(rs_mx,rs_my))
                    {
                        isClicking = true;
                    }
                }

                if(isSelectingArea==false)
                {
                    // The anchor is taken from where the press began, not from the current cursor.
                    // It is captured once, while no drag is active.
                    areaEdgeStart = umw.Mouse.PushLeftPosition;
                    areaEdgeStartAbs = umw.Mouse.PushLeftPosition;
                    // Convert coordinates from interface to absolute positions.
                    areaEdgeStartAbs.X += AllScreenX;
                    areaEdgeStartAbs.Y += AllScreenY;
                    isGetClickPoint = true;
                }
                // A drag counts only if the press began in the battlefield rows. The end row is
                // clamped to 0..420, then the scroll offset is added.
                if(isSafeBattleAreaClick((int)areaEdgeStart.Y))
                {
                    areaEdgeEnd.X = rs_mx;
                    areaEdgeEnd.Y = rs_my;

                    if(areaEdgeEnd.Y < m_Battle_Field_top)
                    {
                        areaEdgeEnd.Y = m_Battle_Field_top;
                    }
                    if(areaEdgeEnd.Y > battleFieldBottom)
                    {
                        areaEdgeEnd.Y = battleFieldBottom;
                    }
                    areaEdgeEnd.X += AllScreenX;
                    areaEdgeEnd.Y += AllScreenY;

                    // While a building is pending, moving the mouse never starts a rectangle.
                    // Walls start their drag on the press itself instead. Example: start (100,100)
                    // and end (110,115) gives a Y distance of 15, which is more than 13, so
                    // dragging begins.
                    if(g.Civilizations[n].SNewBuilding == null)
                    {
                        if(Math.Abs(areaEdgeEnd.X - areaEdgeStartAbs.X) > 13 ||
                            Math.Abs(areaEdgeEnd.Y - areaEdgeStartAbs.Y) > 13)
                        {
                            isSelectingArea = true;
                        }
                    }
                }

                //scroll ok
                if(isClicking==false && isSelectingArea==false && IsSafeMiniMapClick(rs_mx,rs_my))
                {
                    // The view jumps to the minimap point only if the press is not on a panel and
                    // no drag has begun. isminimap is then set to keep scrolling on later held
                    // frames.
                    float mx = 0,my = 0;
                    Utls.MiniMapPostoMapPos(rs_mx-SystemData.MiniMap_XM,rs_my-SystemData.MiniMap_YD,ref mx,ref my,g.map.MiniXtoMap,g.map.MiniYtoMap);
                    if (!main.Calculator.outMap(mx, my))
                    {
                        G.SetSight(n, mx, my);
                    }
                    isminimap = true;
                }
            }
            else if( umw.Mouse.LeftState==MouseState.Down && isClicking==true )
            {
                //継続してスクロールを行う
                if(isminimap && IsSafeMiniMapClick(rs_mx,rs_my))
                {
                    // This continues minimap scrolling while the button stays held over the
                    // minimap.
                    float mx = 0,my = 0;
                    Utls.MiniMapPostoMapPos(rs_mx-SystemData.MiniMap_XM,rs_my-SystemData.MiniMap_YD,ref mx,ref my,g.map.MiniXtoMap,g.map.MiniYtoMap);
                    if (!main.Calculator.outMap(mx, my))
                    {
                        G.SetSight(n, mx, my);
                    }
                }
            }else
            {
                // Any frame without a held left button ends minimap scrolling.
                isminimap = false;
            }

            //左クリック離し ok
            if( umw.Mouse.LeftState == MouseState.Up )
            {
                // On release after a real drag, the two world-pixel corners and message.ID go to
                // GetRectAreaUnit with mode 0. Shift sets ButtonID 1 and IsShift, and with no
                // building pending it also changes the type to SelectAddUnit.
                if(isSelectingArea && isGetClickPoint==true)
                {
                    main.Calculator.GetRectAreaUnit((int)areaEdgeStartAbs.X,(int)areaEdgeStartAbs.Y,(int)areaEdgeEnd.X,(int)areaEdgeEnd.Y,0,message.ID,n,-1);
                    message.Type = UserMessage.MessageType.SelectNewUnit;
                    message.PositionX = mx;
                    message.PositionY = my;

                    if(IsShiftPressed())
                    {
                        message.ButtonID = 1;
                        message.IsShift = true;
                        if(g.Civilizations[n].SNewBuilding == null)
                        {
                            message.Type = UserMessage.MessageType.SelectAddUnit;
                        }
                    }
                }
                else if (g.Civilizations[n].SNewBuilding != null && g.Civilizations[n].SNewBuilding.type == BuildingType.Wall && isSelectingArea)
                {
                    // A wall drag releases as a position message at the cursor, which acts as the
                    // wall's end point.
                    message.Type = UserMessage.MessageType.SelectNewPosition;
                    message.PositionX = mx;
                    message.PositionY = my;

                    if (IsShiftPressed())
                    {
                        message.ButtonID = 1;
                        message.IsShift = true;
                    }
                }
                // Both drag flags are cleared on every release, whether or not a message was
                // built.
                isGetClickPoint = false;
                isSelectingArea = false;
            }

            //左ボタン押下 ok
            if( umw.Mouse.LeftState == MouseState.Push )
            {
                // Five columns per row and 15 per page: row 1, column 3 on page 0 gives 1*5+3 = 8,
                // and on page 1 it gives 23. The mpx_2 and mpy_2 tests keep the press inside the
                // cell computed this frame. Entries with a Number of -1 are ignored.
                if( mpx_2>=ls_px && mpy_2 >= ls_py && isSafeBtnClick(ls_px,ls_py))
                {
                    int pn = mpy_1*5+mpx_1+Btnpage*15;
                    if(pn >= 0 && btn.bs[pn].Number > -1)
                    {
                        message.Type = UserMessage.MessageType.PushButton;
                        message.ButtonID = btn.bs[pn].Number;

                        if(IsShiftPressed())
                        {
                            message.ID[0] = 5;
                        }
                    }
                }else if(isSafeMiddleClick(rs_mx,rs_my))
                {
                    // The three lists are scanned in order and each match overwrites MButtonKind
                    // and MButtonID, so a hit in sbs wins over mbs, which wins over abs. Entries
                    // of mbs and sbs also need a Number above 0.
                    for(int i=0;i < btn.arraycount;i++)
                    {
                        if(isinButton(rs_mx,rs_my,btn.abs[i].x,btn.abs[i].y))
                        {
                            MButtonID = i;
                            MButtonKind = 5;
                            break;
                        }
                    }

                    for(int i=0;i < btn.mbs.Length;i++)
                    {
                        if(btn.mbs[i].Number > 0 && isinButton(rs_mx,rs_my,btn.mbs[i].x,btn.mbs[i].y))
                        {
                            MButtonID = i;
                            MButtonKind = 1;
                            break;
                        }
                    }
                    for(int i=0;i < btn.sbs.Length;i++)
                    {
                        if(btn.sbs[i].Number > 0 && isinButton(rs_mx,rs_my,btn.sbs[i].x,btn.sbs[i].y))
                        {
                            MButtonID = i;
                            MButtonKind = 3;
                            break;
                        }
                    }
                    switch(MButtonKind)
                    {
                        case 1:
                            message.Type = UserMessage.MessageType.PushMiddleCancelButton;
                            message.ButtonID = MButtonID;
                            break;
                        case 3:
                            // Kind 3 produces OutUnit only while a selected building exists and is
                            // alive. Otherwise the press gives no message.
                            if(c[n].SBuilding != null && c[n].SBuilding.Alives())
                            {
                                message.Type = UserMessage.MessageType.OutUnit;
                                message.TargetID = c[n].SBuilding.GameID;
                                message.ButtonID = MButtonID;
                            }
                            break;
                        case 5:
                            message.Type = UserMessage.MessageType.SelectNewUnit;
                            message.ID[0] = btn.abs[MButtonID].GameID;
                            break;
                    }
                    // The kind and index are consumed here, so the next press starts clean.
                    MButtonKind = 0;
                    MButtonID = 0;

                }else if(isSafeRightClick(rs_mx,rs_my))
                {
                    // This is tested after the middle panel, so a point inside both regions goes
                    // to the middle branch. Only button 0 acts: it searches with pattern 0 and an
                    // empty name, selects the result, and moves the view there.
                    for(int i=0;i < btn.rs.Length;i++)
                    {
                        if(isinButton(rs_mx,rs_my,btn.rs[i].x,btn.rs[i].y))
                        {
                            MButtonID = i;
                            MButtonKind = 7;
                            isClicking = true;
                            break;
                        }
                    }
                    if(MButtonKind == 7)
                    {
                        if(MButtonID == 0)
                        {
                            SelectedObjectType t = SelectedObjectType.None;
                            main.Calculator.SearchObject(n,0,"",out t,ref m_id,ref mx,ref my,true);
                            message.ID[0] = m_id;
                            message.PositionX = mx;
                            message.PositionY = my;
                            if(t==SelectedObjectType.None)
                            {
                                message.Type = UserMessage.MessageType.None;
                            }else
                            {
                                if(t==SelectedObjectType.Unit)
                                {
                                    CommonResource.StaticSounds.GetSound("Click").Play();
                                    message.Type = UserMessage.MessageType.SelectNewUnit;
                                }
                                if(t==SelectedObjectType.Building)
                                {
                                    message.Type = UserMessage.MessageType.SelectNewBuilding;
                                }
                                G.SetSight(n,mx,my);
                            }
                        }
                        MButtonKind = 0;
                        MButtonID = 0;
                    }

                }else if(isSafeBattleAreaClick(ls_py))
                {
                    // The first battlefield press with a wall pending starts the wall drag. The
                    // position sent is the cursor's map point set earlier.
                    if (!isSelectingArea && g.Civilizations[n].SNewBuilding!=null && g.Civilizations[n].SNewBuilding.type == BuildingType.Wall)
                    {
                        isSelectingArea = true;
                        message.Type = UserMessage.MessageType.SelectStartWallPosition;
                        Console.WriteLine("Player {0} SelectStartWallPosition {1},{2}",n,message.PositionX,message.PositionY);
                    }
                    else
                    {
                        SelectedObjectType t = SelectedObjectType.None;
                        // The press point plus the scroll offset is used to pick an object. m_id
                        // and t describe what was hit.
                        main.Calculator.GetPositionObject(ls_px+AllScreenX,ls_py+AllScreenY,n,out t,out m_id,true);
                        if (t == SelectedObjectType.Building)
                        {
                            Building bd = main.m_BuildingManager.Buildings[m_id];
                        }

                        message.ID[0] = m_id;
                        message.PositionX = mx;
                        message.PositionY = my;

                        // Shift sets ButtonID to 1 whatever is hit. The type checks below apply
                        // Shift and Ctrl in that order, so Ctrl wins when both are held.
                        if(IsShiftPressed())
                        {
                            message.ButtonID = 1;
                        }

                        if(t==SelectedObjectType.Unit)
                        {
                            message.Type = UserMessage.MessageType.SelectNewUnit;

                            if (Mouse.DoubleClickedLeft)
                            {
                                // A double click adds matching units inside the 800 by 422 pixel
                                // rectangle that starts at the scroll offset. Mode 1 is used, and
                                // m_id is passed along.
                                main.Calculator.GetRectAreaUnit((int)AllScreenX, (int)AllScreenY, 800 + AllScreenX, 422 + AllScreenY, 1, message.ID, n, m_id);
                            }

                            if(IsShiftPressed())
                            {
                                message.Type = UserMessage.MessageType.SelectAddUnit;
                            }

                            if(IsCtrlPressed())
                            {
                                message.Type = UserMessage.MessageType.SelectRemoveUnit;
                            }
                            CommonResource.StaticSounds.GetSound("ChooseUnit").Play();
                        }
                        if(t==SelectedObjectType.Building)
                        {
                            message.Type = UserMessage.MessageType.SelectNewBuilding;

                            if (Mouse.DoubleClickedLeft)
                            {
                                main.Calculator.GetRectAreaBuilding((int)AllScreenX, (int)AllScreenY, 800 + AllScreenX, 422 + AllScreenY, 1, message.ID, n, m_id);
                            }

                            if(IsShiftPressed())
                            {
                                message.Type = UserMessage.MessageType.SelectAddBuilding;
                            }

                            if(IsCtrlPressed())
                            {
                                message.Type = UserMessage.MessageType.SelectRemoveBuilding;
                            }
                            CommonResource.StaticSounds.GetSound("ChooseUnit").Play();
                        }
                        if(t==SelectedObjectType.Resource)
                        {
                            message.Type = UserMessage.MessageType.SelectNewResource;
                        }

                        if(t == SelectedObjectType.None)
                        {
                            // Empty ground becomes a position message when a building is pending.
                            // Otherwise it does so only without Shift, which leaves Shift-clicks
                            // on empty ground with no message.
                            if(g.Civilizations[n].SNewBuilding != null)
                            {
                                message.PositionX = mx;
                                message.PositionY = my;
                                message.Type = UserMessage.MessageType.SelectNewPosition;
                            }
                            else
                            {
                                if(!IsShiftPressed())
                                {
                                    message.PositionX = mx;
                                    message.PositionY = my;
                                    message.Type = UserMessage.MessageType.SelectNewPosition;
                                }
                            }

                        }
                    }

                }
            }else
            {
                // When the left button is not on its Push frame, the panel-press mark is dropped.
                isClicking = false;
            }

            //右ボタン押下
            if( umw.Mouse.RightState == MouseState.Push )
            {
                // A right press cancels any drag anchor, so releasing the left button afterwards
                // selects nothing.
                isGetClickPoint = false;

                if(isSafeBattleAreaClick(rs_py))
                {
                    SelectedObjectType t = SelectedObjectType.None;
                    // The pick uses the right-press point. The result is always returned, even
                    // when nothing is hit.
                    main.Calculator.GetPositionObject(rs_px+AllScreenX,rs_py+AllScreenY,n,out t,out m_id,false);

                    message.ID[0] = m_id;
                    message.PositionX = mx;
                    message.PositionY = my;

                    if(t==SelectedObjectType.Unit)
                    {
                        Unit unit = main.m_UnitManager.Units[m_id];
                        message.Type = UserMessage.MessageType.SelectTargetUnit;
                        if(IsShiftPressed())
                        {
                            // Shift on a unit of the same team becomes AddPosition. Shift on any
                            // other unit keeps SelectTargetUnit and sets IsShift.
                            if(Utls.SameTeam(n,unit.pnum,g.Civilizations))
                            {
                                message.Type = UserMessage.MessageType.AddPosition;
                            }else
                            {
                                message.IsShift = true;
                            }
                        }
                    }
                    else if(t==SelectedObjectType.Building)
                    {
                        DorsaNia.Game.Main.Building building = main.m_BuildingManager.Buildings[m_id];
                        message.Type = UserMessage.MessageType.SelectTargetBuilding;
                        if(IsShiftPressed())
                        {
                            message.IsShift = true;
                        }
                    }
                    else if(t==SelectedObjectType.Resource)
                    {
                        message.Type = UserMessage.MessageType.SelectTargetResource;
                        if(IsShiftPressed())
                        {
                            message.IsShift = true;
                        }
                    }
                    else if(t == SelectedObjectType.None)
                    {
                        message.Type = UserMessage.MessageType.SelectTargetPosition;
                        if(IsShiftPressed())
                        {
                            message.Type = UserMessage.MessageType.AddPosition;
                        }
                    }
                    return message;
                }
                else if(IsSafeMiniMapClick(rs_mx,rs_my))
                {
                    // A right press on the minimap targets that map point only when IsInMap
                    // accepts it. Otherwise control falls through to later steps.
                    float mx = 0,my = 0;
                    Utls.MiniMapPostoMapPos(rs_mx-SystemData.MiniMap_XM,rs_my-SystemData.MiniMap_YD,ref mx,ref my,g.map.MiniXtoMap,g.map.MiniYtoMap);
                    if(main.Calculator.IsInMap(mx,my))
                    {
                        message.PositionX = mx;
                        message.PositionY = my;
                        if(IsShiftPressed())
                        {
                            message.Type = UserMessage.MessageType.AddPosition;
                        }else
                        {
                            message.Type = UserMessage.MessageType.SelectTargetPosition;
                        }
                        return message;
                    }

                }
            }else
            {
                isClicking = false;
            }

            // 建設物配置場所指定
            if(message.Type==UserMessage.MessageType.None && g.Civilizations[n].SNewBuilding != null)
            {
                // With a building pending, every frame that built nothing else reports the cursor
                // position as the placement point. It returns before the shortcut keys are read.
                message.PositionX = mx;
                message.PositionY = my;
                message.Type = UserMessage.MessageType.SelectNewBuildingPosition;
                return message;
            }

            // ショートカットキー処理
            {
                if (message.Type == UserMessage.MessageType.None)
                {
                    // Search shortcut for the number of group.
                    foreach ( KeyValuePair<int, Group> g_ in shortcut.groups )
                    {
                        // Group keys are tried first. Each helper returns false without acting
                        // once a message exists, and the loop stops at the first one that builds
                        // one.
                        if ( ShortcutNumbering(g_.Value,G,n) )
                        {
                            // If shortcut key was pressed, break this foreach.
                            break;
                        }
                    }

                    if (message.Type != UserMessage.MessageType.None)
                    {
                        return message;
                    }
                }

                // If "Select" event is not occurred by ShortcutNumbering(), ...
                if (message.Type == UserMessage.MessageType.None)
                {
                    // Search shortcut for the tech object.
                    SelectedObjectType selectedObject = SelectedObjectType.None;
                    {
                        // Make modfier key information.
                        ShortcutMsg.ModifierKey mk = ShortcutMsg.ModifierKey.NONE;
                        // Shift and Ctrl are combined into one mask. Each shortcut's ChkModify
                        // decides whether it applies.
                        if ( IsShiftPressed() )
                        {
                            mk |= ShortcutMsg.ModifierKey.Shift;
                        }
                        if ( IsCtrlPressed() )
                        {
                            mk |= ShortcutMsg.ModifierKey.Ctrl;
                        }

                        // if Alt key was not pressed.
                        if ( !IsAltPressed() )
                        {
                            // Search shortcut for the action button.
                            foreach ( KeyValuePair<ShortcutMsg.ShortuctEnum, Object> s in shortcut.actBtns )
                            {
                                // If the modifier key is included in action.
                                if ( s.Value.ChkModify(mk) )
                                {
                                    // Action-button shortcuts run only while Alt is up. Selection
                                    // shortcuts below run whether or not Alt is held.
                                    if ( ButtonShortcut(s.Value, g, n) )
                                    {
                                        // If shortcut key was pressed, break this foreach.
                                        break;
                                    }
                                }
                            }

                            if (message.Type != UserMessage.MessageType.None)
                            {
                                return message;
                            }
                        }

                        // Search shortcut for the select.
                        foreach ( KeyValuePair<ShortcutMsg.ShortuctEnum, Object> s_ in shortcut.selObjs )
                        {
                            // If the modifier key is included in action.
                            if ( s_.Value.ChkModify(mk) )
                            {
                                if ( SearchShortcut(s_.Value, G, n, ref selectedObject) )
                                {
                                    // If shortcut key was pressed, break this foreach.
                                    break;
                                }
                            }
                        }

                        if (message.Type != UserMessage.MessageType.None)
                        {
                            return message;
                        }
                    }
                }
            }

            //give up
            if (message.Type == UserMessage.MessageType.None && givesUp && c[n].State == Main.Rule.State.Normal && !g.IsGameOver())
            {
                // This is consumed only here, so a give-up request waits through frames that
                // produce other messages.
                message.Type = UserMessage.MessageType.GiveUp;
                givesUp = false;
                return message;
            }

            return message;
        }

        private bool IsCtrlPressed()
        {
            return IsKeyPressed(KeyCode.LeftControl) || IsKeyPressed(KeyCode.RightControl);
        }
        private bool IsShiftPressed()
        {
            return IsKeyPressed(KeyCode.LeftShift) || IsKeyPressed(KeyCode.RightShift);
        }
        private bool IsAltPressed()
        {
            return IsKeyPressed(KeyCode.LeftAlt) || IsKeyPressed(KeyCode.RightAlt);
        }
        /// <summary>
        /// Both the first frame of a press (Push) and later held frames (Down) count as pressed.
        /// </summary>
        private bool IsKeyPressed(KeyCode keyCode)
        {
            KeyState state = Keyborad.GetState(keyCode);
            bool pressed = state == KeyState.Down || state == KeyState.Push;
            return pressed;
        }
        /// <summary>
        /// The chat entry box opened by Enter. It writes the finished text into its owner's fields
        /// and removes itself.
        /// </summary>
        private class MessageBoxActor : Actor2DInputMethod
        {
            private ScnUI scnUI;
            private Human human;
            private bool isComposing = false;

            public MessageBoxActor(ScnUI scnUI,Human human)
            {
                this.scnUI = scnUI;
                this.human = human;
                // A 360 by 14 text area on a transparent background. The composition and candidate
                // colors are drawn at 70% alpha.
                this.TextBoxSize = new umw.Point2D(360,14);
                this.TextMergin = 1;
                this.Font = CommonResource.Font;
                this.TextBoxBackgroundColor = new umw.Color(0,0,0,0);
                this.ComposingColor.A = 0.7f;
                this.ComposingSelectedColor.A = 0.7f;
                this.CandidateColor.A = 0.7f;
                this.CandidateSelectedColor.A = 0.7f;
                this.DrawingPriority = 20;
                InputMethod.Text = string.Empty;
                InputMethod.Enable = true;
                // The system input method is switched on at once only when the AutoIMEOn setting
                // is on.
                if (SystemData.cdata.AutoIMEOn)
                {
                    InputMethod.SetIMEStatus(true);
                }
            }

            override public void OnUpdate()
            {
                base.OnUpdate();

                // When InputMethod is enable ...
                if (InputMethod.Enable)
                {
                    // Keys are handled only when no conversion is in progress and no candidate
                    // list is open. An Enter that confirms a conversion therefore does not send.
                    if(InputMethod.IsComposing == false && InputMethod.IsOpenedCandidate() == false )
                    {
                        // Cut the string overflow the length limit.
                        if ( InputMethod.Text.Length > 28 )
                        {
                            // Both the input text and the displayed text are cut to 28 characters.
                            // For example, 30 typed characters keep the first 28.
                            InputMethod.Text = InputMethod.Text.Substring(0,28);
                        }
                        if ( this.Text.Length > 28 )
                        {
                            this.Text = this.Text.Substring(0,28);
                        }

                        bool flag_ = false;
                        // flag_ is true when the text holds at least one character other than an
                        // ASCII space or a full-width space.
                        if ( this.Text.Where(s => (s != ' ' && s != '　')).Count() > 0 )
                        {
                            flag_ = true;
                        }

                        // When enter key pushed, ...
                        if (Keyborad.GetState(KeyCode.Enter) == KeyState.Down && !isComposing)
                        {
                            // isComposing still holds the previous frame's value, so an Enter
                            // pressed on the frame right after a conversion ends is ignored. Blank
                            // text is not sent here.
                            if (flag_ == true)
                            {
                                // Copy composition or display string.
                                if ( InputMethod.Text != string.Empty )
                                {
                                    // The input method's text is sent, not the display text.
                                    // Clearing it afterwards keeps the same string from being sent
                                    // twice.
                                    human.inputedMessage = InputMethod.Text;
                                    human.sendsMessage = true;

                                    // Clear composition.
                                    InputMethod.Text = string.Empty;
                                }

                                // Disable InputMethod.
                                InputMethod.Enable = false;

                                // Destruct this Actor.
                                BeVanished();
                            }
                        }

                        // When a display string is empty, back space key pushed or ...
                        if(InputMethod.Text == string.Empty)
                        {
                            // On empty text, Backspace or Enter closes the box without sending
                            // anything.
                            if (Keyborad.GetState(KeyCode.BackSpace) == KeyState.Down || Keyborad.GetState(KeyCode.Enter) == KeyState.Down)
                            {
                                InputMethod.Text = string.Empty;
                                InputMethod.Enable = false;
                                BeVanished();
                            }
                        }
                    }

                    isComposing = InputMethod.IsComposing;
                }
                else
                {
                    // If the input method was disabled elsewhere, the box removes itself.
                    isComposing = false;
                    BeVanished();
                }
            }

            override protected void DrawActor()
            {
                // The background texture is drawn at full size, offset by (-17,-8), before the
                // base class draws the text over it.
                DrawRectangle(
                    new Vector2D(-17,-8), new Vector2D(0,0),
                    CenterPosition.MiddleCenter, 0,
                    new Vector2D(1,1),
                    new RectF(0,0,scnUI.MessageBoxTex.Size.X,scnUI.MessageBoxTex.Size.Y), scnUI.MessageBoxTex,
                    new Color[]{new Color(1,1,1,1),new Color(1,1,1,1),new Color(1,1,1,1),new Color(1,1,1,1)},
                    AlphaBlend.Alpha,
                    this.DrawingPriority
                );
                base.DrawActor();
            }

            public override void OnDestruct()
            {
                // The input method is left empty and disabled once the box is gone, however it was
                // closed.
                InputMethod.Text = string.Empty;
                InputMethod.Enable = false;
            }
        }

        //画面更新部
        public override void Draw(int n,GameMain g,ScnUI scnUI)
        {
            // 範囲選択を行っている場合は範囲内の枠を表示
            if(isSelectingArea && isGetClickPoint==true)
            {
                // The rectangle is drawn only while a drag with a captured anchor is active, and
                // never with a building pending. The corners are turned back into screen pixels
                // with the current scroll, then ordered by Min and Max. Start (300,200) and end
                // (250,260) with scroll (100,0) give x 150..200 and y 200..260, drawn as four
                // 1-pixel lines.
                if (g.Civilizations[n].SNewBuilding != null)
                    return;

                int xb = Math.Min((int)areaEdgeStartAbs.X - (int)AllScreenX, (int)areaEdgeEnd.X - (int)AllScreenX);
                int xl = Math.Max((int)areaEdgeStartAbs.X - (int)AllScreenX, (int)areaEdgeEnd.X - (int)AllScreenX);
                int yb = Math.Min((int)areaEdgeStartAbs.Y - (int)AllScreenY, (int)areaEdgeEnd.Y - (int)AllScreenY);
                int yl = Math.Max((int)areaEdgeStartAbs.Y - (int)AllScreenY, (int)areaEdgeEnd.Y - (int)AllScreenY);
                scnUI._DrawSquare(xb, yb, 0, 0, xl-xb, 1, SystemData.White, AlphaBlend.Add);
                scnUI._DrawSquare(xb, yl, 0, 0, xl-xb, 1, SystemData.White, AlphaBlend.Add);
                scnUI._DrawSquare(xb, yb, 0, 0, 1, yl-yb, SystemData.White, AlphaBlend.Add);
                scnUI._DrawSquare(xl, yb, 0, 0, 1, yl-yb, SystemData.White, AlphaBlend.Add);
            }
        }

        /// <summary>
        /// Handles one number-group key. Ctrl registers, a double press selects and also moves the
        /// view, Shift appends, and a plain press selects. A message is built only when the
        /// Calculator reports more than zero members. It returns true once a message exists.
        /// </summary>
        private bool ShortcutNumbering(Group group,ScnGame G,int pnum)
        {
            if (message.Type != UserMessage.MessageType.None)
            {
                return false;
            }

            if (!Utl.IsPushed(group.GetKeyCode()))
            {
                return false;
            }

            // CTRLキーが押されていればそのグループに登録
            if ( IsCtrlPressed() )
            {
                int num = 0;
                bool flag_ = main.Calculator.Numbering(group.GetNum(), message.ID, pnum,out num);
                if ( num > 0 )
                {
                    group.GetRegistGroupMessage(mx,my,ref message,flag_);
                }
            }
            // Key was double clicked
            else if ( Utl.IsDoubleClicked(group.GetKeyCode()) )
            {
                int num = 0;
                bool flag_ = main.Calculator.SelectNumbering(group.GetNum(), message.ID, pnum, ref mx,ref my,out num);
                if ( num > 0 )
                {
                     group.GetLookGroupMessage(mx,my,G, pnum, ref message, flag_);
                }

                // The view moves only when the first selected ID is not -1.
                if ( message.ID[0] != -1 )
                {
                    G.SetSight(pnum,mx,my);
                }
            }
            // SHIFTキーが押されていればそのグループに追加
            else if ( IsShiftPressed() )
            {
                int num = 0;
                bool flag_ = main.Calculator.Numbering(group.GetNum(), message.ID, pnum,out num);
                if ( num > 0 )
                {
                    group.GetAppendGroupMessage(mx,my,ref message,flag_);
                }
            }
            // 何も押されていないときはそのグループを選択
            else
            {
                int num = 0;
                bool flag_ = main.Calculator.SelectNumbering(group.GetNum(),message.ID,pnum,ref mx,ref my,out num);
                if ( num > 0 )
                {
                    group.GetSelectGroupMessage(mx,my,ref message,flag_);
                }
            }

            if (message.Type != UserMessage.MessageType.None)
            {
                // A group message clears LastShortcutObject, so the next double press of a button
                // key is not compared with an older shortcut.
                LastShortcutObject = null;
            }

            return !(message.Type == UserMessage.MessageType.None);
        }

        /// <summary>
        /// Looks the object up in three stages: first by pattern and name, then by the hotkey name,
        /// then among units inside buildings. Each later stage runs only when the earlier ones
        /// found nothing.
        /// </summary>
        private bool SearchShortcut(Object obj,ScnGame G,int pnum,ref SelectedObjectType selectedObject)
        {
            if (message.Type != UserMessage.MessageType.None)
            {
                return false;
            }

            if ( !Utl.IsPushed(obj.GetKeyCode()) )
            {
                return false;
            }

            main.Calculator.SearchObject(pnum, obj.GetPattern(), obj.GetName(), out selectedObject, ref m_id, ref mx, ref my, obj.GetIsUnit());

            // Search by HotKey.
            if ( selectedObject == SelectedObjectType.None )
            {
                main.Calculator.SearchObjectUsingHotKeyName(pnum, obj.GetName(), out selectedObject, ref m_id, ref mx, ref my);
            }

            if ( selectedObject == SelectedObjectType.None )
            {
                main.Calculator.SearchUnitInBuilding(pnum, obj.GetPattern(), obj.GetName(), out selectedObject, ref m_id, ref mx, ref my);
            }

            message.ID[0] = m_id;
            message.PositionX = mx;
            message.PositionY = my;
            if (selectedObject == SelectedObjectType.None)
            {
                message.Type = UserMessage.MessageType.None;
            }
            else
            {
                if (selectedObject == SelectedObjectType.Unit)
                {
                    message.Type = UserMessage.MessageType.SelectNewUnit;
                }
                if (selectedObject == SelectedObjectType.Building)
                {
                    message.Type = UserMessage.MessageType.SelectNewBuilding;
                }

                // The view moves on a double press, while Alt is held, or when the pattern is
                // below 10. Other single presses select without moving the camera.
                if (Utl.IsDoubleClicked(obj.GetKeyCode()) || IsAltPressed() || obj.GetPattern() < 10)
                {
                    G.SetSight(pnum, mx, my);
                }
            }

            if (message.Type != UserMessage.MessageType.None)
            {
                LastShortcutObject = obj;
            }

            return !(message.Type == UserMessage.MessageType.None);
        }

        /// <summary>
        /// Pushes a command button by its shortcut, first by button name and then by hotkey name.
        /// It does nothing once a message exists or when the key was not pushed this frame.
        /// </summary>
        private bool ButtonShortcut(Object obj,GameMain g,int pnum)
        {
            if (message.Type != UserMessage.MessageType.None)
            {
                return false;
            }

            if ( !Utl.IsPushed(obj.GetKeyCode()) )
            {
                return false;
            }

            // Same button continuous operation does not perform.
            if ( Utl.IsDoubleClicked(obj.GetKeyCode()) && LastShortcutObject != null )
            {
                // A double press is ignored when the previous shortcut had the same key but a
                // different name. This keeps two shortcuts bound to one key from firing
                // alternately.
                if ( LastShortcutObject.GetName() != obj.GetName() && LastShortcutObject.GetKeyCode() == obj.GetKeyCode() )
                {
                    return false;
                }
            }

            if ( obj.GetName() != null )
            {
                // Search by button's name.
                if ( !ButtonShortcutByName(obj, g, pnum, obj.GetName()) )
                {
                    // Search by HotKey's name.
                    ButtonShortcutByHotKeyName(obj, g, pnum, obj.GetName());
                }
            }

            if (message.Type != UserMessage.MessageType.None)
            {
                LastShortcutObject = obj;
            }

            return !(message.Type == UserMessage.MessageType.None);
        }

        /// <summary>
        /// GetButtonIndex gives an index into btn.bs. A match becomes PushButton only when that
        /// entry's Number is not -1.
        /// </summary>
        private bool ButtonShortcutByName(Object obj,GameMain g,int pnum,string buttonName)
        {
            if (message.Type != UserMessage.MessageType.None)
            {
                return false;
            }

            if ( !Utl.IsPushed(obj.GetKeyCode()) )
            {
                return false;
            }

            int num = 0;
            if ( btn.GetButtonIndex(g,pnum,buttonName,ref num) )
            {
                if( btn.bs[num].Number > -1 )
                {
                    message.Type = UserMessage.MessageType.PushButton;
                    message.ButtonID = btn.bs[num].Number;
                }
            }
            return !(message.Type == UserMessage.MessageType.None);
        }

        /// <summary>
        /// Same as the name lookup, but the index comes from the hotkey name.
        /// </summary>
        private bool ButtonShortcutByHotKeyName(Object obj,GameMain g,int pnum,string hotkeyName)
        {
            if (message.Type != UserMessage.MessageType.None)
            {
                return false;
            }

            if ( !Utl.IsPushed(obj.GetKeyCode()) )
            {
                return false;
            }

            int num = 0;
            if ( btn.GetButtonIndexUsingHotKeyName(g,pnum,hotkeyName,ref num) )
            {
                if( btn.bs[num].Number > -1 )
                {
                    message.Type = UserMessage.MessageType.PushButton;
                    message.ButtonID = btn.bs[num].Number;
                }
            }
            return !(message.Type == UserMessage.MessageType.None);
        }

        /// <summary>
        /// The icon grid is half-open: the left and top edges are inside, the right and bottom
        /// edges outside.
        /// </summary>
        private bool isSafeBtnClick(int x,int y)
        {
            if( x >= SystemData.BattleUI_IconBoxX && x < SystemData.BattleUI_IconBoxXR &&
                y >= SystemData.BattleUI_IconBoxY && y < SystemData.BattleUI_IconBoxYD)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The middle panel bounds are inclusive on all four sides.
        /// </summary>
        public bool isSafeMiddleClick(int x,int y)
        {
            if( x >= SystemData.BattleUI_MIconBoxX && x <= SystemData.BattleUI_MIconBoxXR &&
                y >= SystemData.BattleUI_MIconBoxY && y <= SystemData.BattleUI_MIconBoxYD)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// x runs from 0 up to, but not including, MIconBoxXR. y runs from MIconBoxY down to row
        /// 600 inclusive.
        /// </summary>
        public bool isSafeRightClick(int x,int y)
        {
            if(x < SystemData.BattleUI_MIconBoxXR && x >= 0 && y >= SystemData.BattleUI_MIconBoxY && y <= 600)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only the Y coordinate is tested, so any column inside rows 0..419 counts.
        /// </summary>
        public bool isSafeBattleAreaClick(int y)
        {
            if( y >= m_Battle_Field_top && y < battleFieldBottom)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Inclusive on both ends: a button at (10,10) covers 10..50, which is 41 pixels each way.
        /// </summary>
        public bool isinButton(int x,int y,int bx,int by)
        {
            if(x >= bx && y >= by && x <= bx + 40 && y <= by + 40)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only sets the request. Update turns it into a message when the conditions there hold.
        /// </summary>
        public void GiveUp()
        {
            givesUp = true;
        }
    }
}
