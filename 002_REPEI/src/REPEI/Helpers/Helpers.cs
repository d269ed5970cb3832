/*
 * Treats every double except NaN, infinities included, as a number.
 */
namespace REPEI.Helpers
{
    public static class Helpers
    {
        public static bool IsNumber(double number)
        {
            return !double.IsNaN(number);
        }
    }
}
