using System;
using System.Collections.Generic;
using System.Globalization;

public static class Calculator
{
    public enum CalcOption
    {
        RAD = 2,
        DEG = 4,
    }
    private static Dictionary<string, int> _Prio5;

    private static Dictionary<string, int> _Prio4;

    private static Dictionary<string, int> _Prio2;

    public static bool FindX(string str) {
        return str.IndexOf('X') != -1;
    }

    public static string[] Do(string str, Calculator.CalcOption opt, decimal x) {
        Calculator.Fraction fraction = Calculator._Do(str, opt, x).ToNorm();
        if (!fraction.isUnit() && fraction.isTen())
        {
            return new string[] {
                Calculator._NumberTrim(fraction.ToNumber())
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
            Calculator._NumberTrim(fraction.ToNumber())
        };
    }

    public static decimal DoNum(string str, Calculator.CalcOption opt, decimal x) {
        return Calculator._Do(str, opt, x).ToNumber();
    }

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

    private static Calculator.Fraction _Do(string str, Calculator.CalcOption opt, decimal x) {
        List<string> list = new List<string>();
        List<int> list2 = new List<int>();
        str = " " + str + " ";
        string text = string.Empty;
        for (int i = 0; i < str.Length - 1; i++)
        {
            char c = str[i + 1];
            char c2 = str[i];
            if (Calculator._IsMathSMinus(c2) && i > 0 && (Calculator._IsMathS(str[i - 1]) || Calculator._IsbktStart(str[i - 1]) || Calculator._IsbktCenter(str[i - 1]) || Calculator._IsEmpty(str[i - 1])))
            {
                text += c2;
                if (!Calculator._IsNumber(c))
                {
                    // A sign before a bracket, a function or X negates the operand that follows.
                    list.Add(text);
                    list2.Add(6);
                    text = string.Empty;
                }
            }
            else
            {
                if (Calculator._IsNumber(c2))
                {
                    text += c2;
                    if (!Calculator._IsNumber(c))
                    {
                        list.Add(text);
                        list2.Add(0);
                        text = string.Empty;
                    }
                }
                else
                {
                    if (Calculator._IsbktStart(c2))
                    {
                        if (Calculator._IsbktFraction(c2))
                        {
                            if (list2.Count > 0 && list2[list2.Count - 1] == 0)
                            {
                                list2[list2.Count - 1] = 4;
                                int num = Calculator._FindEndbkt(str, i);
                                list[list2.Count - 1] += str.Substring(i, num - i + 1);
                                i = num;
                            }
                            else
                            {
                                int num2 = Calculator._FindEndbkt(str, i);
                                list.Add(str.Substring(i, num2 - i + 1));
                                list2.Add(4);
                                i = num2;
                            }
                        }
                        else
                        {
                            if (Calculator._IsbktFun(c2))
                            {
                                int num3 = Calculator._FindEndbkt(str, i);
                                list.Add(str.Substring(i, num3 - i + 1));
                                list2.Add(5);
                                i = num3;
                            }
                            else
                            {
                                int num4 = Calculator._FindEndbkt(str, i);
                                list.Add(str.Substring(i, num4 - i + 1));
                                list2.Add(1);
                                i = num4;
                            }
                        }
                    }
                    else
                    {
                        if (Calculator._IsMathS(c2))
                        {
                            list.Add(c2.ToString());
                            list2.Add(2);
                        }
                        else
                        {
                            if (Calculator._IsX(c2))
                            {
                                list.Add(c2.ToString());
                                list2.Add(3);
                            }
                        }
                    }
                }
            }
        }
        List<Calculator.SymDetail> list3 = new List<Calculator.SymDetail>();
        int negative = -1;
        for (int j = 0; j < list.Count; j++)
        {
            if (string.IsNullOrEmpty(list[j]))
            {
                continue;
            }
            switch (list2[j])
            {
            case 0:
                if (list[j].Length > 28)
                {
                    list[j] = list[j].Substring(0, 28);
                }
                decimal num5;
                if (decimal.TryParse(list[j], NumberStyles.Number, CultureInfo.InvariantCulture, out num5))
                {
                    list3.Add(new Calculator.SymDetail
                    {
                        sym = 'N',
                        number = new Calculator.Fraction(num5)
                    });
                }
                break;
            case 1:
                if (list[j] != null && list[j].Length > 1 && list[j][0] == '{' && list[j][1] == 'U')
                {
                    if (list3.Count <= 0)
                    {
                        throw new Exception("Break pow");
                    }
                    if (list3[list3.Count - 1].sym != 'N')
                    {
                        throw new Exception("Break pow");
                    }
                    Calculator.Fraction op = Calculator._Do(Calculator._Trim(list[j]), opt, x);
                    Calculator.Fraction op2 = list3[list3.Count - 1].number;
                    list3[list3.Count - 1].number = Calculator._Pow(op2, op);
                }
                else
                {
                    if (list[j] != null && list[j].Length > 1 && list[j][0] == '{' && list[j][1] == '&')
                    {
                        if (j >= list.Count - 1)
                        {
                            throw new Exception("Break fun sqrt2");
                        }
                        Calculator.Fraction fraction = Calculator._Do(list[j + 1], opt, x);
                        Calculator.Fraction item = new Calculator.Fraction(Math.Sqrt((double)fraction.ToNumberD()));
                        j++;
                        list3.Add(new Calculator.SymDetail
                        {
                            sym = 'N',
                            number = item
                        });
                    }
                    else
                    {
                        if (list[j] != null && list[j].Length > 3 && list[j][0] == '{' && list[j][1] == '{' && list[j][2] == 'U' && list[j][3] == '3')
                        {
                            if (j >= list.Count - 1)
                            {
                                throw new Exception("Break fun sqrt2");
                            }
                            Calculator.Fraction fraction2 = Calculator._Do(list[j + 1], opt, x);
                            Calculator.Fraction item2 = new Calculator.Fraction(Math.Cbrt((double)fraction2.ToNumberD()));
                            j++;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = item2
                            });
                        }
                        else
                        {
                            Calculator.Fraction item3 = Calculator._Do(Calculator._Trim(list[j]), opt, x);
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = item3
                            });
                        }
                    }
                }
                break;
            case 5:
                switch (list[j])
                {
                    case "~1pi~":
                        list3.Add(new Calculator.SymDetail
                        {
                            sym = 'N',
                            number = new Calculator.Fraction(Math.PI)
                        });
                        break;
                    case "~1e ~":
                        list3.Add(new Calculator.SymDetail
                        {
                            sym = 'N',
                            number = new Calculator.Fraction(Math.E)
                        });
                        break;
                    case "~1sin~":
                        {
                            if (j >= list.Count - 1)
                            {
                                throw new Exception("Break fun sin");
                            }
                            int num6 = Calculator._FindExceptPow(list, j + 1);
                            string text2 = list[num6];
                            Calculator.Fraction op3 = Calculator._Do(text2, opt, x);
                            op3 = new Calculator.Fraction(Calculator._IfNeedDegToRad(op3.ToNumber(), opt));
                            list[num6] = string.Empty;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = new Calculator.Fraction(Calculator._DecZeroRound(Math.Sin((double)op3.ToNumberD())))
                            });
                            break;
                        }
                    case "~1cos~":
                        {
                            if (j >= list.Count - 1)
                            {
                                throw new Exception("Break fun cos");
                            }
                            int num7 = Calculator._FindExceptPow(list, j + 1);
                            string text3 = list[num7];
                            Calculator.Fraction op4 = Calculator._Do(text3, opt, x);
                            op4 = new Calculator.Fraction(Calculator._IfNeedDegToRad(op4.ToNumber(), opt));
                            list[num7] = string.Empty;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = new Calculator.Fraction(Calculator._DecZeroRound(Math.Cos((double)op4.ToNumberD())))
                            });
                            break;
                        }
                    case "~1tan~":
                        {
                            if (j >= list.Count - 1)
                            {
                                throw new Exception("Break fun tan");
                            }
                            int num8 = Calculator._FindExceptPow(list, j + 1);
                            string text4 = list[num8];
                            Calculator.Fraction op5 = Calculator._Do(text4, opt, x);
                            op5 = new Calculator.Fraction(Calculator._IfNeedDegToRad(op5.ToNumber(), opt));
                            list[num8] = string.Empty;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = new Calculator.Fraction(Calculator._DecZeroRound(Math.Tan((double)op5.ToNumberD())))
                            });
                            break;
                        }
                    case "~1ln~":
                        {
                            if (j >= list.Count - 1)
                            {
                                throw new Exception("Break fun ln");
                            }
                            int num9 = Calculator._FindExceptPow(list, j + 1);
                            string text5 = list[num9];
                            Calculator.Fraction op6 = Calculator._Do(text5, opt, x);
                            Calculator.Fraction item4 = new Calculator.Fraction(Math.Log((double)op6.ToNumber(), 2.718281828459045));
                            list[num9] = string.Empty;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = item4
                            });
                            break;
                        }
                    case "~0!~":
                        {
                            if (list3.Count <= 0 || list3[list3.Count - 1].sym != 'N')
                            {
                                throw new Exception("Break fun n!");
                            }
                            long n = (long)list3[list3.Count - 1].number.ToNumber();
                            list3[list3.Count - 1].number = new Calculator.Fraction(Calculator._Factorial(n));
                            break;
                        }
                    case "~1log~":
                        {
                            if (j >= list.Count - 2)
                            {
                                throw new Exception("Break fun log");
                            }
                            string str2 = list[j + 1];
                            string str3 = list[j + 2];
                            Calculator.Fraction fraction3 = Calculator._Do(str2, opt, x);
                            Calculator.Fraction fraction4 = Calculator._Do(str3, opt, x);
                            Calculator.Fraction item5 = new Calculator.Fraction(Math.Log(fraction4.ToNumberD(), fraction3.ToNumberD()));
                            j += 2;
                            list3.Add(new Calculator.SymDetail
                            {
                                sym = 'N',
                                number = item5
                            });
                            break;
                        }
                }
                break;
            case 2:
                {
                    Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction> func = null;
                    int prio = 0;
                    switch (list[j])
                    {
                        case "*":
                        case "×":
                            func += new Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction>(Calculator._OpMul);
                            prio = 0;
                            break;
                        case "/":
                        case ":":
                            func += new Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction>(Calculator._OpDiv);
                            prio = 0;
                            break;
                        case "+":
                            func += new Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction>(Calculator._OpPlus);
                            prio = 1;
                            break;
                        case "-":
                            func += new Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction>(Calculator._OpMinus);
                            prio = 1;
                            break;
                        case "%":
                            func += new Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction>(Calculator._OpPer);
                            prio = 2;
                            break;
                    }
                    list3.Add(new Calculator.SymDetail
                    {
                        sym = 'O',
                        operation = (func),
                        prio = prio
                    });
                }
                break;
            case 3:
                list3.Add(new Calculator.SymDetail
                {
                    sym = 'N',
                    number = new Calculator.Fraction(x)
                });
                break;
            case 4:
                {
                    int num10 = list[j].IndexOf('[');
                    string str4 = list[j].Substring(0, num10);
                    string str5 = list[j].Substring(num10, list[j].Length - num10);
                    int num11 = Calculator._FindCenterFraction(str5);
                    string str6 = str5.Substring(1, num11 - 1);
                    string str7 = str5.Substring(num11 + 1, str5.Length - num11 - 2);
                    Calculator.Fraction fraction5 = Calculator._Do(str6, opt, x);
                    Calculator.Fraction fraction6 = Calculator._Do(str7, opt, x);
                    if (string.IsNullOrEmpty(str4))
                    {
                        list3.Add(new Calculator.SymDetail
                        {
                            sym = 'N',
                            number = fraction5 / fraction6
                        });
                    }
                    else
                    {
                        list3.Add(new Calculator.SymDetail
                        {
                            sym = 'N',
                            number = fraction5 / fraction6 * (str4[0] == '-' ? -1M : 1M) + new Calculator.Fraction(decimal.Parse(str4, NumberStyles.Number, CultureInfo.InvariantCulture))
                        });
                    }
                }
                break;
            case 6:
                negative = list3.Count;
                break;
            }
            if (negative >= 0 && negative < list3.Count)
            {
                list3[negative].number = list3[negative].number * -1M;
                negative = -1;
            }
        }
        int num12 = 0;
        int num13 = 0;
        while (list3.Count > 1 && ++num12 < 100)
        {
            for (int k = 0; k < list3.Count; k++)
            {
                if (list3[k].sym == 'O' && num13 == list3[k].prio && k > 0 && k < list3.Count - 1)
                {
                    Calculator.Fraction value = list3[k].operation(list3[k - 1].number, list3[k + 1].number);
                    list3.RemoveRange(k - 1, 3);
                    list3.Insert(k - 1, new Calculator.SymDetail
                    {
                        sym = 'N',
                        number = value
                    });
                    break;
                }
                if (k == list3.Count - 1)
                {
                    num13++;
                }
                if (num13 > 2)
                {
                    break;
                }
            }
        }
        if (list3.Count > 1)
        {
            throw new ArgumentException("Break expression");
        }
        return list3[0].number;
    }

    public static decimal _Factorial(decimal n)
	{
		decimal num = 1M;
		for (long i = 1L; i <= n; i += 1L)
		{
			num *= i;
		}
		return num;
	}

    private static decimal _IfNeedDegToRad(decimal angle, Calculator.CalcOption opt)
    {
        if ((opt & Calculator.CalcOption.DEG) == Calculator.CalcOption.DEG)
        {
            angle = Calculator._DegToRad(angle);
        }
        return angle;
    }

    private static decimal _DegToRad(decimal angle)
    {
        return (decimal)(3.141592653589793 * (double)angle / 180.0);
    }

    private static decimal _DecZeroRound(double num)
    {
        return Calculator._DecZeroRound((decimal)num);
    }

    private static decimal _DecZeroRound(decimal num)
    {
        if (Math.Abs(num) < 0.0000000000001M)
        {
            return 0M;
        }
        return num;
    }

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

    private static int _FindCenterFraction(string str) {
        int num = 0;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == '[')
            {
                num++;
            }
            if (str[i] == ']')
            {
                num--;
            }
            if (num == 1 && str[i] == '|')
            {
                return i;
            }
        }
        throw new ArgumentException("Break fraction");
    }

    private static int _FindEndbkt(string str, int start)
    {
        int[] array = new int[4];
        for (int i = start; i < str.Length; i++)
        {
            if (str[i] == '{')
            {
                array[0]++;
            }
            if (str[i] == '}')
            {
                array[0]--;
            }
            if (str[i] == '[')
            {
                array[1]++;
            }
            if (str[i] == ']')
            {
                array[1]--;
            }
            if (str[i] == '(')
            {
                array[2]++;
            }
            if (str[i] == ')')
            {
                array[2]--;
            }
            if (str[i] == '~')
            {
                array[3] = ((array[3] == 0) ? 1 : 0);
            }
            if (array[0] == 0 && array[1] == 0 && array[2] == 0 && array[3] == 0)
            {
                return i;
            }
        }
        throw new BktException("Break bkt");
    }

    private static Calculator.Fraction _OpPlus(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return op1 + op2;
    }

    private static Calculator.Fraction _OpMinus(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return op1 - op2;
    }

    private static Calculator.Fraction _OpMul(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return op1 * op2;
    }

    private static Calculator.Fraction _OpDiv(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return op1 / op2;
    }

    private static Calculator.Fraction _Pow(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return new Calculator.Fraction(Math.Pow((double)op1.ToNumberD(), (double)op2.ToNumberD()));
    }

    private static Calculator.Fraction _OpPer(Calculator.Fraction op1, Calculator.Fraction op2)
    {
        return op2 / 100M * op1;
    }

    private static string _Trim(string str)
    {
        if (str.Length >= 2)
        {
            if (str[0] == '~')
            {
                if (Calculator._IsNumber(str[1]))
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

    private static bool _IsNumber(char ch)
    {
        return ch == '1' || ch == '2' || ch == '3' || ch == '4' || ch == '5' || ch == '6' || ch == '7' || ch == '8' || ch == '9' || ch == '0' || ch == '.' || ch == ',';
    }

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

        private static decimal[] _naturalNumber = new decimal[]{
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

        public decimal ToNumber()
        {
            return this.up / this.down;
        }

        public double ToNumberD()
        {
            return (double)this.ToNumber();
        }

        public bool isTen()
        {
            return Math.Round(this.down).ToString().Length > 4 || Math.Round(this.up).ToString().Length > 4;
        }

        public Calculator.Fraction ToNorm()
        {
            return I_RoundFraction(Calculator.Fraction.I_ToIntFraction(this));
        }

        public Calculator.Fraction ToIntFraction()
        {
            return Calculator.Fraction.I_ToIntFraction(this);
        }

        public Calculator.Fraction Round()
        {
            return Calculator.Fraction.I_RoundFraction(this);
        }

        public bool isUnit()
        {
            return this.ToNumber() % 1M == 0M;
        }

        public override string ToString()
        {
            long num = (long)Math.Sign(this.up);
            long num2 = (long)Math.Sign(this.down);
            decimal num3 = Math.Abs(this.up);
            decimal num4 = Math.Abs(this.down);
            long num5 = (long)Math.Floor(num3 / num4);
            if (num5 > 0L)
            {
                num3 -= num4 * num5;
            }
            if (num3 <= 0M)
            {
                return (num5 * (num * num2)).ToString();
            }
            return ((num * num2 < 0L) ? "-" : string.Empty) + ((num5 > 0L) ? num5.ToString() : string.Empty) + "[" + Calculator.Fraction.I_NumberTrim(num3) + "|" + Calculator.Fraction.I_NumberTrim(num4) + "]";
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

        private static Calculator.Fraction I_RoundFraction(Calculator.Fraction op)
        {
            bool flag = true;
            if (op.up != 0M && op.down != 0M)
            {
                int num = 0;
                while (flag && num < 100)
                {
                    num++;
                    flag = false;
                    for (int i = 0; i < Calculator.Fraction._naturalNumber.Length; i++)
                    {
                        if (op.up % Calculator.Fraction._naturalNumber[i] == 0M && op.down % Calculator.Fraction._naturalNumber[i] == 0M)
                        {
                            op.up /= Calculator.Fraction._naturalNumber[i];
                            op.down /= Calculator.Fraction._naturalNumber[i];
                            flag = true;
                        }
                    }
                }
            }
            return new Calculator.Fraction(op.up, op.down);
        }

        private static Calculator.Fraction I_ToIntFraction(Calculator.Fraction op)
        {
            int num = 0;
            if (op.up != 0M && op.down != 0M)
            {
                while (num < 100)
                {
                    if (op.up % 1M != 0M || op.down % 1M != 0M)
                    {
                        op.up *= 10M;
                        op.down *= 10M;
                        num++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return new Calculator.Fraction(op.up, op.down);
        }

        public static Calculator.Fraction operator /(Calculator.Fraction op1, decimal op2)
        {
            return new Calculator.Fraction(op1.up, op1.down * op2);
        }

        public static Calculator.Fraction operator *(Calculator.Fraction op1, decimal op2)
        {
            return new Calculator.Fraction(op1.up * op2, op1.down);
        }

        public static Calculator.Fraction operator /(Calculator.Fraction op1, Calculator.Fraction op2)
        {
            return new Calculator.Fraction(op1.up * op2.down, op1.down * op2.up);
        }

        public static Calculator.Fraction operator *(Calculator.Fraction op1, Calculator.Fraction op2)
        {
            return new Calculator.Fraction(op1.up * op2.up, op1.down * op2.down);
        }

        public static Calculator.Fraction operator +(Calculator.Fraction op1, Calculator.Fraction op2)
        {
            decimal num = op1.up * op2.down;
            decimal num2 = op2.up * op1.down;
            return new Calculator.Fraction(num + num2, op1.down * op2.down);
        }

        public static Calculator.Fraction operator -(Calculator.Fraction op1, Calculator.Fraction op2)
        {
            decimal num = op1.up * op2.down;
            decimal num2 = op2.up * op1.down;
            return new Calculator.Fraction(num - num2, op1.down * op2.down);
        }

        public decimal up, down;
    }

    private class SymDetail
    {
        public char sym;
        public Calculator.Fraction number;
        public int prio;
        public Func<Calculator.Fraction, Calculator.Fraction, Calculator.Fraction> operation;
    }
}
