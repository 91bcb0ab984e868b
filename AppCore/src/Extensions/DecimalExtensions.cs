/*
 * Offers money formatting and fixed-percentage helpers for decimal amounts; the helpers only
 * multiply and never round.
 */
namespace AppCore.Extensions
{
	public static class DecimalExtensions
	{
		public static string ToMoney(this decimal value)
		{
			// "F2" gives two fixed decimals in the current culture, so 3.456 becomes "3.46".
			return value.ToString("F2");
		}

		public static decimal TwentyFivePercent(this decimal value)
		{
			return value * 0.25m;
		}

		public static decimal FifteenPercent(this decimal value)
		{
			return value * 0.15m;
		}

		public static decimal TwentyPercent(this decimal value)
		{
			// 40.00 × 0.2 returns 8.000, and the scale is kept because nothing rounds here.
			return value * 0.2m;
		}
	}
}
