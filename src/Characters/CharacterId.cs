/*
 * Character identifiers with NONE set to -1, and pose identifiers.
 */
namespace Characters
{
    public enum CharacterId
    {
        NONE = -1,
        STREGHETTA = 0,
    }

    public enum CharacterPoseId
    {
        DEFAULT = 0,
        ANNOYED,
        POINTING_THERE,
        POINTING_HER,
    }
}
