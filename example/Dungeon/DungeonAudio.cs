// DungeonScene's sound: the SoundBoard's cues, the music (a MenuMusic on the root and main menu trees with the menu
// track, and one on the in-game menu tree with the run's track) and the buttons' cues: the root menu's entries play
// their hover and click cues, and the in-game menu's Pause button has an EventTrigger that plays the SoundBoard's hover
// cue. Each clip plays through its group of MainAudioMixer (Music, Tile or Ui), whose volume the settings set.
using Sound;
using UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class DungeonAudio
    {
        public static void Build(GameObject canvas, SoundBoard board)
        {
            Set(board, "_dungeonTileRotationCue", Cue("TileRotation", "Tile"));
            Set(board, "_dungeonTilePlacedCue", Cue("TilePlaced", "Tile"));
            Set(board, "_dungeonTileMovedCue", Cue("TileMoved", "Tile"));
            Set(board, "_playerCardHandResetCue", Cue("HandReset", "Tile"));
            Set(board, "_uiButtonOverCue", Cue("ButtonOver", "Ui"));

            Music(canvas.transform.Find("RootMenu"), "MenuTheme");
            Music(canvas.transform.Find("MainMenu"), "MenuTheme");
            Music(canvas.transform.Find("InGameMenu"), "RunTheme");

            foreach (var entry in canvas.transform.Find("RootMenu/Entries").GetComponentsInChildren<Button>(true))
            {
                var player = entry.gameObject.AddComponent<ButtonAudioSourcePlayer>();
                Set(player, "_button", entry);
                Set(player, "_onClickCue", Cue("ButtonClick", "Ui"));
                Set(player, "_onEnterCue", Cue("ButtonOver", "Ui"));
            }

            var hover = new EventTrigger.Entry();
            hover.callback.AddListener(board.PlayUIButtonOverSound);
            canvas.transform.Find("InGameMenu/Run/Pause").gameObject.AddComponent<EventTrigger>().triggers.Add(hover);
        }

        // A cue of the clip Assets/Audio/<clip>, through the mixer group Assets/Audio/Groups/<group>.
        public static SoundCue Cue(string clip, string group) =>
            new SoundCue { Clip = Assets.Load<AudioClip>($"Assets/Audio/{clip}.json"), MixerGroup = Group(group) };

        static void Music(Transform menu, string clip)
        {
            var track = new MusicTrack { Clip = Assets.Load<AudioClip>($"Assets/Audio/{clip}.json"), MixerGroup = Group("Music") };
            Set(menu.gameObject.AddComponent<MenuMusic>(), "_track", track);
        }

        static AudioMixerGroup Group(string name) => Assets.Load<AudioMixerGroup>($"Assets/Audio/Groups/{name}.json");
    }
}
