// Stand-in for the umw engine: the sound device; sounds keep their state (playing, volume, fades) and make no noise.
using System;
using System.Collections.Generic;

namespace umw
{
	public static class SoundManager
	{
		static readonly List<StreamSound> streams = new List<StreamSound>();

		static SoundManager()
		{
			OutputStatic = OutputStream = true;
			StaticVolume = StreamVolume = 1;
		}

		public static bool OutputStatic { get; set; }
		public static bool OutputStream { get; set; }
		public static float StaticVolume { get; set; }
		public static float StreamVolume { get; set; }

		/// <summary>A sound effect (count = voices at once).</summary>
		public static StaticSound CreateStaticSound(string path, int count, float volume, bool flag)
		{
			return new StaticSound(volume);
		}

		/// <summary>A BGM.</summary>
		public static StreamSound CreateStreamSound(string path, float volume)
		{
			var s = new StreamSound(volume);
			lock (streams) streams.Add(s);
			return s;
		}

		/// <summary>Advances the fades by seconds.</summary>
		internal static void Step(float seconds)
		{
			lock (streams) foreach (var s in streams) s.Step(seconds);
		}
	}

	public class StaticSound
	{
		readonly float volume;
		int plays;

		internal StaticSound(float volume) { this.volume = volume; }

		public void Play(bool flag = false)
		{
			if (SoundManager.OutputStatic) plays++;
		}
	}

	public class StreamSound
	{
		readonly float baseVolume;
		float volume = 1, target = 1, speed, loopStart, loopEnd;
		bool playing, stopsAfterFade;
		int loop;

		internal StreamSound(float volume) { baseVolume = volume; }

		/// <summary>loop: -1 = forever, 0 = once.</summary>
		public void Play(int loop)
		{
			playing = true;
			this.loop = loop;
		}

		public void Stop()
		{
			playing = false;
			speed = 0;
		}

		/// <summary>From silence to volume in seconds.</summary>
		public void FadeIn(float seconds, float volume = 1)
		{
			this.volume = 0;
			Fade(volume, seconds, false);
		}

		/// <summary>To silence in seconds, then stop.</summary>
		public void FadeOut(float seconds)
		{
			Fade(0, seconds, true);
		}

		/// <summary>Loop points in seconds.</summary>
		public void SetLoop(float loopStart, float loopEnd)
		{
			this.loopStart = loopStart;
			this.loopEnd = loopEnd;
		}

		public void SetVolume(float volume)
		{
			this.volume = target = volume;
			speed = 0;
		}

		void Fade(float to, float seconds, bool stops)
		{
			target = to;
			stopsAfterFade = stops;
			speed = seconds > 0 ? Math.Abs(to - volume) / seconds : float.PositiveInfinity;
		}

		internal void Step(float seconds)
		{
			if (speed == 0) return;
			float d = speed * seconds;
			volume = Math.Abs(target - volume) <= d ? target : volume + Math.Sign(target - volume) * d;
			if (volume != target) return;
			speed = 0;
			if (stopsAfterFade) playing = false;
		}
	}
}
