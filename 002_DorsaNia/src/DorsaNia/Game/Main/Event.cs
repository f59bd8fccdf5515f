/*
 * Advances one simulation tick for every unit and building, and supplies the combat, garrison and
 * alert helpers those updates call. UnitUpdate drives each live unit by its current action: it
 * counts down timers, advances construction, melee and ranged attacks and resource collection, and
 * then ticks spell charge and cooldown for every civilization. BuildingUpdate does the same for
 * buildings: it handles repairs, research, the production queue, resource income from garrisoned
 * units, and turret fire that leads its target. Station and StationRelease move a unit into and
 * out of a building's slot list, and both UnitUpdate and StationRelease hand new units to
 * GatherAction. Melee hits call Warning and Cover, which set the per-player Warnedtime, Geto and
 * EscapeTime fields that the next UnitUpdate counts down.
 */
using System;
using umw;

#region umw.Vectorをumw.Vector2Dに置換する名前空間エイリアス

	using Vector2D = umw.Vector2D;
	using Vector3D = umw.Vector3D;

#endregion

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// Stateless holder of static per-tick routines; all state lives on the GameMain, the units,
	/// the buildings and the civilizations passed in.
	/// </summary>
	class Event
	{
		public static void UnitUpdate(GameMain g)
		{
			// Scratch values reused across the unit loop; wa holds the pre-tick build percentage
			// in construction and the bullet X velocity in attacks.
			float wa = 0;
			float wax = 0;
			float way = 0;
			float wt = 0;
			float wymd = 0;
			float wvc = 0;
			UnitManager m_UnitManager = g.m_UnitManager;
			BuildingManager m_BuildingManager = g.m_BuildingManager;
			BulletManager m_BulletManager = g.m_BulletManager;
			Civilization[] c = g.Civilizations;
			// Units are processed in list order, so a unit updated later in the tick already sees
			// the Geto, Gettime and Warnedtime changes made by earlier units' hits.
			foreach (Unit u in m_UnitManager.Units)
			{
				if (u.Alives())
				{
					// Dead targets are dropped here, before any action code dereferences them, so
					// the branches below can treat a non-null target as live.
					if (u.Targetu != null)
					{
						u.SetColGroup(0);
						if (!u.Targetu.Alives()) u.Targetu = null;
					}
					if (u.Targetb != null)
					{
						u.SetColGroup(0);
						if (u.Targetb.DeathTime != 0) u.Targetb = null;
					}
					if (u.Targetr != null)
					{
						u.SetColGroup(0);
						if (!u.Targetr.Alives) u.Targetr = null;
					}

					// A melee unit whose remembered object is no longer either current target
					// loses any wind-up in progress, and an attack reverts to moving toward the
					// new target.
					if (u.beforeo != null && (!u.Kind.v.Shot) && u.beforeo != u.Targetu && u.beforeo != u.Targetb)
					{
						FrameReset(u);
						if (u.action == Action.Type.Attack)
						{
							u.action = Action.Type.Move;
						}
					}
					u.time++;
					// free counts consecutive idle ticks: it grows in the None branch below and is
					// zeroed on any tick with an action.
					if (u.action != Action.Type.None) u.free = 0;

					if (u.Gettime > 0) u.Gettime--;
					for (int r = 0; r < u.Warnedtime.Length; r++)
					{
						if (u.Warnedtime[r] > 0) u.Warnedtime[r]--;
					}
					if (u.EscapeTime > 0) u.EscapeTime--;
					// Geto survives only while EscapeTime is at least 90; Cover sets it to 120, so
					// it is cleared after about 31 ticks without a new hit.
					if (u.EscapeTime < 90) u.Geto = null;

					// A unit under an attack command that arrived by a move order and has a unit
					// target but is not moving gets its orders cleared and resumes moving.
					if (u.Command == CommandType.Attack && u.UserOrder == Order.Type.Move && u.action != Action.Type.Move && u.Targetu != null)
					{
						u.ClearOrder();
						u.BeSettedNewOrder = false;
						u.SetOrder(Order.Type.None);
						u.action = Action.Type.Move;
					}

					// AFrame cycle: positive values are wind-up toward ASPD and negative values
					// are post-attack delay. Outside an attack, wind-up is discarded at once, but
					// the delay still counts up to zero, so switching actions cannot skip it.
					if (u.action != Action.Type.Attack)
					{
						if (u.AFrame > 0)
						{
							u.AFrame = 0;
						}
						if (u.AFrame < 0)
						{
							u.AFrame++;
						}
					}
					// Collection progress is likewise discarded when the unit stops gathering, so
					// resuming restarts a full RSPD cycle.
					if (u.action != Action.Type.Get)
					{
						if (u.RFrame > 0)
						{
							u.RFrame = 0;
						}
					}
					
					//建築
					if (u.action == Action.Type.Build)
					{
						if (u.DeathTime == 0 && u.Targetb != null)
						{
							if (u.Targetb.madepercent < 100f)
							{
								// Set when the unit's category lists the target building's
								// category as buildable; further down it is also cleared when the
								// footprint is blocked, and it gates any progress this tick.
								bool kenzo = false;
								foreach (BuildingCategory cat in u.Category.bblist)
								{
									if (cat == u.Targetb.Category)
									{
										kenzo = true;
										break;
									}
								}
								if (!kenzo)
								{
									// The action is dropped, but the rest of this tick's branch
									// still runs with kenzo false, so no progress is added.
									u.action = Action.Type.None;
								}

								// Only before the first progress, and only for categories with
								// pass of 0 or 1, must the footprint be clear. LengthX and LengthY
								// act as half-extents, so twice them spans the whole rectangle.
								if (u.Targetb.madepercent == 0 && u.Targetb.Category.pass <= 1)
								{
									Collision2D.CollisionObject[] colObj = null;
									int HitCount = 0;
									ScnGame.Collision2DManager.GetHitRectangle(
										u.Targetb.PositionX,
										u.Targetb.PositionY,
										u.Targetb.LengthX * 2,
										u.Targetb.LengthY * 2,
										ref GameObj.AllMaskAttribute,
										ref colObj,
										ref HitCount);
									for (int i = 0; i < HitCount; i++ )
									{
										if (colObj[i].UserData is Unit)
										{
											Unit unit = ((Unit)colObj[i].UserData);
											// With pass 1, units of the same team may stand on the
											// site; any other unit, and any non-unit object,
											// blocks construction this tick.
											if (!(u.Targetb.Category.pass == 1 && Utls.SameTeam(u.pnum,unit.pnum,c)))
											{
												kenzo = false;
												// Idle units of the builder's own player, or units
												// already escaping, that have no order and no target
												// are sent to move off the site for 2 ticks so a
												// later tick can start construction.
												if (unit.pnum == u.pnum && (unit.action == Action.Type.None && unit.Targetb == null || unit.EscapingFromBuildingTime > 0) &&
													unit.UserOrder == Order.Type.None && unit.Targetr == null && unit.Targetu == null)
												{
													unit.Reverse = true;
													unit.Targetb = u.Targetb;
													unit.action = Action.Type.Move;
													unit.EscapingFromBuildingTime = 2;
												}
											}
										}
										else
										{
											kenzo = false;
										}
									}
								}

								if (kenzo)
								{
									wa = u.Targetb.madepercent;
									// Progress per tick is the category's Speed times WorkSpeed;
									// for example, Speed 0.5 and WorkSpeed 2 give 1 percent per
									// tick, so 100 ticks to finish.
									u.Targetb.madepercent += u.Targetb.Category.mv.Speed * GameSetting.WorkSpeed;
									//火災
									if (wa == 0f && u.Targetb.madepercent > 0)
									{
										for (int i = 0; i < m_BuildingManager.Buildings.Count; i++)
										{
											if (m_BuildingManager.Buildings[i].DeathTime == 0 && m_BuildingManager.Buildings[i].madepercent == 0 &&
											    Math.Abs(m_BuildingManager.Buildings[i].PositionX - u.Targetb.PositionX) < m_BuildingManager.Buildings[i].LengthX + u.Targetb.LengthX &&
											    Math.Abs(m_BuildingManager.Buildings[i].PositionY - u.Targetb.PositionY) < m_BuildingManager.Buildings[i].LengthY + u.Targetb.LengthY)
											{
												m_BuildingManager.Buildings[i].HP = 0;
												m_BuildingManager.Buildings[i].DeathTime = 60;
											}
										}

										//MAP関連
										u.Targetb.EndCol();
										// Collision is restarted, the building is removed from
										// search, and its sight is added with the current
										// SightonMap value once it has actually started.
										u.Targetb.BeginCol(true);
										Utls.DisableSearchedBuilding(u.Targetb, g.map);
										g.map.BuildingGetSight(1, u.Targetb.MX, u.Targetb.MY, u.Targetb.Category.Size, u.Targetb.pnum, g.Civilizations[u.Targetb.pnum].team, u.Targetb.SightonMap);
									}

									

									if (u.Targetb.madepercent >= 100f)
									{
										if (u.Targetb.Category.type != BuildingType.Wall)
										{
											g.messageManager.AddMessage(u.pnum, u.Targetb.Category.GetKind().Name + "を建築しました", 0, false);
											g.Civilizations[u.pnum].point.SetPoint(u.Targetb.PositionX, u.Targetb.PositionY, PointMessageType.Research, PointMessage.RTIME, g);
										}
										// Progress past 100 is clamped so the completion block
										// cannot run twice for the same building.
										u.Targetb.madepercent = 100;
										if (!u.Targetb.Category.built)
										{
											u.Targetb.Category.built = true;
											// The first completed building of a category marks it
											// built and makes the owner re-evaluate its
											// technologies.
											c[u.Targetb.pnum].CheckTec(g);
										}
										// Sight is removed using the old SightonMap before it is
										// replaced by the kind's full Sight and re-added. Swapping
										// this order would leave the map counting the wrong
										// radius.
										g.map.BuildingGetSight(-1, u.Targetb.MX, u.Targetb.MY, u.Targetb.Category.Size, u.Targetb.pnum, g.Civilizations[u.Targetb.pnum].team, u.Targetb.SightonMap);
										u.Targetb.SightonMap = u.Targetb.Kind.v.Sight;
										g.map.BuildingGetSight(1, u.Targetb.MX, u.Targetb.MY, u.Targetb.Category.Size, u.Targetb.pnum, g.Civilizations[u.Targetb.pnum].team, u.Targetb.SightonMap);

										c[u.Targetb.pnum].PlusMaxPop(u.Targetb.Category.mv.Support);
										// count tracks finished buildings and making tracks those
										// under construction, so each completion moves one between
										// them.
										u.Targetb.Category.count++;
										u.Targetb.Category.making--;
										//マガジン
										if (u.Targetb.Category.sukima)
										{
											//空きスロットのみ
											u.Targetb.slist = g.Civilizations[u.Targetb.pnum].sukimalist;
										}

										// Completion adds the kind's MakeExp to the owner's RS[3].
										u.Targetb.main.Civilizations[u.Targetb.pnum].RS[3] += u.Targetb.Kind.MakeExp;

										c[u.Targetb.pnum].AddCreateScore(u.Targetb.Category.mv);

										//生成
										m_BulletManager.AddEffectBullet(u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.pnum, "建物" + u.Targetb.Category.Size + "生成", null);

										// A category may define a bullet named after itself with a
										// creation-attack suffix; if the owner has one, it is
										// fired from the new building's position.
										if (c[u.Targetb.pnum].BulletCategories.ContainsKey(u.Targetb.Category.Name + "生成攻撃"))
										{
											BulletCategory mm = c[u.Targetb.pnum].BulletCategories[u.Targetb.Category.Name + "生成攻撃"];
											m_BulletManager.AddBullet(u.Targetb.PositionX, u.Targetb.PositionY, 0, u.Targetb.BATK, 0, u.Targetb.pnum, u.Targetb, null, u.Targetb.Category.Name + "生成攻撃");
										}
										
										if (u.Targetb.main.DrawnUserNumber == u.pnum)
										{
											CommonResource.StaticSounds.GetSound("CreatedBuilding").Play(false);
										}
									}
									if (u.Targetb.HP > 0f)
									{
										// HP follows construction progress in 1/50 percent steps.
										// With max HP a=1000 and progress moving from 10 to 11,
										// x_y=500 and xy=550, adding 999*50/100/50 = 9.99. A full
										// 0 to 100 adds a-1 in total, and the result is clamped to
										// a.
										int a = (int)Math.Round((double)u.Targetb.Kind.v.HP, MidpointRounding.ToEven);// technologyの引数
										int x_y = (int)Math.Floor((double)(wa * 50f));
										int xy = (int)Math.Floor((double)(u.Targetb.madepercent * 50f));
										if (xy - x_y > 0)
										{
											u.Targetb.HP += (float)(a - 1) * (float)(xy - x_y) / (float)100 / 50f;
										}
										if (u.Targetb.HP > a) u.Targetb.HP = a;
									}
								}
							}
						}
						else
						{
							// A build action with no live target building ends at once.
							u.action = Action.Type.None;
						}
					}

					//攻撃
					else if (u.action == Action.Type.Attack)
					{
						// The unit turns to face its target only at the start of a wind-up (AFrame
						// at most 1), not during it.
						if (u.AFrame <= 1)
						{
							if (u.Targetu != null)
							{
								u.Direction = Utls.GetDir(u.Targetu.PositionX - u.PositionX, u.Targetu.PositionY - u.PositionY);
							}
							else if (u.Targetb != null)
							{
								u.Direction = Utls.GetDir(u.Targetb.PositionX - u.PositionX, u.Targetb.PositionY - u.PositionY);
							}
						}
						//攻撃タイミング更新
						u.AFrame++;
						//攻撃開始
						if (u.AFrame >= u.ASPD)
						{
							// After firing, AFrame drops to -ADLY, so each cycle lasts ASPD + ADLY
							// ticks; for example, ASPD 30 and ADLY 20 give one attack every 50
							// ticks.
							u.AFrame = -u.ADLY;
							if (u.Targetu != null) //ユニットを単体として攻撃
							{
								if (!u.Kind.v.Shot)//近接攻撃
								{
									if (u.Targetu.PositionZ != 0)
									{
										// Melee against a target with non-zero PositionZ deals no
										// damage: AFrame becomes -1, so the delay is skipped but
										// the ASPD wind-up must be repeated.
										u.AFrame += u.ADLY - 1;
									}
									else
									{
										Utls.ApplyDamage(u.Targetu, u.pnum, u.ATK, u.Targetu.DEF, u.Kind.v.bonus, u.Targetu.Category.Tag, u.Targetu.Category.HotKeyName);

										// Warning alerts the victim's owner, and Cover makes the
										// victim and its nearby supporting allies remember the
										// attacker.
										Warning(u.pnum, u.Targetu, c);
										Cover(u.Targetu, u, c[u.Targetu.pnum]);
										
										CombatEffect(u);
										CombatHitEffectBullet(u, u.Targetu);
										ShortRangeAttackHitSE(u, u.Targetu);
										//範囲攻撃
										if (u.Kind.v.AreaRadius > 0)
										{
											Utls.AreaAttack(u, u.Targetu.PositionX, u.Targetu.PositionY, u.Targetu, c);
										}
									}
								}
								else
								{
									//目標が見えていない場合にも行ける。
									wt = (float)Math.Sqrt(Utls.Getr(u.PositionX, u.PositionY, u.Targetu.PositionX, u.Targetu.PositionY));
									// Lead distance is clamped in order: at most Range-96, at
									// least 32, at most 32*(Speed-6.8) for bullets with gravity,
									// at most 80, at least 0. For example, with Speed 10 and
									// distance 200 in range, the gravity cap 102.4 and then the 80
									// cap give wt=80.
									if (wt > u.Range - 96) wt = u.Range - 96;
									if (wt < 32) wt = 32;
									if (u.Kind.bullet.GetKind().v.g > 0 && wt > 32 * (u.Kind.bullet.GetKind().v.Speed - 6.8f)) wt = 32 * (u.Kind.bullet.GetKind().v.Speed - 6.8f);
									if (wt > 80) wt = 80;
									if (wt < 0) wt = 0;
									// wvc is the number of ticks to lead by; in the example above
									// it is 0.8 + 80/10 = 8.8, so a target moving 2 per tick is
									// aimed 17.6 ahead. It is capped at 20.
									wvc = 0.8f + wt / (u.Kind.bullet.GetKind().v.Speed * 1);
									if (wvc > 20) wvc = 20;
									wax = u.Targetu.PositionX + wvc * u.Targetu.VectorX;
									way = u.Targetu.PositionY + wvc * u.Targetu.VectorY;
									wt = (float)Math.Sqrt(Utls.Getr(u.PositionX, u.PositionY, wax, way));
									// A zero distance to the aim point would divide by zero in the
									// velocity normalisation, so no bullet is fired.
									if (wt != 0)
									{
										// wa and wymd become the velocity of length Speed pointing
										// at the predicted position.
										wa = u.Kind.bullet.GetKind().v.Speed * (wax - u.PositionX) / wt;
										wymd = u.Kind.bullet.GetKind().v.Speed * (way - u.PositionY) / wt;
										// Index -1 fires the unrotated shot, then one more shot
										// for each BulletAngle entry, so Count angles give Count+1
										// bullets.
										for (int i = -1; i < u.Kind.BulletAngle.Count; i++)
										{
											float wwa = wa;
											float wwy = wymd;
											if (i != -1)
											{
												Utls.Rotate(ref wwa, ref wwy, u.Kind.BulletAngle[i]);
											}
											
											if (u.Kind.bullet.Pattern == 1)
											{
												// Pattern 1 bullets get the distance to the aim
												// point as their range argument, while pattern 0
												// bullets below get Range+44.
												Bullet m = m_BulletManager.AddBullet(u.PositionX, u.PositionY, 0, u.BATK, wt,
												                                     u.pnum, u, u.Targetu, u.Kind.bullet);
												m.VectorX = wwa; //速度設定
												m.VectorY = wwy; //速度設定
												m.VectorZ = 0; //速度設定
											}
											if (u.Kind.bullet.Pattern == 0)
											{
												Bullet m = m_BulletManager.AddBullet(u.PositionX, u.PositionY, 0, u.BATK, u.Range + 44,
												                                     u.pnum, u, u.Targetu, u.Kind.bullet);
												m.VectorX = wwa; //速度設定
												m.VectorY = wwy; //速度設定
												m.VectorZ = 0; //速度設定
											}
										}
									}
								}
							}
							else if (u.Targetb != null) //ユニットを建物として攻撃
							{
								if (!u.Kind.v.Shot)//近接攻撃
								{
									Utls.ApplyDamage(u.Targetb, u.pnum, u.ATK, u.Targetb.DEF, u.Kind.v.bonus, u.Targetb.Category.Tag, u.Targetb.Category.HotKeyName);
									//警告と援護処理
									Warning(u.pnum, u.Targetb, c);
									BuildingCover(u.Targetb, u, c[u.Targetb.pnum]);

									//エフェクト・音
									CombatEffect(u);
									CombatHitEffectBullet(u, u.Targetb);
									ShortRangeAttackHitSE(u, u.Targetb);

									//範囲攻撃
									if (u.Kind.v.AreaRadius > 0)
									{
										Utls.AreaAttack(u, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb, c);
									}
								}
								else
								{
									// CheckAimSquare writes an aim point for the building's
									// rectangle into TargetX and TargetY, and shots at buildings
									// use no movement lead.
									OrderManager.CheckAimSquare(u, 0, u.Range, ref u.TargetX, ref u.TargetY, u.Targetb.PositionX, u.Targetb.PositionY, u.Targetb.LengthX, u.Targetb.LengthY, true);
									wt = (float)Math.Sqrt(Utls.Getr(u.PositionX, u.PositionY, u.TargetX, u.TargetY));
									if (wt != 0)
									{
										wa = u.Kind.bullet.GetKind().v.Speed * (u.TargetX - u.PositionX) / wt;
										wymd = u.Kind.bullet.GetKind().v.Speed * (u.TargetY - u.PositionY) / wt;
										//弾に角度を設定
										for (int i = -1; i < u.Kind.BulletAngle.Count; i++)
										{
											float wwa = wa;
											float wwy = wymd;
											if (i != -1)
											{
												Utls.Rotate(ref wwa, ref wwy, u.Kind.BulletAngle[i]);
											}
											if (u.Kind.bullet.Pattern == 1)
											{
												Bullet m = m_BulletManager.AddBullet(u.PositionX, u.PositionY, 0, u.BATK, wt,
												                                     u.pnum, u, u.Targetb, u.Kind.bullet);
												m.VectorX = wwa; //速度設定
												m.VectorY = wwy; //速度設定
												m.VectorZ = 0; //速度設定
											}
											if (u.Kind.bullet.Pattern == 0)
											{
												// Against buildings, pattern 0 uses Range+32 rather
												// than the Range+44 used against units.
												Bullet m = m_BulletManager.AddBullet(u.PositionX, u.PositionY, 0, u.BATK, u.Range + 32,
												                                     u.pnum, u, u.Targetb, u.Kind.bullet);
												m.VectorX = wwa; //速度設定
												m.VectorY = wwy; //速度設定
												m.VectorZ = 0; //速度設定
											}
										}
									}
								}
							}
						}
					}

					//資源回収
					else if (u.action == Action.Type.Get)
					{
						if (u.Targetr != null && u.Targetr.Kind != null)
						{
							//回収タイミング更新
							if(u.RFrame==0 && u.Targetr!=null) u.Direction=Utls.GetDir(u.Targetr.PositionX-u.PositionX, u.Targetr.PositionY-u.PositionY);
							u.RFrame++;
							//回収開始
							if (u.Targetr.Kind.type < 4 && u.RFrame * GameSetting.WorkSpeed >= u.Kind.v.RSPD[(int)u.Targetr.Kind.type] && !u.Category.Unique)
							{
								u.RFrame = 0;
								// An exhausted resource still resets the timer, but yields
								// nothing.
								if (u.Targetr.rHP > 0)
								{
									u.Targetr.DecreaseHP(1);
									c[u.pnum].RS[(int)u.Targetr.Kind.type]++;
								}
							}
						}
						else
						{
							u.action = Action.Type.None;
						}
					}

					else if (u.action == Action.Type.None)
					{
						u.free++;
					}
				}
			}
			
			//チャージ
			foreach (Civilization ci in c)
			{
				if (ci != null)
				{
					foreach (UnitKind principle in ci.UnitKinds)
					{
						if (principle.spell != null)
						{
							if (principle.spell.ChargeTime > 0)
							{
								principle.spell.ChargeTime--;
								// The completion message fires only on the tick ChargeTime reaches
								// exactly 0 from 1.
								if (principle.spell.ChargeTime == 0)
								{
									g.messageManager.AddMessage(ci.pnum, principle.spell.name + "のチャージが完了しました", 0, false);
									if (ci.pnum == g.DrawnUserNumber)
									{
										CommonResource.StaticSounds.GetSound("EndCharge").Play(false);
									}
								}
							}
							if (principle.spell.CoolTime > 0)
							{
								principle.spell.CoolTime--;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Discards only wind-up; a negative AFrame (post-attack delay) is kept so it still has to
		/// count out.
		/// </summary>
		public static void FrameReset(WorkObj u)
		{
			if (u.AFrame > 0)
			{
				u.AFrame = 0;
			}
		}

		/// <summary>
		/// Per-tick update of every building; the scratch floats are shared across iterations and
		/// reset where they matter.
		/// </summary>
		public static void BuildingUpdate(GameMain g)
		{
			float wa = 0;
			float wx = 0;
			float wy = 0;
			float wc = 0;
			float wvc = 0;
			float wwc = 0;
			float wt = 0;
			
			float wwt = 0;
			UnitManager m_UnitManager = g.m_UnitManager;
			BuildingManager m_BuildingManager = g.m_BuildingManager;
			BulletManager m_BulletManager = g.m_BulletManager;
			Civilization[] c = g.Civilizations;
			foreach (Building b in g.m_BuildingManager.Buildings)
			{
				// The whole building pass ends as soon as a building's GameID is not below the
				// list count.
				if (b.GameID >= m_BuildingManager.Buildings.Count)
				{
					return;
				}
				if (b.DeathTime == 0)
				{
					// Dead targets are dropped before use.
					if (b.Targetu != null && b.Targetu.DeathTime != 0) b.Targetu = null;
					if (b.Targetb != null && b.Targetb.DeathTime != 0) b.Targetb = null;
					
					if (b.Gathero != null)
					{
						// A dead resource gather target is simply forgotten, while a dead building
						// target falls back to the gather point.
						if (b.Gathero is Resource)
						{
							Resource r = (Resource)b.Gathero;
							if (!r.Alives)
							{
								b.Gathero = null;
							}
						}
						else if (b.Gathero is Building)
						{
							Building t = (Building)b.Gathero;
							if (!t.Alives())
							{
								b.Gathero = null;
								b.GatherPoint = true;
							}
						}
					}
						
					b.time++;

					// Every 30 ticks each garrisoned unit heals by its max HP times
					// RepairStatedUnits, capped at max HP. Occupied slots are kept at the front of
					// slist, so the first null ends the scan.
					if (b.time%30 == 0 && b.slist != null)
					{
						foreach (Unit u in b.slist)
						{
							if (u == null)
								break;
							u.HP = (float)(u.HP + u.Kind.v.HP * b.Kind.RepairStatedUnits);
							u.HP = Math.Min(u.HP, u.Kind.v.HP);
						}
					}
					
					for (int i = 0; i < b.Warnedtime.Length; i++)
					{
						if (b.Warnedtime[i] > 0) b.Warnedtime[i]--;
					}
					
					// While StopRepairTime is positive (Warning sets it to 300), repairing is
					// forced off every tick.
					if (b.StopRepairTime > 0)
					{
						b.StopRepairTime--;
						b.repairing = false;
					}

					if (b.repairing)
					{
						// Repair stops as soon as any resource the category costs has run out.
						for (int i = 0; i < 4; i++)
						{
							if (b.Category.mv.Cost[i] > 0 && c[b.pnum].RS[i] <= 0)
							{
								b.repairing = false;
								break;
							}
						}

						if (b.HP >= b.Kind.v.HP)
						{
							b.HP = b.Kind.v.HP;
							b.repairing = false;
						}

						// Repair applies every third game tick with speed capped at 10/3; at that
						// cap it gives 2 percent of max HP per application.
						if (b.repairing && g.Time % 3 == 0)
						{
							float speed = b.Category.mv.Speed;
							if (speed > (float)10 / (float)3)
								speed = (float)10 / (float)3;
							b.HP += ((b.Kind.v.HP * speed) * 3) / 100 / 5;
							for (int i = 0; i < 4; i++)
							{
								if (b.Category.mv.Cost[i] > 0)
								{
									// repairgauge charges resources proportionally: at the speed
									// cap it gains 2 per application, and each time it crosses
									// 200/Cost one unit is deducted. For example, Cost 100 costs
									// one resource every 3 ticks.
									b.repairgauge[i] += (speed * 3) / 5;
									if (b.repairgauge[i] >= 200 / b.Category.mv.Cost[i])
									{
										c[b.pnum].RS[i] -= 1;
										b.repairgauge[i] -= 200 / b.Category.mv.Cost[i];
									}
								}
							}
						}

						// Checked again after healing, so HP never stays above max and repair ends
						// on the tick it fills.
						if (b.HP >= b.Kind.v.HP)
						{
							b.HP = b.Kind.v.HP;
							b.repairing = false;
						}
					}

					//研究
					if (b.buttonorder == Building.ButtonOrder.Studying && c[b.pnum].Technologys[b.newID].Update(c[b.pnum]))  //研究完了
					{
						// Kind 5 advances the age, and the message names the level reached.
						if (c[b.pnum].Technologys[b.newID].kind == 5)
						{
							if (c[b.pnum].Age == 1)
							{
								g.messageManager.AddMessage(b.pnum, c[b.pnum].PlayerNameAndTeam + "は勢力レベルNormalに進化しました。", 1, false);
							}
							if (c[b.pnum].Age == 2)
							{
								g.messageManager.AddMessage(b.pnum, c[b.pnum].PlayerNameAndTeam + "は勢力レベルHardに進化しました。", 1, false);
							}
							if (c[b.pnum].Age == 3)
							{
								g.messageManager.AddMessage(b.pnum, c[b.pnum].PlayerNameAndTeam + "は勢力レベルLunaticに進化しました。", 1, false);
							}
							if (g.DrawnUserNumber == b.pnum)
							{
								StaticSoundContainer.GetSound("EndRevolution", CommonResource.StaticSounds).Play(false);
							}
						}
						else
						{
							g.messageManager.AddMessage(b.pnum, c[b.pnum].Technologys[b.newID].Name + "が完了しました", 0, false);

							if (g.IsStarted() && g.DrawnUserNumber == b.pnum) //画面用プレイヤーのとき音楽再生
							{
								StaticSoundContainer.GetSound("EndResearch", CommonResource.StaticSounds).Play(false);
							}
						}

						//イベント発生
						g.Civilizations[b.pnum].point.SetPoint(b.PositionX, b.PositionY, PointMessageType.Research, PointMessage.RTIME, g);
						c[b.pnum].Technologys[b.newID].Finish(g, c[b.pnum]);
						b.buttonorder = Building.ButtonOrder.None;
						b.newID = -1;
					}

					//生産
					if (b.buttonorder == Building.ButtonOrder.Making) 
					{
						bool oke = false;
						// The head of the queue is cancelled with a refund while a live unit of
						// its unique category exists. The loop repeats for the new head until one
						// passes or the queue empties.
						do
						{
							oke = true;
							//ユニークは二体以上所持できないので
							if (c[b.pnum].UnitCategories[b.makeID[0]].Unique && GameSetting.EnableUnique)
							{
								foreach (Unit u in m_UnitManager.Units)
								{
									if (u.DeathTime <= 0 && u.Category.Unique && u.pnum == b.pnum && u.Category == c[b.pnum].UnitCategories[b.makeID[0]])
									{
										//生成キャンセル
										oke = false;
										Utls.ReturnCost(c[b.pnum].RS, c[b.pnum].UnitCategories[b.makeID[0]].mv.Cost, 0);
										b.unitpercent = 0;
										b.makeamount--;
										if (b.makeamount == 0)
										{
											b.buttonorder = Building.ButtonOrder.None;
											b.makeID[0] = string.Empty;
											break;
										}
										else
										{
											// Cancelling always shifts 14 entries, so makeID must
											// hold at least 15.
											for (int i = 0; i < 14; i++)
											{
												b.makeID[i] = b.makeID[i + 1];
											}
											b.makeID[b.makeamount] = string.Empty;
											break;
										}
									}
								}
							}
						} while(!oke && b.buttonorder==Building.ButtonOrder.Making);
					}
					if (b.buttonorder == Building.ButtonOrder.Making)//生産
					{
						// Progress per tick is the unit category's Speed times WorkSpeed times
						// CreatingUnitSpeed.
						b.unitpercent += c[b.pnum].UnitCategories[b.makeID[0]].mv.Speed * GameSetting.WorkSpeed * GameSetting.CreatingUnitSpeed;
						if (b.unitpercent >= 100f)
						{
							wa = 0;
							wx = 0;
							wy = 0;
							// The team becomes a one-hot collision mask: team 1 gives 1, and team
							// 3 gives 4.
							Collision2D.Team team = ((Collision2D.Team)(int)Math.Pow(2, c[b.pnum].team - 1));
							// GetUnitGetOutPosition writes the spawn point into wa and wy. If the
							// population is full or no spot is found, progress is held at 100 and
							// retried every tick.
							if (c[b.pnum].pop < c[b.pnum].maxpop && Utls.GetUnitGetOutPosition(b, ref wa, ref wy, c[b.pnum].UnitCategories[b.makeID[0]].Radius, b.UnitSpace, g.map, g.map.MapSize, team))
							{
								g.messageManager.AddMessage(b.pnum, c[b.pnum].UnitCategories[b.makeID[0]].GetKind().Name + "を作成しました", 0, false);
								g.Civilizations[b.pnum].point.SetPoint(b.PositionX, b.PositionY, PointMessageType.Research, PointMessage.RTIME, g);
								b.unitpercent = 0;
								b.makeamount--;
								// The new unit is created from the queue head before the queue is
								// shifted, and GatherAction then sends it to the rally target.
								Unit u = g.m_UnitManager.AddUnit(wa, wy, b.pnum, c[b.pnum].UnitCategories[b.makeID[0]]);
								GatherAction(b, u, c);
								Console.WriteLine(c[b.pnum].UnitCategories[b.makeID[0]].Name);
								if (c[b.pnum].pop >= c[b.pnum].maxpop)
								{
									g.messageManager.Notice(b.pnum, "人口が上限に達しました。");
								}
								if (b.makeamount == 0)
								{
									b.buttonorder = Building.ButtonOrder.None;
									b.makeID[0] = string.Empty;
								}
								else
								{
									// For example, queue [A,B,C] with makeamount 3 produces A,
									// makeamount becomes 2, the shift gives [B,C,C], and the
									// blanking gives [B,C,empty].
									for (int i = 0; i < b.makeamount; i++)
									{
										b.makeID[i] = b.makeID[i + 1];
									}
									b.makeID[b.makeamount] = string.Empty;
								}
							}
							else
							{
								b.unitpercent = 100f;
							}
						}
					}

					//ステーション作業
					if (b.slist != null && b.slist[0] != null)
					{
						// Each garrisoned unit whose category has Pattern[0] and is not Unique
						// counts StationFrame per resource type with RSPD above zero, and yields
						// one unit of that resource each time it reaches the building's RSPD.
						for (int i = 0; i < 4; i++)
						{
							if (b.Kind.v.RSPD[i] > 0)
							{
								for (int j = 0; j < b.slist.Count; j++)
								{
									if (b.slist[j] != null)
									{
										if (b.slist[j].Category.Pattern[0] && !b.slist[j].Category.Unique) 
										{
											b.slist[j].StationFrame[i]++;
											if (b.slist[j].StationFrame[i] >= b.Kind.v.RSPD[i])
											{
												b.slist[j].StationFrame[i] = 0;
												c[b.pnum].RS[i]++;
											}
										}
									}
								}
							}
						}
					}

					//攻撃
					if (b.action != Action.Type.Attack)
					{
						if (b.AFrame > 0)
						{
							b.AFrame = 0;
						}
						if (b.AFrame < 0)
						{
							b.AFrame++;
						}
					}
					else
					{
						//攻撃タイミング更新
						b.AFrame++;
						//攻撃開始
						if (b.AFrame >= b.ASPD)
						{
							// Garrisoned attack strength shortens the post-shot delay by
							// StationAtk times StationAttackBulletDelayDec.
							b.AFrame = -(b.ADLY - (int)(b.StationAtk * b.Kind.StationAttackBulletDelayDec));
							if (b.Targetu != null) //ユニットを単体として攻撃
							{
								// Garrisoned units add extra bullets per volley, capped at
								// StationAttackBulletCountMax.
								int targetCount = Math.Min(b.Kind.StationAttackBulletCountMax, (int)(b.StationAtk * b.Kind.StationAttackBulletCount));
								for (int j = 0; j < b.Kind.v.BulletCount + targetCount; j++)
								{
									// Below age 2 there is no lead: wvc -1 aims at where the
									// target was one tick ago.
									wvc = -1;
									if (c[b.pnum].Age >= 2)
									{
										// Ticks for a bullet to cover the current distance, then
										// the distance to where the target will be after that
										// time.
										wwt = (float)Math.Sqrt(Utls.Getr(b.PositionX, b.PositionY, b.Targetu.PositionX, b.Targetu.PositionY));
										wwt /= b.Category.bullet.GetKind().v.Speed; //何秒後に目標が当たるか
										wwt = (float)Math.Sqrt(Utls.Getr(b.PositionX, b.PositionY,
										                                 b.Targetu.PositionX + wwt * b.Targetu.VectorX,
										                                 b.Targetu.PositionY + wwt * b.Targetu.VectorY));//何秒後の目標の位置
										wwc = (float)Math.Sqrt(Utls.Getr(b.PositionX, b.PositionY, b.Targetu.PositionX, b.Targetu.PositionY));
										//wwcにwwtの方が大きかったらwwtを代入する(対象が逃げる場合と近づいてくる場合)
										if (wwt > wwc)
											wwc = wwt;

										wt = 1.8f;
										// The larger of the current and predicted distance is
										// used. For example, wwc 180, LengthX 32 and Speed 10 give
										// 0.8 + (180 + 25.6)/18, which is about 12.2 ticks of
										// lead.
										wvc = 0.8f + (wwc - b.LengthX + b.LengthX * wt) / (b.Category.bullet.GetKind().v.Speed * wt);
									    
										//			        1.8とか0.8とかは画面上の問題で、画面上の必中位置を設定してるのは当たり前の話。
										//			        画面と照らし合わせなければならない以上、弾速まで含めて1.8倍ずらすのは仕方ないと思います。 
										//			        確かに攻撃時に弾速が変わるのは問題ですが、弾速1.8倍表示vs弾速1倍表示を攻撃時までに修正することは実装上できません。
										//			        画面実装とリプレイの再現の兼ね合いで妥協的に1.8にしてるで……  
										//0.8を除けばそのままの数字では普通表示と同じ挙動。
										if (wvc > 20) wvc = 20;
									}
									// Each bullet is scattered by up to 40 in each axis, seeded by
									// game time, building and target time, and the bullet index.
									wx = b.Targetu.PositionX + wvc * b.Targetu.VectorX + Utls.Random(-40, 40, g.Time, j);
									wy = b.Targetu.PositionY + wvc * b.Targetu.VectorY + Utls.Random(-40, 40, b.time + b.Targetu.time, j);
									
									// While the aim point falls inside the building's own
									// rectangle, it is re-rolled with the scatter narrowed by 9
									// each time, at most 4 times (i = 9, 18, 27, 36).
									for (int i = 9;
									     wx < b.PositionX + b.LengthX && wx > b.PositionX - b.LengthX &&
									     wy < b.PositionY + b.LengthY && wy > b.PositionY - b.LengthY && i <= 40;
									     i+=9)
									{
										wx = b.Targetu.PositionX + wvc * b.Targetu.VectorX + Utls.Random(-40 + i, 40 - i, g.Time, j);
										wy = b.Targetu.PositionY + wvc * b.Targetu.VectorY + Utls.Random(-40 + i, 40 - i, b.time + b.Targetu.time, j);
									}

									wt = (float)Math.Sqrt(Utls.Getr(b.PositionX, b.PositionY, wx, wy));
									if (wt != 0)
									{
										wa = b.Category.bullet.GetKind().v.Speed * (wx - b.PositionX) / wt;
										// wy is reused here to hold the Y velocity, since the aim
										// Y is no longer needed.
										wy = b.Category.bullet.GetKind().v.Speed * (wy - b.PositionY) / wt;
										wc = 0;
										// Launch heights above 7 get a downward Z speed that drops
										// AttackZ-7 over the flight time. For example, AttackZ 17,
										// distance 200 and Speed 10 give a 20-tick flight and -0.5
										// per tick.
										if (b.Category.AttackZ > 7)
											wc = -(b.Category.AttackZ - 7) / (wt / b.Category.bullet.GetKind().v.Speed);

										//弾種類ごとの生成方法の切り分け
										if (b.Category.bullet.Pattern == 1)//追尾型弾発射
										{
											Bullet m = m_BulletManager.AddBullet(b.PositionX, b.PositionY, b.Category.AttackZ, b.BATK, wt,
											                                                     b.pnum, b, b.Targetu, b.Category.bullet);
											m.VectorX = wa; //速度設定
											m.VectorY = wy; //速度設定
											m.VectorZ = wc; //速度設定
										}
										if (b.Category.bullet.Pattern == 0)//貫通弾発射
										{
											// Pattern 0 travels 32 past the aim point, capped at
											// Range+64. Bullets with no Z descent always use
											// Range+64.
											wwt = wt + 32; //着弾点からもう一歩弾道を伸ばす
											if (wwt > b.Range + 64) wwt = b.Range + 64;//射程+64以上は行かない
											if (wc == 0) wwt = b.Range + 64; //迫撃砲は必ず射程+64の距離で飛ぶ
											Bullet m = m_BulletManager.AddBullet(b.PositionX, b.PositionY, b.Category.AttackZ, b.BATK, wwt,
											                                                     b.pnum, b, b.Targetu, b.Category.bullet);
											m.VectorX = wa; //速度設定
											m.VectorY = wy; //速度設定
											m.VectorZ = wc; //速度設定
										}
									}
								}
							}
						}
					}

				}
			}
		}

		//ステーション
		public static bool Station(Unit u, Civilization[] c)
		{
			// Garrisoning needs a live, finished, own building that supports stations and has a
			// slot list, and the unit's SpellTime must have run out.
			if (u.Targetb != null && u.Targetb.Alives() &&//建造物の状態の確認
				u.pnum == u.Targetb.pnum && //建造物が自分なのかどうか
				u.Targetb.madepercent >= 100 &&//建造物が完成しているのか
				u.Targetb.Category.Station &&//建造物がステーションに対応しているのか
				u.Targetb.slist != null && //リストがnullではないのかどうか
				u.SpellTime <= 0)//使用したスペルが再使用可能であるかどうか
			{
				// The slot list is padded with nulls up to StationCount, so a free slot shows as
				// null.
				while (u.Targetb.slist.Count < u.Targetb.Category.StationCount)
				{
					u.Targetb.slist.Add(null);
				}
				for (int i = 0; i < u.Targetb.slist.Count; i++)
				{
					//リストが建物の上限に達していないのを確認する。
					if(u.Targetb.slist[i] == null && i < u.Targetb.Category.StationCount)
					{
						u.StatingBuilding = u.Targetb;
						u.Targetb.slist[i] = u;
						// DeathTime -1 marks a garrisoned unit, which is hidden, disabled, removed
						// from collision, sight and selection, and stripped of targets.
						// StationRelease reverses these steps.
						u.DeathTime = -1;
						u.Geto = null;
						u.Targetu = null;
						u.Targetb = null;
						u.Targetr = null;
						u.TargetrType = -1;
						FrameReset(u);
						u.AIReset();
						Ability.Disable(u);
						u.Hide();
						u.Enable=false;
						u.EndCol();
						u.main.map.GetSight(-1, u.MX, u.MY, u.pnum, u.Team, u.SightonMap);
						Utls.RemovefromSelect(c, u);
						// Returns true only if a free slot was taken; a full building leaves the
						// unit untouched.
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gives a new or released unit the building's rally order: a gather point takes priority
		/// over a gather object, and nothing is ordered if neither applies or the object is dead.
		/// </summary>
		public static void GatherAction(Building b, Unit u, Civilization[] c)
		{
			if (b.GatherPoint)
			{
				OrderMove om = new OrderMove(new Vector2D(b.GatherX, b.GatherY), 0);
				u.main.orderManager.AddOrder(om);
				u.SetNewOrder(om);
			}
			else if (b.Gathero != null)
			{
				// Unique units are never sent to gather resources.
				if (b.Gathero is Resource && !u.Category.Unique)
				{
					Resource r = (Resource)b.Gathero;
					if (r.Alives)
					{
						OrderGet og = new OrderGet(r);
						u.main.orderManager.AddOrder(og);
						u.SetNewOrder(og);
					}
				}
				else if (b.Gathero is Building)
				{
					Building t = (Building)b.Gathero;
					if (t.Alives())
					{
						// A friendly building becomes a build order if unfinished or a station
						// order if finished, with the unit moving toward it; a hostile building
						// becomes an attack order.
						if (Utls.SameTeam(u.pnum, t.pnum, c)) //味方
						{
							if (t.madepercent < 100)
							{
								OrderBuild ob = new OrderBuild(t);
								u.main.orderManager.AddOrder(ob);
								u.SetNewOrder(ob);
							}
							else
							{
								OrderStation os = new OrderStation(t);
								u.main.orderManager.AddOrder(os);
								u.SetNewOrder(os);
							}
							u.action = Action.Type.Move;
							u.Targetb = t;
							u.TargetX = b.GatherX;
							u.TargetY = b.GatherY;
						}
						else
						{
							OrderAttack oa = new OrderAttack(t);
							u.main.orderManager.AddOrder(oa);
							u.SetNewOrder(oa);
						}
					}
				}
			}
		}

		/// <summary>
		/// Restores the unit in slot ID at (x, y), registers it on the map and in sight again, and
		/// gives it the rally order.
		/// </summary>
		public static void StationRelease(Building b, int ID, float x, float y, Civilization[] c)
		{
			b.slist[ID].PositionX = x;
			b.slist[ID].PositionY = y;
			b.slist[ID].DeathTime = 0;
			b.slist[ID].StatingBuilding = null;
			b.slist[ID].Show();
			b.slist[ID].Enable=true;
			b.slist[ID].BeginCol();
			Utls.SetonMAP(ref b.slist[ID].MX, ref b.slist[ID].MY, b.slist[ID].PositionX, b.slist[ID].PositionY, b.slist[ID].main.map.MapSize);
			b.slist[ID].main.map.GetSight(1, b.slist[ID].MX, b.slist[ID].MY, b.slist[ID].pnum, b.slist[ID].Team, b.slist[ID].SightonMap);
			GatherAction(b, b.slist[ID], c);

			// Later entries shift down and the last slot becomes null, so occupied slots stay
			// packed at the front; the heal loop relies on this when it stops at the first null.
			for (int i = ID; i < b.slist.Count - 1; i++)
			{
				b.slist[i] = b.slist[i + 1];
			}
			b.slist[b.slist.Count - 1] = null;
		}

		/// <summary>
		/// Records the attacker o on the victim u, extends how long it is remembered, and pulls in
		/// nearby supporting allies.
		/// </summary>
		public static void Cover(Unit u, WorkObj o, Civilization c)
		{
			if (o != null)
			{
				// An attacker already at zero HP is ignored.
				if (o.HP <= 0)
					return;
			}

			// A building or empty memory is always replaced, but a remembered unit is replaced
			// only by an attacker of equal or higher rank.
			if (u.Geto == null)
			{
				u.Geto = o;
			}
			else if (u.Geto is Building)
			{
				u.Geto = o;
			}
			else if (u.Geto is Unit && o is Unit)
			{
				if (((Unit)u.Geto).Category != null && ((Unit)o).Category != null && ((Unit)u.Geto).Category.rank <= ((Unit)o).Category.rank)
				{
					u.Geto = o;
				}
			}
			// Each hit adds 60 to Gettime, up to 200, and restarts the 120-tick EscapeTime that
			// decides how long Geto is kept.
			u.Gettime += 60;
			u.EscapeTime = 120;
			if (u.Gettime > 200) u.Gettime = 200;

			if (u.Category.Pattern[0]) //支援をするユニットかどうか
			{
				c.AI.NeedRescue(u.PositionX, u.PositionY);
			}
				
			Collision2D.CollisionObject[] nearFriends = null;
			int hitCount = 0;
			// Own units within 80 that have Pattern[1] also take this attacker as their Geto.
			ScnGame.Collision2DManager.GetHitCircle(u.PositionX, u.PositionY, 80, ref GameObj.AllMaskAttribute, ref nearFriends, ref hitCount);
			for (int i = 0; i < hitCount; i++)
			{
				if (nearFriends[i].UserData is Unit)
				{
					Unit u2 = (Unit)nearFriends[i].UserData;
					if (u.pnum == u2.pnum && u2.Category.Pattern[1])//支援のパターンを持っていれば全員巻き込む
					{
						u2.Geto = o;
						u2.Gettime += 60;
						if (u2.Gettime > 200) u2.Gettime = 200;
					}
				}
			}
		}

		public static void BuildingCover(Building b, WorkObj o, Civilization c)
		{
			if (o != null)
			{
				if (o.HP <= 0)
					return;
			}

			// Buildings request rescue only when the seeded random value in [-20, 20] exceeds 16,
			// not on every hit.
			if (Utls.Random(-20, 20, b.time, 3) > 16)
			{
				c.AI.NeedRescue(b.PositionX, b.PositionY);
			}
		}


		public static void CombatEffect(Unit u)
		{
			// The effect name is built from the unit category's name; the effect is rotated to the
			// attacker's facing only when its category uses direction.
			Bullet b = u.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, u.pnum, u.Category.Name + "近接攻撃");
			if (b != null && b.Category.UseDirection)
			{
				b.Direction = u.Direction;
			}
		}

		public static void CombatHitEffectBullet(Unit u, WorkObj to)
		{
			// The hit effect appears 20 units from the attacker toward the target, using a
			// category-specific effect or the generic melee one.
			float dis = (float)Math.Sqrt(Utls.Getr(u.PositionX, u.PositionY, to.PositionX, to.PositionY));
			float a = 20 * (to.PositionX - u.PositionX) / dis;
			float b = 20 * (to.PositionY - u.PositionY) / dis;
			Bullet bullet = u.main.m_BulletManager.AddEffectBullet(u.PositionX + a, u.PositionY + b, u.pnum, u.Category.Name + "ヒット");
			if (bullet == null)
				u.main.m_BulletManager.AddEffectBullet(u.PositionX + a, u.PositionY + b, u.pnum, "近接ヒット");
		}
		
		public static void ShortRangeAttackHitSE(Unit u, WorkObj to)
		{
			if (Utls.IsPointInPlayerScreenRough(u.PositionX, u.PositionY, u.main, u.main.DrawnUserNumber))
			{
				CommonResource.StaticSounds.GetSound("HitShortRangeAttack").Play(false);
			}
		}

		public static void shotEffectBullet(float x, float y, Bullet b)
		{
			// The category-specific hit effect is placed at (x, y), but the generic fallback is
			// placed at the bullet's own position.
			Bullet bullet = b.main.m_BulletManager.AddEffectBullet(x, y, b.pnum, b.Category.Name + "ヒット");
			if (bullet == null)
				b.main.m_BulletManager.AddEffectBullet(b.PositionX, b.PositionY, b.pnum, "遠隔ヒット");
		}
		
		public static void LongRangeAttackHitSE(float x, float y, Bullet b)
		{
			if (Utls.IsPointInPlayerScreenRough(x, y, b.main, b.main.DrawnUserNumber))
			{
				CommonResource.StaticSounds.GetSound("HitLongRangeAttack").Play(false);
			}
		}
		
		public static void UnexplodedLongRangeAttackEffect(float x, float y, Bullet b)
		{
			b.main.m_BulletManager.AddEffectBullet(x, y, b.pnum, b.Category.Name + "不発");
		}

		public static void shotrangeEffectBullet(Bullet b, Unit u, WorkObj to)
		{
			// The area hit effect is placed on the affected unit u, with a generic fallback.
			Bullet bullet = b.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, b.pnum, b.Category.Name + "ヒット");
			if (bullet == null)
				b.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, b.pnum, "範囲ヒット");
		}
		
		public static void Warning(int pnum, WorkObj o, Civilization[] c)
		{
			// Objects with a negative owner (natural objects) and allies never raise alerts.
			if (o.pnum < 0) return; //自然物はなかま判定にならない
			if (Utls.SameTeam(pnum, o.pnum, c)) return;  //味方同士では発生しない
			// The message, map marker and sound fire only when this attacker's Warnedtime slot is
			// zero. Each hit resets it to 210, so continuous attacks alert once until 210 quiet
			// ticks pass.
			if (o.Warnedtime[pnum] == 0)
			{
				o.main.messageManager.AddMessage(o.pnum, c[pnum].PlayerNameAndTeam + "に攻撃されています!!!", 0, false);
				o.main.Civilizations[o.pnum].point.SetPoint(o.PositionX, o.PositionY, PointMessageType.Warning, PointMessage.WTIME * 4, o.main);
				if (o.pnum == o.main.DrawnUserNumber)
				{
					CommonResource.StaticSounds.GetSound("Warning").Play(false);
				}
			}
			o.Warnedtime[pnum] = 210;
			// Each hit blocks the victim's repair for 300 ticks.
			o.StopRepairTime = 300;

			Collision2D.CollisionObject[] nearFriends = null;
			int hitCount = 0;
			// Same-player units and buildings within 256 are marked as warned too, so they do not
			// repeat the alert for the same attacker.
			ScnGame.Collision2DManager.GetHitCircle(o.PositionX, o.PositionY, 256, ref GameObj.AttackMaskAttribute, ref nearFriends, ref hitCount);
			for (int i = 0; i < hitCount; i++)
			{
				if (nearFriends[i].UserData is Unit || nearFriends[i].UserData is Building)
				{
					WorkObj o2 = (WorkObj)nearFriends[i].UserData;
					if (o2.pnum == o.pnum)
					{
						o2.Warnedtime[pnum] = 210;
					}
				}
			}
		}
	}
}
