using System.Collections.Generic;
using Enums;
using Game.Save;
using Helpers;

namespace Encounters
{
    /// <summary>
    /// Decisions the encounter system has already committed this run, per entity: how many on the
    /// current dungeon level and how many over the whole run, and the turn the latest one was
    /// spawned on.
    ///
    /// This is memory of decisions, not of maths. It exists so a director rule can react to what was
    /// decided already rather than to what the chance table says about the next roll.
    ///
    /// Floor counts are cleared by Reset or ResetFloorCounts; run counts survive ResetFloorCounts.
    /// </summary>
    public class EncounterSpawnLedger
    {
        // ***************
        // === Nested types ===
        // ***************

        private class Entry
        {
            /// <summary>
            /// Cleared by ResetFloorCounts and Reset; RunCount is cleared only by Reset.
            /// </summary>
            public int FloorCount;
            public int RunCount;
            public int LastSpawnTurn;
        }

        // ***************
        // === Variables ===
        // ***************

        private readonly Dictionary<GameEntityId, Entry> _entries = new Dictionary<GameEntityId, Entry>();
        /// <summary>
        /// Returned as the last relevant turn when no watched entity has a recorded spawn.
        /// </summary>
        private int _originTurn;

        // ***************
        // === Properties ===
        // ***************

        /// <summary>
        /// The turn the current floor was entered on: the zero point a drought built from this
        /// ledger measures from. A turn with no watched spawn anywhere counts as this long ago.
        /// </summary>
        public int OriginTurn => _originTurn;

        // ***************
        // === Methods ===
        // ***************

        /// <summary>
        /// New floor: every entry is dropped, and the origin turn is the turn the floor was
        /// entered on - not zero. A drought measured from zero would read every turn played before
        /// as already expired.
        /// </summary>
        public void Reset(int originTurn)
        {
            // Reset drops run counts as well, because it clears the entries entirely.
            _entries.Clear();
            _originTurn = originTurn;
        }

        /// <summary>
        /// This floor's counts go back to nothing. Run counts are left alone.
        /// </summary>
        public void ResetFloorCounts()
        {
            foreach (Entry entry in _entries.Values)
            {
                entry.FloorCount = 0;
            }
        }

        /// <summary>
        /// Records a roll that ended in a spawn, and the turn it was committed on.
        /// </summary>
        public void Record(GameEntityId entityId, int gameTurn)
        {
            // NONE is never recorded, so it cannot collect counts or a spawn turn.
            if (entityId == GameEntityId.NONE)
            {
                return;
            }

            if (!_entries.TryGetValue(entityId, out Entry entry))
            {
                entry = new Entry();
                _entries.Add(entityId, entry);
            }

            entry.FloorCount++;
            entry.RunCount++;
            // Overwritten, not compared, so recording an older turn after a newer one moves the
            // latest turn back.
            entry.LastSpawnTurn = gameTurn;
        }

        public int GetFloorCount(GameEntityId entityId)
        {
            return _entries.TryGetValue(entityId, out Entry entry) ? entry.FloorCount : 0;
        }

        public int GetRunCount(GameEntityId entityId)
        {
            return _entries.TryGetValue(entityId, out Entry entry) ? entry.RunCount : 0;
        }

        /// <summary>
        /// False if the entity has never been committed: "never" and "turn 0" must not look alike
        /// to a reaction that asks how long ago something last happened.
        /// </summary>
        public bool TryGetLastSpawnTurn(GameEntityId entityId, out int gameTurn)
        {
            gameTurn = 0;

            if (!_entries.TryGetValue(entityId, out Entry entry))
            {
                return false;
            }

            gameTurn = entry.LastSpawnTurn;
            return true;
        }

        /// <summary>
        /// Combined over a whole family.
        /// </summary>
        public int GetFloorCount(EntityFamilyTypeEnum family)
        {
            int total = 0;

            // A family query walks every entry and resolves each id's family, so its cost grows
            // with the number of distinct entities recorded.
            foreach (KeyValuePair<GameEntityId, Entry> pair in _entries)
            {
                if (IsInFamily(pair.Key, family))
                {
                    total += pair.Value.FloorCount;
                }
            }

            return total;
        }

        public int GetRunCount(EntityFamilyTypeEnum family)
        {
            int total = 0;

            foreach (KeyValuePair<GameEntityId, Entry> pair in _entries)
            {
                if (IsInFamily(pair.Key, family))
                {
                    total += pair.Value.RunCount;
                }
            }

            return total;
        }

        /// <summary>
        /// False if no member of the family was ever committed, the same as its individual test.
        /// </summary>
        public bool TryGetLastSpawnTurn(EntityFamilyTypeEnum family, out int gameTurn)
        {
            bool found = false;
            gameTurn = 0;

            foreach (KeyValuePair<GameEntityId, Entry> pair in _entries)
            {
                if (!IsInFamily(pair.Key, family))
                {
                    continue;
                }

                // The first member's turn is always taken, even turn 0; after that only later
                // turns replace it.
                if (!found || pair.Value.LastSpawnTurn > gameTurn)
                {
                    gameTurn = pair.Value.LastSpawnTurn;
                }

                found = true;
            }

            return found;
        }

        private static bool IsInFamily(GameEntityId entityId, EntityFamilyTypeEnum family)
        {
            return GameEntityHelper.TryGetFamily(entityId, out EntityFamilyTypeEnum entityFamily) && entityFamily == family;
        }

        /// <summary>
        /// Save-side capture. Iterates in ascending entity-id order rather than Dictionary
        /// insertion order, so the saved order does not depend on which entity spawned first.
        /// </summary>
        public EncounterSpawnLedgerSnapshot CaptureSnapshot()
        {
            EncounterSpawnLedgerSnapshot snapshot = new EncounterSpawnLedgerSnapshot
            {
                Recorded = true,
                OriginTurn = _originTurn,
            };

            List<GameEntityId> ids = new List<GameEntityId>(_entries.Keys);
            // Sorting relies on GameEntityId being comparable.
            ids.Sort();

            foreach (GameEntityId id in ids)
            {
                Entry entry = _entries[id];
                snapshot.Entries.Add(new EncounterSpawnEntry
                {
                    EntityId = id,
                    FloorCount = entry.FloorCount,
                    RunCount = entry.RunCount,
                    LastSpawnTurn = entry.LastSpawnTurn,
                });
            }

            return snapshot;
        }

        /// <summary>
        /// Save-side restore. A missing or unrecorded snapshot restores an empty ledger whose
        /// origin is restoredTurn.
        /// </summary>
        public void ApplySnapshot(EncounterSpawnLedgerSnapshot snapshot, int restoredTurn)
        {
            if (snapshot == null || !snapshot.Recorded)
            {
                // An empty ledger starting at the restored turn means a drought starts counting
                // from the load, not from zero.
                Reset(restoredTurn);
                return;
            }

            Reset(snapshot.OriginTurn);

            foreach (EncounterSpawnEntry saved in snapshot.Entries)
            {
                // NONE entries are dropped, matching Record, which never creates one.
                if (saved.EntityId == GameEntityId.NONE)
                {
                    continue;
                }

                // The indexer overwrites, so duplicate ids in a snapshot keep only the last one.
                _entries[saved.EntityId] = new Entry
                {
                    FloorCount = saved.FloorCount,
                    RunCount = saved.RunCount,
                    LastSpawnTurn = saved.LastSpawnTurn,
                };
            }
        }
    }
}
