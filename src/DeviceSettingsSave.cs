using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

/// <summary>
/// User preferences that belong to the device rather than the player/campaign,
/// stored as one flat list of key/value entries.
/// </summary>
[Serializable]
public class SettingEntry
{
    public string Key;     // e.g. "UI.Volume.Music"
    /// <summary>
    /// Values are stored as text, so numeric settings must be parsed on read.
    /// </summary>
    public string Value;
}

[Serializable]
public class DeviceSettingsSave
{
    /// <summary>
    /// Nothing here stops two entries from sharing one Key.
    /// </summary>
    public List<SettingEntry> Entries;
}
