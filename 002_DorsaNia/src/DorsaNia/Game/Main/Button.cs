/*
 * Draws the battle command panels for one player and maps button names, hotkeys and shortcuts to
 * command slots. UpdateofHuman refills the ButtonState arrays through static ButtonState getters
 * and counts the production, station and array items. Draw then lays each panel out from those
 * counts, writes every drawn button's x and y back into its ButtonState, and highlights pressed
 * and hovered buttons from the mouse, the human's selected grid cell and its MButtonKind/MButtonID
 * pair (1 production, 3 station, 5 array, 7 free box). The lookup methods search bs against the
 * player's selected building or first selected unit, and DoEvent only plays the click sound.
 */
using System;
using System.Collections.Generic;
using umw;
using DorsaNia.Game.User;

namespace DorsaNia.Game.Main
{
    //コマンドボタン（キーボードによる指示も担当）
    class Button
    {
        /// <summary>
        /// Left edge of the production queue and station rows, and top of the station row and first
        /// array row.
        /// </summary>
        const int MakeBoxX = 390;
        const int MakeBoxY = 460;

        /// <summary>
        /// Spacing for the station, production and array rows. Draw recomputes each from its item
        /// count, but only in some cases, so for example MakeBoxMarginX keeps its last value (6 at
        /// first) when exactly two items are in production.
        /// </summary>
        int StationingBoxMarginX = 1;
        int MakeBoxMarginX = 6;
        int ArrayMarginX = 40 + 1;
        /// <summary>
        /// Number of 40-pixel icons that fit between BattleUI_MIconBoxX and BattleUI_MIconBoxXR at
        /// normal spacing: one for the first icon plus one per further 40+margin step. For example,
        /// a 400-pixel span with margin 1 gives 1 + 360/41 = 9 columns.
        /// </summary>
        int ArrayColAmount = 1 + (SystemData.BattleUI_MIconBoxXR - SystemData.BattleUI_MIconBoxX - 40) / (40 + SystemData.BattleUI_IconBoxMarginX);

        //メンバ変数、入力存在
        internal ButtonState[] bs = new ButtonState[40];// 通常のボタン
        internal ButtonState[] mbs = new ButtonState[15];// 建造中だけ表示されるボタン
        internal ButtonState[] sbs = new ButtonState[40];// 待機中だけ表示されるボタン
        internal ButtonState[] abs = new ButtonState[40];// 配列した人が表示されるボタン
        internal ButtonState[] rs = new ButtonState[1];// buildtoolが表示されるボタン

        internal ButtonState[] checkbs = new ButtonState[40];// input時のボタン要素を格納しておく

        /// <summary>
        /// Item counts for the production, station and array rows, set by UpdateofHuman and read by
        /// Draw to size those rows.
        /// </summary>
        internal int makecount = 0;
        internal int stationcount = 0;
        internal int arraycount = 0;
        public Human human;
        /// <summary>
        /// Grid column and row of the selected command cell, copied from human in Draw; the
        /// selected slot is mpy_1*5+mpx_1, so column 2 row 1 is slot 7.
        /// </summary>
        public int mpx_1, mpx_2, mpy_1, mpy_2;

        /// <summary>
        /// Fills every slot so Draw and the lookups always find a ButtonState; checkbs is filled
        /// over bs.Length, which equals its own 40.
        /// </summary>
        internal Button()
        {
            for (int i = 0; i < bs.Length; i++)
            {
                bs[i] = new ButtonState();
            }
            for (int i = 0; i < mbs.Length; i++)
            {
                mbs[i] = new ButtonState();
            }
            for (int i = 0; i < sbs.Length; i++)
            {
                sbs[i] = new ButtonState();
            }
            for (int i = 0; i < abs.Length; i++)
            {
                abs[i] = new ButtonState();
            }
            for (int i = 0; i < rs.Length; i++)
            {
                rs[i] = new ButtonState();
            }
            for(int i = 0;i < bs.Length;i ++)
            {
                checkbs[i] = new ButtonState();
            }
        }

