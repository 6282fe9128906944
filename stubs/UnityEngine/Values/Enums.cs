// Stand-in for small UnityEngine enums (Unity engine): the members the scripts and the stand-in name, with Unity's numeric values.
using System;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    [Flags]
    public enum HideFlags { DontSave = 52, HideAndDontSave = 61 }

    public enum RuntimePlatform { LinuxPlayer = 13, WebGLPlayer = 17 }

    public enum SystemLanguage { English = 10, Italian = 21 }

    public enum TextAnchor { }

    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public enum FindObjectsSortMode { None = 0 }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, SubsystemRegistration = 4 }

    public enum LightShadows { Hard = 1, Soft = 2 }

    public enum RenderMode { ScreenSpaceOverlay = 0 }
}
