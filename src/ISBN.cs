/*
 * The text cleaning that the ISBN scans share: keeps digits and the letters that may stand for a
 * check digit of ten (x, X and Cyrillic Х), dropping separators and every other character.
 */
using System.Linq;

namespace SoltaRia.AEM.Domain
{
    public static partial class ISBN
    {
        /// <summary>
        /// Example: "ISBN 0-8044-2957-X" gives "080442957X".
        /// </summary>
        public static string GetDigitFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return new string(text.Where(c => char.IsDigit(c) || "xXХ".IndexOf(c) > -1).ToArray());
        }
    }
}
