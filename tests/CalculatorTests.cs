/*
 * Checks Calculator's Do, DoNum and FindX on rows in the calculator's own notation, under RAD or
 * DEG and with a given X. The checks also cover reading decimals under another locale and the
 * exception each fault raises. The assembly attribute below runs every test in the assembly one
 * after another, because the tests share static state such as the Localization tables and the
 * current culture.
 */
using System;
using System.Globalization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CalculatorTests
{
	const Calculator.CalcOption RAD = Calculator.CalcOption.RAD;
	const Calculator.CalcOption DEG = Calculator.CalcOption.DEG;

	[Theory]
	[InlineData("12+3", "15")]
	[InlineData("2+3*4-6:2", "11")]
	[InlineData("200%10", "20")]
	[InlineData("-2*-3", "6")]
	[InlineData("-(2+3)+1", "-4")]
	[InlineData("-2[1|2]", "-2[1|2]|-2.5")]
	[InlineData("(1+2)*3", "9")]
	[InlineData("[1|2]+[1|3]", "[5|6]|0.8333")]
	[InlineData("1[1|2]", "1[1|2]|1.5")]
	[InlineData("3:4", "[3|4]|0.75")]
	[InlineData("2{U10E}M", "1024")]
	[InlineData("{&}16", "4")]
	[InlineData("{{U3E}&}27", "3")]
	[InlineData("{{U3E}&}(-27)", "-3")]
	[InlineData("5~0!~M", "120")]
	[InlineData("~1ln~(~1e ~)", "1")]
	[InlineData("~1log~{D2E}(8)", "3")]
	public void Do_GivesFractionAndDecimalOrOneValue(string row, string expected)
	{
		// Do's values are joined with a bar, so a result that is not whole expects two values, for
		// example [3|4] and 0.75 for 3:4.
		Assert.Equal(expected, string.Join("|", Calculator.Do(row, RAD, 0m)));
	}

	[Fact]
	public void DoNum_TakesAnglesInTheUnitAndXAsGiven()
	{
		// The unit decides how angles are read: sin 30 is 0.5 in degrees but about -0.988 in
		// radians; X takes the last argument, 3 here.
		Assert.Equal(0.5, (double)Calculator.DoNum("~1sin~(30)", DEG, 0m), 6);
		Assert.Equal(-0.988, (double)Calculator.DoNum("~1sin~(30)", RAD, 0m), 3);
		Assert.Equal(1.0, (double)Calculator.DoNum("~1tan~(45)", DEG, 0m), 6);
		Assert.Equal(-1.0, (double)Calculator.DoNum("~1cos~(~1pi~)", RAD, 0m), 6);
		Assert.Equal(9m, Calculator.DoNum("X*X", RAD, 3m));
		Assert.Equal(-2m, Calculator.DoNum("-X+1", RAD, 3m));
		Assert.True(Calculator.FindX("X{U2E}M"));
	}

	[Fact]
	public void Do_ReadsAndWritesTheRowsDotUnderAnyLocale()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German writes a decimal comma, yet the row's dot must still be read and 2.5 written with
		// a dot; finally puts the old culture back for later tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal("2[1|2]|2.5", string.Join("|", Calculator.Do("1.5+1", RAD, 0m)));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void Do_ThrowsOneErrorForEachFault()
	{
		Assert.Throws<DivideByZeroException>(() => Calculator.Do("1:0", RAD, 0m));
		Assert.Throws<BktException>(() => Calculator.Do("(1+2", RAD, 0m));
		Assert.Throws<OverflowException>(() => Calculator.Do("9{U999E}M", RAD, 0m));
		Assert.Throws<ArgumentException>(() => Calculator.Do("5-", RAD, 0m));
	}
}
