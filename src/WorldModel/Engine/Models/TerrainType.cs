namespace WorldModel.Engine.Models
{
    /// <summary>
    /// Defines whether cell in a world represents land or water.
    /// </summary>
    public enum TerrainType
    {
        /// <summary>
        /// Water is 0, so an unset or default cell counts as water.
        /// </summary>
        Water = 0,
        Land = 1
    }
}
