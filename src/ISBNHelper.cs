/*
 * Validates ISBN-10 and ISBN-13 strings, converts between the two forms and scans free text for
 * numbers, returning them as ISBN-13. The checks and converters first strip hyphens and spaces and
 * test the length. The checks then turn away blanks, the placeholder numbers in UncorrectISBN and
 * a doubled 978 prefix before working out a check digit. The converters compute a new check digit
 * for the target form and drop the old one, and extraction keeps a regex hit only if CheckISBN10
 * or CheckISBN13 accepts it. Any exception inside a method is caught and reported as false or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

namespace SoltaRia.AEM.Domain
{
    public static partial class ISBN
    {
        /// <summary>
        /// ISBN ШАБЛОНЫ
        /// </summary>
        public static string[] UncorrectISBN = new string[]
        {
            "0000000000",
            "9780000000002",
            "0123456789",
            "9780123456786",
            "1111111111",
            "9781111111113",
            "2222222222",
            "9782222222224",
            "3333333333",
            "9783333333335",
            "4444444444",
            "9784444444446",
            "5555555555",
            "9785555555557",
            "6666666666",
            "9786666666668",
            "7777777777",
            "9787777777779",
            "8888888888",
            "9788888888880",
            "9999999999",
            "9789999999991"
        };

        /// <summary>
        /// A value counts as a placeholder when it is null or empty, exactly equals an entry of
        /// UncorrectISBN (no cleaning is done here, so separators defeat the match), or starts with
        /// 978978.
        /// </summary>
        public static bool IsUncorrectISBN(string isbn)
        {
            //самый легкий путь
            if (String.IsNullOrEmpty(isbn))
                return true;
            if (Array.IndexOf(UncorrectISBN, isbn) > -1)
                return true;
            if (isbn.StartsWith("978978"))
                return true;

            return false;
        }

        /// <summary>
        /// Weights the first nine digits 10 down to 2 and expects the tenth character to be 11
        /// minus the sum mod 11, where X stands for 10 and 0 stands for 11. Example: 0306406152
        /// sums 0+27+0+42+24+0+24+3+10 = 130, 130 mod 11 = 9, 11 - 9 = 2, which matches.
        /// </summary>
        public static bool CheckISBN10(string isbn)
        {
            try
            {
                if (String.IsNullOrEmpty(isbn))
                    return false;

                isbn = isbn.Replace("-", String.Empty).Replace(" ", String.Empty);

                if (isbn.Length != 10)
                {
                    return false;
                }

                if (IsUncorrectISBN(isbn))
                    return false;

                // A ten-character value starting with 978 fails even if its digits check, so a
                // slice of an ISBN-13 cannot pass as an ISBN-10.
                if (isbn.StartsWith("978"))
                    return false;

                int iCheckSum = 0;
                int iNumber = 10;
                char[] cISBN = isbn.ToCharArray();

                for (int i = 0; i < cISBN.Length - 1; i++)
                {
                    int rez;
                    if (!int.TryParse(cISBN[i].ToString(), out rez))
                        return false;

                    iCheckSum += rez * iNumber;
                    iNumber--;
                }

                int iNecessarySum = 11 - (iCheckSum % 11);

                //если цифрввой эквивалент символа х…х-8g8g8g8g9 цифра от 0 до 9, или буква х
                int iCheckDigit;
                // Latin X in either case and Cyrillic Х both count as 10; any other non-digit last
                // character fails.
                if (String.Compare(isbn.Substring(9, 1).ToUpper(), "X") == 0 || String.Compare(isbn.Substring(9, 1).ToUpper(), "Х") == 0)
                    iCheckDigit = 10;
                else if (Char.IsDigit(Char.Parse(isbn.Substring(9, 1))))
                    iCheckDigit = Convert.ToInt32(isbn.Substring(9, 1));
                else
                    return false;


                //если  цифровой эквивалент последнего символа (control) = 0
                //или любому из диапазона значений 1..9, или = «Ха» (Х)
                if (iNecessarySum == 11 && iCheckDigit == 0)
                    return true;

                // A sum already divisible by 11 gives 11, which only a 0 check digit satisfies
                // (tested just above); otherwise the digit must equal the computed value exactly.
                if (iCheckDigit == iNecessarySum)
                    return true;


                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only 978 and 979 prefixes pass. The first twelve digits get weights 1, 3, 1, 3 and so
        /// on, and the thirteenth must be 10 minus the sum mod 10, with 0 standing for 10. Example:
        /// 978030640615 sums to 93, 10 - 3 = 7, so 9780306406157 passes.
        /// </summary>
        public static bool CheckISBN13(string isbn13)
        {
            try
            {
                if (String.IsNullOrEmpty(isbn13))
                    return false;

                isbn13 = isbn13.Replace("-", String.Empty).Replace(" ", String.Empty);

                if (isbn13.Length != 13)
                {
                    return false;
                }

                if (IsUncorrectISBN(isbn13))
                    return false;


                char[] bISBN13 = isbn13.ToCharArray();

                if (!isbn13.StartsWith("978") && !isbn13.StartsWith("979"))
                    return false;

                int iCheckSum = 0;
                // i runs from 1 to 12 over character i - 1, so even i means the 2nd, 4th and later
                // even positions, which get weight 3; the check digit is not summed.
                for (int i = 1; i < bISBN13.Length; i++)
                {
                    if (!Char.IsDigit(bISBN13[i - 1]))
                        return false;

                    int iDigit = Convert.ToInt32(bISBN13[i - 1].ToString());
                    // сумме (без контрольной цифры) частного сложенного с остатоком
                    if (i % 2 == 0)
                    {
                        iCheckSum += iDigit * 3;
                    }
                    else
                    {
                        iCheckSum += iDigit *1;
                    }
                }

                //вычислить контрол10
                int iCheckDigit = Convert.ToInt32(isbn13.Substring(12, 1));
                // A non-digit last character makes the conversion above throw, and the catch turns
                // that into false.
                int iNecessarySum = 10 - (iCheckSum % 10);


                //если цифровой эквивалент последнего символа (control) = 0 или любому
                //из диапазона значений 1..9
                if (iNecessarySum == 10 && iCheckDigit == 0)
                    return true;

                if (iCheckDigit == iNecessarySum)
                    return true;


                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts 978 before the first nine characters and computes a new check digit over those
        /// twelve, e.g. 0306406152 yields 9780306406157. The input's own check digit is never
        /// examined, and a non-digit among the nine gives an empty string.
        /// </summary>
        public static string ConvertISBN10ToISBN13(string isbn10)
        {
            try
            {
                if (String.IsNullOrEmpty(isbn10))
                    return string.Empty;

                isbn10 = isbn10.Replace("-", String.Empty).Replace(" ", String.Empty);

                if (isbn10.Length != 10)
                {
                    return string.Empty;
                }

                string isbn13 = "978" + isbn10.Substring(0, 9);

                char[] bISBN13 = isbn13.ToCharArray();

                int iCheckSum = 0;

                for (int i = 1; i < bISBN13.Length + 1; i++)
                {
                    int iDigit;
                    if (int.TryParse(bISBN13[i - 1].ToString(), out iDigit) == false)
                        return String.Empty;

                    // сумме (без контрольной цифры) частного сложенного с остатоком
                    if (i % 2 == 0)
                    {
                        iCheckSum += iDigit * 3;
                    }
                    else
                    {
                        iCheckSum += iDigit * 1;
                    }
                }

                //вычислить контрол10
                int iNecessarySum = 10 - (iCheckSum % 10);
                // A sum ending in 0 would give 10, so the check digit becomes 0.
                if (iCheckSum % 10 == 0)
                {
                    iNecessarySum = 0;
                }

                return (isbn13 + iNecessarySum);

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the 978 prefix converts; 979 numbers give an empty string. The nine digits after
        /// the prefix are weighted 10 down to 2, e.g. 9780306406157 keeps 030640615, sums 130 and
        /// ends with 2, giving 0306406152.
        /// </summary>
        public static string ConvertISBN13ToISBN10(string isbn13)
        {
            try
            {
                if (String.IsNullOrEmpty(isbn13))
                    return string.Empty;

                isbn13 = isbn13.Replace("-", String.Empty).Replace(" ", String.Empty);

                if (isbn13.Length != 13)
                {
                    return string.Empty;
                }
                if (isbn13.Substring(0, 3) != "978")
                {
                    return string.Empty;
                }

                string isbn10 = isbn13.Substring(3, 9);
                char[] bISBN10 = isbn10.ToCharArray();

                int iCheckSum = 0;
                int iNumber = 10;

                for (int i = 0; i < bISBN10.Length; i++)
                {
                    if (int.TryParse(bISBN10[i].ToString(), out int rez) == false)
                        return String.Empty;

                    // сумме (без контрольной цифры) частного сложенного с остатоком
                    iCheckSum += rez * iNumber;
                    iNumber--;
                }

                //вычислить контрол10
                var iNecessarySum = 11 - (iCheckSum % 11);
                // 11 - (sum mod 11) lies between 1 and 11: 10 is written as X, 11 as 0, and any
                // other value as its digit.
                switch (iNecessarySum)
                {
                    case 10: //исключить попадание значения Х из расчетов и добавить Х в ответ
                        isbn10 += "X";
                        break;
                    case 11: //если  цифровой эквивалент последнего символа (control) = 0
                        isbn10 = isbn10 + 0;
                        break;
                    default:
                        isbn10 = isbn10 + iNecessarySum;
                        break;
                }

                return isbn10;

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the text holds no valid ISBN, because
        /// FirstOrDefault yields null on an empty sequence.
        /// </summary>
        public static string GetISBN13fromText(string text, bool isOnlyDigit)
        {
            //взяли первый
            var res = GetISBN13sFromText(text, isOnlyDigit);
            return res != null ? res.FirstOrDefault() : string.Empty;
        }

        /// <summary>
        /// Длина ISBN = 10
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="isOnlyDigit">Фильтровать текс от текста но оставить только цифры для выборки isbn</param>
        /// <returns>Список правильных ISBN приведенных в ISBN13</returns>
        public static IEnumerable<string> GetISBN13sFromText(string text, bool isOnlyDigit)
        {
            // Blank text gives an empty sequence.
            if (String.IsNullOrEmpty(text))
                return new string[] { };

            List<string> res = new List<string>();

            // isOnlyDigit decides whether the text passes through GetDigitFromString before
            // matching.
            var txt = isOnlyDigit ? GetDigitFromString(text) : text;

            //если есть цифровой шаблон авторов и код магазина перед isbn
            var patternDigitalInISBN = new Regex(Constants.REGEX_ISBN10);
            // Finds ten characters (nine digits and a last digit or X), each optionally followed
            // by one hyphen or space. Hits must pass CheckISBN10 and are stored in ISBN-13 form.
            // Inside a written ISBN-13 the first ten digits start with 978 and are turned away
            // here, so only the second pattern picks that number up.
            if (patternDigitalInISBN.IsMatch(txt))
            {
                MatchCollection res1 = patternDigitalInISBN.Matches(txt);
                for (int i = 0; i < res1.Count; i++)
                {
                    var value = res1[i].Groups[0].Value.Trim();
                    value = GetDigitFromString(value);
                    if (CheckISBN10(value))
                    {
                        res.Add(ISBN.ConvertISBN10ToISBN13(value));
                    }
                }
            }

            //если есть шаблон приближенный к цифровой вырезке isbn13
            var patternDigitalIsbn13 = new Regex(Constants.REGEX_ISBN13);
            // Matches 978 followed by ten more digits, each optionally separated by a hyphen or
            // space; 979 numbers are not searched for.
            if (patternDigitalIsbn13.IsMatch(txt))
            {
                MatchCollection res1 = patternDigitalIsbn13.Matches(txt);
                for (int i = 0; i < res1.Count; i++)
                {
                    var value = res1[i].Groups[0].Value.Trim();
                    value = GetDigitFromString(value);

                    if (CheckISBN13(value))
                    {
                        res.Add(value);
                    }
                }
            }



            // Empty results are dropped and duplicates removed, so a book written both as ISBN-10
            // and as ISBN-13 appears once.
            return res.Where(s => !String.IsNullOrEmpty(s)).Distinct();
        }
    }
}
