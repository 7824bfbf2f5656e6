namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;

public static class DecimalExtensions
{
    /// <summary>
    /// Returns the value in cents based on the calling decimal, rounded to the nearest cent with midpoints rounded away from zero.
    /// </summary>
    /// <param name="value">The amount to convert</param>
    /// <returns>Value in cents</returns>
    public static int ConvertToCents(this decimal value)
    {
        return Convert.ToInt32(Math.Round(value * 100, 0, MidpointRounding.AwayFromZero));
    }
}
