/*
 * Saves byte, int and float arrays in PlayerPrefs as Base64 strings. Each int or float is packed
 * into four little-endian bytes, so the stored text does not depend on the machine's byte order.
 * Each getter reverses its setter by way of GetByteArray.
 */
using System;
using System.Buffers.Binary;
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetByteArray(string key, byte[] values)
    {
        PlayerPrefs.SetString(key, Convert.ToBase64String(values));
    }

    /// <summary>The stored bytes; an empty array when the key is missing.</summary>
    public static byte[] GetByteArray(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return new byte[0];
        }
        return Convert.FromBase64String(PlayerPrefs.GetString(key));
    }

    public static void SetIntArray(string key, int[] values)
    {
        // Each value takes four bytes, so three ints give 12 bytes, stored as 16 Base64
        // characters.
        byte[] bytes = new byte[values.Length * 4];
        for (int i = 0; i < values.Length; i++)
        {
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(i * 4), values[i]);
        }
        SetByteArray(key, bytes);
    }

    /// <summary>The stored ints; an empty array when the key is missing.</summary>
    public static int[] GetIntArray(string key)
    {
        byte[] bytes = GetByteArray(key);
        // Integer division drops a trailing partial value, so 10 stored bytes read back as 2 ints.
        int[] values = new int[bytes.Length / 4];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(i * 4));
        }
        return values;
    }

    public static void SetFloatArray(string key, float[] values)
    {
        byte[] bytes = new byte[values.Length * 4];
        for (int i = 0; i < values.Length; i++)
        {
            BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(i * 4), values[i]);
        }
        SetByteArray(key, bytes);
    }

    /// <summary>
    /// The stored floats, bit for bit; when the key is missing, `defaultSize` copies of
    /// `defaultValue`.
    /// </summary>
    public static float[] GetFloatArray(string key, float defaultValue, int defaultSize)
    {
        float[] values;
        if (!PlayerPrefs.HasKey(key))
        {
            values = new float[defaultSize];
            for (int i = 0; i < defaultSize; i++)
            {
                values[i] = defaultValue;
            }
            return values;
        }
        // The defaults apply only to a missing key, and a key holding an empty string gives an
        // empty array.
        byte[] bytes = GetByteArray(key);
        values = new float[bytes.Length / 4];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(i * 4));
        }
        return values;
    }
}
