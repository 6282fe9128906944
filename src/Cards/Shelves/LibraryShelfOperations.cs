/*
 * Research kinds with explicit values 0 and 1, plus the result codes that research and upgrade
 * attempts report, each starting with OK.
 */
namespace Cards.Shelves
{
    public enum LibraryResearchType
    {
        RANDOM = 0,
        TARGETED = 1,
    }

    public enum LibraryResearchResult
    {
        OK,
        NO_ACCOUNT,
        UNKNOWN_SHELF,
        SHELF_LOCKED,
        NOT_ON_SHELF,
        ALREADY_OWNED,
        NOTHING_TO_DISCOVER,
        NO_COST,
        CANNOT_PAY,
    }

    public enum LibraryUpgradeResult
    {
        OK,
        NO_ACCOUNT,
        NOT_OWNED,
        AT_MAX,
        REQUIREMENTS_NOT_MET,
        NO_COST,
        CANNOT_PAY,
    }
}
