/*
 * Evaluates calculator expressions written in a bracket notation and returns the result as a
 * fraction string, a decimal string, or both. Do and DoNum pass the text to _Do, which scans it
 * into typed tokens and turns the tokens into a list of numbers and operators, recursing into
 * every bracketed group, fraction part and function argument. It then collapses that list by
 * priority. Numbers travel as the nested Fraction struct, a numerator and denominator of decimals
 * combined without reduction, and Do reduces the final value with ToNorm before formatting. X in
 * the text is replaced by the caller's value, and CalcOption decides whether trigonometric angles
 * are in degrees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class Calculator
{
    /// <summary>
    /// Only the DEG bit is tested; any value without it leaves trigonometric angles in radians.
    /// </summary>
    public enum CalcOption
    {
        RAD = 2,
        DEG = 4,
    }
    private static Dictionary<string, int> _Prio5;

    private static Dictionary<string, int> _Prio4;

    private static Dictionary<string, int> _Prio2;

    /// <summary>
    /// Reports whether the expression uses the variable, which the scanner recognises only as an
    /// upper-case X.
    /// </summary>
    public static bool FindX(string str) {
        return str.IndexOf('X') != -1;
    }

    /// <summary>
    /// A reduced result that is whole gives one string. A non-whole result whose rounded numerator
    /// or denominator runs past four characters gives only the decimal. Otherwise the
    /// mixed-fraction text comes first and the decimal second: "1/3" becomes ["[1|3]", "0.3333"],
    /// and "0.25" is scaled to 25/100, reduced to 1/4 and returned as ["[1|4]", "0.25"].
    /// </summary>
    public static string[] Do(string str, CalcOption opt, decimal x) {
        Fraction fraction = _Do(str, opt, x).ToNorm();
        if (!fraction.isUnit() && fraction.isTen())
        {
            return new string[] {
                _NumberTrim(fraction.ToNumber())
            };
        }
        if (fraction.isUnit())
        {
            return new string[] {
                fraction.ToString()
            };
        }
        return new string[] {
            fraction.ToString(),
            _NumberTrim(fraction.ToNumber())
        };
    }

    /// <summary>
    /// Returns the raw quotient of the unreduced fraction, without the rounding and trimming that
    /// Do applies.
    /// </summary>
    public static decimal DoNum(string str, CalcOption opt, decimal x) {
        return _Do(str, opt, x).ToNumber();
    }

    /// <summary>
    /// Values within 0.0001 of a whole number are snapped to it, so 2.99997 prints as "3". Others
    /// keep at most four decimals with trailing zeros trimmed, so 2.5 prints as "2.5".
    /// </summary>
    private static string _NumberTrim(decimal num) {
        if (Math.Abs(Math.Round(num) - num) < 0.0001M)
        {
            num = Math.Round(num);
        }
        if (num % 1M == 0M)
        {
            return num.ToString("0", CultureInfo.InvariantCulture);
        }
        return num.ToString("0.0000", CultureInfo.InvariantCulture).TrimEnd(new char[]
        {
            '0'
        });
    }

    /// <summary>
    /// Works in three phases: scan characters into tokens with a parallel kinds list (0 number, 1
    /// bracketed group, 2 operator, 3 X, 4 fraction, 5 function, 6 sign), convert each token to a
    /// SymDetail, then fold the operators. Every nested piece goes through a fresh recursive call
    /// with the same opt and x.
    /// </summary>
    private static Fraction _Do(string str, CalcOption opt, decimal x) {
        List<string> tokens = new List<string>();
        List<int> kinds = new List<int>();
        // The padding puts a space before a leading minus, so it counts as a sign, and gives every
        // real character a following character to peek at; the loop stops before the last pad.
        str = " " + str + " ";
        string token = string.Empty;
        for (int i = 0; i < str.Length - 1; i++)
        {
            char next = str[i + 1];
            char ch = str[i];
            // A minus is a sign, not subtraction, when it follows an operator, an opening bracket,
            // a fraction bar or a space. When a digit follows, the minus stays in the token and
            // prefixes the number, so "-5" becomes one literal; in "3-5" it stays an operator
            // because a digit precedes it.
            if (_IsMathSMinus(ch) && i > 0 && (_IsMathS(str[i - 1]) || _IsbktStart(str[i - 1]) || _IsbktCenter(str[i - 1]) || _IsEmpty(str[i - 1])))
            {
                token += ch;
                if (!_IsNumber(next))
                {
                    // A sign before a bracket, a function or X negates the operand that follows.
                    tokens.Add(token);
                    // Kind 6 makes the next symbol added negative: "2*-(3)" yields 2, *, and the
                    // group 3 flipped to -3, giving -6.
                    kinds.Add(6);
                    token = string.Empty;
                }
            }
            else
            {
                // Digits, '.' and ',' accumulate until the next character is not one of them.
                if (_IsNumber(ch))
                {
                    token += ch;
                    if (!_IsNumber(next))
                    {
                        tokens.Add(token);
                        kinds.Add(0);
                        token = string.Empty;
                    }
                }
                else
                {
                    if (_IsbktStart(ch))
                    {
                        // A '[' right after a number joins that number as a whole part, so
                        // "2[1|3]" is one kind 4 token; standing alone, the bracket starts a plain
                        // fraction.
                        if (_IsbktFraction(ch))
                        {
                            if (kinds.Count > 0 && kinds[kinds.Count - 1] == 0)
                            {
                                kinds[kinds.Count - 1] = 4;
                                // _FindEndbkt returns the index of the matching closer and i jumps
                                // there, so the bracketed text is not scanned here but parsed
                                // later by recursion.
                                int end = _FindEndbkt(str, i);
                                tokens[kinds.Count - 1] += str.Substring(i, end - i + 1);
                                i = end;
                            }
                            else
                            {
                                int end = _FindEndbkt(str, i);
                                tokens.Add(str.Substring(i, end - i + 1));
                                kinds.Add(4);
                                i = end;
                            }
                        }
                        else
                        {
                            if (_IsbktFun(ch))
                            {
                                int end = _FindEndbkt(str, i);
                                tokens.Add(str.Substring(i, end - i + 1));
                                kinds.Add(5);
                                i = end;
                            }
                            else
                            {
                                int end = _FindEndbkt(str, i);
                                tokens.Add(str.Substring(i, end - i + 1));
                                kinds.Add(1);
                                i = end;
                            }
                        }
                    }
                    else
                    {
                        if (_IsMathS(ch))
                        {
                            tokens.Add(ch.ToString());
                            kinds.Add(2);
                        }
                        else
                        {
                            // Characters that match no branch, such as letters, are skipped, which
                            // is how marker letters inside a group vanish when that group is
                            // evaluated.
                            if (_IsX(ch))
                            {
                                tokens.Add(ch.ToString());
                                kinds.Add(3);
                            }
                        }
                    }
                }
            }
        }
        // symbols holds numbers ('N') and operators ('O') in source order; negative is the index
        // of the symbol a pending sign will flip, or -1.
        List<SymDetail> symbols = new List<SymDetail>();
        int negative = -1;
        for (int j = 0; j < tokens.Count; j++)
        {
            // Tokens emptied by a function that consumed them as its argument are skipped here.
            if (string.IsNullOrEmpty(tokens[j]))
            {
                continue;
            }
            switch (kinds[j])
            {
            case 0:
                // Longer digit runs are cut to 28 characters, near the digit capacity of decimal;
                // a token that still fails to parse adds nothing.
                if (tokens[j].Length > 28)
                {
                    tokens[j] = tokens[j].Substring(0, 28);
                }
                decimal parsed;
                if (decimal.TryParse(tokens[j], NumberStyles.Number, CultureInfo.InvariantCulture, out parsed))
                {
                    symbols.Add(new SymDetail
                    {
                        sym = 'N',
                        number = new Fraction(parsed)
                    });
                }
                break;
            case 1:
                // A group starting "{U" is an exponent applied in place to the number just before
                // it, so it must follow a number or the call throws.
                if (tokens[j] != null && tokens[j].Length > 1 && tokens[j][0] == '{' && tokens[j][1] == 'U')
                {
                    if (symbols.Count <= 0)
                    {
                        throw new Exception("Break pow");
                    }
                    if (symbols[symbols.Count - 1].sym != 'N')
                    {
                        throw new Exception("Break pow");
                    }
                    // _Trim drops the braces and leaves "U..." whose letter the scanner ignores,
                    // so only the exponent expression is evaluated.
                    Fraction exponent = _Do(_Trim(tokens[j]), opt, x);
                    Fraction powerBase = symbols[symbols.Count - 1].number;
                    symbols[symbols.Count - 1].number = _Pow(powerBase, exponent);
                }
                else
                {
                    // A group starting "{&" takes the square root of the next token, which is
                    // evaluated here and consumed by j++.
                    if (tokens[j] != null && tokens[j].Length > 1 && tokens[j][0] == '{' && tokens[j][1] == '&')
                    {
                        if (j >= tokens.Count - 1)
                        {
                            throw new Exception("Break fun sqrt2");
                        }
                        Fraction operand = _Do(tokens[j + 1], opt, x);
                        // The root is computed in double; a negative operand gives NaN, whose
                        // conversion to decimal throws OverflowException.
                        Fraction root = new Fraction(Math.Sqrt(operand.ToNumberD()));
                        j++;
                        symbols.Add(new SymDetail
                        {
                            sym = 'N',
                            number = root
                        });
                    }
                    else
                    {
                        // A group starting "{{U3" takes the cube root of the next token in the
                        // same way.
                        if (tokens[j] != null && tokens[j].Length > 3 && tokens[j][0] == '{' && tokens[j][1] == '{' && tokens[j][2] == 'U' && tokens[j][3] == '3')
                        {
                            if (j >= tokens.Count - 1)
                            {
                                throw new Exception("Break fun sqrt2");
                            }
                            Fraction operand = _Do(tokens[j + 1], opt, x);
                            Fraction root = new Fraction(Math.Cbrt(operand.ToNumberD()));
                            j++;
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = root
                            });
                        }
                        else
                        {
                            // Any other group, such as parentheses, is evaluated with its outer
                            // brackets removed and added as one number.
                            Fraction inner = _Do(_Trim(tokens[j]), opt, x);
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = inner
                            });
                        }
                    }
                }
                break;
            case 5:
                // Function tokens are matched by their full delimited text; a name that matches no
                // case adds no symbol.
                switch (tokens[j])
                {
                    case "~1pi~":
                        symbols.Add(new SymDetail
                        {
                            sym = 'N',
                            number = new Fraction(Math.PI)
                        });
                        break;
                    case "~1e ~":
                        symbols.Add(new SymDetail
                        {
                            sym = 'N',
                            number = new Fraction(Math.E)
                        });
                        break;
                    case "~1sin~":
                        {
                            if (j >= tokens.Count - 1)
                            {
                                throw new Exception("Break fun sin");
                            }
                            // The argument is the first later token that is not a "{U" exponent.
                            // In "~1sin~{U2}(X)" the argument is (X), the emptied argument is
                            // skipped later, and the exponent then squares the sine result.
                            int argIndex = _FindExceptPow(tokens, j + 1);
                            Fraction angle = _Do(tokens[argIndex], opt, x);
                            // The angle is converted to radians only under DEG.
                            angle = new Fraction(_IfNeedDegToRad(angle.ToNumber(), opt));
                            tokens[argIndex] = string.Empty;
                            // _DecZeroRound sets results below 1e-13 in magnitude to zero, so the
                            // sine of pi radians gives exactly 0.
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = new Fraction(_DecZeroRound(Math.Sin(angle.ToNumberD())))
                            });
                            break;
                        }
                    case "~1cos~":
                        {
                            if (j >= tokens.Count - 1)
                            {
                                throw new Exception("Break fun cos");
                            }
                            int argIndex = _FindExceptPow(tokens, j + 1);
                            Fraction angle = _Do(tokens[argIndex], opt, x);
                            angle = new Fraction(_IfNeedDegToRad(angle.ToNumber(), opt));
                            tokens[argIndex] = string.Empty;
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = new Fraction(_DecZeroRound(Math.Cos(angle.ToNumberD())))
                            });
                            break;
                        }
                    case "~1tan~":
                        {
                            if (j >= tokens.Count - 1)
                            {
                                throw new Exception("Break fun tan");
                            }
                            int argIndex = _FindExceptPow(tokens, j + 1);
                            Fraction angle = _Do(tokens[argIndex], opt, x);
                            angle = new Fraction(_IfNeedDegToRad(angle.ToNumber(), opt));
                            tokens[argIndex] = string.Empty;
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = new Fraction(_DecZeroRound(Math.Tan(angle.ToNumberD())))
                            });
                            break;
                        }
                    case "~1ln~":
                        {
                            if (j >= tokens.Count - 1)
                            {
                                throw new Exception("Break fun ln");
                            }
                            int argIndex = _FindExceptPow(tokens, j + 1);
                            Fraction operand = _Do(tokens[argIndex], opt, x);
                            // Natural logarithm via the two-argument overload with base e; the
                            // argument passes through double.
                            Fraction result = new Fraction(Math.Log((double)operand.ToNumber(), Math.E));
                            tokens[argIndex] = string.Empty;
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = result
                            });
                            break;
                        }
                    case "~0!~":
                        {
                            // Factorial is postfix: it replaces the preceding number with the
                            // factorial of its value truncated toward zero, so 5 becomes 120 and
                            // 3.7 becomes 6.
                            if (symbols.Count <= 0 || symbols[symbols.Count - 1].sym != 'N')
                            {
                                throw new Exception("Break fun n!");
                            }
                            long n = (long)symbols[symbols.Count - 1].number.ToNumber();
                            symbols[symbols.Count - 1].number = new Fraction(_Factorial(n));
                            break;
                        }
                    case "~1log~":
                        {
                            // log needs two following tokens, the base first and then the
                            // argument, and consumes both; base (2) with argument (8) gives about
                            // 3.
                            if (j >= tokens.Count - 2)
                            {
                                throw new Exception("Break fun log");
                            }
                            Fraction logBase = _Do(tokens[j + 1], opt, x);
                            Fraction argument = _Do(tokens[j + 2], opt, x);
                            Fraction result = new Fraction(Math.Log(argument.ToNumberD(), logBase.ToNumberD()));
                            j += 2;
                            symbols.Add(new SymDetail
                            {
                                sym = 'N',
                                number = result
                            });
                            break;
                        }
                }
                break;
            case 2:
                {
                    // Each operator maps to a function and a priority level: 0 for multiplication
                    // and division, 1 for addition and subtraction, and 2 for percent, which is
                    // applied last.
                    Func<Fraction, Fraction, Fraction> func = null;
                    int prio = 0;
                    switch (tokens[j])
                    {
                        case "*":
                        case "×":
                            func = _OpMul;
                            prio = 0;
                            break;
                        case "/":
                        case ":":
                            func = _OpDiv;
                            prio = 0;
                            break;
                        case "+":
                            func = _OpPlus;
                            prio = 1;
                            break;
                        case "-":
                            func = _OpMinus;
                            prio = 1;
                            break;
                        case "%":
                            func = _OpPer;
                            prio = 2;
                            break;
                    }
                    symbols.Add(new SymDetail
                    {
                        sym = 'O',
                        operation = func,
                        prio = prio
                    });
                }
                break;
            case 3:
                // X becomes the caller's value x.
                symbols.Add(new SymDetail
                {
                    sym = 'N',
                    number = new Fraction(x)
                });
                break;
            case 4:
                {
                    // The text before '[' is the whole part, possibly empty or signed; the rest is
                    // the bracketed fraction.
                    int bracket = tokens[j].IndexOf('[');
                    string whole = tokens[j].Substring(0, bracket);
                    string fractionText = tokens[j].Substring(bracket, tokens[j].Length - bracket);
                    int center = _FindCenterFraction(fractionText);
                    // The numerator lies between '[' and the top-level '|', the denominator
                    // between that bar and the final ']'; each is evaluated recursively.
                    string upText = fractionText.Substring(1, center - 1);
                    string downText = fractionText.Substring(center + 1, fractionText.Length - center - 2);
                    Fraction up = _Do(upText, opt, x);
                    Fraction down = _Do(downText, opt, x);
                    if (string.IsNullOrEmpty(whole))
                    {
                        symbols.Add(new SymDetail
                        {
                            sym = 'N',
                            number = up / down
                        });
                    }
                    else
                    {
                        // The fraction part takes the sign of the whole part, so "-2[1|3]" is
                        // -(1/3) + -2 = -7/3 and "2[1|3]" is 7/3.
                        symbols.Add(new SymDetail
                        {
                            sym = 'N',
                            number = up / down * (whole[0] == '-' ? -1M : 1M) + new Fraction(decimal.Parse(whole, NumberStyles.Number, CultureInfo.InvariantCulture))
                        });
                    }
                }
                break;
            case 6:
                // Records where the next symbol will land; the check below flips it once that
                // symbol exists.
                negative = symbols.Count;
                break;
            }
            // This check runs after every token, so the negation hits the first symbol added after
            // the sign, whether a number, a group or a function result.
            if (negative >= 0 && negative < symbols.Count)
            {
                symbols[negative].number = symbols[negative].number * -1M;
                negative = -1;
            }
        }
        // Folds operators level by level. Each pass combines the leftmost operator of the current
        // level with its two neighbours and restarts the scan, and a scan that finds none raises
        // the level. "2+3*4" gives 2+12 at level 0, then 14 at level 1. The 100-pass cap ends the
        // loop on lists that cannot shrink.
        int passes = 0;
        int level = 0;
        while (symbols.Count > 1 && ++passes < 100)
        {
            for (int k = 0; k < symbols.Count; k++)
            {
                if (symbols[k].sym == 'O' && level == symbols[k].prio && k > 0 && k < symbols.Count - 1)
                {
                    Fraction value = symbols[k].operation(symbols[k - 1].number, symbols[k + 1].number);
                    symbols.RemoveRange(k - 1, 3);
                    symbols.Insert(k - 1, new SymDetail
                    {
                        sym = 'N',
                        number = value
                    });
                    break;
                }
                if (k == symbols.Count - 1)
                {
                    level++;
                }
                if (level > 2)
                {
                    break;
                }
            }
        }
        // Leftover symbols, such as two numbers with no operator between them, reject the
        // expression; an empty input leaves no symbol, and symbols[0] throws instead.
        if (symbols.Count > 1)
        {
            throw new ArgumentException("Break expression");
        }
        return symbols[0].number;
    }

    /// <summary>
    /// Multiplies 1 through n; for n below 1 the loop does not run and the result is 1. An n of 28
    /// or more exceeds decimal and throws OverflowException.
    /// </summary>
    public static decimal _Factorial(decimal n)
	{
		decimal result = 1M;
		for (long i = 1L; i <= n; i += 1L)
		{
			result *= i;
		}
		return result;
	}

    private static decimal _IfNeedDegToRad(decimal angle, CalcOption opt)
    {
        if ((opt & CalcOption.DEG) == CalcOption.DEG)
        {
            angle = _DegToRad(angle);
        }
        return angle;
    }

    /// <summary>
    /// Computed in double, so the radian value has double precision.
    /// </summary>
    private static decimal _DegToRad(decimal angle)
    {
        return (decimal)(Math.PI * (double)angle / 180.0);
    }

    private static decimal _DecZeroRound(double num)
    {
        return _DecZeroRound((decimal)num);
    }

    private static decimal _DecZeroRound(decimal num)
    {
        if (Math.Abs(num) < 0.0000000000001M)
        {
            return 0M;
        }
        return num;
    }

    /// <summary>
    /// Returns the first non-null token from start that does not begin "{U", or start itself when
    /// every remaining token is an exponent.
    /// </summary>
    private static int _FindExceptPow(List<string> strList, int start)
    {
        for (int i = start; i < strList.Count; i++)
        {
            if (strList[i] != null)
            {
                if (strList[i].Length < 2 || strList[i][0] != '{' || strList[i][1] != 'U')
                {
                    return i;
                }
            }
        }
        return start;
    }

    /// <summary>
    /// Returns the '|' at depth 1, the bar of the outermost brackets, so bars of nested fractions
    /// are passed over; with no such bar it throws.
    /// </summary>
    private static int _FindCenterFraction(string str) {
        int depth = 0;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == '[')
            {
                depth++;
            }
            if (str[i] == ']')
            {
                depth--;
            }
            if (depth == 1 && str[i] == '|')
            {
                return i;
            }
        }
        throw new ArgumentException("Break fraction");
    }

    /// <summary>
    /// Keeps separate depths for braces, square brackets and parentheses, plus a toggle for tildes,
    /// which open and close alike. Since start is an opener, the first index where all four are
    /// zero is its matching closer: for "(2)+(3)" from 0 that index is 2. Having no balance point
    /// throws BktException.
    /// </summary>
    private static int _FindEndbkt(string str, int start)
    {
        int[] depth = new int[4];
        for (int i = start; i < str.Length; i++)
        {
            if (str[i] == '{')
            {
                depth[0]++;
            }
            if (str[i] == '}')
            {
                depth[0]--;
            }
            if (str[i] == '[')
            {
                depth[1]++;
            }
            if (str[i] == ']')
            {
                depth[1]--;
            }
            if (str[i] == '(')
            {
                depth[2]++;
            }
            if (str[i] == ')')
            {
                depth[2]--;
            }
            if (str[i] == '~')
            {
                depth[3] = ((depth[3] == 0) ? 1 : 0);
            }
            if (depth[0] == 0 && depth[1] == 0 && depth[2] == 0 && depth[3] == 0)
            {
                return i;
            }
        }
        throw new BktException("Break bkt");
    }

    private static Fraction _OpPlus(Fraction op1, Fraction op2)
    {
        return op1 + op2;
    }

    private static Fraction _OpMinus(Fraction op1, Fraction op2)
    {
        return op1 - op2;
    }

    private static Fraction _OpMul(Fraction op1, Fraction op2)
    {
        return op1 * op2;
    }

    private static Fraction _OpDiv(Fraction op1, Fraction op2)
    {
        return op1 / op2;
    }

    private static Fraction _Pow(Fraction op1, Fraction op2)
    {
        return new Fraction(Math.Pow(op1.ToNumberD(), op2.ToNumberD()));
    }

    /// <summary>
    /// a % b is that percent of b: 50%200 gives 200/100*50 = 100.
    /// </summary>
    private static Fraction _OpPer(Fraction op1, Fraction op2)
    {
        return op2 / 100M * op1;
    }

    /// <summary>
    /// Removes one character from each end, and for tilde tokens whose second character is a digit
    /// also that digit, so "~1sin~" gives "sin" and "(2+3)" gives "2+3". Strings shorter than two
    /// give an empty string.
    /// </summary>
    private static string _Trim(string str)
    {
        if (str.Length >= 2)
        {
            if (str[0] == '~')
            {
                if (_IsNumber(str[1]))
                {
                    return str.Substring(2, str.Length - 3);
                }
                return str.Substring(1, str.Length - 2);
            }
            else
            {
                return str.Substring(1, str.Length - 2);
            }
        }
        return string.Empty;
    }

    private static bool _IsX(char ch)
    {
        return ch == 'X';
    }

    private static bool _IsbktCenter(char ch)
    {
        return ch == '|';
    }

    private static bool _IsEmpty(char ch)
    {
        return ch == ' ';
    }

    private static bool _IsFun(string str)
    {
        switch (str)
        {
            case "~1sin~":
            case "~1cos~":
            case "~1tan~":
            case "~1ln~":
            case "~1log~":
                return true;
        }
        return false;
    }

    private static bool _IsbktStart(char ch)
    {
        return ch == '[' || ch == '(' || ch == '{' || ch == '~';
    }

    private static bool _IsbktFraction(char ch)
    {
        return ch == '[';
    }

    private static bool _IsbktFun(char ch)
    {
        return ch == '~';
    }

    private static bool _IsMathSMinus(char ch)
    {
        return ch == '-';
    }

    private static bool _IsMathS(char ch)
    {
        return ch == '*' || ch == '×' || ch == '-' || ch == '+' || ch == ':' || ch == '/' || ch == '%';
    }

    /// <summary>
    /// Comma counts as a number character, so it stays inside numeric tokens and is left to decimal
    /// parsing.
    /// </summary>
    private static bool _IsNumber(char ch)
    {
        return ch == '1' || ch == '2' || ch == '3' || ch == '4' || ch == '5' || ch == '6' || ch == '7' || ch == '8' || ch == '9' || ch == '0' || ch == '.' || ch == ',';
    }

    /// <summary>
    /// A value type holding numerator up and denominator down. Its arithmetic cross-multiplies
    /// without reducing, so denominators grow until ToNorm reduces them.
    /// </summary>
    private struct Fraction
    {
        public Fraction(decimal up, decimal down)
        {
            this.up = up;
            this.down = down;
        }

        public Fraction(decimal num) : this(num, 1.0M) { }
        public Fraction(double num) : this((decimal)num) { }
        public Fraction(long num) : this((decimal)num) { }

        /// <summary>
        /// Reduction divides out only these primes, so common factors made of larger primes remain.
        /// </summary>
        private static decimal[] _primes = new decimal[]{
            2M,
            3M,
            5M,
            7M,
            11M,
            13M,
            17M,
            19M,
            23M,
            29M,
            31M,
            37M,
            41M,
            43M,
            47M,
            53M,
            59M,
            61M,
            67M,
            71M,
            73M,
            79M,
            83M,
            89M,
            97M,
            101M
        };

        /// <summary>
        /// Decimal division throws DivideByZeroException when down is zero, as it is after dividing
        /// by a zero value.
        /// </summary>
        public decimal ToNumber()
        {
            return this.up / this.down;
        }

        public double ToNumberD()
        {
            return (double)this.ToNumber();
        }

        /// <summary>
        /// True when the rounded numerator or denominator prints with more than four characters, a
        /// minus sign included; Do then shows only the decimal.
        /// </summary>
        public bool isTen()
        {
            return Math.Round(this.down).ToString().Length > 4 || Math.Round(this.up).ToString().Length > 4;
        }

        public Fraction ToNorm()
        {
            return I_RoundFraction(Fraction.I_ToIntFraction(this));
        }

        public Fraction ToIntFraction()
        {
            return Fraction.I_ToIntFraction(this);
        }

        public Fraction Round()
        {
            return Fraction.I_RoundFraction(this);
        }

        public bool isUnit()
        {
            return this.ToNumber() % 1M == 0M;
        }

        /// <summary>
        /// Writes a mixed number in the calculator's own notation: sign first, then the whole part,
        /// then "[remainder|divisor]". So 7/3 gives "2[1|3]", -7/3 gives "-2[1|3]" and 6/3 gives
        /// "2".
        /// </summary>
        public override string ToString()
        {
            long upSign = Math.Sign(this.up);
            long downSign = Math.Sign(this.down);
            decimal remainder = Math.Abs(this.up);
            decimal divisor = Math.Abs(this.down);
            long whole = (long)Math.Floor(remainder / divisor);
            if (whole > 0L)
            {
                remainder -= divisor * whole;
            }
            if (remainder <= 0M)
            {
                return (whole * (upSign * downSign)).ToString();
            }
            return ((upSign * downSign < 0L) ? "-" : string.Empty) + ((whole > 0L) ? whole.ToString() : string.Empty) + "[" + Fraction.I_NumberTrim(remainder) + "|" + Fraction.I_NumberTrim(divisor) + "]";
        }

        private static string I_NumberTrim(decimal num)
        {
            if (num % 1M == 0M)
            {
                return num.ToString("0", CultureInfo.InvariantCulture);
            }
            return num.ToString("0.0000", CultureInfo.InvariantCulture).TrimEnd(new char[]
            {
                '0'
            });
        }

        /// <summary>
        /// Divides both parts by every listed prime they share and repeats until a pass changes
        /// nothing, so 25/100 becomes 5/20 and then 1/4. A zero numerator or denominator is
        /// returned unchanged.
        /// </summary>
        private static Fraction I_RoundFraction(Fraction op)
        {
            bool reduced = true;
            if (op.up != 0M && op.down != 0M)
            {
                int passes = 0;
                while (reduced && passes < 100)
                {
                    passes++;
                    reduced = false;
                    for (int i = 0; i < Fraction._primes.Length; i++)
                    {
                        if (op.up % Fraction._primes[i] == 0M && op.down % Fraction._primes[i] == 0M)
                        {
                            op.up /= Fraction._primes[i];
                            op.down /= Fraction._primes[i];
                            reduced = true;
                        }
                    }
                }
            }
            return new Fraction(op.up, op.down);
        }

        /// <summary>
        /// Multiplies both parts by 10 until both are whole, at most 100 times, so 0.25/1 becomes
        /// 25/100.
        /// </summary>
        private static Fraction I_ToIntFraction(Fraction op)
        {
            int shifts = 0;
            if (op.up != 0M && op.down != 0M)
            {
                while (shifts < 100)
                {
                    if (op.up % 1M != 0M || op.down % 1M != 0M)
                    {
                        op.up *= 10M;
                        op.down *= 10M;
                        shifts++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return new Fraction(op.up, op.down);
        }

        /// <summary>
        /// The scalar operators scale one part only: dividing multiplies the denominator, and
        /// multiplying multiplies the numerator.
        /// </summary>
        public static Fraction operator /(Fraction op1, decimal op2)
        {
            return new Fraction(op1.up, op1.down * op2);
        }

        public static Fraction operator *(Fraction op1, decimal op2)
        {
            return new Fraction(op1.up * op2, op1.down);
        }

        /// <summary>
        /// Dividing by a fraction whose numerator is zero leaves a zero denominator.
        /// </summary>
        public static Fraction operator /(Fraction op1, Fraction op2)
        {
            return new Fraction(op1.up * op2.down, op1.down * op2.up);
        }

        public static Fraction operator *(Fraction op1, Fraction op2)
        {
            return new Fraction(op1.up * op2.up, op1.down * op2.down);
        }

        public static Fraction operator +(Fraction op1, Fraction op2)
        {
            return new Fraction(op1.up * op2.down + op2.up * op1.down, op1.down * op2.down);
        }

        public static Fraction operator -(Fraction op1, Fraction op2)
        {
            return new Fraction(op1.up * op2.down - op2.up * op1.down, op1.down * op2.down);
        }

        public decimal up, down;
    }

    /// <summary>
    /// A class rather than a struct, so entries in the symbols list can be changed in place, as the
    /// sign flip, the exponent and the factorial do. sym is 'N' for a number or 'O' for an
    /// operator; prio and operation matter only for operators.
    /// </summary>
    private class SymDetail
    {
        public char sym;
        public Fraction number;
        public int prio;
        public Func<Fraction, Fraction, Fraction> operation;
    }
}
