/*
 * Checks the formula compiler on population-update formulas: operator precedence through the
 * compiled delegate, the error text GetCompilationError returns, arity errors that appear only at
 * ToFunc, and splitting into comment-labelled segments. One compiler, built with two cell property
 * names and two population property names, serves every test. Evaluate builds a fixed six-array
 * input in which only size and biomass vary.
 */
using WorldModel.Engine.Formulas;
using WorldModel.Engine.Formulas.Renderers;
using Xunit;

namespace WorldModel.Tests
{
	public class FormulaTests
	{
		private readonly FormulaCompiler _compiler = new FormulaCompiler(new[] { "terrain", "biomass" }, new[] { "size", "dominance" });

		/// <summary>
		/// Update formulas see the population, its identity's totals and averages, then its cell.
		/// </summary>
		private float Evaluate(string formula, float size = 0, float biomass = 0)
		{
			var func = _compiler.Compile(FormulaType.UpdatePopulationProperty, formula).ToFunc();
			// The arrays follow the order in the summary: population (size, then dominance),
			// identity totals, identity averages, then the cell (terrain fixed at 1, then
			// biomass). The last two pairs stay zero.
			return func(new[] { new[] { size, 0f }, new float[2], new float[2], new[] { 1f, biomass }, new float[2], new float[2] });
		}

		[Theory]
		[InlineData("8 - 2 - 1", 5)]
		[InlineData("2 + 3 * 4", 14)]
		[InlineData("(2 + 3) * 4", 20)]
		[InlineData("2 ^ 3 * 2", 16)]
		[InlineData("10 % 4 ^ 2", 4)]
		[InlineData("-2 + 5", 3)]
		[InlineData("if(size > 10, 1, 2) + Range(size, 0, 4)", 5)]
		[InlineData("size * 2 + Hex.biomass", 47)]
		public void FormulasFollowTheOperatorOrder(string formula, float expected)
		{
			// With size 12 and biomass 23, if(12 > 10, 1, 2) gives 1 and Range(12, 0, 4) gives 4,
			// for a total of 5, while 12 * 2 + 23 is 47. "10 % 4 ^ 2" expecting 4 shows that ^
			// binds before %, giving 10 % 16.
			Assert.Equal(expected, Evaluate(formula, size: 12, biomass: 23));
		}

		[Theory]
		[InlineData("size + 1", null)]
		[InlineData("", null)]
		[InlineData("Pop.height", "Unknown term in formula - \"Pop.height\"")]
		[InlineData("size + height", "Unknown term \"height\" in formula")]
		[InlineData("(size + 1", "Unclosed scope")]
		[InlineData("size 2", "Invalid formula at root level")]
		[InlineData("1 + (size 2)", "Invalid formula in scope at 4")]
		[InlineData("Round()", "Function call at 0 must have parameters")]
		[InlineData("OtherHex.terrain", "Unknown term in formula - \"OtherHex.terrain\"")]
		public void CompilationErrorsNameWhatIsWrong(string formula, string error)
		{
			Assert.Equal(error, _compiler.GetCompilationError(FormulaType.UpdatePopulationProperty, formula));
		}

		[Fact]
		public void FunctionArityIsCheckedWhenTheFormulaIsTurnedIntoCode()
		{
			var formula = _compiler.Compile(FormulaType.UpdatePopulationProperty, "Range(size, 1)");

			// Compile accepts the two-argument Range call; the parameter count is checked only
			// when the delegate is built.
			var error = Assert.Throws<FormulaCompilationException>(() => formula.ToFunc());
			Assert.Equal("Function Range requires 3 parameters. (2 provided)", error.Message);
		}

		[Fact]
		public void SegmentsSplitAtCommentsAndCompileAlone()
		{
			var segments = _compiler.GetFormulaSegments(FormulaType.UpdatePopulationProperty, "size * 2 {grow} + 3 {shrink} - size / 4 {bad} + height");

			Assert.Equal(new[] { "", "grow", "shrink", "bad" }, segments.ConvertAll(x => x.Comment));
			Assert.Equal(new[] { "size * 2", "+ 3", "- size / 4", "+ height" }, segments.ConvertAll(x => x.FormulaString));
			// The "+ 3" segment compiles on its own and evaluates to 3 with a one-element input
			// whose entry is null.
			Assert.Equal(3, segments[1].Formula.ToFunc()(new float[1][]));
			// The last segment names height, which this compiler does not know, so its Formula is
			// null instead of an exception.
			Assert.Null(segments[3].Formula);
		}
	}
}
