/*
 * Holds a book's bulky extras (thumbnail image, table of contents and description) as a second
 * entity mapped onto the same Book table and keyed by BookId, with a Book navigation alongside.
 * Every setter goes through SetProperty, so bound views are told of each change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
	[Table("Book")]
	public class BookFull : ValidatableModel, IFormattable
	{
		private Guid bookId;
		private byte[] thumb;
		private string toc;
		private string description;

		private Book book;


		public Guid BookId
		{
			get => bookId;
            set => SetProperty(ref bookId, value);
        }

        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Thumb
        {
            get => thumb;
            set => SetProperty(ref thumb, value);
        }

        [MaxLength]
        [Column(TypeName = "ntext")]
        public string TOC
        {
            get => toc;
            set => SetProperty(ref toc, value);
        }

        [MaxLength]
        [Column(TypeName = "ntext")]
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public virtual Book Book
        {
            get => book;
            set => SetProperty(ref book, value);
        }

        /// <summary>
        /// NotMapped keeps Entity Framework from treating the inherited error flag as a column; the
        /// property only forwards to the base value.
        /// </summary>
        [NotMapped]
        public new bool HasErrors
        {
            get => base.HasErrors;
        }

        #region IFormattable Members

        /// <summary>
        /// Gives the BookId alone; the format string and provider play no part.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return BookId.ToString();
        }

        #endregion

	}


}
