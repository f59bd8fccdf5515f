/*
 * Works out what a flying bullet hits on each update and applies the results. Update asks the
 * shared 2D collision manager for objects under the bullet's circle or rectangle, then checks
 * units and buildings separately, each only while the bullet is low enough and not rising.
 * CollisionUnitBullet and CollisionBuildingBullet apply per-target gates and a finer shape test
 * before calling CollisionEvent. CollisionEvent branches on b.Kind.v.Type to choose among a bullet
 * that dies on first hit, one that pierces and remembers targets in b.Hit, or one with neither.
 * Damage goes through CollisionEventCal, and splash goes through AreaAttack. State shared across
 * calls is b.DeathTime, where nonzero stops all further hits, and the b.Hit list.
 */
using System;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// 矢に関する当たり判定を管理します。
    /// </summary>
    public static class BulletCollision
    {
        /// <summary>
        /// A bullet can reach units only while its PositionZ is below this and it is not rising;
        /// buildings use the fixed height 10 in Update instead.
        /// </summary>
        public const float UnitLengthZ = 13;

        /// <summary>
        /// 当たり判定をします。
        /// </summary>
        /// <param name="b">矢</param>
        /// <param name="c">文明</param>
        public static void Update(Bullet b, Civilization[] c)
        {
            // The manager fills cs and objectcount by ref, and only the first objectcount entries
            // are read afterwards.
            Collision2D.CollisionObject[] cs = null;
            int objectcount = 0;

            // A Collision value of 0 queries a circle of b.Radius, and 1 queries a rectangle; any
            // other value leaves objectcount at 0, so the bullet hits nothing.
            switch (b.Category.Collision)
            {
                case 0:
                    ScnGame.Collision2DManager
                        .GetHitCircle(b.PositionX, b.PositionY,
                        b.Radius, ref GameObj.AttackMaskAttribute,
                        ref cs, ref objectcount);
                    break;
                case 1:
                    // A rectangle with zero width or zero height is never queried, so such a
                    // bullet finds no candidates.
                    if (b.LengthX != 0 && b.LengthY != 0)
                    {
                        if (b.Category.UseRot)
                        {
                            // With UseRot the rectangle is shifted from the bullet position along
                            // Rotation+PlusRot by distance a. For example, LengthX 40 and
                            // RotateCenterX 5 give a = 15, so with both angles 0 the box is
                            // centred at PositionX+15, PositionY. When PlusRot is nonzero, half of
                            // LengthY is used instead of half of LengthX.
                            float a = (b.LengthX / 2) - b.RotateCenterX;

                            if (b.PlusRot != 0) a = (b.LengthY / 2) - b.RotateCenterX;

                            float x = (float)Math.Cos(b.Rotation + b.PlusRot) * a;
                            float y = (float)Math.Sin(b.Rotation + b.PlusRot) * a;
                            ScnGame.Collision2DManager
                                             .GetHitRectangle(b.PositionX + x,
                                             b.PositionY + y,
                                             b.LengthX,
                                             b.LengthY,
                                             b.Rotation,
                                             ref GameObj.AttackMaskAttribute,
                                             ref cs, ref objectcount);
                        }
                        else
                        {
                            // Without UseRot the rotated rectangle is centred directly on the
                            // bullet position.
                            ScnGame.Collision2DManager
                                             .GetHitRectangle(b.PositionX,
                                             b.PositionY,
                                             b.LengthX,
                                             b.LengthY,
                                             b.Rotation,
                                             ref GameObj.AttackMaskAttribute,
                                             ref cs, ref objectcount);
                        }
                    }
                    break;
            }

            if (objectcount > 0)
            {
                // The loops read from this private copy, so the list stays fixed while hit
                // handling makes further collision queries through AreaAttack.
                Collision2D.CollisionObject[] css = new Collision2D.CollisionObject[objectcount];

                Array.Copy(cs, css, objectcount);


                // Units are checked first. For example, a bullet at PositionZ 12 with VectorZ -1
                // is tested against units (12 < 13) but not against buildings (12 > 10).
                if (b.PositionZ < UnitLengthZ && b.VectorZ <= 0)
                {
                    for (int j = 0; j < objectcount; j++)
                    {
                        // A hit that kills the bullet (Type 0 sets DeathTime) ends this loop. The
                        // building loop below then stops at its first pass too, so one bullet
                        // cannot hit both a unit and a building.
                        if (b.DeathTime != 0)
                        {
                            break;
                        }

                        Unit u = null;

                        if (css[j].UserData is Unit)
                        {
                            u = (Unit)css[j].UserData;
                            // The target's own civilization is passed separately, along with the
                            // full array.
                            BulletCollision.CollisionUnitBullet(b, u, c[u.pnum],
                                c);
                        }
                    }
                }

                // Buildings use a lower height limit than units, and the same stop-on-death check
                // applies.
                if (b.PositionZ <= 10 && b.VectorZ <= 0)
                {
                    for (int j = 0; j < objectcount; j++)
                    {
                        if (b.DeathTime != 0)
                        {
                            break;
                        }

                        Building bl = null;

                        if (css[j].UserData is Building)
                        {
                            bl = (Building)css[j].UserData;
                            BulletCollision.CollisionBuildingBullet(b, bl,
                                c[bl.pnum],
                                c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bulletと1つのUnitに対して、当たり判定をして、当たっていたら、
        /// それぞれへの影響を処理します。
        /// </summary>
        /// <param name="b">矢</param>
        /// <param name="u">ユニット</param>
        /// <param name="c">ユニットの文明データ</param>
        /// <param name="cc">全文明データ</param>
        public static void CollisionUnitBullet(Bullet b, Unit u,
            Civilization c, Civilization[] cc)
        {

            // Dead units and units whose pnum is negative are skipped, since pnum indexes isHit
            // and the civilization array.
            if (u.DeathTime != 0 || u.pnum < 0) return;

            // isHit is indexed by player number and decides which owners this bullet may damage.
            if (!b.isHit[u.pnum]) return;

            // Units with PositionZ above zero are out of reach of bullets.
            if (u.PositionZ > 0) return;

            float v;

            switch (b.Category.Collision)
            {
                case 0:
                    // Circle bullets need a finer test: the square root of Utls.Getr is compared
                    // with the summed radii. For example, radii 4 and 6 count as a hit when the
                    // result is below 10.
                    v = (float)Math.Sqrt(Utls.Getr(u.PositionX, u.PositionY,
                        b.PositionX, b.PositionY));

                    if (v < b.Radius + u.Radius)
                    {
                        CollisionEvent(b, u, c, cc);
                    }
                    break;

                // For rectangle bullets, the manager's query is taken as the hit.
                default:
                    CollisionEvent(b, u, c, cc);
                    break;
            }
        }

        /// <summary>
        /// Bulletと1つのBuildingに対して、当たり判定をして、当たっていたら、
        /// それぞれへの影響を処理します。
        /// </summary>
        /// <param name="b">矢</param>
        /// <param name="bd">建物</param>
        /// <param name="c">建物の文明データ</param>
        /// <param name="cc">全文明データ</param>
        public static void CollisionBuildingBullet(Bullet b,
            Building bd, Civilization c, Civilization[] cc)
        {
            // Besides dead or ownerless buildings, buildings whose madepercent is 0 cannot be hit.
            if (bd.DeathTime != 0 || bd.pnum < 0 || bd.madepercent == 0) return;

            if (!b.isHit[bd.pnum]) return;

            // A Pattern 1 bullet does not register on a building of its own player while its time
            // is 0 or 1.
            if (b.pnum == bd.pnum && b.time <= 1 && b.Category.Pattern == 1)
                return;

            switch (b.Category.Collision)
            {
                case 0:
                    // Axis-aligned test in which bd.LengthX and bd.LengthY act as half-extents
                    // grown by the bullet radius. For example, LengthX 20 and Radius 3 allow |dx|
                    // up to 23.
                    if (Math.Abs(b.PositionX - bd.PositionX) <= bd.LengthX +
                        b.Radius && Math.Abs(
                        b.PositionY - bd.PositionY) <= bd.LengthY + b.Radius)
                    {
                        BulletCollision.CollisionEvent(
                            b, bd, c, cc);
                    }
                    break;

                default:
                    BulletCollision.CollisionEvent(
                        b, bd, c, cc);
                    break;
            }
        }

        /// <summary>
        /// 攻撃と一緒に出る爆風等に因る攻撃効果を処理します。
        /// </summary>
        /// <param name="b">爆風を出した矢</param>
        /// <param name="tx">爆風の中心X座標</param>
        /// <param name="ty">爆風の中心Y座標</param>
        /// <param name="wo">爆風を出した建物または、ユニット</param>
        /// <param name="c">全文明データ</param>
        public static void AreaAttack(Bullet b, float tx, float ty, WorkObj wo, Civilization[] c)
        {

            // Splash uses its own query around (tx, ty) with the bullet kind's AreaRadius.
            Collision2D.CollisionObject[] cs = null;
            int objectcount = 0;

            ScnGame.Collision2DManager
                    .GetHitCircle(tx, ty,
                    b.Kind.v.AreaRadius, ref GameObj.AttackMaskAttribute,
                    ref cs, ref objectcount);

            if (objectcount > 0)
            {
                for (int j = 0; j < objectcount; j++)
                {
                    // Only WorkObj entries can take splash damage, so other user data is skipped.
                    if (!(cs[j].UserData is WorkObj))
                        continue;

                    WorkObj workobj = ((WorkObj)cs[j].UserData);
                    if (!workobj.Alives())
                        continue;

                    // The object that was hit directly is excluded, so it does not take splash on
                    // top of the direct hit.
                    if (workobj == wo) continue;

                    if (!workobj.Alives()) continue;

                    if (workobj.pnum < 0) continue;
                    // The same per-player isHit filter as direct hits applies, using the victim's
                    // pnum.
                    if (!b.isHit[workobj.pnum]) continue;

                    if (workobj is Building)
                    {

                        // Splash damage is the bullet's ATK multiplied by AreaDamage, checked
                        // against the victim's BDEF. Unlike CollisionEventCal, no Event.Warning
                        // follows.
                        Utls.ApplyDamage(workobj, b.pnum,
                            b.ATK * b.Kind.v.AreaDamage, workobj.BDEF,
                            b.bonus, ((Building)workobj).Category.Tag,
                            ((Building)workobj).Category.HotKeyName);

                        // Unlike direct hits, the cover reaction here has no SameTeam check.
                        Event.BuildingCover(((Building)workobj), b.o,
                            c[workobj.pnum]);

                        if (b.spell != null)
                        {
                            Ability.UsedAbility(b, workobj, c, b.spell);
                        }
                    }

                    if (workobj is Unit)
                    {

                        Utls.ApplyDamage(workobj, b.pnum,
                            b.ATK * b.Kind.v.AreaDamage, workobj.BDEF,
                            b.bonus, ((Unit)workobj).Category.Tag,
                            ((Unit)workobj).Category.HotKeyName);
                        Event.Cover(((Unit)workobj), b.o,
                            c[workobj.pnum]);
                        if (b.spell != null)
                        {
                            Ability.UsedAbility(b, workobj, c, b.spell);
                        }
                    }

                    // For Type 2 bullets, splashed objects are recorded in b.Hit, so a later
                    // direct contact with them is skipped by CollisionEvent's Type 2 check.
                    if (b.Kind.v.Type == 2) b.Hit.Add(
                        workobj);
                }
            }
        }

        /// <summary>
        /// 矢と一つのユニットまたは建物の攻撃に因る結果を計算し、影響を処理します。
        /// </summary>
        /// <param name="b">矢</param>
        /// <param name="o">攻撃を受けたユニットまたは建物</param>
        /// <param name="c">攻撃を受けた側の文明データ</param>
        /// <param name="cc">全文明データ</param>
        public static void CollisionEvent(Bullet b, WorkObj o,
            Civilization c, Civilization[] cc)
        {
            // A bullet already marked dead, for example by an earlier target in the same Update,
            // does nothing more.
            if (b.DeathTime != 0) return;

            // Type 0 hits once: it sets DeathTime to 2 and plays its effect and sound at the
            // bullet's own position.
            if (b.Kind.v.Type == 0)
            {
                if (o is Unit)
                {
                    Unit ut = (Unit)o;

                    b.DeathTime = 2;
                    Event.shotEffectBullet(b.PositionX, b.PositionY, b);
                    Event.LongRangeAttackHitSE(b.PositionX,
                        b.PositionY, b);

                    // Adds a mover to the target whose step sets its sprite colour to the bullet's
                    // BulletColor, with GameSetting.BulletColorTime passed in the call.
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    // Damage and ability effects come before the cover reaction and splash.
                    CollisionEventCal(b, o, cc, ut.Category.Tag,
                                ut.Category.HotKeyName);

                    // The target's side reacts through Event.Cover only when shooter and target
                    // are not on the same team.
                    if (!Utls.SameTeam(ut.pnum, b.pnum, cc))
                    {
                        Event.Cover(ut, b.o, c);
                    }

                    // Splash is centred on the bullet and excludes the object just hit.
                    if (b.Kind.v.AreaRadius > 0)
                    {
                        BulletCollision.AreaAttack(b,
                            b.PositionX, b.PositionY,
                                            o, cc);
                    }
                }
                else if (o is Building)
                {
                    Building bl = (Building)o;
                    b.DeathTime = 2;
                    Event.shotEffectBullet(b.PositionX, b.PositionY, b);
                    Event.LongRangeAttackHitSE(b.PositionX,
                        b.PositionY, b);
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    CollisionEventCal(b, o, cc, bl.Category.Tag,
                            bl.Category.HotKeyName);

                    if (!Utls.SameTeam(bl.pnum, b.pnum, cc))
                    {
                        Event.BuildingCover(bl,
                                    b.o, c);
                    }

                    if (b.Kind.v.AreaRadius > 0)
                    {
                        BulletCollision.AreaAttack(b,
                            b.PositionX, b.PositionY,
                                            o, cc);
                    }
                }
            }
            else if (b.Kind.v.Type == 1)
            {
                // Type 1 pierces without dying. A target already in b.Hit is ignored, so each
                // object takes at most one direct hit from this bullet.
                for (int j = 0; j < b.Hit.Count; j++)
                {

                    if (b.Hit[j] == o) return;

                }

                if (o is Unit)
                {
                    Unit ut = (Unit)o;
                    // Piercing hits place their effect and sound on the target rather than on the
                    // bullet.
                    Event.shotEffectBullet(ut.PositionX, ut.PositionY, b);
                    Event.LongRangeAttackHitSE(ut.PositionX,
                        ut.PositionY, b);
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    CollisionEventCal(b, o, cc, ut.Category.Tag,
                                ut.Category.HotKeyName);

                    if (!Utls.SameTeam(ut.pnum, b.pnum, cc))
                    {
                        Event.Cover(ut, b.o, c);
                    }

                    // The target is recorded before splash runs. Because of this, the AreaAttack
                    // exclusion and the Hit list both keep it from being hit twice.
                    b.Hit.Add(o);
                    if (b.Kind.v.AreaRadius > 0)
                    {
                        // Unit splash is centred on the unit here, while building splash below is
                        // centred on the bullet.
                        BulletCollision.AreaAttack(b, o.PositionX,
                            o.PositionY, o, cc);
                    }
                }
                else if (o is Building)
                {
                    Building bl = (Building)o;
                    Event.shotEffectBullet(bl.PositionX, bl.PositionY, b);
                    Event.LongRangeAttackHitSE(bl.PositionX,
                        bl.PositionY, b);
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    CollisionEventCal(b, o, cc, bl.Category.Tag,
                            bl.Category.HotKeyName);

                    if (!Utls.SameTeam(bl.pnum, b.pnum, cc))
                    {
                        Event.BuildingCover(bl,
                                b.o, c);
                    }

                    b.Hit.Add(o);

                    if (b.Kind.v.AreaRadius > 0)
                    {
                        BulletCollision.AreaAttack(b,
                            b.PositionX, b.PositionY,
                                            o, cc);
                    }
                }
            }
            else if (b.Kind.v.Type == 2)
            {
                // Type 2 uses the same Hit check as Type 1, but its AreaAttack also adds splashed
                // objects to b.Hit.
                for (int j = 0; j < b.Hit.Count; j++)
                {

                    if (b.Hit[j] == o) return;

                }

                if (o is Unit)
                {
                    Unit ut = (Unit)o;

                    Event.shotEffectBullet(ut.PositionX, ut.PositionY, b);
                    Event.LongRangeAttackHitSE(ut.PositionX,
                        ut.PositionY, b);
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    CollisionEventCal(b, o, cc, ut.Category.Tag,
                                ut.Category.HotKeyName);

                    if (!Utls.SameTeam(ut.pnum, b.pnum, cc))
                    {
                        Event.Cover(ut, b.o, c);
                    }

                    b.Hit.Add(o);
                    if (b.Kind.v.AreaRadius > 0)
                    {
                        // Splash is centred on the struck unit. Every object it reaches is added
                        // to b.Hit because Type is 2.
                        BulletCollision.AreaAttack(b,
                            o.PositionX, o.PositionY,
                                            o, cc);
                    }
                }
                else if (o is Building)
                {
                    Building bl = (Building)o;
                    Event.shotEffectBullet(bl.PositionX, bl.PositionY, b);
                    Event.LongRangeAttackHitSE(bl.PositionX,
                        bl.PositionY, b);
                    o.AddMover(
                         (umw.Actor2D a, int s, int m) =>
                         {
                             ((ActSprite)a).SetColor(0, b.Kind.BulletColor);
                             return true;
                         }, 0,
                         GameSetting.BulletColorTime, null);

                    CollisionEventCal(b, o, cc, bl.Category.Tag,
                            bl.Category.HotKeyName);

                    if (!Utls.SameTeam(bl.pnum, b.pnum, cc))
                    {
                        Event.BuildingCover(bl,
                                b.o, c);
                    }

                    b.Hit.Add(o);

                    if (b.Kind.v.AreaRadius > 0)
                    {
                        // Building splash for Type 2 is centred on the bullet's position.
                        BulletCollision.AreaAttack(b,
                            b.PositionX, b.PositionY,
                                            o, cc);
                    }
                }
            }
            else if (b.Kind.v.Type == 3)
            {
                // Type 3 plays no effect, adds no tint, does not set DeathTime and does not use
                // b.Hit. A Type 3 bullet therefore reaches CollisionEventCal again each time
                // Update finds the same overlap.
                if (o is Unit)
                {
                    Unit ut = (Unit)o;

                    CollisionEventCal(b, o, cc, ut.Category.Tag,
                                ut.Category.HotKeyName);

                    if (!Utls.SameTeam(ut.pnum, b.pnum, cc))
                    {
                        Event.Cover(ut, b.o, c);
                    }

                    if (b.Kind.v.AreaRadius > 0)
                    {
                        // Splash for a Type 3 unit hit is centred on the unit and excludes it.
                        BulletCollision.AreaAttack(b, o.PositionX,
                            o.PositionY, o, cc);
                    }
                }
                else if (o is Building)
                {
                    Building bl = (Building)o;

                    CollisionEventCal(b, o, cc, bl.Category.Tag,
                            bl.Category.HotKeyName);

                    if (!Utls.SameTeam(bl.pnum, b.pnum, cc))
                    {
                        Event.BuildingCover(bl,
                                b.o, c);
                    }

                    if (b.Kind.v.AreaRadius > 0)
                    {
                        BulletCollision.AreaAttack(b,
                            b.PositionX, b.PositionY,
                                            o, cc);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one direct hit: full ATK against the target's BDEF with the bullet's bonus and
        /// the target's Tag and HotKeyName, then the bullet's spell if any, then a warning.
        /// </summary>
        public static void CollisionEventCal(Bullet b, WorkObj o,
            Civilization[] c, string tag, string hotkeyname)
        {
            Utls.ApplyDamage(o, b.pnum,
                b.ATK, o.BDEF, b.bonus,
                tag, hotkeyname);

            if (b.spell != null)
            {
                Ability.UsedAbility(b, o, c, b.spell);
            }

            // The warning is sent for every direct hit, including hits on teammates, unlike the
            // cover reactions in CollisionEvent.
            Event.Warning(b.pnum, o, c);
        }



    }

}
