using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // The root menu tree's page stack, driven as the game drives it: MenuManager shows the root tree at boot, Load
    // pushes the campaign list over the entries page, and the list's Back pops it.
    public class MenuTests
    {
        const string Id = "0123456789abcdef0123456789abcdef";

        [Fact]
        public void PushedPageIsOnTopAndPoppingItShowsTheInitialPageAgain()
        {
            using var player = new Player();
            // A campaign from an earlier session, so the entries offer Load.
            Directory.CreateDirectory(Path.Combine(player.DataPath, "campaigns", Id));
            File.WriteAllText(Path.Combine(player.DataPath, "campaigns", Id, "accountData.json"),
                "{\"VersionMajor\": 1, \"CampaignId\": \"" + Id + "\", \"SlotIndex\": 1, \"GuildName\": \"Ironhold\", \"GuildLevel\": 1}");
            File.WriteAllText(Path.Combine(player.DataPath, "campaigns", "index.json"),
                "{\"Version\": 1, \"LastUsedCampaignId\": \"" + Id + "\", \"Campaigns\": [{\"CampaignId\": \"" + Id + "\", \"Slot\": 1, \"GuildName\": \"Ironhold\", \"PrestigeLevel\": 1}]}");

            var screens = player.Play(new[] { "wait 3" }.Concat(Player.Welcome).Concat(new[] { "screen", "click Canvas/RootMenu/Entries/Buttons/LoadCampaign",
                "screen", "click Canvas/RootMenu/CampaignList/Back", "screen" }).ToArray()).Split("Screen texts:").Skip(1).ToArray();

            Assert.Equal(3, screens.Length);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/Continue/Summary: Ironhold · Prestige 1", screens[0]);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/LoadCampaign/Label: Load campaign", screens[0]);
            Assert.DoesNotContain("Canvas/RootMenu/CampaignList", screens[0]);

            Assert.Contains("Canvas/RootMenu/CampaignList/Title: Load a campaign", screens[1]);
            Assert.Contains("Canvas/RootMenu/CampaignList/Rows/CampaignSlotRow(Clone)/Filled/Guild: Ironhold", screens[1]);
            Assert.DoesNotContain("Canvas/RootMenu/Entries", screens[1]);

            Assert.Contains("Canvas/RootMenu/Entries/Buttons/LoadCampaign/Label: Load campaign", screens[2]);
            Assert.DoesNotContain("Canvas/RootMenu/CampaignList", screens[2]);
        }
    }
}
