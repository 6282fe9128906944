using System;

/// <summary>
/// One row of <see cref="AccountDataSave.LastSelectedTabs"/>: which tab of a
/// tab group was last shown.
/// </summary>
[Serializable]
public class TabSelectionEntry
{
    /// <summary>
    /// Matched by string, so renaming a group or tab loses the saved choice.
    /// </summary>
    public string GroupKey;
    public string TabId;
}
