/*
 * Library shelf identifiers with NONE at zero, BASE at 1 and SHELF_1 at 2.
 */
namespace Enums
{
    public enum LibraryShelfId
    {
        NONE = 0,
        BASE = 1,
        SHELF_1 = 2,
    }
}
