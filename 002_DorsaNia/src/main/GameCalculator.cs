/*
 * Advances live units and bullets by one update and answers the player's selection queries over
 * the unit, building and resource lists held by the managers given to the constructor. UpdateUnits
 * walks every live unit, and for units whose action is Move it calls MoveUnit. MoveUnit refreshes
 * the waypoint path through ScnGame.Collision2DManager, turns the current waypoint into a step
 * vector and hands it to RunawayGoal, which probes, slows, detours or stops the unit. Path arrays,
 * retry counters and avoidance timers live on each Unit and carry over between calls, so each call
 * continues from the state the previous one left. The selection methods turn screen or map
 * coordinates into list indices or GameIDs and fill arrays owned by the caller, and the Search
 * methods cycle through the lists from just after the current selection.
 */
using System;
using System.Linq;
using Collision2D;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Holds no game state of its own beyond references to the scene's managers; all movement and
    /// avoidance state it reads and writes lives on the Unit and Bullet objects.
    /// </summary>
    class GameCalculator
    {
        const int SightReplace = 150;
        const int WaitTime = 10;
        /// <summary>
        /// The manager references are set once by the constructor and never reassigned; this class
        /// reads and changes the objects they hold but does not create or dispose the managers.
        /// </summary>
        UnitManager m_UnitManager;
        /// <summary>
        /// Indexed by the player number pnum (or n) in the selection and counting methods, so those
        /// arguments must be valid indices into this array.
        /// </summary>
        Civilization[] m_Civilizations;
        BuildingManager m_BuildingManager;
        ResourceManager m_ResourceManager;
        BulletManager m_BulletManager;
        /// <summary>
        /// Supplies MapSize for grid-cell conversion, the sight bookkeeping in UpdateUnits, and the
        /// LowerMapTipIndex and UpperMaptipIndex bounds that outMap tests against.
        /// </summary>
        Map m_Map;
        ScnGame scnGame;

        /// <summary>
        /// Only stores the references; nothing is checked here, so a null manager shows up as an
        /// exception in the first method that uses it.
        /// </summary>
        public GameCalculator(ScnGame scnGame, Civilization[] civilManager, UnitManager unitManager, BuildingManager m_BManager, ResourceManager m_RManager, BulletManager bulletManager, Map mmap)
        {
            this.scnGame = scnGame;
            this.m_Civilizations = civilManager;
            this.m_UnitManager = unitManager;
            this.m_BuildingManager = m_BManager;
            this.m_ResourceManager = m_RManager;
            this.m_BulletManager = bulletManager;
            this.m_Map = mmap;
        }



        /// <summary>
        /// Each live unit first gets its grid cell and TargetCollision refreshed, whatever its
        /// action, so other code sees current values even for idle units. Units not in the Move
        /// action are then zeroed and skipped. Moving units take up to Kind.Movecount steps in this
        /// call; each step asks MoveUnit for a vector, applies it to the position and the collision
        /// body, updates facing and sight, and from the second step on lets OrderManager.NextAction
        /// end the movement early.
        /// </summary>
        public void UpdateUnits()
        {
            //Unitを移動 unitで実行する。
            foreach (var u in m_UnitManager.Units.Where(a => a.DeathTime == 0))
            {
                // prenumMap remembers the cell before the step so the sight update below can tell
                // whether the unit crossed into a different cell.
                Utls.SetonMAP(ref u.MX, ref u.MY, u.PositionX, u.PositionY, m_Map.MapSize);
                Grid prenumMap;
                prenumMap.Column = u.MX;
                prenumMap.Row = u.MY;
                // The target's collision object is chosen by priority: unit, then building, then
                // resource. MoveUnit places it in ColAttribute.Exception while it tests and
                // rebuilds the path.
                if (u.Targetu != null)
                {
                    u.TargetCollision = u.Targetu.col;
                }
                else if (u.Targetb != null)
                {
                    u.TargetCollision = u.Targetb.col;
                }
                else if (u.Targetr != null)
                {
                    u.TargetCollision = u.Targetr.col;
                }
                else
                {
                    u.TargetCollision = null;
                }


                // With no resource target the reserved spot is no longer needed, so its node is
                // taken out of the resource's reservation list. The List null test skips a node
                // that has already been detached, since LinkedList.Remove throws for a node that
                // is not in the list.
                if (u.Targetr == null && u.ReservePoint != null)
                {
                    if (u.ReservePoint.List != null)
                    {
                        u.ReservePoint.List.Remove(u.ReservePoint);
                    }
                }




                // Clearing the vector keeps a unit that is not moving from reporting the last
                // step's motion, and MoveAIReset clears its avoidance state before the unit is
                // skipped for this call.
                if (u.action != Action.Type.Move)
                {
                    u.VectorX = 0;
                    u.VectorY = 0;
                    u.MoveAIReset();
                    continue;
                }



                // Movecount sets the number of steps per call. For example, with Movecount 3 the
                // unit can move three times, and each later step recomputes MX and MY first
                // because the previous step has already moved the unit.
                for (int roopMove = 0; roopMove < u.Kind.Movecount; roopMove++)
                {
                    if (roopMove >= 1)
                    {
                        Utls.SetonMAP(ref u.MX, ref u.MY, u.PositionX, u.PositionY, m_Map.MapSize);

                        prenumMap.Column = u.MX;
                        prenumMap.Row = u.MY;
                    }

                    umw.Vector2D p;
                    // With ToCenter the goal follows the live position of the target, using the
                    // same unit, building, resource priority as above. Otherwise, and when no
                    // target is set, the stored TargetX and TargetY are used.
                    if (u.ToCenter)
                    {

                        if (u.Targetu != null)
                        {
                            p.X = u.Targetu.PositionX;
                            p.Y = u.Targetu.PositionY;
                        }
                        else if (u.Targetb != null)
                        {
                            p.X = u.Targetb.PositionX;
                            p.Y = u.Targetb.PositionY;
                        }
                        else if (u.Targetr != null)
                        {
                            p.X = u.Targetr.PositionX;
                            p.Y = u.Targetr.PositionY;
                        }
                        else
                        {
                            p.X = u.TargetX;
                            p.Y = u.TargetY;
                        }
                    }
                    else
                    {
                        p.X = u.TargetX;
                        p.Y = u.TargetY;
                    }

                    // While the path is unfinished, its last waypoint is overwritten with the
                    // current goal, so a moving target drags the end of the path along. For
                    // example, with maxpoint 5 and nowpoint 2, pointarray[4] becomes p.
                    if (u.maxpoint > 0)
                    {
                        if (u.maxpoint > u.nowpoint)
                        {
                            u.pointarray[u.maxpoint - 1].x = p.X;
                            u.pointarray[u.maxpoint - 1].y = p.Y;
                        }
                    }

                    umw.Vector2D DV;
                    // MoveUnit returns the step in DV and may replace p with the waypoint it
                    // steered toward.
                    MoveUnit(u, out DV, ref p);

                    // A zero step leaves position, VectorX, VectorY, facing and sight untouched
                    // and does not consult NextAction.
                    if (DV.X != 0 || DV.Y != 0)
                    {

                        u.PositionX += DV.X;
                        u.PositionY += DV.Y;
                        // The collision body is moved by the same delta, so collision queries in
                        // the next step see the unit where it now stands.
                        if (u.col != null)
                        {
                            u.col.PosX += DV.X;
                            u.col.PosY += DV.Y;
                        }

                        u.VectorX = DV.X;
                        u.VectorY = DV.Y;
                        u.Direction = Utls.GetDir(DV.X, DV.Y);

                        Utls.SetonMAP(ref u.MX, ref u.MY, u.PositionX, u.PositionY, m_Map.MapSize);
                        // Sight is moved only when the cell changes: GetSight is called with -1
                        // for the cell left and with 1 for the cell entered, and the two calls are
                        // kept together.
                        if (prenumMap.Column != u.MX || prenumMap.Row != u.MY)
                        {
                            m_Map.GetSight(-1, prenumMap.Column, prenumMap.Row, u.pnum, u.Team, u.SightonMap);
                            m_Map.GetSight(1, u.MX, u.MY, u.pnum, u.Team, u.SightonMap);
                        }

                        // The first step never calls NextAction. From the second step on, a step
                        // that moved the unit lets NextAction choose the next action, and the loop
                        // stops as soon as that action is no longer Move.
                        if (roopMove >= 1)
                        {
                            OrderManager.NextAction(u, m_UnitManager, m_BuildingManager, m_ResourceManager, m_Civilizations);

                            if (u.action != Action.Type.Move)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Computes the step vector V for one movement step and may rewrite targetPos. For a unit
        /// not in Reverse, it periodically checks and rebuilds the waypoint path, then aims at the
        /// current waypoint. The vector has length Speed, or equals the exact remaining offset when
        /// the point is within one Speed; it is negated in Reverse and finally handed to
        /// RunawayGoal for collision handling.
        /// </summary>
        void MoveUnit(Unit unit, out umw.Vector2D V, ref umw.Vector2D targetPos)
        {
            if (!unit.Reverse)
            {

                // GetPathTime rises by one on every forward call and is reset to 0 whenever a path
                // is rebuilt. Checks therefore happen when it reads 10, 150, 290 and so on, and
                // again ten calls after each rebuild.
                if (unit.GetPathTime % 140 == 10)
                {
                    // For a resource target, the goal is replaced by a free standing spot found
                    // around the resource. The resource's existing reservations are passed in so
                    // the search can take them into account.
                    if (unit.Targetr != null)
                    {
                        FindUnitSpace
                            (
                            new umw.Vector2D(unit.PositionX, unit.PositionY),
                            unit.Radius,
                            ref unit.ColAttribute,
                            new umw.Vector2D(unit.Targetr.PositionX, unit.Targetr.PositionY),
                            unit.Targetr.Kind,
                            ref targetPos,
                            unit.Targetr.ReserveUnitPoints
                            );

                        umw.Vector2D targetPosCenter = new umw.Vector2D(unit.Targetr.PositionX, unit.Targetr.PositionY);
                        umw.Vector2D targetPosWorld = new umw.Vector2D(targetPos.X, targetPos.Y);

                        umw.Vector2D targetPosDirection = targetPosWorld - targetPosCenter;
                        var t = targetPosDirection.Length();
                        // A spot more than six radii from the resource center is pulled in to four
                        // radii along the same direction and stored in TargetX and TargetY. For
                        // example, with Radius 10 a spot 80 away (more than 60) moves to 40 from
                        // the center.
                        if (t > unit.Radius * 6)
                        {
                            //正規化
                            targetPosDirection.Normalize();
                            //ユニット半径分を加算し、その場所が目標地点になるように移動ベクトルを作成する。
                            targetPosCenter = targetPosCenter + targetPosDirection * unit.Radius * 4;

                            targetPos.X = targetPosCenter.X;
                            targetPos.Y = targetPosCenter.Y;


                            unit.TargetX = targetPos.X;
                            unit.TargetY = targetPos.Y;

                        }

                    }

                    // During the path test and any rebuild, ColAttribute.Exception holds the
                    // target's collision pointer. It is set back to IntPtr.Zero at the end of this
                    // block, so the probes in RunawayGoal run without it.
                    if (unit.TargetCollision != null)
                    {
                        unit.ColAttribute.Exception = unit.TargetCollision.CollisionPtr;
                    }

                    bool isPathCollision = false;
                    // The path counts as blocked if the line from the unit to the current
                    // waypoint, or any segment between later waypoints, hits something under
                    // ColAttribute. CollisionExistsOnPathCount counts consecutive blocked checks,
                    // and a clear check resets it to 0.
                    if (unit.maxpoint > 0)
                    {
                        if (ScnGame.Collision2DManager.IsHitLine((float)unit.PositionX, (float)unit.PositionY, (float)unit.pointarray[unit.nowpoint].x, (float)unit.pointarray[unit.nowpoint].y, ref unit.ColAttribute))
                        {
                            isPathCollision = true;
                        }
                    }


                    for (int i = unit.nowpoint; (i + 1) < unit.maxpoint; i++)
                    {
                        if (ScnGame.Collision2DManager.IsHitLine((float)unit.pointarray[i].x, (float)unit.pointarray[i].y, (float)unit.pointarray[i + 1].x, (float)unit.pointarray[i + 1].y, ref unit.ColAttribute))
                        {
                            isPathCollision = true;
                            break;
                        }
                    }



                    if (isPathCollision)
                    {
                        unit.CollisionExistsOnPathCount++;
                    }
                    else
                    {
                        unit.CollisionExistsOnPathCount = 0;
                    }

                    // A rebuild happens when the path was blocked on more than two consecutive
                    // checks, when every waypoint has been reached, or when there is no path. With
                    // checks at 10, 150 and 290 all blocked, the count goes 1, 2, 3 and the
                    // rebuild happens at 290.
                    if (unit.CollisionExistsOnPathCount > 2 || unit.maxpoint == unit.nowpoint || unit.maxpoint == 0)
                    {
                        Point[] answer = null;

                        // isAstar is false only when the unit had no path. aiming is the distance
                        // to the goal divided by 32, and the first search runs only when it is
                        // below 2. For example, a goal 48 away gives 1.5 and is tried, while one
                        // 96 away gives 3 and goes straight to the grid search.
                        bool isAstar = !(unit.maxpoint == 0);
                        float aiming = new umw.Vector2D(unit.PositionX - targetPos.X, unit.PositionY - targetPos.Y).Length() / 32;
                        bool path = false;
                        // emptybox is passed to the grid search: 256 normally, and 64 after the
                        // first search has failed.
                        int emptybox = 256;
                        if (aiming < 2)
                        {
                            if (ScnGame.Collision2DManager.GetPathToTargetPosition((bool)isAstar, (float)unit.PositionX, (float)unit.PositionY, (float)(unit.Radius * 1.5f), ref unit.ColAttribute, targetPos.X, targetPos.Y, 48, ref answer, ref unit.maxpoint))
                            {
                                Console.WriteLine("Success!!");
                                path = true;
                            }
                            else
                            {
                                Console.WriteLine("Failed.");
                                path = false;
                                emptybox = 64;
                            }
                            // The first search reports its point count through maxpoint, and that
                            // many points are copied into the unit's array.
                            Array.Copy(answer, unit.pointarray, unit.maxpoint);
                        }
                        // The grid search runs when the first search failed or was skipped. It
                        // gets the target's footprint grown by 32: a building with LengthX 48 and
                        // LengthY 32 gives 128 by 96, a unit target gives 32 by 32, and no target
                        // gives 0 by 0.
                        if (path == false)
                        {
                            float objectWidth = 0;
                            float objectHeight = 0;

                            if (unit.Targetb != null)
                            {
                                objectWidth = unit.Targetb.LengthX * 2 + 32;
                                objectHeight = unit.Targetb.LengthY * 2 + 32;
                            }
                            else if (unit.Targetr != null)
                            {
                                objectWidth = unit.Targetr.Kind.LengthX * 2 + 32;
                                objectHeight = unit.Targetr.Kind.LengthY * 2 + 32;
                            }
                            else if (unit.Targetu != null)
                            {
                                //ユニット半径相当分
                                objectWidth = 32;
                                objectHeight = 32;
                            }

                            if (ScnGame.Collision2DManager.GetPathGridToTargetPosition(unit.PositionX, unit.PositionY, (ushort)unit.col.MyTeam, targetPos.X, targetPos.Y, objectWidth, objectHeight, emptybox, ref answer, ref unit.maxpoint))
                            {
                                Console.WriteLine("NewMethod Success!!");
                            }
                            else
                            {
                                Console.WriteLine("NewMethod Failed.");
                            }


                            // A result longer than pointarray is cut to the array's length, and
                            // maxpoint is clamped to match.
                            if (unit.maxpoint > unit.pointarray.Length)
                            {
                                Array.Copy(answer, unit.pointarray, unit.pointarray.Length);
                                unit.maxpoint = unit.pointarray.Length;
                            }
                            else
                            {
                                Array.Copy(answer, unit.pointarray, unit.maxpoint);
                            }
                            // The last waypoint is forced onto the goal, and an empty result
                            // becomes a one-point path straight to it, so after this branch
                            // maxpoint is at least 1.
                            if (unit.maxpoint > 0)
                            {
                                unit.pointarray[unit.maxpoint - 1].x = targetPos.X;
                                unit.pointarray[unit.maxpoint - 1].y = targetPos.Y;
                            }
                            else
                            {
                                unit.pointarray[0].x = targetPos.X;
                                unit.pointarray[0].y = targetPos.Y;
                                unit.maxpoint = 1;
                            }

                        }

                        // Any rebuild restarts at the first waypoint, clears the blocked count and
                        // restarts the check timer.
                        unit.nowpoint = 0;
                        unit.CollisionExistsOnPathCount = 0;
                        unit.GetPathTime = 0;

                        // For a resource target, the old reservation node is released and a new
                        // one is appended for the chosen spot. The node is kept in ReservePoint so
                        // UpdateUnits or the next rebuild can remove it. If the array has room,
                        // the resource center is appended as a final waypoint after the spot.
                        if (unit.Targetr != null)
                        {
                            if (unit.ReservePoint != null && unit.ReservePoint.List != null)
                            {
                                unit.ReservePoint.List.Remove(unit.ReservePoint);
                            }
                            unit.Targetr.ReserveUnitPoints.AddLast(new Point(targetPos.X, targetPos.Y));
                            unit.ReservePoint = unit.Targetr.ReserveUnitPoints.Last;
                            if (unit.maxpoint < unit.pointarray.Length)
                            {
                                unit.pointarray[unit.maxpoint].x = unit.Targetr.PositionX;
                                unit.pointarray[unit.maxpoint].y = unit.Targetr.PositionY;
                                unit.maxpoint++;
                            }
                        }
                    }

                    unit.ColAttribute.Exception = System.IntPtr.Zero;
                }
                // After the periodic block, the current waypoint becomes the point to steer
                // toward. Once every waypoint is consumed, targetPos keeps the goal passed in by
                // the caller.
                unit.GetPathTime++;
                if (unit.maxpoint > unit.nowpoint)
                {
                    targetPos.X = unit.pointarray[unit.nowpoint].x;
                    targetPos.Y = unit.pointarray[unit.nowpoint].y;
                }
            }

            // speed here holds the distance to targetPos. If it is within one Speed and the unit
            // is not reversing, the step is the whole remaining offset, so the unit lands on the
            // point. Otherwise the offset is scaled to length Speed: for example, Speed 2 and
            // offset (6, 8), distance 10, give (1.2, 1.6).
            float speed = (float)Math.Sqrt((unit.PositionX - targetPos.X) * (unit.PositionX - targetPos.X) + (unit.PositionY - targetPos.Y) * (unit.PositionY - targetPos.Y));
            // In Reverse a zero distance would be divided by below, so the point is nudged one
            // unit along X and the distance set to 1, which gives a step along X.
            if (speed == 0 && unit.Reverse == true)
            {
                targetPos.X = targetPos.X + 1;
                speed = speed + 1;
            }
            if (speed <= unit.Speed && unit.Reverse == false)
            {
                V.X = targetPos.X - unit.PositionX;
                V.Y = targetPos.Y - unit.PositionY;
            }
            else
            {
                V.X = unit.Speed * (targetPos.X - unit.PositionX) / speed;
                V.Y = unit.Speed * (targetPos.Y - unit.PositionY) / speed;
            }

            // Reverse negates the step so the unit moves away, and moves targetPos to a point 1000
            // units beyond the unit on the far side. For example, a unit at (0, 0) moving away
            // from (3, 4), distance 5, gets targetPos (-600, -800), which RunawayGoal then uses as
            // its goal.
            if (unit.Reverse)
            {
                V.X = -V.X;
                V.Y = -V.Y;
                targetPos.X = unit.PositionX + (1000 * (unit.PositionX - targetPos.X) / speed);
                targetPos.Y = unit.PositionY + (1000 * (unit.PositionY - targetPos.Y) / speed);
            }

            // fastV keeps the vector as computed, so RunawayGoal can tell at its end whether it
            // changed V.
            umw.Vector2D fastV;
            fastV.X = V.X;
            fastV.Y = V.Y;

            RunawayGoal(unit, ref V, targetPos, fastV);

        }
        /// <summary>
        /// Adjusts the step V in place against obstacles. An active detour (AITime above 0)
        /// replaces V with the stored AIX, AIY vector and counts down once a scan along a direction
        /// derived from V is clear. Otherwise a box slide (AISquare with stoptime) tries to run
        /// along the edge of the target's rectangle. The chosen step is then probed: on a collision
        /// V is halved, Move orders may stop close to the goal, and a new 45-degree detour is
        /// searched. AITime, AISquare, newstoptime and blockedtime all persist on the unit between
        /// calls.
        /// </summary>
        void RunawayGoal(Unit unit, ref umw.Vector2D V, umw.Vector2D targetPos, umw.Vector2D fastV)
        {
            CollisionObject[] col = null;
            int count = 0;
            Building b = null;
            Resource r = null;
            Unit u = null;
            CollisionType colType = CollisionType.Undefined;

            if (unit.repeat > 1)
            {
                unit.repeat--;
            }
            sbyte aicount = 3;

            // blockedtime gains one here on every call and loses four at the end when V was left
            // unchanged, floored at 0. An unchanged call therefore nets -3 and a changed one +1.
            unit.blockedtime++;

            // Near the target's rectangle (within 32 of its edges) the scan is longer, a box slide
            // of up to 40 calls is armed and stoptime grows. Being inside the rectangle itself
            // adds 3 to newstoptime.
            if (unit.AITime > 0)
            {
                int breakcount = 2;

                aicount = 3;
                unit.AISquare = 0;

                if (isinRect(unit, unit.PositionX, unit.PositionY, 32))
                {
                    breakcount = 3;
                    aicount = 4;
                    unit.AISquare = 40;

                    unit.stoptime++;
                    if (isinRect(unit, unit.PositionX, unit.PositionY, 0))
                        unit.newstoptime += 3;
                }
                if (unit.newstoptime >= 6)
                {
                    if (unit.newstoptime >= 32)
                    {
                        breakcount = 25;
                        aicount = 25;
                        unit.newstoptime -= 3;
                    }
                    if (unit.newstoptime >= 14)
                    {
                        breakcount = 14;
                        unit.newstoptime--;
                    }
                    if (unit.newstoptime >= 10)
                    {
                        breakcount = 11;
                        unit.newstoptime--;
                    }
                    breakcount = 9;
                }

                // The scan direction is a Speed-length vector along X turned by num45 times 45
                // degrees, where num45 is 13 minus the direction index GetDir gives for V. Each
                // probe places a circle 5 percent larger than the unit i steps ahead, and if every
                // probe up to breakcount - 1 is free, the detour timer counts down by one.
                int num45 = 13 - (Utls.GetDir(V.X, V.Y));
                V.X = unit.Speed;
                V.Y = 0;
                Utls.Rotate(ref V.X, ref V.Y, num45 * 45);

                for (int i = 1; i < breakcount; i++)
                {
                    ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + V.X * i, unit.PositionY + V.Y * i, unit.Radius * 1.05f, ref unit.ColAttribute, ref col, ref count);
                    if (isCollide(unit, V.X * i, V.Y * i, col, count, ref colType) != null)
                    {
                        break;
                    }
                    else
                    {
                        if (i == breakcount - 1)
                        {
                            unit.AITime--;
                        }
                    }

                }

                // The stored detour vector is used for this call whether or not the scan was
                // clear. When the timer has run out, repeat is set from aicount.
                V.X = unit.AIX;
                V.Y = unit.AIY;

                if (unit.AITime == 0)
                {
                    unit.repeat = aicount;
                }
            }

            else if (unit.AISquare > 0 && unit.stoptime > 0)
            {

                // The box slide is cancelled once the unit is more than 30 beyond the target's
                // rectangle, and it ends, adding 3 to newstoptime, once the unit is within 22 of
                // it.
                if (!isinRect(unit, unit.PositionX, unit.PositionY, 30))
                {
                    unit.AISquare = 0;
                    unit.AISquareX = 0;
                    unit.AISquareY = 0;
                    unit.newstoptime = 0;
                    unit.prestop = false;
                }

                if (isinRect(unit, unit.PositionX, unit.PositionY, 22))
                {
                    unit.AISquare = 0;
                    unit.newstoptime += 3;
                }

                // The straight line ahead is probed 8 steps, or 14 when prestop is set or when the
                // unit lies outside both the 7-margin X and Y bands of the rectangle, that is, off
                // one of its corners. Any other unit in the way fails the probe, while buildings
                // and resources do not. Probing stops early when the second of exactly two hits is
                // the target building or resource.
                bool PathCheck = true;
                int atari = 8;

                if (unit.prestop || !isinX(unit, unit.PositionX, 7) && !isinY(unit, unit.PositionY, 7))
                {
                    atari = 14;
                }

                for (int i = 1; i <= atari; i++)
                {
                    col = null;
                    ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + V.X * i, unit.PositionY + V.Y * i, unit.Radius * 1.05f, ref unit.ColAttribute, ref col, ref count);
                    for (int o = 0; o < count; o++)
                    {
                        if ((col[o].UserData != unit) && !(col[o].UserData is Building) && !(col[o].UserData is Resource))
                        {
                            if (i > 8 && (!unit.prestop))
                            {
                                unit.prestop = true;
                            }
                            else
                            {
                                PathCheck = false;
                            }
                            PathCheck = false;
                            break;
                        }
                    }
                    if (!PathCheck)
                    {
                        break;
                    }
                    if ((count == 2) && ((col[1].UserData == unit.Targetb) || (col[1].UserData == unit.Targetr)))
                    {
                        break;
                    }
                }
                // A clear line ahead makes the slide unnecessary, so its state is cleared.
                if (PathCheck)
                {
                    unit.AISquare = 0;
                    unit.AISquareX = 0;
                    unit.AISquareY = 0;
                }
                if (unit.AISquare > 0)
                {
                    unit.newstoptime = 0;
                    unit.stoptime++;

                    // A new slide takes the 4-way direction index of V plus one, turns a
                    // Speed-length vector by that many quarter turns and probes 20 steps along it.
                    // Any collision cancels the slide; otherwise the vector becomes V.
                    if (unit.AISquareX == 0 && unit.AISquareY == 0)
                    {
                        int num45 = (Utls.GetDir4(V.X, V.Y));
                        num45 += 1;

                        unit.AISquareX = unit.Speed;
                        unit.AISquareY = 0;

                        Utls.Rotate(ref unit.AISquareX, ref unit.AISquareY, num45 * 90);

                        for (int i = 1; i <= 20; i++)
                        {
                            col = null;
                            ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + unit.AISquareX * i, unit.PositionY + unit.AISquareY * i, unit.Radius * 1.00f, ref unit.ColAttribute, ref col, ref count);
                            if (isCollide(unit, unit.AISquareX * i, unit.AISquareY * i, col, count, ref colType) != null)
                            {
                                unit.AISquareX = 0;
                                unit.AISquareY = 0;
                                unit.AISquare = 0;
                            }
                        }
                        if (unit.AISquareX != 0 || unit.AISquareY != 0)
                        {
                            V.X = unit.AISquareX;
                            V.Y = unit.AISquareY;
                        }
                    }
                    else
                    {
                        // A slide in progress probes 4 steps ahead and is cancelled on a
                        // collision. If the next step would leave the rectangle's 23-margin band
                        // in X while the unit is still inside it, or the same in Y, the slide
                        // vector turns by -90 degrees to follow the edge round the corner. check1
                        // allows only one turn per call.
                        bool pathcheck1 = true;
                        for (int i = 1; i <= 4; i++)
                        {
                            col = null;
                            ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + unit.AISquareX * i, unit.PositionY + unit.AISquareY * i, unit.Radius * 1.00f, ref unit.ColAttribute, ref col, ref count);

                            if (isCollide(unit, unit.AISquareX * i, unit.AISquareY * i, col, count, ref colType) != null)
                            {
                                unit.AISquareX = 0;
                                unit.AISquareY = 0;
                                unit.AISquare = 0;
                                pathcheck1 = false;
                                break;
                            }
                        }
                        bool check1 = false;
                        if (!check1 && !isinX(unit, unit.PositionX + unit.AISquareX, 23) && isinX(unit, unit.PositionX, 23))
                        {
                            Utls.Rotate(ref unit.AISquareX, ref unit.AISquareY, -90);
                            check1 = true;
                        }
                        if (!check1 && !isinY(unit, unit.PositionY + unit.AISquareY, 23) && isinY(unit, unit.PositionY, 23))
                        {
                            Utls.Rotate(ref unit.AISquareX, ref unit.AISquareY, -90);
                            check1 = true;
                        }

                        if (pathcheck1)
                        {
                            V.X = unit.AISquareX;
                            V.Y = unit.AISquareY;
                        }
                    }
                }
                // AISquare counts down once per call here, so a slide armed at 40 lasts at most 40
                // calls.
                if (unit.AISquare > 0)
                {
                    unit.AISquare--;
                }
            }
            // The final probe places a circle of the unit's radius one step ahead along V. On a
            // collision the step is halved and hitObstacle is set. The goal checks that follow may
            // then stop a unit that is already close to where it was sent.
            col = null;

            unit.repeat = 1;

            for (int repeat = 0; repeat < unit.repeat; repeat++)
            {
                ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + V.X * (repeat + 1), unit.PositionY + V.Y * (repeat + 1), unit.Radius, ref unit.ColAttribute, ref col, ref count);

                if (isCollide(unit, V.X, V.Y, col, count, ref colType) != null)
                {
                    unit.hitObstacle = true;

                    V.X = V.X / 2;
                    V.Y = V.Y / 2;

                    unit.repeat = 1;
                    // When the goal and at least one corner of a Radius-sized box around it lie
                    // off the map, a unit whose Getr to the goal is under 22500 (150 squared) is
                    // stopped.
                    if (outMap(targetPos.X, targetPos.Y))
                    {
                        if (outMap(targetPos.X + unit.Radius, targetPos.Y + unit.Radius)
                                || outMap(targetPos.X - unit.Radius, targetPos.Y + unit.Radius)
                                || outMap(targetPos.X + unit.Radius, targetPos.Y - unit.Radius)
                                || outMap(targetPos.X - unit.Radius, targetPos.Y - unit.Radius)
                            )
                        {
                            if (Utls.Getr(unit.PositionX, unit.PositionY, targetPos.X, targetPos.Y) < 22500)
                            {


                                Stop(unit, ref V.X, ref V.Y);
                            }
                        }
                    }

                    // The goal point is queried, and isHit is computed only when something
                    // overlaps it. For a Move order, the unit stops at a building or resource on
                    // the goal when CheckAimSquare accepts it or when Getr to the goal is under
                    // 256. It stops at another unit when Getr to that unit is under 1024 (32
                    // squared). Each Stop moves on to the next waypoint or ends the move.
                    ScnGame.Collision2DManager.GetHitCircle(targetPos.X, targetPos.Y, unit.Radius, ref unit.ColAttribute, ref col, ref count);
                    bool isHit = false;
                    if (count > 0)
                    {
                        isHit = ScnGame.Collision2DManager.IsHitPoint(targetPos.X, targetPos.Y, ref unit.ColAttribute);
                    }

                    for (int i = 0; i < count; i++)
                    {
                        if (col[i].UserData is Building)
                        {
                            b = (Building)col[i].UserData;

                            float Width = 0;
                            float Height = 0;
                            if (unit.UserOrder == Order.Type.Move)
                            {
                                if ((isHit && OrderManager.CheckAimSquare(unit, 0, 80, ref Width, ref Height, b.PositionX, b.PositionY, (float)b.LengthX, (float)b.LengthY, false))
                                    || Utls.Getr(unit.PositionX, unit.PositionY, targetPos.X, targetPos.Y) < 256)
                                {
                                    Stop(unit, ref V.X, ref V.Y);
                                    break;
                                }
                            }
                        }
                        if (col[i].UserData is Resource)
                        {
                            r = (Resource)col[i].UserData;

                            float Height = 0;
                            float Width = 0;
                            if (unit.UserOrder == Order.Type.Move)
                            {
                                if ((isHit && OrderManager.CheckAimSquare(unit, 0, 80, ref Height, ref Width, r.PositionX, r.PositionY, (float)r.Kind.LengthX, (float)r.Kind.LengthY, false))
                                    || Utls.Getr(unit.PositionX, unit.PositionY, targetPos.X, targetPos.Y) < 256)
                                {
                                    Stop(unit, ref V.X, ref V.Y);
                                    break;
                                }
                            }
                        }
                        if (col[i].UserData is Unit)
                        {
                            u = (Unit)col[i].UserData;

                            if (unit.UserOrder == Order.Type.Move)
                            {
                                if (Utls.Getr(unit.PositionX, unit.PositionY, u.PositionX, u.PositionY) < 1024)
                                {
                                    Stop(unit, ref V.X, ref V.Y);
                                    break;
                                }
                            }
                        }
                    }
                    // If the halved step still collides, a new detour is searched. A Speed-length
                    // vector along the heading used above is tried at offsets 0, 45, 90, 135 and
                    // 180 degrees on alternating sides. The side tried first is the one whose
                    // 45-degree turn ends closer to the goal: when -45 is closer, time is 1 and
                    // the order is 0, -45, +45, -90, +90, -135, +135, -180.
                    if (unit.action != Action.Type.None)
                    {
                        ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + V.X, unit.PositionY + V.Y, unit.Radius, ref unit.ColAttribute, ref col, ref count);
                        if (isCollide(unit, V.X, V.Y, col, count, ref colType) != null)
                        {
                            unit.AISquare = 0;
                            int num45 = 13 - (Utls.GetDir(V.X, V.Y));
                            V.X = unit.Speed;
                            V.Y = 0;
                            Utls.Rotate(ref V.X, ref V.Y, num45 * 45);

                            float pvx = V.X;
                            float pvy = V.Y;
                            byte time = 0;
                            float rlc = 0;
                            float rrc = 0;
                            Utls.Rotate(ref V.X, ref V.Y, 45);
                            rlc = Utls.Getr(unit.PositionX + V.X, unit.PositionY + V.Y, targetPos.X, targetPos.Y);
                            V.X = pvx;
                            V.Y = pvy;
                            Utls.Rotate(ref V.X, ref V.Y, -45);
                            rrc = Utls.Getr(unit.PositionX + V.X, unit.PositionY + V.Y, targetPos.X, targetPos.Y);

                            if (rrc < rlc)
                            {
                                time = 1;
                            }
                            for (int i = 1; i < 9; i++)
                            {
                                V.X = pvx;
                                V.Y = pvy;
                                Utls.Rotate(ref V.X, ref V.Y, (float)(i / 2 * 45 * Math.Pow(-1, i + time)));
                                ScnGame.Collision2DManager.GetHitCircle(unit.PositionX + V.X, unit.PositionY + V.Y, unit.Radius, ref unit.ColAttribute, ref col, ref count);

                                // A candidate that exactly reverses the previous detour vector is
                                // skipped, so the unit does not turn straight back along the
                                // detour it just left. The first free candidate becomes the new
                                // detour with AITime 1. If none is free by the eighth, the step is
                                // zeroed.
                                if (!(V.X == -unit.AIX) || !(V.Y == -unit.AIY))
                                {
                                    if (isCollide(unit, V.X, V.Y, col, count, ref colType) == null)
                                    {
                                        unit.AITime = 1;
                                        unit.AIX = V.X;
                                        unit.AIY = V.Y;
                                        break;
                                    }
                                }
                                if (i == 8)
                                {
                                    V.X = 0;
                                    V.Y = 0;
                                    unit.AITime = 0;
                                }
                            }
                        }
                    }
                }
                // With no detour active, the stored vector is cleared, so the reverse-direction
                // test above does not compare against an old detour.
                if (unit.AITime == 0)
                {
                    unit.AIX = 0;
                    unit.AIY = 0;
                }
            }

            if ((fastV.X == V.X) && (fastV.Y == V.Y))
            {
                unit.blockedtime -= 4;
                if (unit.blockedtime < 0)
                {
                    unit.blockedtime = 0;
                }
            }
        }

        /// <summary>
        /// Ends the current leg. With no path, the unit goes straight to TransitionGoalOrReject.
        /// Otherwise the next waypoint becomes current, and only when the last one has been passed
        /// does the unit transition and drop its path. The velocity is zeroed in both cases: for
        /// example, with maxpoint 3 and nowpoint 2, nowpoint becomes 3 and the move finishes.
        /// </summary>
        public void Stop(Unit u, ref float vx, ref float vy)
        {
            if (u.maxpoint == 0)
            {
                u.TransitionGoalOrReject();
                vx = 0;
                vy = 0;
                return;
            }

            u.nowpoint++;

            if (u.maxpoint <= u.nowpoint)
            {
                u.TransitionGoalOrReject();
                u.ResetPath();
            }

            vx = 0;
            vy = 0;
        }
        /// <summary>
        /// Asks the collision manager for one free spot around a resource's rectangle. The
        /// rectangle's corner is the center minus the half-lengths: a center of (100, 80) with
        /// LengthX 16 and LengthY 8 gives x 84, y 72, 32 by 16. The reserved points are copied to
        /// an array for the call, and the first returned point overwrites targetPos.
        /// </summary>
        void FindUnitSpace(umw.Vector2D unitPosition, float unitRadius, ref ObjectAttribute attribute, umw.Vector2D position, ResourceKind resourceKind, ref umw.Vector2D targetPos, System.Collections.Generic.IEnumerable<Point> reserve)
        {
            var retPositions = new[] { new Point() };
            var resource = new { X = position.X - resourceKind.LengthX, Y = position.Y - resourceKind.LengthY, Width = resourceKind.LengthX * 2, Height = resourceKind.LengthY * 2 };
            var reservePoints = reserve.ToArray();
            ScnGame.Collision2DManager.GetUnitSpaceAroundResource(retPositions, retPositions.Length, unitPosition.X, unitPosition.Y, unitRadius, ref attribute,
                resource.X, resource.Y, resource.Width, resource.Height, reservePoints, reservePoints.Length);
            targetPos.X = retPositions[0].x;
            targetPos.Y = retPositions[0].y;
        }

        /// <summary>
        /// Advances each live bullet one step. Pattern 0 moves in a straight line and adds Speed to
        /// MoveLength. Pattern 1 moves in the plane while its height follows (AT - time) * g * time
        /// / 2 + 10, which is 10 at time 0 and at time AT; for example, AT 20, time 5 and g 2 give
        /// 85. time is read but not advanced here, and other patterns do not move.
        /// </summary>
        public void BulletUpdate()
        {
            //弾を移動
            foreach (var b in m_BulletManager.Bullets)
            {
                if (b.DeathTime != 0)
                {
                    continue;
                }
                //今いるマスの場所を記憶
                Utls.SetonMAP(ref b.MX, ref b.MY, b.PositionX, b.PositionY, m_Map.MapSize);

                switch (b.Category.Pattern)
                {
                    case 0:     //銃（矢）
                        b.PositionX += b.VectorX;
                        b.PositionY += b.VectorY;
                        b.PositionZ += b.VectorZ;
                        b.MoveLength += b.Speed;
                        break;

                    case 1:     //投擲（ナイフ、爆弾）
                        b.PositionX += b.VectorX;
                        b.PositionY += b.VectorY;
                        {
                            float pz = b.PositionZ;
                            b.PositionZ = (b.AT - b.time) * b.Kind.v.g * b.time / 2 + 10;
                            b.VectorZ = b.PositionZ - pz;
                        }
                        break;
                }
                //弾の向きをセット
                if (b.Category.UseDirection)
                {
                    // Facing is updated only when there is horizontal motion, so a bullet with a
                    // zero vector keeps its last direction.
                    if (b.VectorX != 0 || b.VectorY != 0)
                    {
                        b.Direction = Utls.GetDir(b.VectorX, b.VectorY);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the object under a screen point. The point is converted to map space and a 256 by
        /// 256 area is queried. Two passes follow: own objects (pnum) before others when left is
        /// true, and the reverse otherwise, with units tried before buildings in each pass.
        /// Resources are checked after both passes. Units and buildings return their GameID and
        /// resources their Index; with no hit the result is None with id -1.
        /// </summary>
        public void GetPositionObject(int x, int y, int pnum, out SelectedObjectType selectedObject, out int id, bool left)
        {
            float mx, my;
            Utls.ScreenPostoMapPos(x, y, out mx, out my);
            CollisionObject[] col = null;
            int count = 0;
            ScnGame.Collision2DManager.GetHitRectangle(mx, my, 256, 256, ref GameObj.GeniusAllMaskAttribute, ref col, ref count);


            sbyte startcheck = 0;
            sbyte endcheck = 2;
            sbyte intcheck = 1;
            if (!left)
            {
                startcheck = 1;
                endcheck = -1;
                intcheck = -1;
            }

            for (sbyte check = startcheck; check != endcheck; check += intcheck)
            {
                for (int i = 0; i < count; i++)
                {
                    if (col[i].UserData != null)
                    {
                        if (col[i].UserData is Unit)
                        {
                            Unit u = col[i].UserData as Unit;
                            if (u.DeathTime == 0 && u.IsHitEnable)
                            {
                                // In pass 0 only objects owned by pnum are considered, and in pass
                                // 1 only those of other players.
                                if (check == 0)
                                {
                                    if (pnum != u.pnum)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (pnum == u.pnum)
                                    {
                                        continue;
                                    }
                                }

                                // A unit must pass SeeObj for its cell. It is hit in screen space
                                // against its sprite width, offset by Animation.CenterX, and a
                                // band from 28 above to 4 below its anchor. For example, x2 200,
                                // CenterX 16 and LengthX 32 accept x from 184 up to 215.
                                if (Utls.SeeObj(u.MX, u.MY, pnum, m_Map))
                                {
                                    int x2, y2;
                                    Utls.MapPostoScreenPos(out x2, out y2, u.PositionX, u.PositionY);
                                    if (x2 - u.Kind.Animation.CenterX <= x && x2 + (u.Kind.Animation.LengthX - u.Kind.Animation.CenterX) > x
                                        && y2 - 28 <= y && y2 + 4 > y)
                                    {
                                        selectedObject = SelectedObjectType.Unit;
                                        id = u.GameID;
                                        return;
                                    }
                                }
                            }
                        }

                    }

                }

                for (int i = 0; i < count; i++)
                {
                    if (col[i].UserData != null)
                    {
                        if (col[i].UserData is Building)
                        {
                            Building b = col[i].UserData as Building;
                            if (b.DeathTime == 0 && b.IsHitEnable)
                            {
                                if (check == 0)
                                {
                                    if (pnum != b.pnum)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (pnum == b.pnum)
                                    {
                                        continue;
                                    }
                                }
                                // A building is a candidate only if madepercent is nonzero or it
                                // passes SameTeam with pnum. With left it must pass SeeBuilding,
                                // and otherwise SearchedBuilding. It is hit either by its map
                                // footprint of plus or minus LengthX and LengthY, or by a screen
                                // box SelectedWidth wide and SelectedHeight tall above its anchor.
                                if (b.madepercent != 0 || Utls.SameTeam(pnum, b.pnum, m_Civilizations))
                                {
                                    if (!left || Utls.SeeBuilding(b, pnum, m_Map))
                                    {
                                        if (left || Utls.SearchedBuilding(b, pnum, m_Map))
                                        {
                                            if (b.PositionX - b.LengthX <= mx && b.PositionX + b.LengthX > mx
                                            && b.PositionY - b.LengthY <= my && b.PositionY + b.LengthY > my)
                                            {
                                                selectedObject = SelectedObjectType.Building;
                                                id = b.GameID;
                                                return;
                                            }

                                            int x2, y2;
                                            Utls.MapPostoScreenPos(out x2, out y2, b.PositionX, b.PositionY);
                                            if (x2 - b.Kind.SelectedWidth / 2 <= x && x2 + b.Kind.SelectedWidth / 2 > x
                                                && y2 - b.Kind.SelectedHeight <= y && y2 > y)
                                            {
                                                selectedObject = SelectedObjectType.Building;
                                                id = b.GameID;
                                                return;
                                            }
                                        }
                                    }

                                }

                            }

                        }
                    }
                }
            }


            // Resources are checked once, after all units and buildings, and are not split by
            // owner. With left they must pass SeeObj, and otherwise SearchedObj; the hit tests
            // match those for buildings.
            for (int i = 0; i < count; i++)
            {
                if (col[i].UserData != null)
                {
                    if (col[i].UserData is Resource)
                    {
                        Resource r = col[i].UserData as Resource;
                        if (r.Alives && r.IsHitEnable)
                        {
                            if (!left || Utls.SeeObj(r.MX, r.MY, pnum, m_Map))
                            {
                                if (left || Utls.SearchedObj(r.MX, r.MY, pnum, m_Map))
                                {
                                    if (r.PositionX - r.Kind.LengthX <= mx && r.PositionX + r.Kind.LengthX > mx
                                        && r.PositionY - r.Kind.LengthY <= my && r.PositionY + r.Kind.LengthY > my)
                                    {
                                        selectedObject = SelectedObjectType.Resource;
                                        id = r.Index;
                                        return;
                                    }

                                    int x2, y2;
                                    Utls.MapPostoScreenPos(out x2, out y2, r.PositionX, r.PositionY);
                                    if (x2 - r.Kind.SelectedWidth / 2 <= x && x2 + r.Kind.SelectedWidth / 2 > x
                                        && y2 - r.Kind.SelectedHeight <= y && y2 > y)
                                    {
                                        selectedObject = SelectedObjectType.Resource;
                                        id = r.Index;
                                        return;
                                    }
                                }
                            }

                        }

                    }
                }
            }

            selectedObject = SelectedObjectType.None;
            id = -1;
        }
        /// <summary>
        /// Collects units whose screen anchor falls inside a rectangle into m_SelectedOutput,
        /// starting at index count. The corners are put in order first. The box is widened by 16 on
        /// the left and right and accepts anchors from 4 less than y up to 28 more than ly. The
        /// returned array is the one passed in; the new count is not returned.
        /// </summary>
        public int[] GetRectAreaUnit(int x, int y, int lx, int ly, int count, int[] m_SelectedOutput, int pnum, int SameKindID)
        {
            int temp;
            if (x > lx)
            {
                temp = lx;
                lx = x;
                x = temp;
            }
            if (y > ly)
            {
                temp = ly;
                ly = y;
                y = temp;
            }
            // Pass 0 takes only pnum's units. Pass 1 takes any unit but runs only when nothing of
            // pnum was found, because the first own hit sets checkpnum to 0; it returns after the
            // first unit found, so a rectangle holding only other players' units yields just one
            // of them. With count above 0 only pass 0 runs. A SameKindID seed then limits it to
            // units with the seed's Category.Name, excluding the seed itself, and a seed owned by
            // another player returns the array unchanged.
            int checkpnum = 1;
            string name = "";
            if (count > 0)
            {
                checkpnum = 0;
                if (SameKindID >= 0)
                {
                    if (m_UnitManager.Units[SameKindID].pnum == pnum)
                    {
                        name = m_UnitManager.Units[SameKindID].Category.Name;
                    }
                    else
                    {
                        return m_SelectedOutput;
                    }
                }
            }
            for (int checkpsameID = 0; checkpsameID <= checkpnum; checkpsameID++)
            {
                for (int i = 0; i < m_UnitManager.Units.Count; i++)
                {
                    Unit u = m_UnitManager.Units[i];
                    if (u.DeathTime == 0 && u.IsHitEnable)
                    {
                        if (u.pnum == pnum || checkpsameID != 0)
                        {
                            if (name == "" || (u.Category.Name == name && i != SameKindID))
                            {
                                int x2, y2;
                                Utls.MapPostoScreenPos(out x2, out y2, u.PositionX, u.PositionY);

                                if (x - 16 < x2 && x2 < lx + 16 && y < y2 + 4 && y2 - 28 < ly)
                                {
                                    m_SelectedOutput[count] = i;
                                    count++;

                                    if (u.pnum != pnum)
                                    {

                                        return m_SelectedOutput;
                                    }
                                    else
                                    {
                                        checkpnum = 0;
                                        // Once the array is full the method returns, so count
                                        // never runs past its length on this path.
                                        if (count >= m_SelectedOutput.Length)
                                        {

                                            return m_SelectedOutput;
                                        }
                                    }

                                }
                            }

                        }

                    }
                }
            }
            return m_SelectedOutput;
        }

        /// <summary>
        /// Makes the same selection as GetRectAreaUnit over the building list, using Alives()
        /// instead of DeathTime and the same screen box around each building's anchor.
        /// </summary>
        public int[] GetRectAreaBuilding(int x, int y, int lx, int ly, int count, int[] m_SelectedOutput, int pnum, int SameKindID)
        {
            int temp;
            if (x > lx)
            {
                temp = lx;
                lx = x;
                x = temp;
            }
            if (y > ly)
            {
                temp = ly;
                ly = y;
                y = temp;
            }
            int checkpnum = 1;
            string name = "";
            if (count > 0)
            {
                checkpnum = 0;
                if (SameKindID >= 0)
                {
                    if (m_BuildingManager.Buildings[SameKindID].pnum == pnum)
                    {
                        name = m_BuildingManager.Buildings[SameKindID].Category.Name;
                    }
                    else
                    {
                        return m_SelectedOutput;
                    }
                }
            }
            for (int checkpsameID = 0; checkpsameID <= checkpnum; checkpsameID++)
            {
                for (int i = 0; i < m_BuildingManager.Buildings.Count; i++)
                {
                    Building b = m_BuildingManager.Buildings[i];
                    if (b.Alives() && b.IsHitEnable)
                    {
                        if (b.pnum == pnum || checkpsameID != 0)
                        {
                            if (name == "" || (b.Category.Name == name && i != SameKindID))
                            {
                                int x2, y2;
                                Utls.MapPostoScreenPos(out x2, out y2, b.PositionX, b.PositionY);

                                if (x - 16 < x2 && x2 < lx + 16 && y < y2 + 4 && y2 - 28 < ly)
                                {
                                    m_SelectedOutput[count] = i;
                                    count++;

                                    if (b.pnum != pnum)
                                    {

                                        return m_SelectedOutput;
                                    }
                                    else
                                    {
                                        checkpnum = 0;
                                        if (count >= m_SelectedOutput.Length)
                                        {

                                            return m_SelectedOutput;
                                        }
                                    }

                                }
                            }

                        }

                    }
                }
            }
            return m_SelectedOutput;

        }

        /// <summary>
        /// True when one of player n's selected units has the same Kind as Units[ID] and a Getr to
        /// it under 48 * 48. Null entries in SUnit are skipped.
        /// </summary>
        public bool AlreadySelectUnit(int ID, int n)
        {
            return m_Civilizations[n].SUnit.Where(__ => __ != null).
                Where(_ => _.Kind == m_UnitManager.Units[ID].Kind).
                Any(a => Utls.Getr(a.PositionX, a.PositionY, m_UnitManager.Units[ID].PositionX, m_UnitManager.Units[ID].PositionY) < 48 * 48)
                ;
        }

        /// <summary>
        /// The building form of AlreadySelectUnit: it checks player n's SelectedBuildings against
        /// Buildings[ID] by Kind and the same 48 * 48 Getr limit.
        /// </summary>
        public bool AlreadySelectBuilding(int ID, int n)
        {
            return m_Civilizations[n].SelectedBuildings.Where(__ => __ != null).
                Where(_=>_.Kind==m_BuildingManager.Buildings[ID].Kind).
                Any(a => Utls.Getr(a.PositionX, a.PositionY, m_BuildingManager.Buildings[ID].PositionX, m_BuildingManager.Buildings[ID].PositionY) < 48 * 48)
                ;
        }

        /// <summary>
        /// Sends a group of units into a formation at (px, py). The incoming count is ignored and
        /// recounted from live, controllable units, and their centroid gives the march direction.
        /// Each unit gets an OrderMove to its own slot, which replaces its orders when reset_relay
        /// is true and is queued after them otherwise. Every order is also registered with the
        /// unit's main.orderManager.
        /// </summary>
        public void UnitArray(Unit[] sunit, int count, float px, float py, bool reset_relay, uint groupID)
        {
            umw.Vector2D total;
            total.X = 0;
            total.Y = 0;
            float full_massX = 0, full_massY = 0;
            float center_massX = 0;
            float center_massY = 0;
            float dx = 0f, dy = 0f;
            float vecLength = 0;
            float nax = 0, nay = 0;

            count = 0;

            foreach (Unit u1 in sunit)
            {
                if (u1 != null && u1.Alives() == true && u1.IsControl == true)
                {
                    total.X += u1.PositionX;
                    total.Y += u1.PositionY;
                    count++;
                }
            }


            full_massX = total.X;
            full_massY = total.Y;
            center_massX = full_massX / count;
            center_massY = full_massY / count;

            dx = px - center_massX;
            dy = py - center_massY;

            vecLength = (float)Math.Sqrt(dx * dx + dy * dy);

            // When the destination equals the centroid, the direction defaults to +X, so the slots
            // are still spread out rather than all falling on the same point.
            if (vecLength == 0)
            {
                dx++;
                vecLength = 1;
            }

            //ベクトル正規化
            dx = dx / vecLength * 19;
            dy = dy / vecLength * 19;

            // The direction has been scaled to length 19, which is the slot spacing; (nax, nay) is
            // that vector turned a quarter turn and spaces the slots sideways.
            nax = -dy;
            nay = dx;

            int uX;
            int uY;
            umw.Vector2D new_pos;

            int loopCount = 0;


            foreach (Unit u1 in sunit)
            {
                if (u1 != null && u1.DeathTime == 0 && u1.IsControl == true)
                {
                    // Slots fill rows of 7 behind the destination. Column 0 lies on the line, odd
                    // columns go to one side and even ones to the other: 1 and 2 one spacing out,
                    // 3 and 4 two, 5 and 6 three. For example, marching toward +X, d is (19, 0)
                    // and the perpendicular is (0, 19), so the ninth unit (loopCount 8, column 1,
                    // row 1) goes to (px - 19, py - 19).
                    uX = loopCount % 7;
                    uY = loopCount / 7;
                    new_pos.X = px;
                    new_pos.Y = py;

                    if (uX % 2 == 0)
                    {
                        new_pos.X += nax * (uX / 2);
                        new_pos.Y += nay * (uX / 2);
                    }
                    else
                    {
                        new_pos.X -= nax * ((uX + 1) / 2);
                        new_pos.Y -= nay * ((uX + 1) / 2);
                    }
                    new_pos.X -= dx * uY;
                    new_pos.Y -= dy * uY;

                    OrderMove or = new OrderMove(new umw.Vector2D(new_pos.X, new_pos.Y), groupID);
                    u1.main.orderManager.AddOrder(or);

                    if (reset_relay == true)
                    {
                        u1.SetNewOrder(or);
                    }
                    else
                    {
                        u1.AddOrder(or);
                    }
                    loopCount++;
                }
            }



        }

        /// <summary>
        /// With no buildings selected, writes the GameID of each live own unit in SUnit at the same
        /// index it has there, leaves other slots untouched and returns true. Otherwise writes the
        /// GameIDs of live own selected buildings packed from index 0, fills the rest with -1 and
        /// returns false. count is the number of IDs written either way.
        /// </summary>
        public bool Numbering(int number, int[] m_SelectedOutput, int pnum, out int count)
        {
            count = 0;
            if (m_Civilizations[pnum].SelectedBuildings.Count == 0)
            {
                for (int i = 0; i < m_Civilizations[pnum].SUnit.Length; i++)
                {
                    if (m_Civilizations[pnum].SUnit[i] != null)
                    {
                        Unit u2 = m_Civilizations[pnum].SUnit[i];
                        if (u2.DeathTime == 0 && u2.pnum == pnum)
                        {
                            m_SelectedOutput[i] = u2.GameID;
                            count = count + 1;
                        }
                    }
                }

                return true;
            }
            else
            {
                int i = 0;
                foreach (var a in m_Civilizations[pnum].SelectedBuildings)
                {
                    if (a.Alives() == true && a.pnum == pnum)
                    {
                        m_SelectedOutput[i] = a.GameID;
                        count = count + 1;
                        i++;
                    }
                }
                for (int j = i; j < m_SelectedOutput.Length; j++)
                {
                    m_SelectedOutput[j] = -1;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads control group number for pnum. The output is cleared to -1, and live own units
        /// with GroupNum[pnum] equal to number are collected, with their average position returned
        /// in mx, my and true. Only when no unit matches are buildings tried the same way, which
        /// returns false. For example, units at (100, 0) and (200, 40) give (150, 20). Collection
        /// stops when the array is full, and with no match at all count, mx and my are 0.
        /// </summary>
        public bool SelectNumbering(int number, int[] m_SelectedOutput, int pnum, ref float mx, ref float my, out int count)
        {
            for (int i = 0; i < m_SelectedOutput.Length; i++)
            {
                m_SelectedOutput[i] = -1;
            }
            mx = 0;
            my = 0;
            count = 0;
            for (int i = 0; i < m_UnitManager.Units.Count; i++)
            {
                Unit u1 = m_UnitManager.Units[i];
                if (u1.DeathTime == 0 && u1.pnum == pnum && u1.GroupNum[pnum] == number)
                {
                    m_SelectedOutput[count] = u1.GameID;
                    count++;

                    mx += u1.PositionX;
                    my += u1.PositionY;

                    if (count >= m_SelectedOutput.Length)
                    {
                        mx = mx / count;
                        my = my / count;
                        return true;
                    }
                }
            }
            if (count > 0)
            {
                mx = mx / count;
                my = my / count;
                return true;
            }
                mx = 0;
                my = 0;
                count = 0;
                for (int i = 0; i < m_BuildingManager.Buildings.Count; i++)
                {
                    Building b2 = m_BuildingManager.Buildings[i];
                    if (b2.Alives() && b2.pnum == pnum && b2.GroupNum[pnum] == number)
                    {
                        m_SelectedOutput[count] = b2.GameID;

                        mx += b2.PositionX;
                        my += b2.PositionY;
                        count++;

                        if (count >= m_SelectedOutput.Length)
                        {
                            mx = mx / count;
                            my = my / count;
                            return false;
                        }
                    }
                }
                if (count > 0)
                {
                    mx = mx / count;
                    my = my / count;
                }

            return false;
        }




        /// <summary>
        /// Counts pnum's live units that have Pattern[0] and not Pattern[1]: sum counts all of
        /// them, none the idle ones, and magic, alc and faith those in the Get action by
        /// TargetrType 0, 1 and 2. Units stationed in Brewery buildings are added to the three
        /// totals but not to sum. A stationed unit with Pattern[0] and not Unique is counted once
        /// for each index k whose RSPD rate on the category's first Kind is positive, and k 3 adds
        /// to none of them.
        /// </summary>
        public void CountFarmerObject(int pnum, out int sum, out int none, out int magic, out int alc, out int faith)
        {
            sum = 0;
            none = 0;
            magic = 0;
            alc = 0;
            faith = 0;
            for (int i = 0; i < m_UnitManager.Units.Count; i++)
            {
                Unit u = m_UnitManager.Units[i];
                if (u.DeathTime == 0 && u.pnum == pnum && u.Category.Pattern[0] && !u.Category.Pattern[1])
                {
                    sum++;
                    if (u.action == Action.Type.None)
                    {
                        none++;
                    }
                    if (u.action == Action.Type.Get)
                    {
                        if (u.TargetrType == 0)
                            magic++;
                        else if (u.TargetrType == 1)
                            alc++;
                        else if (u.TargetrType == 2)
                            faith++;
                    }
                }
            }
            foreach (var a in m_Civilizations[pnum].BuildingCategories)
            {
                if (a.Value.type == BuildingType.Brewery)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        if (a.Value.Kinds[0].v.RSPD[k] > 0)
                        {
                            foreach (var b in a.Value.buildings)
                            {
                                foreach (var c in b.slist)
                                {
                                    if (c != null && c.Category.Pattern[0] & !c.Category.Unique)
                                    {
                                        if (k == 0)
                                            magic++;
                                        else if (k == 1)
                                            alc++;
                                        else if (k == 2)
                                            faith++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Cycles to the next matching object of pnum, starting just after the current selection
        /// and wrapping round the list, so repeated calls step through all matches. With unit true
        /// it searches units by pattern: 0 means Pattern[0], not Unique and idle; 1 means
        /// Pattern[1] and idle; 10 means Unique; 11 to 13 mean Uniquenum 1 to 3. Otherwise it
        /// searches buildings: -1 by Category.Name and 0 for HomeCenter. id is the list index, and
        /// the selection's GameID is used as the starting index.
        /// </summary>
        public void SearchObject(int pnum, int pattern, string name, out SelectedObjectType selectedObject, ref int id, ref float mx, ref float my, bool unit)
        {
            selectedObject = SelectedObjectType.None;
            int count = -1;

            if (unit)
            {
                if (m_Civilizations[pnum].SUnit[0] != null && m_Civilizations[pnum].SUnit[0].pnum == pnum)
                {
                    count = m_Civilizations[pnum].SUnit[0].GameID;
                }
                // Wrap trace: with the selection at 5 and 8 units, i runs 6 and 7, then 8 resets
                // to -1 so the increment gives 0, then runs 0 to 4; at 5 roop turns false, but
                // index 5 is still checked last. With no own selection, count stays -1 and the
                // list is scanned once from 0.
                bool roop = true;
                for (int i = count + 1; roop; i++)
                {

                    if (i == count)
                    {
                        roop = false;
                    }
                    if (i >= m_UnitManager.Units.Count)
                    {
                        i = -1;
                        if (count != -1)
                        {
                            continue;
                        }
                        break;
                    }
                    Unit u = m_UnitManager.Units[i];
                    if (u.DeathTime == 0 && u.pnum == pnum)
                    {
                        switch (pattern)
                        {
                            case 0:
                                if (u.Category.Pattern[0] && !u.Category.Unique && u.action == Action.Type.None)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                            case 1:
                                if (u.Category.Pattern[1] && u.action == Action.Type.None)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                            case 10:
                                if (u.Category.Unique)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                            case 11:
                                if (u.Category.Uniquenum == 1)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                            case 12:
                                if (u.Category.Uniquenum == 2)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                            case 13:
                                if (u.Category.Uniquenum == 3)
                                {
                                    selectedObject = SelectedObjectType.Unit;
                                    id = i;
                                    mx = u.PositionX;
                                    my = u.PositionY;
                                    return;
                                }
                                break;
                        }

                    }
                }
                selectedObject = SelectedObjectType.None;
                return;
            }

            if (m_Civilizations[pnum].SBuilding != null && m_Civilizations[pnum].SBuilding.pnum == pnum)
            {
                count = m_Civilizations[pnum].SBuilding.GameID;
            }
            // The building loop stops before reaching the selected building, which is why that
            // building is checked separately below, after every other building.
            for (int i = count + 1; i != count; i++)
            {
                if (i >= m_BuildingManager.Buildings.Count)
                {
                    i = -1;
                    if (count != -1)
                    {
                        continue;
                    }
                    break;
                }
                Building b = m_BuildingManager.Buildings[i];
                if (b.DeathTime == 0 && b.pnum == pnum)
                {
                    switch (pattern)
                    {
                        case -1:
                            if (b.Category.Name == name)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = i;
                                mx = b.PositionX;
                                my = b.PositionY;
                                return;
                            }
                            break;
                        case 0:
                            if (b.Category.type == BuildingType.HomeCenter)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = i;
                                mx = b.PositionX;
                                my = b.PositionY;
                                return;
                            }
                            break;
                    }

                }
            }

            if (m_Civilizations[pnum].SBuilding != null && m_Civilizations[pnum].SBuilding.pnum == pnum)
            {
                Building b = m_Civilizations[pnum].SBuilding;
                switch (pattern)
                {
                    case -1:
                        if (b.Category.Name == name)
                        {
                            selectedObject = SelectedObjectType.Building;
                            id = b.GameID;
                            mx = b.PositionX;
                            my = b.PositionY;
                            return;
                        }
                        break;
                    case 0:
                        if (b.Category.type == BuildingType.HomeCenter)
                        {
                            selectedObject = SelectedObjectType.Building;
                            id = b.GameID;
                            mx = b.PositionX;
                            my = b.PositionY;
                            return;
                        }
                        break;
                }

            }

            selectedObject = SelectedObjectType.None;
        }



        /// <summary>
        /// Runs the same wrap-round cycle as the unit search in SearchObject over live units of
        /// pnum for which StatesBuilding() holds, and a match returns the building the unit is in,
        /// with its GameID as id. Pattern 0 also requires that building to be alive and not a
        /// Brewery, checked through Buildings indexed by GameID.
        /// </summary>
        public void SearchUnitInBuilding(int pnum, int pattern, string name, out SelectedObjectType selectedObject, ref int id, ref float mx, ref float my)
        {
            selectedObject = SelectedObjectType.None;
            int count = -1;

            if (m_Civilizations[pnum].SUnit[0] != null && m_Civilizations[pnum].SUnit[0].pnum == pnum)
            {
                count = m_Civilizations[pnum].SUnit[0].GameID;
            }
            bool roop = true;
            for (int i = count + 1; roop; i++)
            {

                if (i == count)
                {
                    roop = false;
                }
                if (i >= m_UnitManager.Units.Count)
                {
                    i = -1;
                    if (count != -1)
                    {
                        continue;
                    }
                    break;
                }
                Unit u = m_UnitManager.Units[i];
                if (u.Alives() && u.StatesBuilding() && u.pnum == pnum)
                {
                    switch (pattern)
                    {
                        case 0:
                            if (u.Category.Pattern[0] && !u.Category.Pattern[1] && u.action == Action.Type.None && m_BuildingManager.Buildings[u.StatingBuilding.GameID].Alives()
                                && m_BuildingManager.Buildings[u.StatingBuilding.GameID].Category.type != BuildingType.Brewery)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                        case 1:
                            if (u.Category.Pattern[1] && u.action == Action.Type.None)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                        case 10:
                            if (u.Category.Unique)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                        case 11:
                            if (u.Category.Uniquenum == 1)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                        case 12:
                            if (u.Category.Uniquenum == 2)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                        case 13:
                            if (u.Category.Uniquenum == 3)
                            {
                                selectedObject = SelectedObjectType.Building;
                                id = u.StatingBuilding.GameID;
                                mx = u.StatingBuilding.PositionX;
                                my = u.StatingBuilding.PositionY;
                                return;
                            }
                            break;
                    }

                }
            }
            selectedObject = SelectedObjectType.None;
        }

        /// <summary>
        /// Looks for objects whose Category.HotKeyName matches. Units come first, cycling from
        /// after the first selected unit; then buildings, cycling from after SBuilding; and finally
        /// SBuilding itself, with the same wrap-round as SearchObject.
        /// </summary>
        public void SearchObjectUsingHotKeyName(int pnum, string hotkeyName, out SelectedObjectType selectedObject, ref int id, ref float mx, ref float my)
        {
            int count = -1;
            selectedObject = SelectedObjectType.None;

            if (m_Civilizations[pnum].SUnit[0] != null && m_Civilizations[pnum].SUnit[0].pnum == pnum)
            {
                count = m_Civilizations[pnum].SUnit[0].GameID;
            }
            bool roop = true;
            for (int i = count + 1; roop; i++)
            {

                if (i == count)
                {
                    roop = false;
                }
                if (i >= m_UnitManager.Units.Count)
                {
                    i = -1;
                    if (count != -1)
                    {
                        continue;
                    }
                    break;
                }
                Unit u = m_UnitManager.Units[i];
                if (u.DeathTime == 0 && u.pnum == pnum && u.Category.HotKeyName == hotkeyName)
                {
                    selectedObject = SelectedObjectType.Unit;
                    id = i;
                    mx = u.PositionX;
                    my = u.PositionY;
                    return;
                }
            }


            // count is reset because the unit search left it at the selected unit's GameID.
            count = -1;
            if (m_Civilizations[pnum].SBuilding != null && m_Civilizations[pnum].SBuilding.pnum == pnum)
            {
                count = m_Civilizations[pnum].SBuilding.GameID;
            }
            for (int i = count + 1; i != count; i++)
            {
                if (i >= m_BuildingManager.Buildings.Count)
                {
                    i = -1;
                    if (count != -1)
                    {
                        continue;
                    }
                    break;
                }
                Building b = m_BuildingManager.Buildings[i];
                if (b.DeathTime == 0 && b.pnum == pnum && b.Category.HotKeyName == hotkeyName)
                {
                    selectedObject = SelectedObjectType.Building;
                    id = i;
                    mx = b.PositionX;
                    my = b.PositionY;
                    return;
                }
            }

            if (m_Civilizations[pnum].SBuilding != null && m_Civilizations[pnum].SBuilding.pnum == pnum)
            {
                Building b = m_Civilizations[pnum].SBuilding;
                if (b.Category.HotKeyName == hotkeyName)
                {
                    selectedObject = SelectedObjectType.Building;
                    id = b.GameID;
                    mx = b.PositionX;
                    my = b.PositionY;
                    return;
                }
            }

            selectedObject = SelectedObjectType.None;
        }

        public bool IsInMap(float x, float y)
        {
            return !outMap(x, y);
        }

        /// <summary>
        /// The lower bound is LowerMapTipIndex * 16 and the upper bound UpperMaptipIndex * 32 + 16,
        /// on both axes, with the bounds themselves counted as inside. For example, indices 2 and
        /// 63 give 32 and 2032.
        /// </summary>
        public bool outMap(float x, float y)
        {
            if (x < m_Map.LowerMapTipIndex * 16)
            {
                return true;
            }
            if (y < m_Map.LowerMapTipIndex * 16)
            {
                return true;
            }
            if (x > (m_Map.UpperMaptipIndex * 32 + 16))
            {
                return true;
            }
            if (y > (m_Map.UpperMaptipIndex * 32 + 16))
            {
                return true;
            }

            return false;
        }

        //0 = 何もなし  1 = あり  2 = マップ外
        public object isCollide(Unit u, float vx, float vy, CollisionObject[] refcol, int count, ref int colType)
        {
            // Returns the unit itself with colType 2 when the step leaves the map, so callers
            // testing for non-null treat the edge as an obstacle. Otherwise the first other object
            // not excused by isHitAlready is returned with colType 1. colType stays 3 when only
            // excused overlapping units were found, and 0 when nothing was found.
            colType = 0;
            if (outMap(u.PositionX + vx, u.PositionY + vy))
            {
                colType = 2;
                return u;
            }
            for (int i = 0; i < count; i++)
            {
                if (refcol[i].UserData != u)
                {
                    colType = 3;
                    if (!isHitAlready(u, refcol[i].UserData, vx, vy))
                    {
                        colType = 1;
                        return refcol[i].UserData;
                    }
                }
            }
            return null;
        }
        object isCollide(Unit u, float vx, float vy, CollisionObject[] refcol, int count, ref CollisionType colType)
        {
            // The int codes line up with CollisionType in declaration order (Undefined 0, HasHit
            // 1, OutOfScreen 2, Hitting 3), so the cast round trip keeps the meaning.
            var ct = (int)colType;
            var ret = isCollide(u, vx, vy, refcol, count, ref ct);
            colType = (CollisionType)ct;
            return ret;
        }
        /// <summary>
        /// Excuses a unit that already overlaps u1, their center distance being below the sum of
        /// the radii, when the point ahead along the step, pushed out by u1's radius, is free; this
        /// lets overlapping units move apart instead of locking each other. For example, a step (3,
        /// 4) and Radius 10 give rnum 3, so the tested point is (9, 12) ahead, 15 from the center.
        /// Objects that are not units are never excused.
        /// </summary>
        public bool isHitAlready(Unit u1, object o2, float vx, float vy)
        {
            Unit u2;
            if (o2 is Unit)
            {
                u2 = (Unit)o2;
            }
            else
            {
                return false;
            }
            if (Math.Sqrt(Utls.Getr(u1.PositionX, u1.PositionY, u2.PositionX, u2.PositionY)) < u1.Radius + u2.Radius)
            {
                float r = (float)Math.Sqrt(vx * vx + vy * vy);
                float rnum = (r + (float)u1.Radius) / r;
                if (!ScnGame.Collision2DManager.IsHitPoint(u1.PositionX + vx * rnum, u1.PositionY + vy * rnum, ref u1.ColAttribute))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when (x, y) lies within the target's rectangle grown by dis on every side, with the
        /// building target taking priority over the resource target; with neither target it is
        /// false. For example, a building at (100, 100) with LengthX 32 and dis 32 accepts x
        /// strictly between 36 and 164.
        /// </summary>
        public bool isinRect(Unit u, float x, float y, float dis)
        {
            if (u.Targetb != null)
            {
                if (Math.Abs(x - u.Targetb.PositionX) < u.Targetb.LengthX + dis && Math.Abs(y - u.Targetb.PositionY) < u.Targetb.LengthY + dis)
                {
                    return true;
                }
            }
            else if (u.Targetr != null)
            {
                if (Math.Abs(x - u.Targetr.PositionX) < u.Targetr.Kind.LengthX + dis && Math.Abs(y - u.Targetr.PositionY) < u.Targetr.Kind.LengthY + dis)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Single-axis form of isinRect for X, with the same target priority and strict bound.
        /// </summary>
        public bool isinX(Unit u, float x, float dis)
        {
            if (u.Targetb != null)
            {
                if (Math.Abs(x - u.Targetb.PositionX) < u.Targetb.LengthX + dis)
                {
                    return true;
                }
            }
            else if (u.Targetr != null)
            {
                if (Math.Abs(x - u.Targetr.PositionX) < u.Targetr.Kind.LengthX + dis)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Single-axis form of isinRect for Y, with the same target priority and strict bound.
        /// </summary>
        public bool isinY(Unit u, float y, float dis)
        {
            if (u.Targetb != null)
            {
                if (Math.Abs(y - u.Targetb.PositionY) < u.Targetb.LengthY + dis)
                {
                    return true;
                }
            }
            else if (u.Targetr != null)
            {
                if (Math.Abs(y - u.Targetr.PositionY) < u.Targetr.Kind.LengthY + dis)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Mirrors, in this order, the int codes of the public isCollide for use by the private
        /// overload.
        /// </summary>
        private enum CollisionType
        {
            /// <summary>
            /// 値が指定されていない。
            /// </summary>
            Undefined,
            HasHit,
            /// <summary>
            /// マップ外
            /// </summary>
            OutOfScreen,
            Hitting
        }
        /// <summary>
        /// Holds a grid cell: Column takes MX and Row takes MY, so UpdateUnits can compare the cell
        /// before and after a step.
        /// </summary>
        struct Grid
        {
            public int Row;
            public int Column;
        }
    }
}
