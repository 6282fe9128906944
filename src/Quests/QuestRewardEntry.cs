/*
 * Serializable pair of an item id and an amount, set in the inspector and read through properties.
 */
using Enums;
using Inventory;

namespace Quests
{
    [System.Serializable]
    public struct QuestRewardEntry
    {
        public ItemId ItemId => _itemId;
        public int Amount => _amount;

        [UnityEngine.SerializeField] private Enums.ItemId _itemId;
        [UnityEngine.SerializeField] private int _amount;
    }
}
