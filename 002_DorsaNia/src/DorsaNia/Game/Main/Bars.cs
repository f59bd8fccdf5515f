/*
 * Draws the battle-screen heads-up display for one player. The constructor adds a background
 * sprite to the game's UI scene once. Draw takes the viewing player's index n and renders the
 * rest: the minimap viewport frame, resource and population counters, worker counts and a details
 * panel for the current selection. It also draws placement prompts, the difficulty badge, a
 * scoreboard and the timers. Draw only reads from GameMain and that player's Civilization, except
 * that it clears isInEnemysHome. The sprite and everything Draw renders are hidden while the game
 * is recording.
 */
namespace DorsaNia.Game.Main {
    using global::System;
    using global::System.Linq;
    using umw;

    internal class Bars {
        /// <summary>
        /// Creates the panel background anchored at its upper-left corner with drawing priority 0
        /// and hands it to the UI scene; no reference to it is kept here.
        /// </summary>
        internal Bars(ScnGame game) {
            Actor2DSprite sprite = new Actor2DSprite {
                DrawingPriority = 0,
                Texture = SystemData.BattleUIBase,
                AlphaBlend = AlphaBlend.Transparent,
                CenterPosition = CenterPosition.UpperLeft
            };
            // Visibility is recomputed on each sprite update, so switching recording on or off
            // hides or shows the background without further calls into this class.
            sprite.Update += delegate (Actor2D actor) {
                actor.IsShown = !game.IsRecording;
            };
            game.SceneUI.AddActor(sprite);
        }

