/*
 * Lists the inputs a formula can use, each tagged with its name in formula text and the type of
 * object it stands for, while None carries null for both. FormulaParameterVariableNames repeats
 * the names as constants, so an attribute string and its constant are separate literals that must
 * change together.
 */
using WorldModel.Engine.Formulas.Attributes;
using WorldModel.Engine.Models;

namespace WorldModel.Engine.Formulas
{
    public enum FormulaParameter
    {
        [FormulaParameterName(null),
            FormulaParameterType(null)]
        None,

        [FormulaParameterName("Pop"),
            FormulaParameterType(typeof(Population))]
        Population,

        [FormulaParameterName("OtherPop"),
            FormulaParameterType(typeof(Population))]
        OtherPopulation,

        /// <summary>
        /// The totals and averages, for identities and cells alike, are typed Population, the same
        /// as a single population.
        /// </summary>
        [FormulaParameterName("IdTotal"),
            FormulaParameterType(typeof(Population))]
        IdentityPopulationTotal,

        [FormulaParameterName("IdAvg"),
            FormulaParameterType(typeof(Population))]
        IdentityPopulationAverage,

        [FormulaParameterName("Hex"),
            FormulaParameterType(typeof(Cell))]
        Cell,

        [FormulaParameterName("HexTotal"),
            FormulaParameterType(typeof(Population))]
        CellPopulationTotal,
        
        [FormulaParameterName("HexAvg"),
            FormulaParameterType(typeof(Population))]
        CellPopulationAverage,

        [FormulaParameterName("OtherHex"),
            FormulaParameterType(typeof(Cell))]
        OtherCell,

        [FormulaParameterName("OtherHexTotal"),
            FormulaParameterType(typeof(Population))]
        OtherCellPopulationTotal,
        
        [FormulaParameterName("OtherHexAvg"),
            FormulaParameterType(typeof(Population))]
        OtherCellPopulationAverage,
        
        /// <summary>
        /// Special is the only parameter typed SpecialParameters.
        /// </summary>
        [FormulaParameterName("Special"),
            FormulaParameterType(typeof(SpecialParameters))]
        Special
    };

    public static class FormulaParameterVariableNames
    {
        // define some commonly usage strings here (for common usage)
        public const string Cell = "Hex", Identity = "Id", Total = "Total", Average = "Avg", Other = "Other";

        /// <summary>
        /// The fragment constants above build these names: Identity + Total gives "IdTotal", and
        /// Other + Cell + Average gives "OtherHexAvg".
        /// </summary>
        public const string Population = "Pop",
            OtherPopulation = "OtherPop",
            IdentityPopulationTotal = "IdTotal",
            IdentityPopulationAverage = "IdAvg",
            CellPopulationTotal = "HexTotal",
            CellPopulationAverage = "HexAvg",
            OtherCell = "OtherHex",
            OtherCellPopulationTotal = "OtherHexTotal",
            OtherCellPopulationAverage = "OtherHexAvg",
            Special = "Special";
    }
}
