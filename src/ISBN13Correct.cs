/*
 * Attribute that treats a null or empty value as valid, so the field stays optional, and otherwise
 * passes the value's text to ISBN.CheckISBN13.
 */
using System.ComponentModel.DataAnnotations;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    public class ISBN13Correct : ValidationAttribute
    {
        public string ISBN13 { get; set;}
        public ISBN13Correct(string isbn13)
        {
            ISBN13 = isbn13;
        }
        public override bool IsValid(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            else
                return ISBN.CheckISBN13(value.ToString());
        }
    }
}
