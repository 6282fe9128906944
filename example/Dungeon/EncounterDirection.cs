// The encounter director as DungeonScene holds it on the run's services, and the rules the Crypt adds to it. The
// scene's rule: a chest rolled while another lies unopened on the board comes as a loot bag. The Crypt's: a pile of
// red crystals rolled while the player carries red crystals comes as gold coins; and, over a whole tile, once two
// turns have gone by without gold coins, a random spawner of the next tile built gets them (an empty one first).
using System.Collections.Generic;
using Encounters;
using Enums;
using Game;
using UnityEngine;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class EncounterDirection
    {
        public static void Build(Transform board)
        {
            var lootBag = Pack("LootBag");
            var coins = Pack("Coins");

            var scene = Node("EncounterDirector", board.Find("Services"), typeof(EncounterDirector), typeof(EncounterDirectorProcessorGlobalPresence));
            var presence = Get<EncounterDirectorProcessorGlobalPresence>(scene);
            Substitution(presence, GameEntityId.CHEST_SMALL, lootBag);
            Set(presence, "_countPlayerInventory", false);
            Set(Get<EncounterDirector>(scene), "_encounterDirectorProcessors", new EncounterDirectorProcessor[] { presence });

            var crypt = board.Find("Crypt");
            var rules = Node("EncounterDirector", crypt, typeof(EncounterDirectorProcessorPlayerInventory), typeof(EncounterDirectorProcessorDensity));
            var inventory = Get<EncounterDirectorProcessorPlayerInventory>(rules);
            Substitution(inventory, GameEntityId.RED_CRYSTALS, coins);
            Get<GameSetupData>(crypt.gameObject).EncounterDirectorProcessors.Add(inventory);

            var density = Get<EncounterDirectorProcessorDensity>(rules);
            Set(density, "_watchedEntityIds", new List<GameEntityId> { GameEntityId.GOLD_COIN });
            Set(density, "_maxTurns", 2);
            Set(density, "_coverEncounters", new List<EncounterDefinition> { coins });
            Get<GameSetupData>(crypt.gameObject).EncounterDirectorTileProcessors.Add(density);
        }

        static EncounterDefinition Pack(string name) =>
            Assets.Load<GameObject>("Assets/Encounters/Packs/" + name + ".json").GetComponent<EncounterDefinition>();

        // One held or lying on the board already is enough for the substitution, almost surely.
        static void Substitution(EncounterDirectorProcessorPlayerInventory processor, GameEntityId target, EncounterDefinition alternative)
        {
            Set(processor, "_targetGameEntityId", target);
            Set(processor, "_substitutionCurve", AnimationCurve.Linear(0, 0, 1, 0.99f));
            Set(processor, "_alternativeEncounter", alternative);
        }
    }
}
