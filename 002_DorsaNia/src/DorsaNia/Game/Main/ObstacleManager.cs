/*
 * Creates and tracks the obstacles of a game. SetKinds builds the kind list, and AddObstacle marks
 * the map cells an obstacle covers, then creates, positions and activates an Obstacle. ShownInit
 * runs an immediate visibility check on every active obstacle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// ゲーム中の障害物を管理するクラス。
	/// </summary>
	class ObstacleManager
	{

		public ObstacleKind[] ObstacleKinds;
		public int Check_Count;
		private ScnGame scnGame;

		public List<Obstacle> Obstacles { get; private set; }

		public ObstacleManager(ScnGame G)
		{
			scnGame = G;
			Obstacles = new List<Obstacle>();
		}

		/// <summary>
		/// 障害物の種類をセットする。
		/// </summary>
		/// <param name="properties">障害物種類情報</param>
		public void SetKinds(MapMaterial.ObstacleKindProprty[] properties)
		{
			this.ObstacleKinds = new ObstacleKind[properties.Length];
			for (int i = 0; i < this.ObstacleKinds.Length; i++)
				this.ObstacleKinds[i] = ObstacleKind.CreateFromInitialize(properties[i]);
		}

		public void ShownInit()
		{
			for (int i = 0; i < this.Obstacles.Count; i++)
			{
				if (Obstacles[i].Kind != null && Obstacles[i].DeathTime == 0)
					Obstacles[i].CheckShow();
			}
		}

		/// <summary>
		/// ゲーム中に障害物を追加する。
		/// </summary>
		public void AddObstacle(float x, float y, ObstacleKind rk)
		{

			if (rk.Size == 1)
			{
				// Size 1 marks one cell with no bounds check, e.g. x 48 and y 80 give cell (1, 2);
				// sizes 2 and 3 mark 2x2 and 3x3 blocks from (x-32)/32 or (x-48)/32 and skip cells
				// off the map; other sizes mark nothing.
				int x1 = (int)((x - 16) / 32);
				int y1 = (int)((y - 16) / 32);
				this.scnGame.Main.map[x1, y1].HasObstacle = true;
			}
			else if (rk.Size == 2)
			{
				int x1 = (int)((x - 32) / 32);
				int y1 = (int)((y - 32) / 32);
				for (int i = 0; i <= 1; ++i)
				{
					for (int j = 0; j <= 1; ++j)
					{
						if (x1 + i >= 0 && y1 + j >= 0 &&
							x1 + i < this.scnGame.Main.map.MapSize
							&& y1 + j < this.scnGame.Main.map.MapSize)
						{
							this.scnGame.Main.map[x1 + i, y1 + j].HasObstacle = true;
						}
					}
				}
			}
			else if (rk.Size == 3)
			{
				int x1 = (int)((x - 48) / 32);
				int y1 = (int)((y - 48) / 32);
				for (int i = 0; i <= 2; ++i)
				{
					for (int j = 0; j <= 2; ++j)
					{
						if (x1 + i >= 0 && y1 + j >= 0 &&
							x1 + i < this.scnGame.Main.map.MapSize
							&& y1 + j < this.scnGame.Main.map.MapSize)
						{
							this.scnGame.Main.map[x1 + i, y1 + j].HasObstacle = true;
						}
					}
				}
			}

			// A kind with no animation texture and LengthX 0 only blocks map cells and gets no
			// object.
			if (rk.Animation.Tex == null && rk.LengthX == 0)
				return;

			Obstacle r = null;


			//死んだ資源がなかったら、作る 
			if (r == null)
			{
				//Addされるより前に初期化されている
				r = new Obstacle(2, scnGame, Obstacles.Count);
				this.Obstacles.Add(r);
			}
			// Kind must be set before BeginCol, which reads Kind.LengthX and Kind.LengthY, and so
			// must the position, because the collider copies PositionX and PositionY.
			Copy(r, rk);
			r.PositionX = x;
			r.PositionY = y;
			Utls.SetonMAP(ref r.MX, ref r.MY, r.PositionX, r.PositionY, r.main.map.MapSize);
			r.pnum = -1;
			r.Show();
			r.Enable = true;
			// Parks the sprite off-screen until OnUpdate computes its screen position.
			r.Position.X = -10000;
			r.Position.Y = -10000;
			r.BeginCol();
			r.check_shown_count = Check_Count;
			Check_Count++;
			r.DeathTime = 0;




		}

		/// <summary>
		/// ロードしてきた物からコピーして障害物を生成する。
		/// </summary>
		public void Copy(Obstacle r, ObstacleKind rk)
		{
			r.rHP = 100;
			r.Kind = rk;
		}
	}

}
