using System.Linq;
using Xunit;

namespace Tests
{
    // Jobs whose members the first commit left empty while their callers rely on them.
    public class GapTests
    {
        const string Entries = "Canvas/RootMenu/Entries/Buttons/";

        [Fact]
        public void ReloadingTheSceneForAnotherCampaignReportsTheHandlersSweptOffDestroyedObjects()
        {
            using var player = new Player();
            // A second campaign opened over the first, left for the root menu, reloads DungeonScene: the sweep drops
            // the static event handlers whose objects went with the old scene and logs which.
            var output = player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(new[] {
                "click " + Entries + "NewCampaign", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2",
                "click Canvas/MainMenu/Hub/LeaveCampaign", "wait 1",
                "click " + Entries + "NewCampaign", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2" }).ToArray());

            Assert.Contains("CAMPAIGN : reloading DungeonScene to open", output);
            Assert.Matches(@"STATIC_EVENT_SWEEPER : unloading DungeonScene left \d+ handler\(s\) on destroyed objects: .*"
                + @"GameEventDispatcher\.OnGameStart <- ExperienceManager\.OnGameStart", output);
        }
    }
}
