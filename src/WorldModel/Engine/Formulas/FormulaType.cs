/*
 * Ties each kind of formula to the parameters it may use, through a FormulaParameters attribute on
 * each value. The kinds line up by name with the formula fields of the configuration classes: the
 * four general formulas, a cell property's initial and update formulas, and a population
 * property's update and merge formulas.
 */
using WorldModel.Engine.Formulas.Attributes;

namespace WorldModel.Engine.Formulas
{
    public enum FormulaType
    {
        [FormulaParameters(FormulaParameter.Population, FormulaParameter.IdentityPopulationTotal, FormulaParameter.IdentityPopulationAverage, FormulaParameter.Cell, FormulaParameter.CellPopulationTotal, FormulaParameter.CellPopulationAverage)]
        Split,

        /// <summary>
        /// Join gets only the two populations, with no cell or identity totals.
        /// </summary>
        [FormulaParameters(FormulaParameter.Population, FormulaParameter.OtherPopulation)]
        Join,

        /// <summary>
        /// This differs from MigratePercentage only by also allowing Special.
        /// </summary>
        [FormulaParameters(FormulaParameter.Population, FormulaParameter.IdentityPopulationTotal, FormulaParameter.IdentityPopulationAverage, FormulaParameter.Cell, FormulaParameter.CellPopulationTotal, FormulaParameter.CellPopulationAverage, FormulaParameter.OtherCell, FormulaParameter.OtherCellPopulationTotal, FormulaParameter.OtherCellPopulationAverage, FormulaParameter.Special)]
        MigratePotential,

        [FormulaParameters(FormulaParameter.Population, FormulaParameter.IdentityPopulationTotal, FormulaParameter.IdentityPopulationAverage, FormulaParameter.Cell, FormulaParameter.CellPopulationTotal, FormulaParameter.CellPopulationAverage, FormulaParameter.OtherCell, FormulaParameter.OtherCellPopulationTotal, FormulaParameter.OtherCellPopulationAverage)]
        MigratePercentage,

        [FormulaParameters(FormulaParameter.Cell)]
        InitialCellProperty,

        [FormulaParameters(FormulaParameter.Cell)]
        UpdateCellProperty,

        [FormulaParameters(FormulaParameter.Population, FormulaParameter.IdentityPopulationTotal, FormulaParameter.IdentityPopulationAverage, FormulaParameter.Cell, FormulaParameter.CellPopulationTotal, FormulaParameter.CellPopulationAverage)]
        UpdatePopulationProperty,

        /// <summary>
        /// Merge takes the update list plus OtherPopulation and Special; Split takes the same list
        /// as the update.
        /// </summary>
        [FormulaParameters(FormulaParameter.Population, FormulaParameter.IdentityPopulationTotal, FormulaParameter.IdentityPopulationAverage, FormulaParameter.Cell, FormulaParameter.CellPopulationTotal, FormulaParameter.CellPopulationAverage, FormulaParameter.OtherPopulation, FormulaParameter.Special)]
        MergePopulationProperty,
    }
}
