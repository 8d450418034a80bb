/*
 * Turns formula text into a flat list of tokens that covers every character, whitespace and
 * comments included; building a tree is left to later code. Each pass of the loop reads one run
 * starting at i and records its inclusive StartIndex and EndIndex. It then moves i to the run's
 * last character, so the loop's own increment steps past it. Runs are tried in this order:
 * whitespace, numbers, comments, fixed terms, names, then unknown characters.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WorldModel.Engine.Common;

namespace WorldModel.Engine.Formulas.Language;

public class FormulaParser
{
    public Dictionary<string, FormulaTokenType> Tokens;
    public char[] AllowableStartNameCharacters;
    public char[] AllowableRemainingNameCharacters;
    public char[] AllowableNumberCharacters;

    public FormulaParser(Dictionary<string, FormulaTokenType> tokens, char[] allowableStartNameCharacters, char[] allowableRemainingNameCharacters, char[] allowableNumberCharacters) 
    {
        // Longest keys come first, so FirstOrDefault picks ">=" over ">". This relies on the new
        // dictionary enumerating keys in the order it was filled.
        Tokens = tokens.OrderByDescending(x => x.Key.Length).ToDictionary(x => x.Key, x => x.Value);
        AllowableStartNameCharacters = allowableStartNameCharacters;
        AllowableRemainingNameCharacters = allowableRemainingNameCharacters;
        AllowableNumberCharacters = allowableNumberCharacters;
    }

    /// <summary>
    /// Bad input does not throw; unrecognised text comes back as Unknown tokens. For example,
    /// "a&gt;=10" gives Name "a" at 0–0, "&gt;=" at 1–2 and Number "10" at 3–4.
    /// </summary>
    public List<FormulaToken> Parse(string formula) 
    {
        var formulaTokens = new List<FormulaToken>();

        var chars = formula.ToCharArray();

        for (int i = 0; i < chars.Length; i++)
        {
            // A digit directly after a letter, digit or underscore does not start a number. At the
            // start of the formula, '\0' stands in for the previous character.
            var charBefore = i - 1 >= 0 ? chars[i-1] : '\0';
            
            var currentChar = chars[i];

            // Whitespace is looked up one character at a time. A mixed run of spaces, tabs and
            // newlines becomes one token.
            if(GetTokenType(currentChar) == FormulaTokenType.Whitespace) 
            {
                int j = i;
                while(j + 1 < chars.Length && GetTokenType(chars[j + 1]) == FormulaTokenType.Whitespace) 
                {
                    j++;
                }

                var whitespaceToken = new FormulaToken
                {
                    Type = FormulaTokenType.Whitespace,
                    StringValue = formula.Substring(i, j - i + 1),
                    StartIndex = i,
                    EndIndex = j
                };
                formulaTokens.Add(whitespaceToken);
                i = j;
            }
            else if(AllowableNumberCharacters.Contains(currentChar) && !AllowableRemainingNameCharacters.Contains(charBefore))
            {
                // A run may start with a dot, so ".5" parses as 0.5. In "a.5" the dot follows a
                // name character, so it becomes the PropertyDelimiter term, and "5" is then read
                // as a number.
                int j = i;

                while(j + 1 < chars.Length && AllowableNumberCharacters.Contains(chars[j + 1])) {
                    j++;
                }

                // Set to '\0' when the run ends the formula, and '\0' is not a name start.
                var charAfter = j + 1 < chars.Length ? chars[j + 1] : '\0';

                var number = new FormulaToken
                {
                    Type = FormulaTokenType.Number,
                    StringValue = formula.Substring(i, j - i + 1),
                    StartIndex = i,
                    EndIndex = j
                };

                // A number directly followed by a letter, as in "3x", or one that fails to parse,
                // becomes Unknown. The dot is always the decimal point, whatever the culture.
                if(decimal.TryParse(number.StringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) && !AllowableStartNameCharacters.Contains(charAfter)) 
                {
                    number.NumberValue = d;
                }
                else 
                {
                    number.Type = FormulaTokenType.Unknown;
                }

                formulaTokens.Add(number);
                i = j; 
            }
            else if(GetTokenType(currentChar) == FormulaTokenType.OpenComment)
            {
                // Scans from the opening brace to the first closing brace; braces inside a comment
                // do not nest.
                int j = i; 
                while(j < chars.Length && GetTokenAt(formula, j) != FormulaTokenType.CloseComment) 
                {
                    j++; 
                }
                // The text excludes both braces. For "{hi}", j is 3 and StringValue is "hi". With
                // no closing brace, j reaches the length and the token becomes Unknown. It then
                // holds everything after "{" and ends at the last character.
                var comment = new FormulaToken {
                    Type = j < chars.Length ? FormulaTokenType.Comment : FormulaTokenType.Unknown,
                    StringValue = formula.Substring(i + 1, j - i - 1),
                    StartIndex = i,
                    EndIndex = j < chars.Length ? j : j - 1,
                };
                formulaTokens.Add(comment);
                // i lands on the closing brace, or past the end of the text when the comment is
                // unclosed, which ends the loop.
                i = j; 
            }
            else 
            {
                // Fixed terms are tried before names; a word term such as "or" counts only when no
                // name character follows it, so "order" stays a name.
                var matchingToken = Tokens.FirstOrDefault(x => formula.SubstringSafe(i, x.Key.Length) == x.Key && !(AllowableStartNameCharacters.Contains(x.Key[0]) && i + x.Key.Length < chars.Length && AllowableRemainingNameCharacters.Contains(chars[i + x.Key.Length])));

                // A default KeyValuePair has a null Key, which means no term matched.
                if(matchingToken.Key != null) 
                {
                    var token = new FormulaToken {
                        Type = matchingToken.Value,
                        StringValue = formula.Substring(i, matchingToken.Key.Length),
                        StartIndex = i,
                        EndIndex = i + matchingToken.Key.Length - 1,
                    };
                    formulaTokens.Add(token);
                    i = token.EndIndex;
                }
                else if(AllowableStartNameCharacters.Contains(currentChar))
                {      
                    // For "abc1+", this gives Name "abc1" and stops at "+".
                    int j = i;

                    while(j + 1 < chars.Length && AllowableRemainingNameCharacters.Contains(chars[j + 1])) {
                        j++;
                    }

                    var name = new FormulaToken
                    {
                        Type = FormulaTokenType.Name,
                        StringValue = formula.Substring(i, j - i + 1),
                        StartIndex = i,
                        EndIndex = j
                    };
                    formulaTokens.Add(name);
                    i = j; 
                }
                else 
                {
                    // Consecutive unrecognised characters, such as "#$", merge into one Unknown
                    // token by extending the previous one. An Unknown number run such as "1..2"
                    // also absorbs them.
                    var previousToken = formulaTokens.LastOrDefault();
                    if(previousToken != null && formulaTokens.Last().Type == FormulaTokenType.Unknown) 
                    {
                        previousToken.StringValue += currentChar.ToString();
                        previousToken.EndIndex ++;
                    }
                    else 
                    {
                        var unknown = new FormulaToken
                        {
                            Type = FormulaTokenType.Unknown,
                            StringValue = currentChar.ToString(),
                            StartIndex = i,
                            EndIndex = i
                        };
                        formulaTokens.Add(unknown);
                    }
                }
            }
        }
        return formulaTokens;
    }

    /// <summary>
    /// Looks up a single character only. A character that is just the start of a longer term, such
    /// as "!", gives Unknown.
    /// </summary>
    private FormulaTokenType GetTokenType(char chr) 
    {
        if(!Tokens.ContainsKey(chr.ToString()))
            return FormulaTokenType.Unknown;
        return Tokens[chr.ToString()];
    }

    /// <summary>
    /// Matches the longest term that starts at startIndex, with no name-boundary check. The comment
    /// scan uses it only to test for "}".
    /// </summary>
    private FormulaTokenType GetTokenAt(string formula, int startIndex) 
    {
        var token = Tokens.FirstOrDefault(x => formula.SubstringSafe(startIndex, x.Key.Length) == x.Key);
        if(token.Key == null)
            return FormulaTokenType.Unknown;
        return token.Value;
    }
}
