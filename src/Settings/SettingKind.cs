/*
 * Value kinds a setting can hold, boolean, choice or float, with BOOL as the default.
 */
namespace Settings
{
    public enum SettingKind
    {
        BOOL,
        CHOICE,
        FLOAT
    }
}
