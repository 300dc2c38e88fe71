/*
 * Stores vectors, quaternions and int arrays in PlayerPrefs as one string each, numbers joined by
 * ';' and written and parsed with the invariant culture, so a save reads back the same under any
 * locale. Each getter splits and parses the string that the matching setter formatted and joined.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Values kept in PlayerPrefs as one string under the key, numbers separated by ';'.
/// </summary>
public static class PlayerPrefsX {
	public static Vector3 GetVector3(string key) {
		float[] values = GetFloats(key, 3);
		return new Vector3(values[0], values[1], values[2]);
	}
	public static void SetVector3(string key, Vector3 value) {
		SetFloats(key, value.x, value.y, value.z);
	}
	public static Quaternion GetQuaternion(string key) {
		float[] values = GetFloats(key, 4);
		return new Quaternion(values[0], values[1], values[2], values[3]);
	}
	public static void SetQuaternion(string key, Quaternion value) {
		SetFloats(key, value.x, value.y, value.z, value.w);
	}
	public static int[] GetIntArray(string key) {
		// A missing or empty value gives an empty array; a part that is not an integer makes
		// int.Parse throw.
		string[] parts = PlayerPrefs.GetString(key).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		int[] values = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++) {
			values[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
		}
		return values;
	}
	public static void SetIntArray(string key, int[] value) {
		string[] parts = new string[value.Length];
		for (int i = 0; i < value.Length; i++) {
			parts[i] = value[i].ToString(CultureInfo.InvariantCulture);
		}
		PlayerPrefs.SetString(key, string.Join(";", parts));
	}

	static float[] GetFloats(string key, int count) {
		float[] values = new float[count];
		string[] parts = PlayerPrefs.GetString(key).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		// Only the first count parts are read and any extra ones are ignored; missing parts stay
		// 0, so "1;2" read as three floats gives 1, 2, 0.
		for (int i = 0; i < count && i < parts.Length; i++) {
			values[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
		}
		return values;
	}

	static void SetFloats(string key, params float[] values) {
		string[] parts = new string[values.Length];
		for (int i = 0; i < values.Length; i++) {
			// The "R" round-trip format keeps each float exact through a save and a load.
			parts[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
		}
		PlayerPrefs.SetString(key, string.Join(";", parts));
	}
}
