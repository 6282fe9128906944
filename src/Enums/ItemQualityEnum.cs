/*
 * Item quality grades valued 0 to 5 from COMMON to LEGENDARY, so comparing values orders them by
 * grade.
 */
namespace Enums
{
    public enum ItemQualityEnum
    {
        COMMON = 0,
        RARE = 1,
        MAGIC = 2,
        ARCANE = 3,
        ARTIFACT = 4,
        LEGENDARY = 5,
    }
}