        /// <summary>
        /// Edge-inclusive hit test, so a 40-pixel box at x=100 reacts from 100 through 140. It
        /// reports no hover while there is no human, while paused, after game over, or while the
        /// human is entering input.
        /// </summary>
        private bool IsMouseOver(int x, int y, int width, int height)
        {
            if (this.human == null)
            {
                return false;
            }
            if (this.human.main.IsPaused())
            {
                return false;
            }
            if (this.human.main.IsGameOver())
            {
                return false;
            }
            if (this.human.IsInputing)
            {
                return false;
            }

            Point2D mpos = Mouse.Position;
            if (x <= mpos.X && mpos.X <= x + width &&
                y <= mpos.Y && mpos.Y <= y + height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left and top edges are exclusive and there are no pause or input checks; used for the
        /// visible strip of an icon partly covered by its left neighbour.
        /// </summary>
        private bool IsMouseOverButtonOnButton(int x, int y, int width, int height)
        {
            Point2D mpos = Mouse.Position;
            if (x < mpos.X && mpos.X <= x + width &&
                y < mpos.Y && mpos.Y <= y + height)
            {
                return true;
            }
            return false;
        }

        private bool IsMouseOver(int x, int y, Point2D size)
        {
            return this.IsMouseOver(x, y, size.X, size.Y);
        }

        /// <summary>
        /// Default size matches the 40x40 icons.
        /// </summary>
        private bool IsMouseOver(int x, int y)
        {
            return this.IsMouseOver(x, y, 40, 40);
        }

        /// <summary>
        /// Called per frame for player userNum; nothing is drawn while the game is recording, and
        /// the stored button positions reflect the last call that drew.
        /// </summary>
        public void Draw(int userNum, GameMain g, ScnUI scnUI)
        {
            if (scnUI.Game.IsRecording)
            {
                return;
            }

            if (this.human != null)
            {
                this.mpx_1 = this.human.mpx_1;
                this.mpy_1 = this.human.mpy_1;
            }
            // A fresh left press shows the pressed texture on the selected cell, but never while
            // paused.
            bool mousepushed = false;

            if (Mouse.LeftState == MouseState.Push)
            {
                mousepushed = true;
            }
            if (g.IsPaused())
            {
                mousepushed = false;
            }

            //通常のボタン
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Grid of 5 columns by 4 rows: slot 5*j+i is row j, column i, so the 20 cells
                    // use bs[0..19] and bs[20..39] holds an alternate button for each cell.
                    int x = SystemData.BattleUI_IconBoxX + i * (40 + SystemData.BattleUI_IconBoxMarginX);
                    int y = SystemData.BattleUI_IconBoxY + j * (40 + SystemData.BattleUI_IconBoxMarginY);
                    // A cell whose slot has a positive Number is an active command; otherwise the
                    // button 20 slots later is shown in its place.
                    if (5 * j + i < 20 && this.bs[5 * j + i].Number > 0)
                    {
                        int index = this.bs[5 * j + i].Number;
                        // An executable command resets its delay. For one that cannot run,
                        // DisableTexture is drawn only after DelayCount has counted down to zero,
                        // one step per frame, so the disabled look does not appear at once.
                        if (g.CanExecute(userNum, g.Civilizations[userNum].mBEM.ButtonEvents[index].kind, index))
                        {
                            this.bs[5 * j + i].ResetDelayCount();
                            if (mousepushed && 5 * j + i == this.mpy_1 * 5 + this.mpx_1)
                            {
                                scnUI._DrawSquare(x, y, 1, 0, this.bs[5 * j + i].Texture_rv, AlphaBlend.Trans);
                            }
                            else
                            {
                                scnUI._DrawSquare(x, y, 1, 0, this.bs[5 * j + i].Texture, AlphaBlend.Trans);
                            }

                            //MouseOver
                            if (this.bs[5 * j + i].Texture!=null && IsMouseOver(x, y))
                            {
                                scnUI._DrawSquare(x, y, 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                            }
                        }
                        else
                        {
                            scnUI._DrawSquare(x, y, 1, 0, this.bs[5 * j + i].Texture, AlphaBlend.Trans);
                            if (this.bs[5 * j + i].DelayCount==0)
                            {
                                if(this.bs[5 * j + i].Texture!=null)
                                {
                                    scnUI._DrawSquare(x, y, 1, 0, ButtonEvent.DisableTexture, AlphaBlend.Trans);
                                }
                            }
                            else
                            {
                                this.bs[5 * j + i].DecrementDelayCount();
                            }
                        }
                        // Positions are rewritten on every frame, so x and y hold where the cell
                        // was last drawn.
                        this.bs[5*j+i].x = x;
                        this.bs[5*j+i].y = y;
                        // Only the selected cell draws its description, using this player's
                        // civilization and its event list.
                        if(5*j+i==this.mpy_1 * 5 + this.mpx_1)
                        {
                            this.bs[5*j+i].DrawDescription(g.Civilizations[userNum].mBEM.ButtonEvents,g.Civilizations[userNum],scnUI);
                        }
                    }
                    else
                    {
                        //ということは押せない
                        if(this.bs[5*j+i+20].Texture!=null)
                        {
                            //ボタンの内容はあるけど、Statusの条件が合わず、押せない場合
                            if(mousepushed && 5*j+i==this.mpy_1 * 5 + this.mpx_1)
                            {
                                scnUI._DrawSquare(x,y,1,0,this.bs[5*j+i+20].Texture_rv,AlphaBlend.Trans);
                            }
                            else
                            {
                                scnUI._DrawSquare(x,y,1,0,this.bs[5*j+i+20].Texture,AlphaBlend.Trans);
                            }

                            //MouseOver
                            if (IsMouseOver(x, y))
                            {
                                scnUI._DrawSquare(x, y, 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                            }
                        }
                        // The cell position is stored on the primary slot even when the alternate
                        // slot was drawn.
                        this.bs[5*j+i].x = x;
                        this.bs[5*j+i].y = y;

                        if(5*j+i==this.mpy_1*5+this.mpx_1)
                        {
                            try
                            {
                                this.bs[5*j+i+20].DrawDescription(g.Civilizations[userNum].mBEM.ButtonEvents, g.Civilizations[userNum], scnUI);
                            }
                            catch(Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                    // Progress overlay whose width is percent*40, so 0.5 fills 20 of 40 pixels.
                    // Numbers up to 9 use the stop textures; higher ones use the charge textures
                    // with additive blending.
                    if(this.bs[5*j+i].percent>0)
                    {
                        if(this.bs[5*j+i].Number<=9)
                        {
                            scnUI._DrawSquare(x,y,0,0,40,40,SystemData.StopbackTex,AlphaBlend.Trans);
                            scnUI._DrawSquare(x,y,0,0,this.bs[5*j+i].percent * 40,40,SystemData.StopTex,AlphaBlend.Trans);
                        }
                        else
                        {
                            scnUI._DrawSquare(x,y,0,0,40,40,SystemData.ChargebackTex,AlphaBlend.Trans);
                            scnUI._DrawSquare(x,y,0,0,this.bs[5*j+i].percent * 40,40,SystemData.ChargeTex,AlphaBlend.Add);
                        }
                    }
                }
            }

            //ここからが作成ボタン
            if(this.mbs[0].Number>0)
            {
                // The first production item sits alone above the queue, with its name and a
                // whole-number percent text beside it.
                this.mbs[0].x = MakeBoxX;
                this.mbs[0].y = 500 + SystemData.BattleUI_IconBoxMarginY;
                if(this.human != null && this.human.MButtonKind == 1 && this.human.MButtonID == 0)
                {
                    scnUI._DrawSquare(this.mbs[0].x,this.mbs[0].y,1,0,this.mbs[0].Texture_rv,AlphaBlend.Trans);
                }
                else
                {
                    scnUI._DrawSquare(this.mbs[0].x,this.mbs[0].y,1,0,this.mbs[0].Texture,AlphaBlend.Trans);
                }

                //MouseOver
                if (IsMouseOver(this.mbs[0].x, this.mbs[0].y ) && this.mbs[0].Texture!=null)
                {
                    scnUI._DrawSquare(this.mbs[0].x, this.mbs[0].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                }

                // Names longer than 10 characters are drawn higher and at two thirds of the font
                // size.
                if(this.mbs[0].Name.Length > 10)
                {
                    scnUI._DrawText(MakeBoxX,480 + SystemData.BattleUI_IconBoxMarginY,this.mbs[0].Name,1,1,1,(int)(CommonResource.Font.FontSize * 1f / 1.5f));
                }
                else
                {
                    scnUI._DrawText(MakeBoxX,465 + SystemData.BattleUI_IconBoxMarginY,this.mbs[0].Name,1,1,1);
                }
                scnUI._DrawText(435,500 + SystemData.BattleUI_IconBoxMarginY,((int)this.mbs[0].percent).ToString() + "%",1,1,1);
            }

            // The queue row starts only with a second item; slot s is drawn at
            // MakeBoxX+(s-1)*margin.
            if(this.makecount>=2)
            {
                if(this.makecount>=3)
                {
                    // Squeezes the queue into the width left before BattleUI_MIconBoxXR, capped at
                    // 41 pixels. For example, with 200 pixels free and makecount 12 the margin is
                    // 200/10 = 20, so each icon overlaps its neighbour by 20 pixels.
                    this.MakeBoxMarginX = (SystemData.BattleUI_MIconBoxXR - MakeBoxX - 40) / (this.makecount - 2);
                    if(this.MakeBoxMarginX > 40 + 1)
                    {
                        this.MakeBoxMarginX = 40 + 1;
                    }
                }
                // Drawn from the last slot back to slot 1, so each lower slot lies on top of the
                // one to its right and slot 1 is always fully visible.
                for(int s = this.mbs.Length - 1 ;s >= 1 ;s--)
                {
                    if(this.mbs[s].Number > 0)
                    {
                        this.mbs[s].x = MakeBoxX + (s - 1) * this.MakeBoxMarginX;
                        this.mbs[s].y = 540 + SystemData.BattleUI_IconBoxMarginY * 2;
                        if(this.human.MButtonKind == 1 && this.human.MButtonID == s)
                        {
                            scnUI._DrawSquare(this.mbs[s].x,this.mbs[s].y,1,0,this.mbs[s].Texture_rv,AlphaBlend.Trans);
                        }
                        else
                        {
                            scnUI._DrawSquare(this.mbs[s].x,this.mbs[s].y,1,0,this.mbs[s].Texture,AlphaBlend.Trans);
                        }

                        //MouseOver
                        if (s == 1)
                        {
                            if (IsMouseOver(this.mbs[s].x, this.mbs[s].y ) && this.mbs[s].Texture!=null)
                            {
                                scnUI._DrawSquare(this.mbs[s].x,this.mbs[s].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                            }
                        }
                        else
                        {
                            if(this.mbs[s].Texture!=null)
                            {
                                int texXSize = this.mbs[s].Texture.Size.X;
                                int texYSize = this.mbs[s].Texture.Size.Y;

                                // The hover area is only the strip of this icon not covered by its
                                // left neighbour: from the neighbour's right edge to this icon's
                                // right edge, no wider than the texture. With margin 41 that strip
                                // is the whole icon; with margin 20 it is the right 20 pixels.
                                int x = Math.Max(this.mbs[s-1].x + this.mbs[s-1].Texture.Size.X,this.mbs[s].x);
                                int width = Math.Min(this.mbs[s].x - this.mbs[s-1].x,texXSize);

                                int y = this.mbs[s].y;
                                int height = this.mbs[s].Texture.Size.Y;

                                if(IsMouseOverButtonOnButton(x,y,width,height))
                                {
                                    scnUI._DrawSquare(x,y,texXSize - width,texXSize,texYSize,texYSize,ButtonEvent.MouseOverTexture,AlphaBlend.Trans);
                                }
                            }
                        }
                    }
                }
            }

            //ここからが待機ボタン
            if(this.stationcount>=1)
            {
                // Same squeeze rule as the queue, but it divides by stationcount-1 because this
                // row starts at slot 0; with a single item the margin keeps its last value.
                if(this.stationcount>=2)
                {
                    this.StationingBoxMarginX = (SystemData.BattleUI_MIconBoxXR - MakeBoxX - 40) / (this.stationcount - 1);
                    if(this.StationingBoxMarginX > 40 + 1)
                    {
                        this.StationingBoxMarginX = 40 + 1;
                    }
                }
                // Back-to-front order as in the queue, so slot 0 is fully visible and uses the
                // plain hover test.
                for(int s = this.sbs.Length - 1 ;s >= 0 ;s--)
                {
                    if(this.sbs[s].Number > 0)
                    {
                        this.sbs[s].x = MakeBoxX + s * this.StationingBoxMarginX;
                        this.sbs[s].y = MakeBoxY;
                        if(this.human.MButtonKind == 3 && this.human.MButtonID == s)
                        {
                            scnUI._DrawSquare(this.sbs[s].x,this.sbs[s].y,1,0,this.sbs[s].Texture_rv,AlphaBlend.Trans);
                        }
                        else
                        {
                            scnUI._DrawSquare(this.sbs[s].x,this.sbs[s].y,1,0,this.sbs[s].Texture,AlphaBlend.Trans);
                        }

                        //MouseOver
                        if (s == 0)
                        {
                            if (IsMouseOver(this.sbs[s].x, this.sbs[s].y) && this.sbs[s].Texture!=null)
                            {
                                scnUI._DrawSquare(this.sbs[s].x,this.sbs[s].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                            }
                        }
                        else
                        {
                            if(this.sbs[s].Texture!=null)
                            {
                                int texXSize = this.sbs[s].Texture.Size.X;
                                int texYSize = this.sbs[s].Texture.Size.Y;

                                int x = Math.Max(this.sbs[s-1].x + this.sbs[s-1].Texture.Size.X,this.sbs[s].x);
                                int width = Math.Min(this.sbs[s].x - this.sbs[s-1].x,texXSize);

                                int y = this.sbs[s].y;
                                int height = this.sbs[s].Texture.Size.Y;

                                if(IsMouseOverButtonOnButton(x,y,width,height))
                                {
                                    scnUI._DrawSquare(x,y,texXSize - width,texXSize,texYSize,texYSize,ButtonEvent.MouseOverTexture,AlphaBlend.Trans);
                                }
                            }
                        }
                        //HPの表現
                        scnUI._DrawSquare(this.sbs[s].x,this.sbs[s].y+40-1,0,0,(float)this.sbs[s].life,2,SystemData.Green,AlphaBlend.Trans);
                        // life is measured in pixels of the 40-pixel width. For example, life 30
                        // draws 30 green pixels, then 10 red pixels starting at x+31, in a 2-pixel
                        // bar along the icon's bottom row.
                        scnUI._DrawSquare(this.sbs[s].x+(float)this.sbs[s].life+1,this.sbs[s].y+40-1,0,0,(float)(40-this.sbs[s].life),2,SystemData.Red,AlphaBlend.Trans);
                    }
                }
            }

            //ここからが配列ボタン
            if(this.arraycount >= 1)
            {
                // While all items fit in three rows at normal spacing, row j holds slots
                // j*ArrayColAmount through (j+1)*ArrayColAmount-1 without overlap, so every icon
                // uses the plain hover test.
                if( this.arraycount <= this.ArrayColAmount*3)
                {
                    this.ArrayMarginX = 40 + SystemData.BattleUI_IconBoxMarginX;

                    for(int j = 0 ;j < 3 ;j++)
                    {
                        for(int s = (j + 1) * this.ArrayColAmount - 1 ;s >= j * this.ArrayColAmount ;s--)
                        {
                            if(this.abs[s].Number>0)
                            {
                                this.abs[s].x = SystemData.BattleUI_MIconBoxX + (s - j*this.ArrayColAmount) * this.ArrayMarginX;
                                this.abs[s].y = MakeBoxY + j * (40 + SystemData.BattleUI_IconBoxMarginY);
                                if(this.human.MButtonKind == 5 && this.human.MButtonID == s)
                                {
                                    scnUI._DrawSquare(this.abs[s].x,this.abs[s].y,1,0,this.abs[s].Texture_rv,AlphaBlend.Trans);
                                }
                                else
                                {
                                    scnUI._DrawSquare(this.abs[s].x,this.abs[s].y,1,0,this.abs[s].Texture,AlphaBlend.Trans);
                                }

                                //MouseOver
                                if (IsMouseOver(this.abs[s].x, this.abs[s].y) && this.abs[s].Texture!=null)
                                {
                                    scnUI._DrawSquare(this.abs[s].x,this.abs[s].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                                }
                                scnUI._DrawSquare(this.abs[s].x,this.abs[s].y+40-1,0,0,(float)this.abs[s].life,2,SystemData.Green,AlphaBlend.Trans);
                                scnUI._DrawSquare(this.abs[s].x+(float)this.abs[s].life+1,this.abs[s].y+40-1,0,0,(float)(40-this.abs[s].life),2,SystemData.Red,AlphaBlend.Trans);
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the column count grows to ceil(arraycount/3) and the columns are
                    // squeezed into the box. For example, 40 items give 14 columns and slot
                    // numbers up to 41; slots 40 and 41 are skipped because abs holds 40 entries.
                    int AColNum = (int)Math.Ceiling(this.arraycount / 3F);
                    this.ArrayMarginX = (SystemData.BattleUI_MIconBoxXR - SystemData.BattleUI_MIconBoxX - 40) / (AColNum - 1);

                    for (int j = 0; j < 3; j++)
                    {
                        for (int s = (j + 1) * AColNum - 1; s >= j * AColNum; s--)
                        {
                            if(s>=40)
                            {
                                continue;
                            }
                            if(this.abs[s].Number>0)
                            {
                                this.abs[s].x = SystemData.BattleUI_MIconBoxX + (s - j*AColNum) * this.ArrayMarginX;
                                this.abs[s].y = MakeBoxY + j * (40 + SystemData.BattleUI_IconBoxMarginY);
                                if(this.human.MButtonKind == 5 && this.human.MButtonID == s)
                                {
                                    scnUI._DrawSquare(this.abs[s].x,this.abs[s].y,1,0,this.abs[s].Texture_rv,AlphaBlend.Trans);
                                }
                                else
                                {
                                    scnUI._DrawSquare(this.abs[s].x,this.abs[s].y,1,0,this.abs[s].Texture,AlphaBlend.Trans);
                                }

                                //MouseOver
                                if(s==j*AColNum)
                                {
                                    if (IsMouseOver(this.abs[s].x, this.abs[s].y) && this.abs[s].Texture!=null)
                                    {
                                        scnUI._DrawSquare(this.abs[s].x,this.abs[s].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                                    }
                                }
                                else
                                {
                                    if(this.abs[s].Texture!=null)
                                    {
                                        int x = this.abs[s-1].x + this.abs[s-1].Texture.Size.X;
                                        int width = this.abs[s].x - this.abs[s-1].x;

                                        int y = this.abs[s].y;
                                        int height = this.abs[s].Texture.Size.Y;
                                        int texXSize = this.abs[s].Texture.Size.X;
                                        int texYSize = this.abs[s].Texture.Size.Y;

                                        if(IsMouseOverButtonOnButton(x,y,width,height))
                                        {
                                            scnUI._DrawSquare(x,y,texXSize - width,texXSize,texYSize,texYSize,ButtonEvent.MouseOverTexture,AlphaBlend.Trans);
                                        }
                                    }
                                }
                                scnUI._DrawSquare(this.abs[s].x,this.abs[s].y+40-1,0,0,(float)this.abs[s].life,2,SystemData.Green,AlphaBlend.Trans);
                                scnUI._DrawSquare(this.abs[s].x+(float)this.abs[s].life+1,this.abs[s].y+40-1,0,0,(float)(40-this.abs[s].life),2,SystemData.Red,AlphaBlend.Trans);

                            }
                        }
                    }
                }
            }

            //ここからが建設器などの帰る箱
            for(int s = 0 ;s < this.rs.Length ;s++)
            {
                // The free box is drawn at a fixed (220, 540), and its hover overlay is drawn
                // whether or not it has a texture.
                this.rs[s].x = 220;
                this.rs[s].y = 540;
                if(this.human != null && this.human.MButtonKind == 7 && this.human.MButtonID == s)
                {
                    scnUI._DrawSquare(this.rs[s].x,this.rs[s].y,1,0,this.rs[s].Texture_rv,AlphaBlend.Trans);
                }
                else
                {
                    scnUI._DrawSquare(this.rs[s].x,this.rs[s].y,1,0,this.rs[s].Texture,AlphaBlend.Trans);
                }

                //MouseOver
                if (IsMouseOver(this.rs[s].x, this.rs[s].y))
                {
                    scnUI._DrawSquare(this.rs[s].x, this.rs[s].y , 1, 0, ButtonEvent.MouseOverTexture, AlphaBlend.Trans);
                }
            }
        }

        /// <summary>
        /// Rebuilds every panel for player n. The counters are zeroed first because the getters
        /// receive them by ref and update them; the main grid getter is passed null as its last
        /// argument.
        /// </summary>
        public void UpdateofHuman(int n,GameMain g)
        {
            this.makecount = 0;
            this.stationcount = 0;
            this.arraycount = 0;
            ButtonState.getButton(this.bs,n,g,null);
            ButtonState.getMakingButton(this.mbs,n,g,ref this.makecount);
            ButtonState.getArrayButton(this.abs,n,g,ref this.arraycount);
            ButtonState.getStationButton(this.sbs,n,g,ref this.stationcount);
            ButtonState.getFreeButton(this.rs,n,g);
        }

        /// <summary>
        /// Returns the first bs slot whose Name matches, checking the selected building first and
        /// then the first selected unit. A selection owned by another player returns false at once,
        /// a building with no match falls through to the unit check, and buttonInd is untouched on
        /// failure.
        /// </summary>
        public bool GetButtonIndex(GameMain g, int n, string buttonName, ref int buttonInd)
        {
            Civilization c = g.Civilizations[n];
            if (c.SBuilding != null)
            {
                if (c.SBuilding.pnum != n)
                {
                    return false;
                }
                for (int i = 0; i < this.bs.Length; i++)
                {
                    if (this.bs[i] != null && this.bs[i].Name == buttonName)
                    {
                        buttonInd = i;
                        return true;
                    }
                }
            }
            if (c.SUnit[0] != null)
            {
                if (c.SUnit[0].pnum != n)
                {
                    return false;
                }
                for (int i = 0; i < this.bs.Length; i++)
                {
                    if (this.bs[i] != null && this.bs[i].Name == buttonName)
                    {
                        buttonInd = i;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same search by HotKeyName. For a building, when GameSetting.EnableUnique is set, the
        /// button's Category is also checked against that unit category's limit.
        /// </summary>
        public bool GetButtonIndexUsingHotKeyName(GameMain g, int n, string hotKeyName, ref int buttonInd)
        {
            Civilization c = g.Civilizations[n];
            if (c.SBuilding != null)
            {
                if (c.SBuilding.pnum != n)
                {
                    return false;
                }
                for (int i = 0; i < this.bs.Length; i++)
                {
                    if (this.bs[i] != null && this.bs[i].HotKeyName == hotKeyName)
                    {
                        if (GameSetting.EnableUnique)
                        {
                            foreach (KeyValuePair<string, UnitCategory> pair in c.UnitCategories)
                            {
                                UnitCategory category = pair.Value;
                                if (category.Name == this.bs[i].Category)
                                {
                                    // Max below 0 or above 10000 counts as no limit; otherwise the
                                    // hotkey works only while count < Max, so Max 3 with 3 units
                                    // returns false. A button whose Category matches no unit
                                    // category passes.
                                    if (category.GetKind().v.Max < 0 || category.GetKind().v.Max > 10000 || category.count < category.GetKind().v.Max)
                                    {
                                        break;
                                    }
                                    return false;
                                }
                            }
                        }
                        buttonInd = i;
                        return true;
                    }
                }
            }
            if (c.SUnit[0] != null)
            {
                if (c.SUnit[0].pnum != n)
                {
                    return false;
                }
                // The unit branch has no limit check.
                for (int i = 0; i < this.bs.Length; i++)
                {
                    if (this.bs[i] != null && this.bs[i].HotKeyName == hotKeyName)
                    {
                        buttonInd = i;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 選択したユニットに応じてキーを指定してイベント起動ができる設定
        /// </summary>
        public void getShortCut(int n, GameMain g, string name, int pattern,int num,ref int eventnum,bool unit)
        {
            // eventnum is set to num only when the pattern's conditions hold and is left unchanged
            // otherwise. unit chooses between the selected building and the first selected unit,
            // and name is read only by pattern -1.
            Civilization c = g.Civilizations[n];
            if (!unit)
            {
                if (c.SBuilding != null)
                {
                    if (c.SBuilding.pnum != n)
                    {
                        return;
                    }
                    // Every pattern except 1 needs a fully built building (madepercent 100) that
                    // is not studying.
                    if (pattern != 1 && (c.SBuilding.madepercent < 100 || c.SBuilding.buttonorder == Building.ButtonOrder.Studying))
                    {
                        return;
                    }

                    switch(pattern)
                    {
                        // Pattern -1 applies only to a building whose category is named name and
                        // that is not producing.
                        case -1:
                            if (c.SBuilding.Category.Name != name)
                            {
                                return;
                            }
                            if (c.SBuilding.buttonorder != Building.ButtonOrder.Making && this.bs[num].Number > 0)
                            {
                                eventnum = num;
                            }
                            break;
                        // Pattern 0 accepts any HomeCenter that is not producing; pattern 10 below
                        // also accepts a HomeCenter while it is producing.
                        case 0:
                            if (c.SBuilding.Category.type != BuildingType.HomeCenter)
                            {
                                return;
                            }
                            if (c.SBuilding.buttonorder != Building.ButtonOrder.Making && this.bs[num].Number > 0)
                            {
                                eventnum = num;
                            }
                            break;
                        case 1:
                            if (this.bs[num].Number > 0)
                            {
                                eventnum = num;
                            }
                            break;
                        // Pattern 2 applies only when the slot's event kind is 2.
                        case 2:
                            if (this.bs[num].Number > 0 && c.mBEM.ButtonEvents[this.bs[num].Number].kind == 2)
                            {
                                eventnum = num;
                            }
                            break;
                        case 10:
                            if (c.SBuilding.Category.type != BuildingType.HomeCenter)
                            {
                                return;
                            }
                            if (this.bs[num].Number > 0)
                            {
                                eventnum = num;
                            }
                            break;
                        default:
                            break;
                    }

                    return;
                }
            }
            else
            {
                if (c.SUnit[0] != null)
                {
                    if (c.SUnit[0].pnum != n)
                    {
                        return;
                    }
                    switch (pattern)
                    {
                        case 1:
                            if (this.bs[num].Number > 0)
                            {
                                eventnum = num;
                            }
                            break;
                        case 10:
                            // For units, pattern 10 needs a Unique category.
                            if (c.SUnit[0].Category.Unique)
                            {
                                if (this.bs[num].Number > 0)
                                {
                                    eventnum = num;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    return;
                }
            }
        }

        /// <summary>
        ///  ボタン押下時にクリック音を鳴らす
        /// </summary>
        /// <param name="UM">発行すべき命令</param>
        public void DoEvent(UserMessage UM)
        {
            // ButtonID 0 plays no click, and the message is not otherwise acted on here.
            if (UM.Type == UserMessage.MessageType.PushButton && UM.ButtonID != 0)
            {
                CommonResource.StaticSounds.GetSound("Click").Play(false);
            }
        }
    }
}
