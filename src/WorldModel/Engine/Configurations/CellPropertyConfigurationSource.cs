/*
 * Three source kinds; CellPropertyConfiguration has no field of this type.
 */
namespace WorldModel.Engine.Configurations
{
    public enum CellPropertyConfigurationSource
    {
        MapFile,
        ExtraFile,
        UserDefined,
    }
}
