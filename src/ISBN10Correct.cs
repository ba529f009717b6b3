/*
 * Attribute that treats a null or empty value as valid, so the field stays optional, and otherwise
 * passes the value's text to ISBN.CheckISBN10.
 */
using System.ComponentModel.DataAnnotations;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    public class ISBN10Correct : ValidationAttribute
    {
        public string ISBN10 { get; set; }
        public ISBN10Correct(string isbn10)
        {
            ISBN10 = isbn10;
        }
        public override bool IsValid(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            else
                return ISBN.CheckISBN10(value.ToString());
        }
    }
}
