/*
 * One lexed token: its type, raw text, decimal value for numbers, and inclusive character span.
 */
namespace WorldModel.Engine.Formulas.Language;

public class FormulaToken
{
    public FormulaTokenType Type { get; set; }

    public string StringValue { get; set; }

    public decimal NumberValue { get; set; }

    public int StartIndex { get; set; }

    public int EndIndex { get; set; }
}
