using umw;
using Collision2D;

using DorsaNia.Game;

namespace DorsaNia.Game.Main
{
	public class MakeValue
	{
		public int Support;

		public float Speed { get; set; }			// FPSを 30 と仮定したときの生産速度(%/F)
		public string Name = "Dummy";
		public float[] Cost = new float[4];				// 4種類のコスト(人口を含む)

		public MakeValue()
		{
			Speed = 1.333f;
			for(int i=0; i<Cost.Length; i++)
			{
				Cost[i] = 0;
			}
		}

		/// <summary> パラメータを初期化する </summary>
		public void Reset()
		{
			Speed = 1;
			for(int i=0; i<Cost.Length; i++)
			{
				Cost[i] = 0;
			}
		}

		/// <summary> 生産時間( n 秒)を指定し、 Speed を決めます </summary>
		public void SetMakingTime(float second)
		{
			if(second > 0)	{	
				// If FPS were 30, five seconds gives 100 / (5 * 30) ≈ 0.667 per frame, so percent
				// reaches 100 after 150 updates.
				Speed = 100 / (second*GameSetting.FPS);	// 仮に 30FPS で計算し、 1F ごとに増やす値を決めている
			}
			else		{	
				// A zero or negative time fills the whole bar at once.
				Speed = 100;
			}
		}

		/// <summary> 外部からアクセスする参照用値 </summary>
		public static MakeValue mv = new MakeValue();
	}
}
