// Stand-in for iTween (the free tweening library): MoveTo, ScaleTo, ValueTo, AudioTo, Stop and Hash.
// Each tween is an iTween component added to the tweened object; it runs over game time in Update
// with its ease, and calls "onupdate" / "oncomplete" by SendMessage on their targets (by default the
// tweened object). Argument names are matched without regard to case ("easeType" = "easetype").
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only three of iTween's ease types exist in this stub, so a string "easetype" naming any
	/// other, such as "easeInQuad", makes Enum.Parse throw in Launch where iTween would run the
	/// tween.
	/// </summary>
	public enum EaseType
	{
		linear,
		easeInOutQuad,
		easeOutExpo
	}

	private enum Kind
	{
		Move,
		Scale,
		Value,
		Audio
	}

	private Kind kind;
	private Hashtable args;
	private float duration;
	private float delay;
	private EaseType ease = EaseType.easeOutExpo;
	private float elapsed;
	private bool started;
	private bool finished;

	// Move and scale: the vector from where the tween starts to where it ends.
	private Vector3 fromVector;
	private Vector3 toVector;
	private bool isLocal;
	// Value: one of float, Vector3, Color.
	private object fromValue;
	private object toValue;
	// Audio.
	private AudioSource audioSource;
	private float fromVolume;
	private float toVolume;
	private float fromPitch;
	private float toPitch;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[(string)args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args);
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Value, args);
	}

	public static void AudioTo(GameObject target, float volume, float pitch, float time)
	{
		AudioTo(target, Hash("volume", volume, "pitch", pitch, "time", time));
	}

	public static void AudioTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Audio, args);
	}

	/// <summary>
	/// Removes every tween running on target; their callbacks never come.
	/// </summary>
	public static void Stop(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.finished = true;
			Destroy(tween);
		}
	}

	private static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		if (target == null)
		{
			return;
		}
		// Copied so that names match without regard to case whoever made the table.
		Hashtable table = new Hashtable();
		foreach (DictionaryEntry entry in args)
		{
			table[entry.Key.ToString()] = entry.Value;
		}
		args = table;
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		// Only "time" sets the length here: iTween's "speed" is not read, and neither are
		// "looptype" nor "ignoretimescale", so every tween plays once, in scaled game time.
		tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		if (args.ContainsKey("easetype"))
		{
			object easeArg = args["easetype"];
			tween.ease = easeArg is EaseType ? (EaseType)easeArg : (EaseType)Enum.Parse(typeof(EaseType), easeArg.ToString(), true);
		}
		tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
	}

	void Update()
	{
		if (finished)
		{
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay)
		{
			return;
		}
		if (!started)
		{
			// iTween's "onstart" callback is never sent by this stub; the tween just takes its
			// start values.
			started = true;
			Begin();
		}
		float t = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
		Apply(Ease(t));
		if (t >= 1f)
		{
			finished = true;
			Call("oncomplete", "oncompletetarget", args.ContainsKey("oncompleteparams") ? args["oncompleteparams"] : null);
			Destroy(this);
		}
	}

	// The start values are taken when the tween begins (after its delay).
	private void Begin()
	{
		Transform self = transform;
		switch (kind)
		{
			case Kind.Move:
				fromVector = isLocal ? self.localPosition : self.position;
				toVector = TargetVector(fromVector, "position");
				break;
			case Kind.Scale:
				fromVector = self.localScale;
				toVector = TargetVector(fromVector, "scale");
				break;
			case Kind.Value:
				fromValue = args["from"];
				toValue = args["to"];
				break;
			case Kind.Audio:
				audioSource = args.ContainsKey("audiosource") ? (AudioSource)args["audiosource"] : GetComponent<AudioSource>();
				if (audioSource != null)
				{
					fromVolume = audioSource.volume;
					fromPitch = audioSource.pitch;
				}
				toVolume = args.ContainsKey("volume") ? Convert.ToSingle(args["volume"]) : fromVolume;
				toPitch = args.ContainsKey("pitch") ? Convert.ToSingle(args["pitch"]) : fromPitch;
				break;
		}
	}

	private Vector3 TargetVector(Vector3 current, string whole)
	{
		Vector3 result = current;
		if (args.ContainsKey(whole))
		{
			object value = args[whole];
			result = value is Transform ? (whole == "scale" ? ((Transform)value).localScale : ((Transform)value).position) : (Vector3)value;
		}
		if (args.ContainsKey("x"))
		{
			result.x = Convert.ToSingle(args["x"]);
		}
		if (args.ContainsKey("y"))
		{
			result.y = Convert.ToSingle(args["y"]);
		}
		if (args.ContainsKey("z"))
		{
			result.z = Convert.ToSingle(args["z"]);
		}
		return result;
	}

	private void Apply(float e)
	{
		switch (kind)
		{
			case Kind.Move:
				Vector3 position = fromVector + (toVector - fromVector) * e;
				if (isLocal)
				{
					transform.localPosition = position;
				}
				else
				{
					transform.position = position;
				}
				break;
			case Kind.Scale:
				transform.localScale = fromVector + (toVector - fromVector) * e;
				break;
			case Kind.Value:
				object value;
				if (toValue is Vector3)
				{
					Vector3 fromV = (Vector3)fromValue;
					value = fromV + ((Vector3)toValue - fromV) * e;
				}
				else if (toValue is Color)
				{
					Color a = (Color)fromValue;
					Color b = (Color)toValue;
					value = new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
				}
				else
				{
					float from = Convert.ToSingle(fromValue);
					value = from + (Convert.ToSingle(toValue) - from) * e;
				}
				Call("onupdate", "onupdatetarget", value);
				return;
			case Kind.Audio:
				if (audioSource != null)
				{
					audioSource.volume = fromVolume + (toVolume - fromVolume) * e;
					audioSource.pitch = fromPitch + (toPitch - fromPitch) * e;
				}
				break;
		}
		// Move, scale and audio tweens send onupdate with no argument in this stub, because
		// "onupdateparams", which iTween passes along, is never read.
		Call("onupdate", "onupdatetarget", null);
	}

	private void Call(string nameKey, string targetKey, object value)
	{
		if (!args.ContainsKey(nameKey))
		{
			return;
		}
		GameObject receiver = args.ContainsKey(targetKey) ? (GameObject)args[targetKey] : gameObject;
		if (receiver == null)
		{
			return;
		}
		string method = args[nameKey].ToString();
		if (value != null)
		{
			receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			receiver.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
	}

	private float Ease(float t)
	{
		switch (ease)
		{
			case EaseType.linear:
				return t;
			case EaseType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
			default:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		}
	}
}
