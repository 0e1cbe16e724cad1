namespace Eufloria
{
    /// <summary>
    /// Buttons of the selection window, by the index AddButton gives each; index 0 sits at the
    /// right edge.
    /// </summary>
    enum StructButtons
    {
        Menu = 0,
        SowMissile = 1,
        SowSeedling = 2,
        EnhanceMissileTree = 3,
        EnhanceDysonTree = 4
    }
}
