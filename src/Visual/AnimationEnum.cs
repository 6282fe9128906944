/*
 * Animation states with implicit values, where Idle at 0 is the default.
 */
namespace Visual {
    public enum AnimationEnum {
        Idle,
        Attack,
        Death,
        Hit
    }
}
