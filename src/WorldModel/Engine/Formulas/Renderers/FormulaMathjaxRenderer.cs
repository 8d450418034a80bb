/*
 * Internal class with no members; it renders nothing as written.
 */
namespace WorldModel.Engine.Formulas.Renderers;

internal class FormulaMathjaxRenderer
{
    
}