        /// <summary>
        /// n indexes g.Civilizations and must be valid. Every coordinate below is a fixed screen
        /// position of the battle panel.
        /// </summary>
        public void Draw(int n, GameMain g, ScnUI scnUI) {
            if (!g.G.IsRecording) {
                Civilization civilization = g.Civilizations[n];
                float mx = 0f;
                float my = 0f;
                int left = 0;
                int top = 0;
                int right = 0;
                int bottom = 0;
                // Converts the player's scroll origin from screen to map to minimap coordinates,
                // giving the top-left corner of the viewport frame.
                Utls.ScreenPostoMapPos(g.XinAllScreen[n], g.YinAllScreen[n], out mx, out my);
                Utls.MapPostoMiniMapPos(ref left, ref top, mx, my, g.map.MaptoMiniX, g.map.MaptoMiniY);
                // The opposite corner lies 800 units right and BattleUI_IconBoxY units down from
                // the scroll origin, converted the same way.
                Utls.ScreenPostoMapPos((g.XinAllScreen[n] + 800), (g.YinAllScreen[n] + SystemData.BattleUI_IconBoxY), out mx, out my);
                Utls.MapPostoMiniMapPos(ref right, ref bottom, mx, my, g.map.MaptoMiniX, g.map.MaptoMiniY);
                // Minimap coordinates are relative to the minimap, so both corners are shifted by
                // the minimap's on-screen origin.
                left += SystemData.MiniMap_XM;
                right += SystemData.MiniMap_XM;
                top += SystemData.MiniMap_YD;
                bottom += SystemData.MiniMap_YD;
                // Four strips one pixel thick form the frame: the top and bottom edges span right
                // - left, and the side edges span bottom - top.
                scnUI._DrawSquare(left, top, 0f, 0f, right - left, 1f, SystemData.White, AlphaBlend.Transparent);
                scnUI._DrawSquare(left, bottom, 0f, 0f, right - left, 1f, SystemData.White, AlphaBlend.Transparent);
                scnUI._DrawSquare(left, top, 0f, 0f, 1f, bottom - top, SystemData.White, AlphaBlend.Transparent);
                scnUI._DrawSquare(right, top, 0f, 0f, 1f, bottom - top, SystemData.White, AlphaBlend.Transparent);
                g.Civilizations[n].point.Draw(scnUI);
                int resourceIndex = 0;
                // Resources 0 to 2 share a row at x = 184 + 74·i, which gives 184, 258 and 332.
                // Resource 3 is placed separately at 418.
                while (resourceIndex < 3) {
                    scnUI._DrawText(0xb8 + (resourceIndex * 0x4a), 0x1ac, g.Civilizations[n].RS[resourceIndex].ToString(), 1f, 1f, 1f);
                    resourceIndex++;
                }
                scnUI._DrawText(0x1a2, 0x1ac, g.Civilizations[n].RS[3].ToString(), 1f, 1f, 1f);
                scnUI._DrawText(0x1f5, 0x1ac, g.Civilizations[n].pop + "/" + g.Civilizations[n].maxpop, 1f, 1f, 1f);
                int count1, count2, count3, count4, count5;
                // Only the second to fifth counts are shown: three stacked at x 20 and one at x
                // 80.
                g.Calculator.CountFarmerObject(n, out count1, out count2, out count3, out count4, out count5);
                scnUI._DrawText(20, 0x220, count3.ToString(), 1f, 1f, 1f);
                scnUI._DrawText(20, 0x231, count4.ToString(), 1f, 1f, 1f);
                scnUI._DrawText(20, 0x241, count5.ToString(), 1f, 1f, 1f);
                scnUI._DrawText(80, 0x241, count2.ToString(), 1f, 1f, 1f);
                // Selection panels are exclusive. A building wins over units, and units win over a
                // resource node.
                if (g.Civilizations[n].SBuilding != null) {
                    // With several buildings selected, no building details are drawn.
                    if (g.Civilizations[n].SelectedBuildings.Count == 1) {
                        Building building = civilization.SBuilding;
                        // Invisible buildings are described only to the owner's team; everyone
                        // else sees just "?".
                        if (!building.IsInvisible || Utls.SameTeam(n, building.pnum, g.Civilizations)) {
                            // Counts the occupied station slots, since slist may hold null gaps.
                            int stationed = 0;
                            if (((civilization.SBuilding.Category.StationCount > 0) && (building.slist != null))) {
                                for (int i = 0; i < building.slist.Count; i++) {
                                    if (building.slist[i] != null) {
                                        stationed++;
                                    }
                                }
                            }
                            scnUI._DrawText(0x116, 0x1c4, building.Kind.Name, 1f, 1f, 1f);
                            // For the player's own building, owner and team lines appear only when
                            // it is completed, has no pending button order and has no units
                            // stationed.
                            if (civilization.SBuilding.pnum == n) {
                                if (building.IsCompleted() && (building.buttonorder == Building.ButtonOrder.None) && (stationed == 0)) {
                                    scnUI._DrawText(0x17a, 0x1d4, g.Civilizations[building.pnum].PlayerName, 1f, 1f, 1f);
                                    scnUI._DrawText(0x17a, 0x1e2, "チーム" + g.Civilizations[building.pnum].team, 1f, 1f, 1f);
                                }
                            } else {
                                // Foreign buildings get an ally or enemy tag. The owner line is
                                // guarded by pnum >= 0 because a negative owner cannot index
                                // Civilizations.
                                if (Utls.SameTeam(n, building.pnum, g.Civilizations)) {
                                    scnUI._DrawText(0x17a, 0x1ef, "同盟", 1f, 1f, 1f);
                                } else {
                                    scnUI._DrawText(0x17a, 0x1ef, "敵", 1f, 1f, 1f);
                                }
                                if (building.pnum >= 0) {
                                    scnUI._DrawText(0x17a, 0x1d4, g.Civilizations[building.pnum].PlayerName, 1f, 1f, 1f);
                                    scnUI._DrawText(0x17a, 0x1e2, "チーム" + g.Civilizations[building.pnum].team, 1f, 1f, 1f);
                                }
                            }
                            if (g.Civilizations[n].SBuilding.pnum >= 0) {
                                // The portrait is the owner's button texture for this building
                                // kind, looked up by Kind.ID.
                                scnUI._DrawSquare(278f, 468f, 1f, 0, g.Civilizations[building.pnum].mBEM.ButtonEvents[building.Kind.ID].Texture, AlphaBlend.Transparent);
                            }
                            // HP is rounded up, so 12.1 shows as 13 and only a true zero shows 0.
                            int hp = (int) Math.Ceiling(building.HP);
                            scnUI._DrawText(0x116, 0x1fb, hp + "/" + g.Civilizations[n].SBuilding.Kind.v.HP, 1f, 1f, 1f);
                            // Row offsets from y 507 depend on whether the building shoots.
                            // Without a bullet, defence sits at 525 and stationing at 538. With
                            // one, attack and range take 521 and 547, defence moves to 534 and
                            // stationing to 560.
                            int stationOffset = 0x1f;
                            int defenseOffset = 0x12;
                            if (building.Category.bullet != null) {
                                scnUI._DrawText(0x116, 0x209, "攻：" + building.BATK, 1f, 1f, 1f);
                                scnUI._DrawText(0x116, 0x223, "射程：" + (building.Range / 0x20), 1f, 1f, 1f);
                                stationOffset += 0x16;
                                defenseOffset += 9;
                            }
                            scnUI._DrawText(0x116, 0x1fb + defenseOffset, "防：" + building.DEF + "/" + building.BDEF, 1f, 1f, 1f);
                            // The stationed count is only revealed to the owner's team.
                            if (((civilization.SBuilding.Category.StationCount > 0) && (building.slist != null)) && Utls.SameTeam(n, building.pnum, g.Civilizations)) {
                                scnUI._DrawText(0x116, 0x1fb + stationOffset, "駐留：" + stationed + "/" + building.Category.StationCount, 1f, 1f, 1f);
                            }
                        } else {
                            scnUI._DrawText(0x116, 0x1c4, "?", 1f, 1f, 1f);
                        }
                    }
                } else if (g.Civilizations[n].SUnit[0] != null) {
                    // A unit panel needs exactly one selected unit. Multi-selections fall through
                    // to the shared-command check in the else branch.
                    if (g.Civilizations[n].SUnitCount == 1) {
                        Unit unit = civilization.SUnit[0];
                        if (!unit.IsInvisible || Utls.SameTeam(n, unit.pnum, g.Civilizations)) {
                            scnUI._DrawText(0x116, 0x1c4, unit.Kind.Name, 1f, 1f, 1f);
                            if (unit.pnum != n) {
                                if (Utls.SameTeam(n, unit.pnum, g.Civilizations)) {
                                    scnUI._DrawText(0x17a, 0x1ef, "同盟", 1f, 1f, 1f);
                                } else {
                                    scnUI._DrawText(0x17a, 0x1ef, "敵", 1f, 1f, 1f);
                                }
                            }
                            if (unit.pnum >= 0) {
                                scnUI._DrawSquare(278f, 468f, 1f, 0, g.Civilizations[unit.pnum].mBEM.ButtonEvents[unit.Kind.ID].Texture, AlphaBlend.Transparent);
                            }
                            int hp = (int) Math.Ceiling(unit.HP);
                            scnUI._DrawText(0x116, 0x1fb, hp + "/" + unit.Kind.v.HP, 1f, 1f, 1f);
                            // Shooting units show their ranged attack BATK, and melee units show
                            // ATK.
                            if (unit.Kind.v.Shot) {
                                scnUI._DrawText(0x116, 0x20d, "攻：" + unit.BATK, 1f, 1f, 1f);
                            } else {
                                scnUI._DrawText(0x116, 0x20d, "攻：" + unit.ATK, 1f, 1f, 1f);
                            }
                            scnUI._DrawText(0x116, 540, "防：" + unit.DEF + "/" + unit.BDEF, 1f, 1f, 1f);
                            if (unit.Kind.v.Shot) {
                                // Range is shown divided by 32, so 160 displays as 5.
                                scnUI._DrawText(0x116, 0x22b, "射程：" + (unit.Range / 0x20), 1f, 1f, 1f);
                            }
                            if (unit.pnum >= 0) {
                                scnUI._DrawText(0x17a, 0x1d4, g.Civilizations[unit.pnum].PlayerName, 1f, 1f, 1f);
                                scnUI._DrawText(0x17a, 0x1e2, "チーム" + g.Civilizations[unit.pnum].team, 1f, 1f, 1f);
                            }
                        } else {
                            scnUI._DrawText(0x116, 0x1c4, "?", 1f, 1f, 1f);
                        }
                        // Highlights the unit's current command in the third icon row, provided
                        // the unit is the player's own, a human button handler exists and
                        // Pattern[1] is set.
                        if ((unit.pnum == n) && ((g.G.m_Button.human != null) && unit.Category.Pattern[1])) {
                            // Icons are 40 wide plus a margin, so command value 2 lands at
                            // IconBoxX + 2·(40 + MarginX).
                            int iconX = SystemData.BattleUI_IconBoxX + (((int) unit.Command) * (40 + SystemData.BattleUI_IconBoxMarginX));
                            int iconY = SystemData.BattleUI_IconBoxY + (2 * (40 + SystemData.BattleUI_IconBoxMarginY));
                            scnUI._DrawSquare(iconX, iconY, 0f, 0f, 40f, 40f, SystemData.CommandTex, AlphaBlend.Additive);
                        }
                    } else {
                        // For a group, the command highlight appears only if every selected unit
                        // is the player's own, shares the first unit's command and has Pattern[1]
                        // set.
                        Unit firstUnit = civilization.SUnit[0];
                        if ((firstUnit.pnum == n) && (g.G.m_Button.human != null)) {
                            CommandType command = firstUnit.Command;
                            bool sameCommand = true;
                            foreach (Unit selected in civilization.SUnit) {
                                // SUnit is scanned up to its first null entry, which ends the
                                // selection.
                                if (selected == null) {
                                    break;
                                }
                                if ((selected.Command != command) || !selected.Category.Pattern[1]) {
                                    sameCommand = false;
                                    break;
                                }
                            }
                            if (sameCommand) {
                                int iconX = SystemData.BattleUI_IconBoxX + (((int) firstUnit.Command) * (40 + SystemData.BattleUI_IconBoxMarginX));
                                int iconY = SystemData.BattleUI_IconBoxY + (2 * (40 + SystemData.BattleUI_IconBoxMarginY));
                                scnUI._DrawSquare(iconX, iconY, 0f, 0f, 40f, 40f, SystemData.CommandTex, AlphaBlend.Additive);
                            }
                        }
                    }
                } else if (g.Civilizations[n].SResource != null) {
                    // Resource node type 0 to 3 selects a label. Any other type leaves the label
                    // empty, so only the remaining amount rHP is printed.
                    scnUI._DrawText(0x116, 0x1c4, g.Civilizations[n].SResource.Kind.Name, 1f, 1f, 1f);
                    string resourceName = string.Empty;
                    if (g.Civilizations[n].SResource.Kind.type == 0) {
                        resourceName = "魔力";
                    }
                    if (g.Civilizations[n].SResource.Kind.type == 1) {
                        resourceName = "酒";
                    }
                    if (g.Civilizations[n].SResource.Kind.type == 2) {
                        resourceName = "信仰";
                    }
                    if (g.Civilizations[n].SResource.Kind.type == 3) {
                        resourceName = "得点";
                    }
                    scnUI._DrawText(0x116, 0x1d3, resourceName + " " + g.Civilizations[n].SResource.rHP, 1f, 1f, 1f);
                }
                // Placement prompts share the spot at y 400, so a pending building prompt is drawn
                // over an action prompt.
                if (!civilization.CanDrawButtonDescription()) {
                    // Only actions from Convert upward are checked. Of these, only Convert and
                    // SpellCast have a prompt.
                    if (g.Civilizations[n].SelectAction >= GameMain.Action.Convert) {
                        if (g.Civilizations[n].SelectAction == GameMain.Action.Convert) {
                            scnUI._DrawText(100, 400, "ユニットを駐留させる建物をクリックしてください。", 1f, 1f, 0f);
                        }
                        if (g.Civilizations[n].SelectAction == GameMain.Action.SpellCast) {
                            scnUI._DrawText(100, 400, "スペルカードを使う方向をクリックしてください。", 1f, 1f, 0f);
                        }
                    }
                    if (g.Civilizations[n].SNewBuilding != null) {
                        scnUI._DrawText(100, 400, "建物を建築する場所をクリックしてください。", 1f, 1f, 0f);
                    }
                    if (g.Civilizations[n].isInEnemysHome) {
                        scnUI._DrawText(100, 370, "敵の初期拠点の近くのため建築できません。", 1f, 1f, 0f);
                    }
                }
                // Cleared after drawing, so the enemy-base warning appears only when the flag was
                // set again since the previous Draw.
                g.Civilizations[n].isInEnemysHome = false;
                // Age values 1 to 4 pick a difficulty badge. Other values draw none.
                switch (g.Civilizations[n].Age) {
                    case 1:
                        scnUI._DrawSquare(200f, 450f, 1f, 1, SystemData.Battle_Easy, AlphaBlend.Transparent);
                        break;

                    case 2:
                        scnUI._DrawSquare(200f, 450f, 1f, 1, SystemData.Battle_Normal, AlphaBlend.Transparent);
                        break;

                    case 3:
                        scnUI._DrawSquare(200f, 450f, 1f, 1, SystemData.Battle_Hard, AlphaBlend.Transparent);
                        break;

                    case 4:
                        scnUI._DrawSquare(200f, 450f, 1f, 1, SystemData.Battle_Lunatic, AlphaBlend.Transparent);
                        break;
                }
                // The scoreboard is skipped in story scenes.
                if (!(g.G is ScnGameStory)) {
                    // Lists every civilization grouped by team, including the viewing player.
                    var sorted = from c in g.Civilizations orderby c.team select c;
                    int row = 0;
                    foreach (Civilization other in sorted) {
                        // Text colour comes from the civilization's own pnum. Any state other than
                        // Normal halves its alpha.
                        Color color = GameSetting.PlayerLightColors[other.pnum];
                        if (other.State != Rule.State.Normal) {
                            color.A = 0.5f;
                        }
                        string level = string.Empty;
                        if (other.Age == 1) {
                            level = "E";
                        }
                        if (other.Age == 2) {
                            level = "N";
                        }
                        if (other.Age == 3) {
                            level = "H";
                        }
                        if (other.Age == 4) {
                            level = "L";
                        }
                        // Rows stack upward from Y - 196, 16 units apart. With 4 players, row 0 is
                        // at Y - 244 and row 3 at Y - 196. TeamScore is indexed by team - 1, so
                        // teams must start at 1.
                        scnUI.DrawText(new Vector2D(Core.DisplaySize.X - 5, Core.DisplaySize.Y - 180 - (0x10 * (g.Civilizations.Length - row))), new Vector2D(0f, 0f), CenterPosition.UpperRight, other.PlayerNameAndTeam + " (" + level + "," + other.Score + "/" + g.TeamScore[other.team - 1] + ")", CommonResource.Font.FontSize, color, CommonResource.Font, 8);
                        row++;
                    }
                }
                // Time counts frames. For example, if FPS were 60, 225900 frames give 3765 s. 3765
                // / 3600 = 1 hour, (3765 / 60) % 60 = 2 minutes, 3765 % 60 = 45 seconds, shown as
                // 1:02:45. Hours are not wrapped.
                int elapsed = g.Time / GameSetting.FPS;
                int elapsedHours = elapsed / 0xe10;
                int elapsedMinutes = (elapsed / 60) % 60;
                int elapsedSeconds = elapsed % 60;
                scnUI.DrawText(new Vector2D(Core.DisplaySize.X - 670, Core.DisplaySize.Y - 5), new Vector2D(0f, 0f), CenterPosition.BottomLeft, "経過時間 : " + elapsedHours.ToString("0") + ":" + elapsedMinutes.ToString("00") + ":" + elapsedSeconds.ToString("00"), CommonResource.Font.FontSize, Color.White, CommonResource.Font, 10);
                // The remaining time is shown only while LimitTime - Time is below this threshold.
                // It uses the same frame-to-h:mm:ss split as the elapsed time.
                if ((g.LimitTime - g.Time) < 0x1fffffff) {
                    int remaining = (g.LimitTime - g.Time) / GameSetting.FPS;
                    int remainingHours = remaining / 0xe10;
                    int remainingMinutes = (remaining / 60) % 60;
                    int remainingSeconds = remaining % 60;
                    scnUI.DrawText(new Vector2D(Core.DisplaySize.X - 510, Core.DisplaySize.Y - 5), new Vector2D(0f, 0f), CenterPosition.BottomLeft, "残り時間 : " + remainingHours.ToString("0") + ":" + remainingMinutes.ToString("00") + ":" + remainingSeconds.ToString("00"), CommonResource.Font.FontSize, Color.White, CommonResource.Font, 10);
                }
                // The measured frame rate is truncated to an integer and padded to three digits.
                scnUI.DrawText(new Vector2D(Core.DisplaySize.X - 10, Core.DisplaySize.Y - 5), new Vector2D(0f, 0f), CenterPosition.BottomRight, "FPS:" + ((int) Core.FPS).ToString("000"), CommonResource.Font.FontSize, Color.White, CommonResource.Font, 10);
            }
        }
    }
}
