// Stand-in for the Unity engine: AudioClip (blank placeholders with a length) and AudioSource
// (no sound; it plays for the clip's length in game time).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		// Stand-in only: a silent clip of the given length in seconds (a scene's sound asset).
		public static AudioClip CreateBlank(string name, float length)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = length;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool mute;
		public float pitch = 1f;
		float volumeValue = 1f;

		// The main clip: Time.time when it (re)started; null when stopped.
		float? playStart;
		float pausedAt = -1f;
		// One shots sound over the main clip; the last one ends at this time.
		float oneShotsEnd;

		public float volume
		{
			get { return volumeValue; }
			set { volumeValue = Mathf.Clamp01(value); }
		}

		float Rate { get { return System.Math.Abs(pitch); } }

		float Elapsed
		{
			get { return playStart == null ? 0f : ((pausedAt >= 0f ? pausedAt : Time.time) - playStart.Value) * Rate; }
		}

		public bool isPlaying
		{
			get
			{
				if (!isActiveAndEnabled)
				{
					return false;
				}
				bool main = playStart != null && pausedAt < 0f && clip != null && (loop || Elapsed < clip.length);
				return main || Time.time < oneShotsEnd;
			}
		}

		// The position in the main clip, in seconds.
		public float time
		{
			get
			{
				if (clip == null || playStart == null || clip.length <= 0f)
				{
					return 0f;
				}
				float t = Elapsed;
				return loop ? t % clip.length : Mathf.Min(t, clip.length);
			}
		}

		public void Play()
		{
			if (clip == null || !isActiveAndEnabled)
			{
				return;
			}
			playStart = Time.time;
			pausedAt = -1f;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			PlayOneShot(oneShot, 1f);
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot == null || !isActiveAndEnabled || Rate == 0f)
			{
				return;
			}
			oneShotsEnd = Mathf.Max(oneShotsEnd, Time.time + oneShot.length / Rate);
		}

		public void Stop()
		{
			playStart = null;
			pausedAt = -1f;
			oneShotsEnd = 0f;
		}

		public void Pause()
		{
			if (playStart != null && pausedAt < 0f)
			{
				pausedAt = Time.time;
			}
		}
	}
}
