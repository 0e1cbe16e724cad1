/*
 * Kinds of structure: Dyson, null and defense.
 */
namespace Eufloria
{
    enum StructureType
    {
        Dyson,
        Null,
        Defense
    }
}
