/*
 * Serializable record pairing two character ids with a kerning amount; it holds no logic.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BitmapCharKerning {
    public int FirstChar;
    public int SecondChar;
    public float Amount;
}
