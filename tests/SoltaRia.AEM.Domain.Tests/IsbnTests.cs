/*
 * Exercises the static ISBN helpers: check-digit validation for both lengths, rejection of
 * placeholder-like numbers and bad prefixes, conversion between ISBN-10 and ISBN-13, extraction of
 * ISBN-13s from free text, and the two validation attributes run through Validator.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SoltaRia.AEM.Domain;
using Xunit;

namespace SoltaRia.AEM.Domain.Tests
{
    public class IsbnTests
    {
        [Fact]
        public void CheckISBN_AcceptsValidNumbersAndRefusesPlaceholders()
        {
            // Hyphens are ignored. With weights 10 down to 1, the digits 0306406152 sum to 132 =
            // 12 × 11, so the check passes; changing the last digit breaks it.
            Assert.True(ISBN.CheckISBN10("0-306-40615-2"));
            Assert.True(ISBN.CheckISBN13("978-0-306-40615-7"));
            Assert.False(ISBN.CheckISBN10("0306406153"));
            Assert.False(ISBN.CheckISBN13("9780306406158"));
            // 1111111111 has a valid checksum (1 × 55 = 5 × 11) but is flagged as a placeholder,
            // so CheckISBN10 rejects it.
            Assert.True(ISBN.IsUncorrectISBN("1111111111"));
            Assert.False(ISBN.CheckISBN10("1111111111"));
            // Rejected even though its alternating 1/3 weighted sum, 120, is a multiple of 10.
            Assert.False(ISBN.CheckISBN13("9780123456786"));
            Assert.False(ISBN.IsUncorrectISBN("0306406152"));
        }

        [Fact]
        public void CheckISBN10_HandlesXAndZeroCheckDigits()
        {
            // X stands for a check value of 10: 0806442957 weighted plus 10 gives 209 = 19 × 11.
            // The lowercase form and a third variant of the character are accepted too.
            Assert.True(ISBN.CheckISBN10("080442957X"));
            Assert.True(ISBN.CheckISBN10("080442957x"));
            Assert.True(ISBN.CheckISBN10("080442957Х"));
            // A check digit of 0 works: 1 × 10 + 6 × 2 = 22; changing it to 1 gives 23 and fails.
            Assert.True(ISBN.CheckISBN10("1000000060"));
            Assert.False(ISBN.CheckISBN10("1000000061"));
            Assert.False(ISBN.CheckISBN10("030640615"));
        }

        [Fact]
        public void CheckISBN_AppliesPrefixRules()
        {
            // Both the 978 and 979 prefixes are accepted; 9791090636071 sums to 130.
            Assert.True(ISBN.CheckISBN13("9791090636071"));
            Assert.True(ISBN.CheckISBN13("9781000000030"));
            Assert.False(ISBN.CheckISBN13("9771090636074"));
            // A valid check digit does not save a doubled 978 prefix.
            Assert.True(ISBN.IsUncorrectISBN("9789780306403"));
            Assert.False(ISBN.CheckISBN13("9789780306403"));
            Assert.False(ISBN.CheckISBN10("9780306406"));
        }

        [Fact]
        public void Convert_MovesBetweenIsbn10AndIsbn13()
        {
            // Conversion drops the old check digit and recomputes it. 1000000036 becomes
            // 978100000003 plus check 0, because 9 + 21 + 8 + 3 + 9 = 50.
            Assert.Equal("9780306406157", ISBN.ConvertISBN10ToISBN13("0-306-40615-2"));
            Assert.Equal("0306406152", ISBN.ConvertISBN13ToISBN10("9780306406157"));
            Assert.Equal("080442957X", ISBN.ConvertISBN13ToISBN10("9780804429573"));
            Assert.Equal("1000000060", ISBN.ConvertISBN13ToISBN10("9781000000061"));
            Assert.Equal("9781000000030", ISBN.ConvertISBN10ToISBN13("1000000036"));
            // A 979 number has no ISBN-10 form, and input that is too short cannot convert; both
            // return an empty string.
            Assert.Equal(string.Empty, ISBN.ConvertISBN13ToISBN10("9791090636071"));
            Assert.Equal(string.Empty, ISBN.ConvertISBN10ToISBN13("12345"));
        }

        [Fact]
        public void GetISBN13sFromText_FindsEachBookOnce()
        {
            // The ISBN-10 and ISBN-13 forms of the same book collapse to one result, and the phone
            // number is ignored; OrderBy is used because the returned order is not asserted.
            string text = "First 0-306-40615-2, then ISBN 978-1-85326-041-4 and again 9780306406157. Call 555-1234.";
            Assert.Equal(new[] { "9780306406157", "9781853260414" }, ISBN.GetISBN13sFromText(text, false).OrderBy(s => s));
            Assert.Equal("9780804429573", ISBN.GetISBN13fromText("ISBN: 0-8044-2957-X (paperback)", true));
            Assert.Null(ISBN.GetISBN13fromText("no numbers here", false));
            Assert.Empty(ISBN.GetISBN13sFromText("", true));
        }

        [Fact]
        public void IsbnAttributes_ValidateThroughValidator()
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(new object());
            Assert.True(Validator.TryValidateValue("0306406152", context, results, new[] { new ISBN10Correct("ISBN10") }));
            // Empty and null values pass the attributes, so only filled-in values must be valid.
            Assert.True(Validator.TryValidateValue("", context, results, new[] { new ISBN10Correct("ISBN10") }));
            Assert.False(Validator.TryValidateValue("0306406153", context, results, new[] { new ISBN10Correct("ISBN10") }));
            Assert.True(Validator.TryValidateValue("9780306406157", context, results, new[] { new ISBN13Correct("ISBN13") }));
            Assert.True(Validator.TryValidateValue(null, context, results, new[] { new ISBN13Correct("ISBN13") }));
            // Rejected even though its weighted sum, 40, is a multiple of 10.
            Assert.False(Validator.TryValidateValue("9780000000002", context, results, new[] { new ISBN13Correct("ISBN13") }));
        }
    }
}
