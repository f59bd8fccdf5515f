/*
 * Runs the per-frame decision step for units and buildings: it prunes and advances a shared list
 * of orders, applies spell and status effects, and then chooses for each object what to target and
 * which action to take. UnitUpdate drives the unit side. It first updates and removes orders, then
 * runs every living unit's spell pre-effect, then reapplies status effects and spells, and then
 * calls NextAction for each unit. BuildingUpdate does the same work for buildings and scans for
 * targets around each finished shooting building. All decisions go through fields on the Unit and
 * Building objects (Targetu, Targetb, Targetr, TargetX/TargetY, Reverse, ToCenter, action), which
 * the static range and target helpers read and overwrite. NextAction clears Reverse and ToCenter
 * at its start, so the helpers it calls later in the same frame decide those two flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DorsaNia.Game.ScnGame;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Holds the orders that UnitUpdate ticks each frame, together with static helpers that every
    /// unit and building decision shares.
    /// </summary>
    class OrderManager
    {
        /// <summary>
        /// A linked list, so that UnitUpdate can unlink invalid orders while it walks the list
        /// without shifting the other entries.
        /// </summary>
        private LinkedList<Order> orders = new LinkedList<Order>();

        public OrderManager()
        {
        }

        /// <summary>
        /// Appends at the tail with no duplicate check, so orders are updated in the order they
        /// were added, and the same order added twice is updated twice per frame.
        /// </summary>
        public void AddOrder( Order order )
        {
            orders.AddLast( order );
        }

        /// <summary>
        /// Returns false and nulls the first failing target. A Targetu must be alive, hittable,
        /// visible to o.pnum and not in a building state. A Targetb only needs to be alive and
        /// hittable. When Targetu fails, Targetb is not looked at in that call. With no targets at
        /// all the result is true, so callers must still check for null targets themselves.
        /// </summary>
        public static bool CheckTarget( WorkObj o )
        {
            if( o.Targetu != null )
            {
                if( !o.Targetu.Alives() || !o.Targetu.IsHitEnable || !Utls.VisibleObj( o.pnum, o.Targetu ) )
                {
                    o.Targetu = null;
                    return false;
                }
                if( o.Targetu.StatesBuilding() )
                {
                    o.Targetu = null;
                    return false;
                }
            }
            if( o.Targetb != null )
            {
                if( !o.Targetb.Alives() || !o.Targetb.IsHitEnable )
                {
                    o.Targetb = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks only that a resource target exists and still has rHP above zero. It never clears
        /// Targetr, so the caller decides what to do with an exhausted resource.
        /// </summary>
        public static bool CheckResource( Unit u )
        {
            if( u.Targetr != null && u.Targetr.rHP > 0 )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the measured gap; the delta it
        /// receives is dropped.
        /// </summary>
        public static bool CheckAimSquare( Unit u, float shortrange, float range, ref float x, ref float y, float px, float py, float lx, float ly, bool unit )
        {
            float delta = 0f;
            return CheckAimSquare( u, shortrange, range, ref x, ref y, px, py, lx, ly, unit, ref delta );
        }

        /// <summary>
        /// Tests whether unit u is within [shortrange, range] of a rectangle centred on (px, py)
        /// with half-sizes lx and ly. It sorts u into one region: inside the rectangle, level with
        /// a horizontal edge, level with a vertical edge, or near a corner. delta receives the
        /// straight gap to the edge or to the corner. On success, x and y receive an aim point just
        /// inside the rectangle. Too close sets u.Reverse. A miss by a short margin moves x and y
        /// just outside the rectangle and clears u.ToCenter.
        /// </summary>
        public static bool CheckAimSquare( Unit u, float shortrange, float range, ref float x, ref float y, float px, float py, float lx, float ly, bool unit, ref float delta )
        {
            // Rectangle bounds from the centre and half-sizes. Example: px 100, lx 20 gives minx
            // 80 and maxx 120.
            float maxx = px + lx;
            float minx = px - lx;
            float maxy = py + ly;
            float miny = py - ly;

            // The reach is never less than the unit's own radius. For example, range 4 with Radius
            // 10 is treated as 10.
            if( range < u.Radius )
            {
                range = u.Radius;
            }

            // Strict comparisons mean a unit exactly on an edge is not inside; it falls through to
            // the edge or corner regions with a delta of zero.
            if( u.PositionX > minx && u.PositionX < maxx && u.PositionY > miny && u.PositionY < maxy )
            {
                // With unit false (a building checking the unit it shoots), being inside the
                // rectangle counts as in range. With unit true, a unit inside the rectangle gets
                // no aim point and is flagged to turn away.
                if( !unit )
                {
                    return true;
                }
                else
                {
                    // 建物に囲まれている場合振り向かないようにする
                    u.Reverse = true;
                    return false;
                }
            }
            // The unit lies within the rectangle's x span, so the gap is purely vertical: above
            // maxy or below miny.
            if( u.PositionX > minx && u.PositionX < maxx )
            {
                // delta is assigned inside the condition. Example: maxy 120 and unit y 150 give
                // delta 30; with range 40 and shortrange 0 this yields the aim point (unit x,
                // 105).
                if( ( delta = u.PositionY - maxy ) >= 0f )
                {
                    if( delta <= range )
                    {
                        // A shortrange of zero disables the minimum distance. Otherwise a gap
                        // smaller than shortrange counts as too close and sets Reverse.
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            x = u.PositionX;
                            // The aim point is pulled 15 inside the edge, so anything walking or
                            // firing toward it meets the rectangle itself.
                            y = maxy - 15f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        // Out of range, but only by a little: within Radius plus three times
                        // Speed. Example: Radius 10 and Speed 2 give a margin of 16. The unit's
                        // target point is then set one radius outside the edge, and ToCenter is
                        // cleared so it does not head for the centre. The result is still false.
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            x = u.PositionX;
                            y = maxy + u.Radius;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                else if( ( delta = miny - u.PositionY ) >= 0f )
                {
                    // Mirror of the case above for a unit below miny; here delta is miny minus the
                    // unit's y.
                    if( delta <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            x = u.PositionX;
                            // Aim 15 above the lower edge, again inside the rectangle.
                            y = miny + 15f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            x = u.PositionX;
                            // The approach point sits one radius below the lower edge.
                            y = miny - u.Radius;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                return false;
            }
            else if( u.PositionY > miny && u.PositionY < maxy )
            {
                // Right-side gap. Example: maxx 120 and unit x 135 give delta 15.
                if( ( delta = u.PositionX - maxx ) >= 0f )
                {
                    if( delta <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Aim 15 inside the right edge at the unit's own height.
                            x = maxx - 15f;
                            y = u.PositionY;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }

                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The approach point sits one radius to the right of the edge.
                            x = maxx + u.Radius;
                            y = u.PositionY;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                else if( ( delta = minx - u.PositionX ) >= 0f )
                {
                    // Left-side gap, measured as minx minus the unit's x.
                    if( delta <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Aim 15 inside the left edge.
                            x = minx + 15f;
                            y = u.PositionY;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The approach point sits one radius to the left of the edge.
                            x = minx - u.Radius;
                            y = u.PositionY;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                return false;
            }
            else if( u.PositionX <= minx )
            {
                if( u.PositionY <= miny )
                {
                    // Utls.Getr is used as a squared distance, so the square root gives the true
                    // corner distance. Example: a unit 30 and 40 away on the two axes gives delta
                    // 50.
                    if( ( delta = (float)Math.Sqrt( Utls.Getr( u.PositionX, u.PositionY, minx, miny ) ) ) <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Corner aim points sit 10 inside on both axes, placing them inside
                            // the rectangle near that corner.
                            x = minx + 10f;
                            y = miny + 10f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The approach point is pushed diagonally out from the corner by
                            // Radius / 1.414f on each axis. For Radius 14 that is about 9.9 on x
                            // and 9.9 on y.
                            x = minx - u.Radius / 1.414f;
                            y = miny - u.Radius / 1.414f;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                else if( u.PositionY >= maxy )
                {
                    // Top-left corner, using (minx, maxy) as the reference point.
                    if( ( delta = (float)Math.Sqrt( Utls.Getr( u.PositionX, u.PositionY, minx, maxy ) ) ) <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Aim 10 right and 10 down from the top-left corner, inside the
                            // rectangle.
                            x = minx + 10f;
                            y = maxy - 10f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The diagonal approach point lies outside the top-left corner.
                            x = minx - u.Radius / 1.414f;
                            y = maxy + u.Radius / 1.414f;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
            }
            else if( u.PositionX >= maxx )
            {
                if( u.PositionY <= miny )
                {
                    // Bottom-right corner distance, from (maxx, miny).
                    if( ( delta = (float)Math.Sqrt( Utls.Getr( u.PositionX, u.PositionY, maxx, miny ) ) ) <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Aim 10 left and 10 up from that corner.
                            x = maxx - 10f;
                            y = miny + 10f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The diagonal approach point lies outside the bottom-right corner.
                            x = maxx + u.Radius / 1.414f;
                            y = miny - u.Radius / 1.414f;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
                else if( u.PositionY >= maxy )
                {
                    // Top-right corner distance, from (maxx, maxy).
                    if( ( delta = (float)Math.Sqrt( Utls.Getr( u.PositionX, u.PositionY, maxx, maxy ) ) ) <= range )
                    {
                        if( shortrange == 0f || delta >= shortrange )
                        {
                            // Aim 10 left and 10 down from the top-right corner.
                            x = maxx - 10f;
                            y = maxy - 10f;
                            return true;
                        }
                        else
                        {
                            u.Reverse = true;
                            return false;
                        }
                    }
                    else
                    {
                        if( unit && delta <= u.Radius + ( u.Speed * 3 ) )
                        {
                            // The diagonal approach point lies outside the top-right corner.
                            x = maxx + u.Radius / 1.414f;
                            y = maxy + u.Radius / 1.414f;
                            u.ToCenter = false;
                        }
                        return false;
                    }
                }
            }
            // Any position that matched none of the regions above is reported as out of range,
            // with x and y unchanged.
            return false;
        }

        /// <summary>
        /// Range test used by the attack logic. min true skips the outer range check and building
        /// targets, and then only the shortest-range rule can fail. Unit targets compare squared
        /// distances: Range 50 plus target Radius 10 makes the limit 60, so squared distances up to
        /// 3600 pass. A ShortestRange that is too close sets Reverse.
        /// </summary>
        public static bool IsTargetInAttackArea( Unit u, bool min = false )
        {
            if( u.Targetu != null )
            {
                float r = Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY );
                if( !min && r > ( u.Range + u.Targetu.Radius ) * ( u.Range + u.Targetu.Radius ) )
                {
                    return false;
                }
                // Example: ShortestRange 20 with target Radius 10 rejects squared distances under
                // 900 and flags the unit to back away.
                if( u.ShortestRange > 0 && ( u.ShortestRange + u.Targetu.Radius ) * ( u.ShortestRange + u.Targetu.Radius ) > r )
                {
                    u.Reverse = true;
                    return false;
                }
                return true;
            }
            else if( u.Targetb != null && !min )
            {
                if( !Utls.SeeBuilding( u.Targetb, u.pnum, u.main.map ) )
                {
                    return false;
                }
                // Passes the unit's own fields by ref, so a successful or near-miss check moves
                // where the unit walks next.
                return CheckAimSquare( u, u.ShortestRange, u.Range, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true );
            }
            return false;
        }

        /// <summary>
        /// Reach test for non-attack work. A unit target uses the plain attack range. A building
        /// target with type 1 or type 2 must be within 16 of the rectangle, which also sets the
        /// approach point. Any other type with a building target, or no target at all, returns
        /// false.
        /// </summary>
        public static bool IsTargetInAvailableArea( Unit u, byte type )
        {
            if( u.Targetu != null )
            {
                float r = Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY );
                if( r > ( u.Range + u.Targetu.Radius ) * ( u.Range + u.Targetu.Radius ) )
                {
                    return false;
                }
                return true;
            }
            else if( u.Targetb != null )
            {
                if( type == 1 )
                {
                    return CheckAimSquare( u, 0f, 16f, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true );
                }
                else if( type == 2 )
                {
                    return CheckAimSquare( u, 0f, 16f, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true );
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the collision objects inside a circle just under three radii around the unit and
        /// reports true when more than eight were found. Example: Radius 10 probes a radius of
        /// about 29.9999.
        /// </summary>
        public static bool isUnitringed( Unit u )
        {
            Collision2D.CollisionObject[] col = null;
            int p = 0;
            Collision2DManager.GetHitCircle( u.PositionX, u.PositionY, u.Radius * 3f - 0.0001f, ref GameObj.AllMaskAttribute, ref col, ref p );
            if( p > 8 )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Swaps the roles in CheckAimSquare: the building's target unit is tested against the
        /// building's own rectangle with unit false, so a target standing inside or within Range of
        /// the footprint counts. The aim point is thrown away. A building target always returns
        /// false. With no target at all, the building's order and action are reset.
        /// </summary>
        public static bool HasBuildingAttackTargetInArea( Building b )
        {
            if( b.Targetu != null )
            {
                float x = 0f, y = 0f;
                return CheckAimSquare( b.Targetu, 0f, b.Range, ref x, ref y, b.PositionX, b.PositionY, b.LengthX, b.LengthY, false );
            }
            if( b.Targetb != null )
            {
                return false;
            }
            b.SetOrder( Order.Type.None );
            b.action = Action.Type.None;
            return false;
        }

        /// <summary>
        /// A gatherer must be within 8 of the resource's footprint, whose size comes from its Kind.
        /// Like the other unit checks, this rewrites TargetX/TargetY.
        /// </summary>
        public static bool CanGetResource( Unit u )
        {
            return u.Targetr != null && CheckAimSquare( u, 0f, 8f, ref u.TargetX, ref u.TargetY, u.Targetr.PositionX, u.Targetr.PositionY, u.Targetr.Kind.LengthX, u.Targetr.Kind.LengthY, true );
        }

        //返答兵士などをターゲットにまで移動させる
        public static void Attack( Unit o, Civilization[] c )
        {
            // Units in a building state never attack; the action is simply cleared.
            if( o.StatesBuilding() )
            {
                o.action = Action.Type.None;
                return;
            }
            // CheckTarget has already nulled a dead, hidden or unhittable target, so the unit just
            // stops acting here.
            if( !CheckTarget( o ) )
            {
                o.action = Action.Type.None;
                return;
            }

            // While AFrame is positive, the relaxed check lets an attack that has started carry on
            // even if the target drifts past maximum range; only the shortest range still applies.
            // Both checks may set Reverse or rewrite TargetX/TargetY as a side effect.
            if( ( o.AFrame > 0 && IsTargetInAttackArea( o, true ) ) || ( o != null && IsTargetInAttackArea( o ) ) )
            {
                if( o.Targetu != null )
                {
                    // Allies, and units that have just gone out of sight, are dropped as targets
                    // before any swing begins.
                    if( Utls.SameTeam( o.pnum, o.Targetu.pnum, c ) || !Utls.VisibleObj( o.pnum, o.Targetu ) )
                    {
                        o.action = Action.Type.None;
                        o.Targetu = null;
                        return;
                    }
                    o.action = Action.Type.Attack;
                }
                else if( o.Targetb != null )
                {
                    // Buildings are not checked for visibility here, only for team.
                    if( Utls.SameTeam( o.pnum, o.Targetb.pnum, c ) )
                    {
                        o.action = Action.Type.None;
                        o.Targetb = null;
                        return;
                    }
                    o.action = Action.Type.Attack;
                }
                else
                {
                    // In range but without either target, the unit idles.
                    o.action = Action.Type.None;
                }
            }
            else
            {
                // Out of range: the unit keeps its target and switches to moving, heading for the
                // TargetX/TargetY that the range checks may have just written.
                o.action = Action.Type.Move;
            }
        }

        /// <summary>
        /// Building counterpart of Attack. A failed CheckTarget returns without touching action;
        /// BuildingUpdate has already set it to None before calling.
        /// </summary>
        public static void Attack( Building o, Civilization[] c )
        {
            if( !CheckTarget( o ) )
            {
                return;
            }

            // An attack already under way (AFrame above zero) skips the range check entirely,
            // unlike the unit version.
            if( o.AFrame > 0 || ( o != null && HasBuildingAttackTargetInArea( o ) ) )
            {
                if( o.Targetu != null )
                {
                    if( Utls.SameTeam( o.pnum, o.Targetu.pnum, c ) || !Utls.VisibleObj( o.pnum, o.Targetu ) )
                    {
                        // Unlike the unit version, a building also drops its order when its target
                        // turns out to be allied or hidden.
                        o.SetOrder( Order.Type.None );
                        o.action = Action.Type.None;
                        o.Targetu = null;
                        return;
                    }
                    o.action = Action.Type.Attack;
                }
                else if( o.Targetb != null )
                {
                    if( Utls.SameTeam( o.pnum, o.Targetb.pnum, c ) )
                    {
                        o.SetOrder( Order.Type.None );
                        o.action = Action.Type.None;
                        o.Targetb = null;
                        return;
                    }
                    o.action = Action.Type.Attack;
                }
                else
                {
                    // With no target left, the building's order and action are both reset.
                    o.SetOrder( Order.Type.None );
                    o.action = Action.Type.None;
                }
            }
            else
            {
                // Buildings cannot move, so Move here just marks the target as out of reach;
                // BuildingUpdate then clears the targets.
                o.action = Action.Type.Move;
            }
        }

        /// <summary>
        /// Requires Targetu to be set. The checks run in order (dead, unhittable or hidden; allied;
        /// beyond sight; not seen on the map), and the first failure nulls Targetu. Sight compares
        /// squared values: Sight 200 allows squared distances up to 40000.
        /// </summary>
        public static void SearchUnit( Unit u, Civilization[] c )
        {
            if( u.Targetu.DeathTime != 0 || !u.Targetu.IsHitEnable || !Utls.VisibleObj( u.pnum, u.Targetu ) )
            {
                u.Targetu = null;
                return;
            }
            if( Utls.SameTeam( u.pnum, u.Targetu.pnum, c ) )
            {
                u.Targetu = null;
                return;
            }
            if( Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY ) > u.Sight * u.Sight )
            {
                u.Targetu = null;
                return;
            }
            if( !Utls.SeeObj( u.Targetu.MX, u.Targetu.MY, u.pnum, u.main.map ) )
            {
                u.Targetu = null;
                return;
            }
        }

        /// <summary>
        /// Requires Targetb to be set. Unbuilt buildings (madepercent 0), allies, those outside
        /// Sight of the footprint and those not seen on the map are dropped. The footprint test
        /// also rewrites TargetX/TargetY and may set Reverse or clear ToCenter.
        /// </summary>
        public static void SearchBuilding( Unit u, Civilization[] c )
        {
            if( u.Targetb.HP <= 0 || !u.Targetb.IsHitEnable || u.Targetb.madepercent == 0 )
            {
                u.Targetb = null;
                return;
            }
            if( Utls.SameTeam( u.pnum, u.Targetb.pnum, c ) )
            {
                u.Targetb = null;
                return;
            }
            if( !CheckAimSquare( u, 0f, u.Sight, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true ) )
            {
                u.Targetb = null;
                return;
            }
            if( !Utls.SeeBuilding( u.Targetb, u.pnum, u.main.map ) )
            {
                u.Targetb = null;
                return;
            }
        }

        /// <summary>
        /// Requires Targetr to be set. Exhausted or unhittable resources, and those beyond Sight of
        /// their footprint, are dropped. A resource that stays has its approach point written into
        /// TargetX/TargetY.
        /// </summary>
        public static void SearchResource( Unit u, Civilization[] c )
        {
            if( u.Targetr.rHP <= 0 || !u.Targetr.IsHitEnable )
            {
                u.Targetr = null;
                return;
            }
            if( !CheckAimSquare( u, 0f, u.Sight, ref u.TargetX, ref u.TargetY, u.Targetr.PositionX, u.Targetr.PositionY, u.Targetr.Kind.LengthX, u.Targetr.Kind.LengthY, true ) )
            {
                u.Targetr = null;
                return;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: orders are ticked and pruned, every living unit's spell
        /// pre-effect runs, and then each unit has its status effects and spell applied just before
        /// NextAction. Every PreEffect in a frame therefore happens before any UseAbility.
        /// </summary>
        public void UnitUpdate( UnitManager um, BuildingManager bm, ResourceManager rm, Civilization[] c )
        {
            // The next node is read before any removal, so an invalid order can be unlinked
            // without losing the place in the list.
            LinkedListNode<Order> node = orders.First;
            LinkedListNode<Order> next;

            while( node != null )
            {
                // Valid orders get their Update; invalid ones are removed here and are never
                // updated again.
                if( node.Value.IsValid() )
                {
                    node.Value.Update();
                    node = node.Next;
                }
                else
                {
                    next = node.Next;
                    orders.Remove( node );
                    node = next;
                }
            }





            //スペルの起動処理
            foreach( Unit u in um.Units )
            {
                if( u.Alives() )
                {
                    // A nonzero SpellTime marks a spell in progress, which gets its pre-effect
                    // each frame.
                    if( u.SpellTime != 0 )
                    {
                        // A unit that is not under control aims at the spell's own target point.
                        if( !u.IsControl )
                        {
                            u.TargetX = u.spell.TargetX;
                            u.TargetY = u.spell.TargetY;
                        }
                        // With a debugger attached, errors propagate unchanged; otherwise they are
                        // rethrown with the spell name and the original error text added.
                        if( System.Diagnostics.Debugger.IsAttached )
                        {
                            Ability.PreEffect( u, c, u.spell );
                        }
                        else
                        {
                            try
                            {
                                Ability.PreEffect( u, c, u.spell );
                            }
                            catch( Exception e )
                            {
                                throw new Exception( "Abiliy.PreUpdate.Error\nAbility = " + u.spell.name + "\nError = " + e.ToString() );
                            }
                        }
                    }

                    //スペル格納が空だったら最強技を取得する
                    if( u.Kind.AutoSpell && u.spell == null )
                    {
                        Ability ability = u.Kind.spell;
                        ability.StatusSet( u, c[u.pnum] );
                        ability.StartAbility();
                        ability.Init();
                    }
                }
            }

            foreach( Unit u in um.Units )
            {
                // Second pass: units that cast or carry effects are refreshed and then decide
                // their next action.
                if( u.Alives() )
                {
                    if( u.SpellTime != 0 || u.IsEffected )
                    {
                        // Copy runs before the effects, so each frame's StatusEffect calls act on
                        // what Copy has just written rather than piling onto last frame's values.
                        um.Copy( u, u.Kind );
                        /* effect status */
                        if( u.IsEffected )
                        {
                            // flag stays true only when no slot still has time left. Example: a
                            // slot with time 1 is applied once, drops to 0 and loses its spell.
                            // IsEffected still stays set this frame, and only the next frame,
                            // finding no active slot, clears it.
                            bool flag = true;
                            for( int i = 0; i < u.Seffect.Length; i++ )
                            {
                                // Only slots with time left are applied, and each is counted down
                                // by one frame.
                                if( u.Seffect[i].time > 0 )
                                {
                                    u.Seffect[i].spell.StatusSet( u, c[u.pnum] );
                                    u.Seffect[i].spell.StatusEffect();
                                    u.Seffect[i].time--;
                                    if( u.Seffect[i].time == 0 )
                                    {
                                        u.Seffect[i].spell = null;
                                    }
                                    flag = false;
                                }
                            }
                            if( flag )
                            {
                                u.IsEffected = false;
                            }
                        }
                        // The spell itself runs after the status effects, with the same debugger
                        // and wrapping rule as the pre-effect.
                        if( u.SpellTime != 0 )
                        {
                            if( System.Diagnostics.Debugger.IsAttached )
                            {
                                Ability.UseAbility( u, c, u.spell );
                            }
                            else
                            {
                                try
                                {
                                    Ability.UseAbility( u, c, u.spell );
                                }
                                catch( Exception e )
                                {
                                    throw new Exception( "Abiliy.UseAbility.Error\nAbility = " + u.spell.name + "\nError = " + e.ToString() );
                                }
                            }
                        }
                    }

                    //攻撃・移動処理
                    NextAction( u, um, bm, rm, c );
                }
            }
        }



        /// <summary>
        /// Per-frame brain of one unit. It repairs and advances its order queue, starts a newly set
        /// order, follows its path, and then branches on UserOrder: Move, Station, Attack, Build or
        /// Get. Units with nothing else to do fall through to automatic targeting of units and then
        /// of buildings. When nothing applies, orders are cleared. Most branches return early, so
        /// the position of a check decides whether later logic ever runs.
        /// </summary>
        public static void NextAction( Unit u, UnitManager um, BuildingManager bm, ResourceManager rm, Civilization[] c )
        {
            // Both flags are cleared every frame, so only the helpers called below can set Reverse
            // or clear ToCenter for this frame.
            u.Reverse = false;
            u.ToCenter = true;
            // A simple per-frame countdown, floored at zero.
            if( u.EscapingFromBuildingTime > 0 )
            {
                u.EscapingFromBuildingTime--;
            }
            // beforeo keeps the last target; when both are set, the building wins because it is
            // written second.
            if( u.Targetu != null )
            {
                u.beforeo = u.Targetu;
            }
            if( u.Targetb != null )
            {
                u.beforeo = u.Targetb;
            }

            // A unit out of control keeps no orders and stops. This runs before any order logic,
            // so no order starts while control is lost.
            if( !u.IsControl )
            {
                //勝手にリセットしてみた……。そんなことするなと言わんばかり。
                u.ClearOrder();
                u.BeSettedNewOrder = false;
                u.action = Action.Type.None;
                return;
            }





            // 命令に不備があった場合の修正作業

            if( u.GetOrders().Count() > 0 )
            {
                // When the head order has become invalid and it was building one of the player's
                // completed Brewery buildings whose slist.Count exceeds slistcount(), a Station
                // order for that building is inserted.
                if( !u.GetOrder().IsValid() || !u.GetOrder().IsValidFor( u ) )
                {
                    Order order = u.GetOrder();
                    if( order is OrderBuild )
                    {
                        OrderBuild orderBuild = order as OrderBuild;
                        if( orderBuild.TargetBuilding.Alives() && orderBuild.TargetBuilding.IsCompleted() && orderBuild.TargetBuilding.pnum == u.pnum && orderBuild.TargetBuilding.Category.type == BuildingType.Brewery && orderBuild.TargetBuilding.slist.Count > orderBuild.TargetBuilding.slistcount() )
                        {
                            u.InsertOreder( new OrderStation( orderBuild.TargetBuilding ) );
                        }
                    }
                }
            }

            // This runs after the Station insertion, so a queue that just grew to two skips it. A
            // single invalid order is replaced with a fresh one of the same kind aimed at the
            // nearest suitable object.
            if( u.GetOrders().Count() == 1 )
            {
                if( !u.GetOrder().IsValid() || !u.GetOrder().IsValidFor( u ) )
                {
                    Order order = u.GetOrder();
                    if( order is OrderBuild )
                    {
                        Building nearestBuilding = null;
                        float nearestDistanceSquared = float.MaxValue;

                        CollisionObject[] col = null;
                        int p = 0;
                        // The search rectangle is 28 * 8 = 224 wide and high, centred on the unit.
                        Collision2DManager.GetHitRectangle( u.PositionX, u.PositionY, 28 * 8, 28 * 8, ref GameObj.GeniusAllMaskAttribute, ref col, ref p );
                        for( int ip = 0; ip < p; ip++ )
                        {
                            Building building = col[ip].UserData as Building;
                            // Only the unit's own unfinished, living buildings qualify. Distances
                            // are compared squared, and a strict comparison keeps the first of
                            // several equally near buildings.
                            if( building != null && building.Alives() && building.pnum == u.pnum && !building.IsCompleted() )
                            {
                                float distanceSquared = Vector2D.DistanceSquared( new umw.Vector2D( u.PositionX, u.PositionY ), new Vector2D( building.PositionX, building.PositionY ) );
                                if( nearestDistanceSquared > distanceSquared )
                                {
                                    nearestDistanceSquared = distanceSquared;
                                    nearestBuilding = building;
                                }
                            }
                        }

                        // With no candidate, the invalid order stays and is dropped by the loop
                        // below.
                        if( nearestBuilding != null )
                        {
                            u.SetNewOrder( new OrderBuild( nearestBuilding ) );
                        }
                    }
                    else if( order is OrderGet )
                    {
                        OrderGet orderGet = order as OrderGet;
                        Resource nearestResource = null;
                        float nearestDistanceSquared = float.MaxValue;

                        CollisionObject[] col = null;
                        int p = 0;
                        Collision2DManager.GetHitRectangle( u.PositionX, u.PositionY, 28 * 8, 28 * 8, ref GameObj.GeniusAllMaskAttribute, ref col, ref p );
                        for( int ip = 0; ip < p; ip++ )
                        {
                            Resource resource = col[ip].UserData as Resource;
                            // A replacement resource must be alive and of the same type the Get
                            // order asked for.
                            if( resource != null && resource.Alives && resource.Kind.type == orderGet.TargetType )
                            {
                                float distanceSquared = Vector2D.DistanceSquared( new umw.Vector2D( u.PositionX, u.PositionY ), new Vector2D( resource.PositionX, resource.PositionY ) );
                                if( nearestDistanceSquared > distanceSquared )
                                {
                                    nearestDistanceSquared = distanceSquared;
                                    nearestResource = resource;
                                }
                            }
                        }

                        // Without a match, the invalid Get order is discarded further down.
                        if( nearestResource != null )
                        {
                            u.SetNewOrder( new OrderGet( nearestResource ) );
                        }
                    }
                }
            }

            // Discards invalid orders from the front until a valid one is found or the queue is
            // empty; invalid records that at least one was dropped.
            bool invalid = false;
            while( !u.IsOrderEmpty() )
            {
                if( !u.GetOrder().IsValid() || !u.GetOrder().IsValidFor( u ) )
                {
                    u.NextOrder();
                    invalid = true;
                }
                else
                {
                    Order order = u.GetOrder();
                    break;
                }
            }

            // 命令の起動処理
            if( !u.IsOrderEmpty() && u.BeSettedNewOrder )
            {
                u.BeSettedNewOrder = false;
                Order order = u.GetOrder();
                if( order is OrderMove )
                {
                    OrderMove orderMove = order as OrderMove;
                    // ResetMove(true) runs before the new targets are set, for every order kind
                    // started here.
                    u.ResetMove( true );
                    u.SetOrder( Order.Type.Move );
                    u.action = Action.Type.Move;
                    u.TargetX = orderMove.TargetPosition.X;
                    u.TargetY = orderMove.TargetPosition.Y;
                    // Units moved together share a collision group until the free check below
                    // resets it.
                    u.SetColGroup( orderMove.GroupID );
                }
                else if( order is OrderAttack )
                {
                    OrderAttack orderAttack = order as OrderAttack;
                    u.ResetMove( true );
                    u.SetOrder( Order.Type.Attack );
                    u.action = Action.Type.Move;
                    // Attack, Build, Station and Get all call Event.FrameReset before taking their
                    // target.
                    Event.FrameReset( u );
                    // The target lands in Targetu or Targetb by its runtime type; any other type
                    // leaves both unchanged.
                    if( orderAttack.Target is Unit )
                    {
                        u.Targetu = orderAttack.Target as Unit;
                    }
                    else if( orderAttack.Target is Building )
                    {
                        u.Targetb = orderAttack.Target as Building;
                    }
                }
                else if( order is OrderBuild )
                {
                    OrderBuild orderBuild = order as OrderBuild;
                    u.ResetMove( true );
                    u.SetOrder( Order.Type.Build );
                    u.action = Action.Type.Move;
                    Event.FrameReset( u );
                    u.Targetb = orderBuild.TargetBuilding;
                }
                else if( order is OrderStation )
                {
                    OrderStation orderStation = order as OrderStation;
                    u.ResetMove( true );
                    u.SetOrder( Order.Type.Station );
                    u.action = Action.Type.Move;
                    Event.FrameReset( u );
                    u.Targetb = orderStation.TargetBuilding;
                }
                else if( order is OrderGet )
                {
                    OrderGet orderGet = order as OrderGet;
                    u.ResetMove( true );
                    u.SetOrder( Order.Type.Get );
                    u.action = Action.Type.Move;
                    Event.FrameReset( u );
                    // Gathering restarts with RFrame zero and remembers the requested resource
                    // type.
                    u.RFrame = 0;
                    u.TargetrType = (sbyte)orderGet.TargetType;

                    Resource nearestResource = null;
                    // Starts with a very large value, so the first candidate that passes the
                    // filter always becomes the nearest.
                    float nearestDistanceSquared = 8.5070587e+37f;

                    // vu is the unit direction toward the clicked resource; group members are
                    // compared against it so the unit picks something ahead of it.
                    var vu = new Vector2D( orderGet.Target.PositionX - u.PositionX, orderGet.Target.PositionY - u.PositionY );
                    vu.Normalize();

                    // Dead resources are purged from the group before it is searched.
                    orderGet.TargetGroup.RemoveDeadResources();

                    foreach( Resource resource in orderGet.TargetGroup.Resources )
                    {
                        var vr = new Vector2D( resource.PositionX - u.PositionX, resource.PositionY - u.PositionY );
                        vr.Normalize();

                        // Only resources whose direction is close to the clicked one (dot product
                        // of at least 0.9) are kept; others are skipped.
                        if( Vector2D.Dot( vu, vr ) < 0.9f )
                            continue;

                        float rt = Utls.Getr( resource.PositionX, resource.PositionY, u.PositionX, u.PositionY );

                        if( nearestDistanceSquared > rt )
                        {
                            nearestDistanceSquared = rt;
                            nearestResource = resource;
                        }
                    }

                    // When no group member passes the filter, Targetr becomes null and the Get
                    // handling below searches again without the direction filter.
                    u.Targetr = nearestResource;
                }
            }
            // 命令の変遷処理

            // 待機命令かつ命令が全て消えたとき
            // 命令が変わったのに命令が全ていなくなったとき
            // 待機命令
            if( invalid && u.IsOrderEmpty() )
            {
                u.BeSettedNewOrder = false;
                u.ResetMove( true );
                u.SetOrder( Order.Type.None );
                u.action = Action.Type.None;
            }
            else if( u.IsOrderEmpty() && u.BeSettedNewOrder )
            {
                u.BeSettedNewOrder = false;
                u.ResetMove();
                u.SetOrder( Order.Type.None );
                u.action = Action.Type.None;
            }
            else if( u.IsOrderEmpty() )
            {
                u.BeSettedNewOrder = false;
                u.SetOrder( Order.Type.None );
            }
            else if( !u.IsOrderEmpty() && u.GetOrder() is OrderGet )
            {
                OrderGet orderGet = u.GetOrder() as OrderGet;

                // Escaping gatherers are left alone; the Get branch further down handles them.
                if( !u.IsEscaping() )
                {
                    // Same setup as starting a Get order, but it takes the nearest living group
                    // member in any direction.
                    if( u.Targetr == null || !u.Targetr.Alives )
                    {
                        u.ResetMove( true );
                        u.SetOrder( Order.Type.Get );
                        u.action = Action.Type.Move;
                        Event.FrameReset( u );
                        u.RFrame = 0;
                        u.TargetrType = (sbyte)orderGet.TargetType;

                        Resource nearestResource = null;
                        float nearestDistanceSquared = 8.5070587e+37f;

                        orderGet.TargetGroup.RemoveDeadResources();

                        foreach( Resource resource in orderGet.TargetGroup.Resources )
                        {
                            float distanceSquared = Utls.Getr( resource.PositionX, resource.PositionY, u.PositionX, u.PositionY );

                            if( nearestDistanceSquared > distanceSquared )
                            {
                                nearestDistanceSquared = distanceSquared;
                                nearestResource = resource;
                            }
                        }

                        // May be null if the group is empty, which leaves the unit without a
                        // resource target.
                        u.Targetr = nearestResource;
                    }
                    // 止まっていて
                    // 60セック以上過ぎ
                    else if( u.Targetr != null && u.stoptime > 60 )
                    {
                        // 125セック以上か木だったら
                        if( u.stoptime > 125 || u.Targetr.Kind.type == 0 )
                        {
                            // 他のリソース探し
                            Resource nearestResource = null;
                            // Starts very large, so the first other resource examined becomes the
                            // nearest.
                            float nearestDistanceSquared = 8.5070587e+37f;

                            orderGet.TargetGroup.RemoveDeadResources();

                            foreach( Resource resource in orderGet.TargetGroup.Resources )
                            {
                                // The current resource is skipped, so a stuck unit always tries a
                                // different one.
                                if( u.Targetr == resource )
                                    continue;
                                float distanceSquared = Utls.Getr( resource.PositionX, resource.PositionY, u.PositionX, u.PositionY );
                                if( nearestDistanceSquared > distanceSquared )
                                {
                                    nearestDistanceSquared = distanceSquared;
                                    nearestResource = resource;
                                }
                            }

                            // With no alternative, the old resource is kept, but AIReset still
                            // runs.
                            if( nearestResource != null )
                            {
                                u.Targetr = nearestResource;
                            }
                            u.AIReset();
                        }
                    }
                }
            }
            // A unit that has been free for more than 120 frames leaves its movement group and
            // goes back to group 0.
            if( u.free > 120 )
            {
                u.SetColGroup( 0 );
            }




            // For every order except Move, the unit steps to its next waypoint when within 2 on
            // both axes, or when blocked by an obstacle within a squared distance of 25 (5 units).
            if( u.UserOrder != Order.Type.Move && u.action == Action.Type.Move && u.nowpoint < u.maxpoint )
            {
                if( Math.Abs( u.PositionX - u.pointarray[u.nowpoint].x ) <= 2 && Math.Abs( u.PositionY - u.pointarray[u.nowpoint].y ) <= 2 )
                {
                    u.nowpoint++;
                }
                else if( u.hitObstacle && Utls.Getr( u.PositionX, u.PositionY, u.pointarray[u.nowpoint].x, u.pointarray[u.nowpoint].y ) <= 25 )
                {
                    u.nowpoint++;
                }
            }
            // Move orders always keep the Move action and finish through TransitionGoalOrReject
            // followed by ResetPath.
            if( u.UserOrder == Order.Type.Move )
            {
                u.action = Action.Type.Move;
                // With at most one path point, the unit heads straight for TargetX/TargetY and
                // finishes within 1 on both axes, or within a squared distance of 36 when blocked.
                if( u.maxpoint <= 1 )
                {
                    if( Math.Abs( u.PositionX - u.TargetX ) <= 1 && Math.Abs( u.PositionY - u.TargetY ) <= 1 )
                    {
                        u.TransitionGoalOrReject();
                        u.ResetPath();
                    }
                    if( u.hitObstacle && Utls.Getr( u.PositionX, u.PositionY, u.TargetX, u.TargetY ) <= 36 )
                    {
                        u.TransitionGoalOrReject();
                        u.ResetPath();
                    }
                }
                else
                {
                    // Multi-point paths advance nowpoint. Example: maxpoint 3 and nowpoint 2
                    // advance to 3, which ends the path.
                    if( Math.Abs( u.PositionX - u.pointarray[u.nowpoint].x ) <= 2 && Math.Abs( u.PositionY - u.pointarray[u.nowpoint].y ) <= 2 )
                    {
                        u.nowpoint++;
                        if( u.maxpoint <= u.nowpoint )
                        {
                            u.TransitionGoalOrReject();
                            u.ResetPath();
                        }
                    }
                    else if( u.hitObstacle && Utls.Getr( u.PositionX, u.PositionY, u.pointarray[u.nowpoint].x, u.pointarray[u.nowpoint].y ) <= 36 )
                    {
                        u.nowpoint++;
                        if( u.maxpoint <= u.nowpoint )
                        {
                            u.TransitionGoalOrReject();
                            u.ResetPath();
                        }
                    }
                }
                // A Move with the Attack command falls through to automatic targeting
                // (attack-move); any other Move ends here.
                if( u.Command != CommandType.Attack )
                {
                    return;
                }
            }
            else if( u.UserOrder == Order.Type.Station )
            {
                // A Station order needs a live target; CheckTarget clears a lost one and the unit
                // waits.
                if( !CheckTarget( u ) )
                {
                    return;
                }
                // Type 2 means the unit must be within 16 of the building's footprint before it
                // can station.
                if( IsTargetInAvailableArea( u, 2 ) )
                {
                    // A successful station clears the whole queue; a refusal just moves on to the
                    // next order.
                    if( Event.Station( u, c ) )
                    {
                        u.ClearOrder();
                        u.BeSettedNewOrder = false;
                        u.SetOrder( Order.Type.None );
                        u.action = Action.Type.None;
                        return;
                    }
                    u.NextOrder();
                    return;
                }
                else
                {
                    // Out of reach: keep walking toward the approach point that the reach test
                    // wrote.
                    u.action = Action.Type.Move;
                    return;
                }
            }
            else if( u.UserOrder == Order.Type.Attack )
            {
                // Explicit attack orders never reach the automatic targeting below.
                Attack( u, c );
                return;
            }
            else if( u.UserOrder == Order.Type.Build )
            {
                // Other targets are cleared so that CheckTarget and the reach tests see only the
                // building.
                u.Targetu = null;
                u.Targetr = null;
                if( !CheckTarget( u ) )
                {
                    return;
                }
                // Tests whether the unit stands on or within 8 of the building's footprint.
                float add = 8;
                float maxx = u.Targetb.PositionX + u.Targetb.LengthX;
                float minx = u.Targetb.PositionX - u.Targetb.LengthX;
                float maxy = u.Targetb.PositionY + u.Targetb.LengthY;
                float miny = u.Targetb.PositionY - u.Targetb.LengthY;
                bool flag2 = true;
                if( u.PositionX >= minx - add && u.PositionX <= maxx + add && u.PositionY >= miny - add && u.PositionY <= maxy + add )
                {
                    // 自軍の建物だったら
                    if( u.Targetb.pnum == u.pnum )
                    {
                        // 建物を自分でロストチェック
                        CollisionObject[] col = null;
                        int p = 0;
                        // LengthX and LengthY are half-sizes, so doubling them covers the whole
                        // footprint. If the unit itself is found there, it turns away and does not
                        // build this frame.
                        Collision2DManager.GetHitRectangle( u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX * 2, u.Targetb.LengthY * 2, ref GameObj.AllMaskAttribute, ref col, ref p );
                        for( int i = 0; i < p; i++ )
                        {
                            if( col[i].UserData == u )
                            {
                                u.Reverse = true;
                                flag2 = false;
                            }
                        }
                    }
                    else
                    {
                        u.action = Action.Type.None;
                        u.NextOrder();
                        return;
                    }
                }
                // Building needs the reach test (type 1, within 16), Pattern[0] on the unit's
                // category, and ownership.
                if( flag2 && IsTargetInAvailableArea( u, 1 ) )
                {
                    if( u.Category.Pattern[0] && u.pnum == u.Targetb.pnum )
                    {
                        // The facing is set only on entering Build, so the unit is not turned
                        // every frame.
                        if( u.action != Action.Type.Build )
                        {
                            u.Direction = Utls.GetDir( u.Targetb.PositionX - u.PositionX, u.Targetb.PositionY - u.PositionY );
                        }
                        u.action = Action.Type.Build;
                        // A finished building stops the work, but this branch leaves the order in
                        // the queue.
                        if( u.Targetb.madepercent >= 100f )
                        {
                            u.action = Action.Type.None;
                            return;
                        }
                    }
                    else
                    {
                        // A unit without Pattern[0], or a building of another player, skips to the
                        // next order.
                        u.action = Action.Type.None;
                        u.NextOrder();
                        return;
                    }
                }
                else
                {
                    u.action = Action.Type.Move;
                }
                // Build orders never reach the automatic targeting below.
                return;
            }
            else if( u.UserOrder == Order.Type.Get )
            {
                // An escaping gatherer fights back only against a nearby Geto unit of rank 0 or
                // lower, within 45 (squared 2025); otherwise it flees with Reverse.
                if( u.IsEscaping() )
                {
                    if( u.Geto != null && u.Geto.Alives() && u.Geto is Unit )
                    {
                        Unit ju = u.Geto as Unit;
                        if( ju.Category != null && ju.Category.rank <= 0 && Utls.Getr( u.PositionX, u.PositionY, ju.PositionX, ju.PositionY ) < 45 * 45 )
                        {
                            u.Targetu = ju;
                            u.Targetr = null;
                        }
                        else
                        {
                            u.Targetu = null;
                        }
                    }
                    if( u.Targetu != null )
                    {
                        // It attacks when in range, or when the threat's Kind shoots and is within
                        // 45. EscapeTime is then held at 2.
                        if( IsTargetInAttackArea( u ) || ( u.Targetu.Kind.v.Shot && Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY ) < 45 * 45 ) )
                        {
                            Attack( u, c );
                            u.EscapeTime = 2;
                            return;
                        }
                    }
                    u.action = Action.Type.Move;
                    u.Reverse = true;
                    return;
                }
                // Gathering: a living resource within reach gives Get for Pattern[0] units, other
                // units drop the order and set TargetrType to -1, and an unreached resource gives
                // Move.
                if( u.Targetr != null )
                {
                    if( CheckResource( u ) )
                    {
                        if( CanGetResource( u ) )
                        {
                            if( u.Category.Pattern[0] )
                            {
                                u.action = Action.Type.Get;
                            }
                            else
                            {
                                u.action = Action.Type.None;
                                u.TargetrType = -1;
                                u.NextOrder();
                            }
                        }
                        else
                        {
                            u.action = Action.Type.Move;
                        }
                        return;
                    }
                    else
                    {
                        // An exhausted resource makes the unit idle; the reselection above picks a
                        // new one once Targetr stops reporting Alives.
                        u.action = Action.Type.None;
                    }
                }
                // Get orders always end here and never auto-target.
                return;
            }
            else if( u.UserOrder == Order.Type.None && u.Command == CommandType.OrderOnly )
            {
                u.action = Action.Type.None;
                return;
            }

            /* Attack */
            if( u.Command == CommandType.OrderOnly )
            {
                return;
            }
            // Stays false unless the unit-target branch below sets it; it blocks the final order
            // clearing.
            bool attackbuilding = false;
            /* Pettern A Find unit order to attack */
            if( !u.Kind.v.AttackBuilding )
            {
                if( u.Geto != null )
                {
                    // A dead Geto is forgotten.
                    if( u.Geto.DeathTime != 0 )
                    {
                        u.Geto = null;
                    }
                    else if( u.Geto is Unit && Utls.VisibleObj( u.pnum, (Unit)u.Geto ) )
                    {
                        // Geto becomes the target when none exists. Otherwise the unit switches
                        // only while not attacking and when Geto's squared distance is under 1.1
                        // times the current one. Example: 10816 / 10000 gives 1.08, so it
                        // switches.
                        if( u.Targetu == null )
                        {
                            u.Targetu = (Unit)u.Geto;
                        }
                        else
                        {
                            float r0 = Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY );
                            if( u.action != Action.Type.Attack )
                            {
                                if( Utls.Getr( u.PositionX, u.PositionY, u.Geto.PositionX, u.Geto.PositionY ) / r0 < 1.1 )
                                {
                                    u.Targetu = (Unit)u.Geto;
                                }
                            }
                        }
                        // Once a unit target is held, resource and building targets are dropped.
                        if( u.Targetu != null )
                        {
                            u.Targetr = null;
                            u.Targetb = null;
                            u.TargetrType = -1;
                        }
                    }
                }
                /* Pattern B Find unit to attack */
                if( u.Category.Pattern[1] )
                {
                    // Pattern B scans every 7 frames (time % 7 == 1), and not while attacking a
                    // unit, so a fight in progress is not interrupted.
                    if( u.action != Action.Type.Attack || u.Targetb != null )
                    {
                        if( u.time % 7 == 1 )
                        {
                            if( u.UserOrder != Order.Type.Build )
                            {
                                // mindistance 0 means no reference distance yet; any candidate can
                                // win.
                                float mindistance = 0;
                                Unit disunit = u.Targetu;
                                if( u.Targetu != null )
                                {
                                    mindistance = Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY );
                                }
                                CollisionObject[] col = null;
                                int p = 0;
                                // Sight is capped at 1280 for this scan.
                                int sight = u.Sight;
                                /* 2カブリの防止策 */
                                if( sight > 1280 )
                                {
                                    sight = 1280;
                                }
                                Collision2DManager.GetHitCircle( u.PositionX, u.PositionY, sight, ref GameObj.AllMaskAttribute, ref col, ref p );
                                // Candidates are processed only when the scan returns more than
                                // one object.
                                if( p > 1 )
                                {
                                    for( int i = 0; i < p; i++ )
                                    {
                                        if( col[i].UserData is Unit )
                                        {
                                            Unit ju = col[i].UserData as Unit;
                                            if( ju.Alives() && !ju.StatesBuilding() )
                                            {
                                                // Each candidate is written into Targetu and vetted
                                                // by SearchUnit, which may null it. The nearest
                                                // survivor is collected in disunit and restored
                                                // afterward.
                                                u.Targetu = ju;
                                                SearchUnit( u, c );
                                                if( u.Targetu != null )
                                                {
                                                    if( mindistance == 0 || Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY ) < mindistance )
                                                    {
                                                        disunit = u.Targetu;
                                                        mindistance = Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY );
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if( disunit != null )
                                    {
                                        u.Targetu = disunit;
                                        // PositionFire units keep a unit target only within attack
                                        // range; otherwise they keep their building target and
                                        // drop the unit.
                                        if( u.Command != CommandType.PositionFire )
                                        {
                                            u.Targetb = null;
                                        }
                                        else
                                        {
                                            if( Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY ) <= ( u.Range + u.Targetu.Radius ) * ( u.Range + u.Targetu.Radius ) )
                                            {
                                                u.Targetb = null;
                                            }
                                            else
                                            {
                                                u.Targetu = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A remaining unit target is acted on: Pattern B units attack, escaping units
                // fight or flee, and other units drop the target and reset their AI.
                if( u.Targetu != null )
                {
                    if( u.Category.Pattern[1] )
                    {
                        Attack( u, c );
                        // PositionFire units do not chase: a Move result becomes idle and the
                        // target is released.
                        if( u.Command == CommandType.PositionFire && u.action == Action.Type.Move )
                        {
                            u.action = Action.Type.None;
                            u.Targetu = null;
                        }
                    }
                    else if( u.EscapeTime > 0 )
                    {
                        // An escaping unit fights only a nearby unit of rank 0 or lower within 45;
                        // otherwise it flees with Reverse.
                        u.action = Action.Type.Move;
                        if( u.Targetu.Category != null && u.Targetu.Category.rank <= 0 && Utls.Getr( u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY ) < 45 * 45 )
                        {
                            Attack( u, c );
                            u.EscapeTime = 2;
                            if( u.Command == CommandType.PositionFire && u.action == Action.Type.Move )
                            {
                                u.action = Action.Type.None;
                            }
                        }
                        else if( u.EscapeTime >= 1 )
                        {
                            u.action = Action.Type.Move;
                            u.Reverse = true;
                        }
                        else
                        {
                            u.action = Action.Type.None;
                        }
                    }
                    else
                    {
                        // Units that neither scan nor escape give up the unit target and reset
                        // their AI.
                        u.Targetu = null;
                        u.AIReset();
                    }
                    if( u.Targetu != null )
                    {
                        if( u.Kind.v.AttackBuilding )
                        {
                            attackbuilding = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            // An attack-move only engages units; it does not fall through to building targets.
            if( u.Command == CommandType.Attack && u.UserOrder == Order.Type.Move )
            {
                return;
            }
            /* Has target */
            if( u.Targetb != null )
            {
                Attack( u, c );
                if( u.Command == CommandType.PositionFire && u.action == Action.Type.Move )
                {
                    u.action = Action.Type.None;
                }
                return;
            }
            // A Geto building becomes the target for the next frame, and the unit target is
            // dropped.
            if( u.Geto != null )
            {
                if( u.Geto is Building )
                {
                    u.Targetb = (Building)u.Geto;
                    u.Targetu = null;
                }
                return;
            }


            /* Pattem B Find building to attack */
            if( u.Category.Pattern[1] && u.time % 7 == 4 )
            {
                CollisionObject[] col = null;
                int p = 0;
                Building disbuilding = null;
                float mindistance = 0;
                float dis = 0;
                int sight = u.Sight;
                /* 2カブリの防止策 */
                if( sight > 1280 )
                {
                    sight = 1280;
                }
                Collision2DManager.GetHitCircle( u.PositionX, u.PositionY, sight, ref GameObj.AllMaskAttribute, ref col, ref p );
                if( p > 0 )
                {
                    for( int i = 0; i < p; i++ )
                    {
                        if( col[i].UserData is Building )
                        {
                            u.Targetb = (Building)col[i].UserData;
                            // Each building found is vetted by SearchBuilding, which also rewrites
                            // TargetX/TargetY for it.
                            SearchBuilding( u, c );
                            if( u.Targetb != null )
                            {
                                // dis receives the measured gap to the footprint. PositionFire
                                // units discard buildings that are out of range; other units keep
                                // them and compare by that gap.
                                if( !CheckAimSquare( u, 0f, u.Range, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true, ref dis ) && u.Command == CommandType.PositionFire )
                                {
                                    u.Targetb = null;
                                }
                                else
                                {
                                    // mindistance 0 means no best building yet; otherwise a
                                    // strictly smaller gap wins.
                                    if( mindistance == 0 || dis < mindistance )
                                    {
                                        disbuilding = u.Targetb;
                                        mindistance = dis;
                                    }
                                }
                            }
                        }
                    }
                    // The nearest vetted building becomes the target, and any unit target is
                    // dropped.
                    if( disbuilding != null )
                    {
                        u.Targetb = disbuilding;
                        u.Targetu = null;
                        return;
                    }
                }
            }
            /* All order failed */
            if( !attackbuilding && u.UserOrder != Order.Type.Move )
            {
                if( u.ClearOrder() )
                {
                    // A console message is printed only when ClearOrder reports that something was
                    // cleared.
                    Console.WriteLine( "することがなくて命令全破棄" );
                }
                u.BeSettedNewOrder = false;
                u.SetOrder( Order.Type.None );
                u.action = Action.Type.None;
            }
        }

        /*
		 * Building Attack
		 */

        public static void BuildingUpdate( UnitManager um, BuildingManager bm, Civilization[] c )
        {
            // Per-frame step for buildings: status effects are reapplied, and finished shooting
            // buildings keep, or every 15 frames search for, a unit to attack.
            foreach( Building building in bm.Buildings )
            {
                // Destroyed buildings are skipped entirely.
                if( building.DeathTime != 0 )
                {
                    continue;
                }
                /* エフェクトのTimingはここ */
                if( building.IsEffected )
                {
                    // Same refresh as for units: Copy first, then each live effect slot is applied
                    // and counted down, and IsEffected is cleared once every slot has run out.
                    bm.Copy( building, building.Kind );
                    /* effect status */
                    if( building.IsEffected )
                    {
                        bool flag = true;
                        for( int i = 0; i < building.Seffect.Length; i++ )
                        {
                            if( building.Seffect[i].time > 0 )
                            {
                                building.Seffect[i].spell.StatusSet( building, c[building.pnum] );
                                building.Seffect[i].spell.StatusEffect();
                                building.Seffect[i].time--;
                                if( building.Seffect[i].time == 0 )
                                {
                                    building.Seffect[i].spell = null;
                                }
                                flag = false;
                            }
                        }
                        if( flag )
                        {
                            building.IsEffected = false;
                        }
                    }
                }
                // action is reset before any decision, so only a successful Attack call leaves
                // Attack set this frame.
                building.action = Action.Type.None;
                // Only complete buildings that have a bullet and can shoot take part in targeting.
                if( building.Category.bullet == null || !building.Shot || building.madepercent != 100f )
                {
                    continue;
                }
                /* Always Set Order */
                if( building.Targetu != null || building.Targetb != null )
                {
                    Attack( building, c );
                    if( building.action != Action.Type.Attack )
                    {
                        building.Targetu = null;
                        building.Targetb = null;
                    }
                    else
                    {
                        building.attaking = true;
                    }
                    continue;
                }
                // Without an ongoing attack, searches run only when time is a multiple of 15.
                if( !building.attaking && building.time % 15 != 0 )
                {
                    continue;
                }
                CollisionObject[] col = null;
                int p = 0;
                // The search rectangle covers the footprint plus Range on every side. Example:
                // Range 100 and LengthX 20 give a width of 240.
                Collision2DManager.GetHitRectangle( building.PositionX, building.PositionY, ( building.Range + building.LengthX ) * 2, ( building.Range + building.LengthY ) * 2, ref GameObj.AllMaskAttribute, ref col, ref p );
                // Candidates are processed only when the scan returns more than one object.
                if( p > 1 )
                {
                    for( int i = 0; i < p; i++ )
                    {
                        if( col[i].UserData is Unit )
                        {
                            // Each unit found is tried directly with Attack; the first one that
                            // yields the Attack action is kept.
                            building.Targetu = (Unit)col[i].UserData;
                            Attack( building, c );
                            if( building.action == Action.Type.Attack )
                            {
                                break;
                            }
                        }
                    }
                }
                // On success, any building target is cleared so that the unit target alone drives
                // the next frame.
                if( building.action == Action.Type.Attack )
                {
                    building.Targetb = null;
                    continue;
                }
                // No valid target: the candidate left by the loop is cleared, along with the
                // attack flag, the order and the action.
                building.Targetu = null;
                building.attaking = false;
                building.SetOrder( Order.Type.None );
                building.action = Action.Type.None;
                continue;
            }
        }
    }
}
