/*
 * Maps AnimationEnum values to the animation name strings defined as constants here.
 */
namespace Visual {
    public class AnimationNames {
        public const string Idle = "Idle";
        public const string Attack = "Attack";
        public const string Death = "Death";
        public const string Hit = "Hit";

        /// <summary>
        ///     Get the animation name for the given animation enum
        /// </summary>
        public static string GetAnimationName(AnimationEnum animationEnum) {
            // The discard arm returns Idle for any other value, including an undefined integer
            // cast to the enum, instead of throwing.
            return animationEnum switch {
                AnimationEnum.Idle => Idle,
                AnimationEnum.Attack => Attack,
                AnimationEnum.Death => Death,
                AnimationEnum.Hit => Hit,
                _ => Idle
            };
        }
    }
}
