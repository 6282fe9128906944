/*
 * Serializable string key with an integer value, listed in the account save.
 */
using UnityEngine;

[System.Serializable]
public class PropertyEntry
{
    public string Key;
    public int Value;
}
