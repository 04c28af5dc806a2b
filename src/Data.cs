namespace Tower.Data
{
    /// <summary>
    /// Land types as GetTileType reads them from the map's red channel. The values index
    /// Images.Grounds (GroundG, GroundS, GroundM, GroundSea) and pick the minimap colours.
    /// </summary>
    public static class LandType
    {
        public const int FOREST = 0;
        public const int MOUNTAIN = 2;
        public const int WATER = 3;
    }
}

namespace Tower
{
    /// <summary>
    /// Tile types in the order of the minimap colours: green, yellow, grey.
    /// </summary>
    public enum TowerTypes
    {
        EMPTY_SEA = 0,
        START = 1,
        UNBUILDABLE = 2
    }

    public static class OurMenu
    {
        /// <summary>
        /// The code an ImagePlayer sends its screen when the last image has finished.
        /// </summary>
        public const int EMPIRE_SCREEN_CONTINUE_BUTTON = 5;
    }
}
