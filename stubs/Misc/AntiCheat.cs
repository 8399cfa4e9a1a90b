// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat): the obscured value types the game keeps
// its sensitive numbers in, and ObscuredPrefs over PlayerPrefs. The values are kept XOR-masked with a
// per-value key, so a memory scan does not find the plain number; behaviour is that of the plain type:
// ++, +=, comparisons and arithmetic come through the implicit conversions to and from it.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	// The game imports this namespace but uses none of its detectors.
	internal static class DetectorsNamespace
	{
	}
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal static class ObscuredKeys
	{
		private static readonly System.Random random = new System.Random();

		public static long NewKey()
		{
			lock (random)
			{
				return random.NextInt64();
			}
		}
	}

	/// <summary>
	/// The toolkit's obscured types can report a changed value to its cheating detector when that
	/// detector runs; this struct and the others below have no such check and only keep the number
	/// masked.
	/// </summary>
	[Serializable]
	public struct ObscuredLong
	{
		private long key;
		private long hidden;

		public ObscuredLong(long value)
		{
			key = ObscuredKeys.NewKey();
			hidden = value ^ key;
		}

		public long GetDecrypted()
		{
			return hidden ^ key;
		}

		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.GetDecrypted(); }

		public bool Equals(ObscuredLong other) { return GetDecrypted() == other.GetDecrypted(); }
		public override bool Equals(object obj) { return obj is ObscuredLong && Equals((ObscuredLong)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}

	[Serializable]
	public struct ObscuredInt
	{
		private int key;
		private int hidden;

		public ObscuredInt(int value)
		{
			key = (int)ObscuredKeys.NewKey();
			hidden = value ^ key;
		}

		public int GetDecrypted()
		{
			return hidden ^ key;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.GetDecrypted(); }

		public bool Equals(ObscuredInt other) { return GetDecrypted() == other.GetDecrypted(); }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}

	[Serializable]
	public struct ObscuredFloat
	{
		private int key;
		private int hidden;

		public ObscuredFloat(float value)
		{
			key = (int)ObscuredKeys.NewKey();
			hidden = BitConverter.SingleToInt32Bits(value) ^ key;
		}

		public float GetDecrypted()
		{
			return BitConverter.Int32BitsToSingle(hidden ^ key);
		}

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.GetDecrypted(); }

		public bool Equals(ObscuredFloat other) { return GetDecrypted().Equals(other.GetDecrypted()); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}

	[Serializable]
	public struct ObscuredBool
	{
		private byte key;
		private byte hidden;

		public ObscuredBool(bool value)
		{
			key = (byte)(ObscuredKeys.NewKey() | 1);
			hidden = (byte)((value ? 1 : 0) ^ key);
		}

		public bool GetDecrypted()
		{
			// The default struct (key 0, hidden 0) reads as false.
			return (hidden ^ key) == 1;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.GetDecrypted(); }

		public bool Equals(ObscuredBool other) { return GetDecrypted() == other.GetDecrypted(); }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}

	/// <summary>
	/// A string kept masked; a default (or null-made) value reads back as null, like a string field.
	/// </summary>
	[Serializable]
	public struct ObscuredString
	{
		private char key;
		private char[] hidden;

		public ObscuredString(string value)
		{
			key = (char)(ObscuredKeys.NewKey() & 0xFFFF);
			if (value == null)
			{
				hidden = null;
				return;
			}
			hidden = new char[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				hidden[i] = (char)(value[i] ^ key);
			}
		}

		public string GetDecrypted()
		{
			if (hidden == null)
			{
				return null;
			}
			char[] plain = new char[hidden.Length];
			for (int i = 0; i < hidden.Length; i++)
			{
				plain[i] = (char)(hidden[i] ^ key);
			}
			return new string(plain);
		}

		public static implicit operator ObscuredString(string value) { return new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value.GetDecrypted(); }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return a.GetDecrypted() == b.GetDecrypted(); }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return a.GetDecrypted() != b.GetDecrypted(); }
		public static bool operator ==(ObscuredString a, string b) { return a.GetDecrypted() == b; }
		public static bool operator !=(ObscuredString a, string b) { return a.GetDecrypted() != b; }
		public static bool operator ==(string a, ObscuredString b) { return a == b.GetDecrypted(); }
		public static bool operator !=(string a, ObscuredString b) { return a != b.GetDecrypted(); }

		public bool Equals(ObscuredString other) { return GetDecrypted() == other.GetDecrypted(); }
		public override bool Equals(object obj)
		{
			if (obj is ObscuredString)
			{
				return Equals((ObscuredString)obj);
			}
			return obj is string && (string)obj == GetDecrypted();
		}
		public override int GetHashCode() { string s = GetDecrypted(); return s == null ? 0 : s.GetHashCode(); }
		public override string ToString() { return GetDecrypted(); }
	}

	/// <summary>
	/// PlayerPrefs with the same keys; bools are stored as ints 0/1.
	/// </summary>
	public static class ObscuredPrefs
	{
		/// <summary>
		/// The toolkit's ObscuredPrefs encrypts keys and values before storing them; these calls
		/// pass key and value to PlayerPrefs unchanged, so the stored data is plain and shares its
		/// entries with direct PlayerPrefs calls under the same key.
		/// </summary>
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static void Save() { PlayerPrefs.Save(); }

		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
		public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
		public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
		public static bool GetBool(string key, bool defaultValue = false) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0; }
		public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
	}
}
