using Enums;

/// <summary>
/// One entry of the per-card level list (Dictionary&lt;CardId,int&gt; isn't JSON-serializable
/// by JsonUtility).
/// </summary>
[System.Serializable]
public class CardLevelEntry
{
    /// <summary>
    /// Nothing here stops the same CardId from appearing twice.
    /// </summary>
    public CardId Id;
    public int Level;
}
