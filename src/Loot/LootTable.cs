/*
 * Component that gives an entity its loot. Transferred loot, once received, is returned as it is.
 * Otherwise a root override set at runtime takes priority over the serialized root, and the chosen
 * tree starts from an empty list. ApplyRootOverride adds the component when it is missing, with
 * trigger availability and transfer both off, and installs the override.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

namespace Loot
{
    public class LootTable : MonoBehaviour
    {
        [SerializeField] private LootTableBase _lootTableRoot;
        [SerializeField] private bool _availableOnTrigger = true;
        [SerializeField] private bool _transferOnSuccessiveEncounter = false;

        private List<LootLeafData> _transferredLoot;
        private LootTableBase _rootOverride;

        public bool AvailableOnTrigger => _availableOnTrigger;

        public bool TransferOnSuccessiveEncounter => _transferOnSuccessiveEncounter;

        /// <summary>
        /// Keeps a reference to the caller's list, so every later GetLoot returns that same list
        /// object; passing null lets the tree roll again.
        /// </summary>
        public void ReceiveTransferredLoot(List<LootLeafData> loot)
        {
            _transferredLoot = loot;
        }

        public List<LootLeafData> TransferredLoot => _transferredLoot;

        public void SetRootOverride(LootTableBase root)
        {
            _rootOverride = root;
        }

        public LootTableBase RootOverride => _rootOverride;

        public static LootTable ApplyRootOverride(GameObject entity, LootTableBase root)
        {
            if (!entity.TryGetComponent<LootTable>(out var lootTable))
            {
                lootTable = entity.AddComponent<LootTable>();
                lootTable._availableOnTrigger = false;
                lootTable._transferOnSuccessiveEncounter = false;
            }

            lootTable.SetRootOverride(root);
            return lootTable;
        }

        /// <summary>
        /// While transferred loot is set, the tree is not rolled at all.
        /// </summary>
        public List<LootLeafData> GetLoot(int level)
        {
            if (_transferredLoot != null)
            {
                return _transferredLoot;
            }

            LootTableBase root = _rootOverride != null ? _rootOverride : _lootTableRoot;
            if (root == null)
            {
                return new List<LootLeafData>();
            }

            return root.GetLoot(new List<LootLeafData>(), level);
        }
    }
}
