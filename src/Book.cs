/*
 * Defines the book entity stored in the Book table through Entity Framework, with change
 * notification and validation from its ValidatableModel base. Scalar fields go through
 * SetProperty, while a BookFull companion holds the thumbnail, table of contents and description,
 * and is created on the first write through the pass-through properties. The two ISBN setters
 * write each other's backing field directly, so the pair stays in step without the setters calling
 * back into one another. The genre, tag and file collections raise notifications for the text
 * lines derived from them, whereas AuthorsLine and AuthorsSort are stored copies that only
 * UpdateAuthors recomputes. Cover paths are stored relative to a Drive, and each read rebuilds
 * them into full paths, file URLs and existence checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SoltaRia.AEM.Resources;
using System.Data.Entity;
using System.Diagnostics;

using System.IO;
using SoltaRia.AEM.Domain.Common;

using System.Data.Entity.Core.Objects.DataClasses;

using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
	/// <summary>
	/// Members marked NotMapped are computed or view-only values and get no column in this table.
	/// </summary>
	[Table("Book")]
    public class Book : ValidatableModel,
        IFormattable, IItem
    {
        /// <summary>
        /// Backing field for IsISBN13Exists; in this class only that property's setter changes it.
        /// </summary>
        private bool isISBN13Exists = false;

        #region Constructors
        /// <summary>
        /// Builds a new book with a fresh key, the localized placeholder title, the current local
        /// time for the added, last-access and publish dates, and empty collections.
        /// </summary>
        public Book()
        {
            BookId = Guid.NewGuid();

            this.Title = Strings.NewBook;
            this.DateAdd = DateTime.Now;
            this.DateLastAccess = DateTime.Now;
            this.PublishDate = DateTime.Now;

            Genres = new ObservableCollection<Genre>();
            Authors = new ObservableCollection<Author>();
            Tags = new ObservableCollection<Tag>();
            BookFiles = new ObservableCollection<BookFile>();

            // The handlers are attached to these collection instances only; if Genres, Authors,
            // Tags or BookFiles is later assigned a different collection, the new one has no
            // handler and its changes raise no notification for the derived lines.
            Genres.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Genres_CollectionChanged);
            Authors.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Authors_CollectionChanged);
            Tags.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Tags_CollectionChanged);
            BookFiles.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BookFiles_CollectionChanged);
        }

        /// <summary>
        /// Sets the same key, dates and empty collections as the public constructor, but leaves
        /// Title null and attaches no collection handlers, so collection changes on such an
        /// instance raise no line notifications.
        /// </summary>
        protected Book(bool indesign)
        {
            BookId = Guid.NewGuid();

            this.DateAdd = DateTime.Now;
            this.DateLastAccess = DateTime.Now;
            this.PublishDate = DateTime.Now;

            Genres = new ObservableCollection<Genre>();
            Authors = new ObservableCollection<Author>();
            Tags = new ObservableCollection<Tag>();
            BookFiles = new ObservableCollection<BookFile>();
        }

        /// <summary>
        /// SortedBookFiles is a query over BookFiles, so every add, remove or replace must tell
        /// bindings to read it again.
        /// </summary>
        void BookFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("SortedBookFiles");
        }

        /// <summary>
        /// TagsLine is rebuilt from Tags on every read, so raising its name is enough to refresh
        /// the display.
        /// </summary>
        void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Tags");
            RaisePropertyChanged("TagsLine");
        }

        
        void Authors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove recompute the author lines; Reset, Replace and Move leave
            // AuthorsLine and AuthorsSort as they were.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    UpdateAuthors();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    UpdateAuthors();
                    break;
                default:
                    break;
            }            
        }

        /// <summary>
        /// Recomputes the stored author text: AuthorsLine joins every author's FullName, and
        /// AuthorsSort takes the first author's Name, or null when the list is empty. Their setters
        /// raise nothing, so the notifications are raised here by hand. Example: authors with full
        /// names "Ann Lee" and "Bo Kim" give AuthorsLine "Ann Lee, Bo Kim" and take AuthorsSort
        /// from the first author's Name.
        /// </summary>
        public void UpdateAuthors()
        {
            AuthorsLine = GetAuthorsLine();
            AuthorsSort = Authors.FirstOrDefault()?.Name;
            RaisePropertyChanged("AuthorsLine");
            RaisePropertyChanged("AuthorsSort");
        }

        

        void Genres_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //rebind Book
            RaisePropertyChanged("Genre");
            // GenresLine is computed from Genres on each read, so this notification is what makes
            // bindings refresh it.
            RaisePropertyChanged("GenresLine");
        }

        /* Method to handle PropertyChanged events. */
        void Book_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        #region
        /*Property changed methodes*/
        private void OnISBN10Changed()
        {
            // Converts only when ISBN10 passes the check; ISBN13 is then overwritten through its
            // property whenever it is empty or differs from the converted value.
            if (ISBN.CheckISBN10(ISBN10))
            {
                if (string.IsNullOrEmpty(ISBN13) || ISBN13 != ISBN.ConvertISBN10ToISBN13(ISBN10))
                    ISBN13 = ISBN.ConvertISBN10ToISBN13(ISBN10);
            }
        }

        private void OnISBN13Changed()
        {
            // Mirror of OnISBN10Changed: a valid ISBN13 sets ISBN10 to the converted value
            // whenever ISBN10 is empty or differs from it.
            if (ISBN.CheckISBN13(ISBN13))
            {
                if (string.IsNullOrEmpty(ISBN10) || ISBN10 != ISBN.ConvertISBN13ToISBN10(ISBN13))
                    ISBN10 = ISBN.ConvertISBN13ToISBN10(ISBN13);
            }
        }




        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Primary key; both constructors replace the default with Guid.NewGuid.
        /// </summary>
        private Guid bookId = default(Guid);

        public Guid BookId
        {
            get { return bookId; }
            set { SetProperty(ref bookId, value); }
        }

        private Guid? publisherId = default(Guid?);

        public Guid? PublisherId
        {
            get { return publisherId; }
            set { SetProperty(ref publisherId, value); }
        }

        private Guid? seriesId = default(Guid?);

        public Guid? SeriesId
        {
            get { return seriesId; }
            set { SetProperty(ref seriesId, value); }
        }

        private string title = default(string);

        /// <summary>
        /// Required, at most 255 characters; the error texts are looked up by resource name in
        /// Strings.
        /// </summary>
        [Display(Name = "Title")]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        [Required(ErrorMessageResourceName = "TitleMandatory", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        private string subTitle = default(string);

        [Display(Name = "SubTitle")]
		[StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
		public string SubTitle
        {
            get { return subTitle; }
            set { SetProperty(ref subTitle, value); }
        }

        private DateTime? publishDate = default(DateTime?);

        public DateTime? PublishDate
        {
            get { return publishDate; }
            set { SetProperty(ref publishDate, value); }
        }

        private string language = default(string);

        [Display(Name = "Language")]
        [StringLength(40, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string Language
        {
            get { return language; }
            set { SetProperty(ref language, value); }
        }

        private int pages = default(int);

        public int Pages
        {
            get { return pages; }
            set { SetProperty(ref pages, value); }
        }

        private string isbn10 = default(string);

        [Display(Name = "ISBN10")]
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string ISBN10
        {
            get { return isbn10; }
            set
            {
                // The new ISBN10 is stored first, and when it passes the check ISBN13 is then
                // recalculated from it whenever ISBN13 is empty or no longer matches. Writing the
                // isbn13 field rather than the ISBN13 property keeps the ISBN13 setter from
                // converting back and calling this setter again, so the notification for ISBN13
                // has to be raised by hand.
                SetProperty(ref isbn10, value);
                if (ISBN.CheckISBN10(value) && (string.IsNullOrEmpty(isbn13) || ISBN13 != ISBN.ConvertISBN10ToISBN13(value)))
                {
                    isbn13 = ISBN.ConvertISBN10ToISBN13(value);
                    RaisePropertyChanged("ISBN13");
                }

            }
        }

        private string isbn13 = default(string);

        [Display(Name = "ISBN13")]
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string ISBN13
        {
            get { return isbn13; }
            set
            {
                // Mirror of the ISBN10 setter: ISBN10 is derived from a new value that passes the
                // check and written to its field, with its notification raised by hand, so the two
                // setters never bounce between each other. A valid ISBN13 that has no ISBN10 form
                // (a 979 number) leaves ISBN10 empty.
                SetProperty(ref isbn13, value);
                if (ISBN.CheckISBN13(value) && (string.IsNullOrEmpty(isbn10) || isbn10 != ISBN.ConvertISBN13ToISBN10(value)))
                {
                    isbn10 = ISBN.ConvertISBN13ToISBN10(value);
                    RaisePropertyChanged("ISBN10");
                }
            }
        }


        private string format = default(string);

        [Display(Name = "Format")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        [Column("Binding")]
        public string Format
        {
            get { return format; }
            set { SetProperty(ref format, value); }
        }

        private short? edition = default(short?); //Edition
        public short? Edition
        {
            get { return edition; }
            set { SetProperty(ref edition, value); }
        }

        private double? height = default(double?);
        public double? Height
        {
            get { return height; }
            set { SetProperty(ref height, value); }
        }

        private double? width = default(double?);
        public double? Width
        {
            get { return width; }
            set { SetProperty(ref width, value); }
        }

        /// <summary>
        /// DimensionString reads this value, divides it by 100 and rounds it for display, as it
        /// does Width and Height.
        /// </summary>
        private double? lenght = default(double?);
        public double? Lenght
        {
            get { return lenght; }
            set { SetProperty(ref lenght, value); }
        }

        /// <summary>
        /// Weight is kept as text; WeightString parses it and shows 0 when it is empty or not a
        /// number.
        /// </summary>
        private string weight = default(string);
        [Display(Name = "Weight")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string Weight
        {
            get { return weight; }
            set { SetProperty(ref weight, value); }
        }

        private string price = default(string);

        [Display(Name = "Price")]
        [StringLength(10, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string Price
        {
            get { return price; }
            set { SetProperty(ref price, value); }
        }

        private string link = default(string);

        [Column(TypeName = "ntext")]
        public string Link
        {
            get { return link; }
            set { SetProperty(ref link, value); }
        }

        /// <summary>
        /// Path of the front cover relative to DriveFrontCover; FrontCoverLocation joins the two
        /// into the full path.
        /// </summary>
        private string frontCover = default(string); //FrontCover
        [Column(TypeName = "ntext")]
        public string FrontCover
        {
            get { return frontCover; }
            set { SetProperty(ref frontCover, value); }
        }

        private string backCover = default(string); //BackCover
        [Column(TypeName = "ntext")]
        public string BackCover
        {
            get { return backCover; }
            set { SetProperty(ref backCover, value); }
        }

        /// <summary>
        /// Besides recording when the book was added, this date decides IsNew.
        /// </summary>
        private DateTime? dateAdd = default(DateTime?); //DateAdd

        public DateTime? DateAdd
        {
            get { return dateAdd; }
            set { SetProperty(ref dateAdd, value); }
        }

        private DateTime? dateLastAccess = default(DateTime?); //DateLastAccess

        public DateTime? DateLastAccess
        {
            get { return dateLastAccess; }
            set { SetProperty(ref dateLastAccess, value); }
        }

        private short? rating = default(short?); //Rating
        public short? Rating
        {
            get { return rating; }
            set { SetProperty(ref rating, value); }
        }

        private string lccn = default(string);
        [Column(TypeName = "ntext")]
        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string LCCN
        {
            get { return lccn; }
            set 
            {
                // Values over 30 characters are cut to their first 30 before storing, so the
                // StringLength(30) rule cannot fail on this field; for example, a 35-character
                // value keeps characters 0 through 29.
                if(value!=null && value.Length>30)
                    value =value.Substring(0, 30);
                
                SetProperty(ref lccn, value); 
            }
        }

        private string lccall = default(string); //LCCall

        [Column(TypeName = "ntext")]
        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string LcCall
        {
            get { return lccall; }
            set
            {
                // Same 30-character cut as LCCN, applied before SetProperty, so the stored value
                // and the notification both carry the shortened text.
                if (value != null && value.Length > 30)
                    value = value.Substring(0, 30);

                SetProperty(ref lccall, value); 
            }
        }

        private string dewey = default(string); //Dewey
        [Column(TypeName = "ntext")]
        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(SoltaRia.AEM.Resources.Strings))]
        public string Dewey
        {
            get { return dewey; }
            set 
            {
                // Same 30-character cut as LCCN and LcCall.
                if (value != null && value.Length > 30)
                    value = value.Substring(0, 30);

                SetProperty(ref dewey, value); 
            }
        }


        
        private string custom1 = default(string); //Custom1
        [Column(TypeName = "ntext")]
        public string Custom1
        {
            get { return custom1; }
            set { SetProperty(ref custom1, value); }
        }

        private string custom2 = default(string); //Custom2
        [Column(TypeName = "ntext")]
        public string Custom2
        {
            get { return custom2; }
            set { SetProperty(ref custom2, value); }
        }

        private string custom3 = default(string); //Custom3
        [Column(TypeName = "ntext")]
        public string Custom3
        {
            get { return custom3; }
            set { SetProperty(ref custom3, value); }
        }

        private string custom4 = default(string); //Custom4
        [Column(TypeName = "ntext")]
        public string Custom4
        {
            get { return custom4; }
            set { SetProperty(ref custom4, value); }
        }

        private string custom5 = default(string); //Custom5
        [Column(TypeName = "ntext")]
        public string Custom5
        {
            get { return custom5; }
            set { SetProperty(ref custom5, value); }
        }

        /// <summary>
        /// Key of the drive holding the front cover file, and the foreign key behind
        /// DriveFrontCover.
        /// </summary>
        private Guid? driveIdFrontCover = default(Guid?); //DriveIdFrontCover
        public Guid? DriveIdFrontCover
        {
            get { return driveIdFrontCover; }
            set { SetProperty(ref driveIdFrontCover, value); }
        }

        private Guid? driveIdBackCover = default(Guid?); //DriveIdBackCover
        public Guid? DriveIdBackCover
        {
            get { return driveIdBackCover; }
            set { SetProperty(ref driveIdBackCover, value); }
        }	
 
		#endregion

        #region Navigation Properties	
	
		/// <summary>
		/// Loaded through DriveIdFrontCover; InverseProperty pairs it with the drive's
		/// BooksFrontCover collection, which keeps Entity Framework from confusing it with the
		/// back-cover link to the same Drive type.
		/// </summary>
		private Drive driveFrontCover = null;
		/// <summary>
		///  Many-to-One association with Drive
		/// </summary>
		 [InverseProperty("BooksFrontCover")]
		[ForeignKey("DriveIdFrontCover")]
		public virtual Drive DriveFrontCover
		{
			get { return driveFrontCover; }
			set { SetProperty(ref driveFrontCover, value); }
		}

		/// <summary>
		/// Back-cover counterpart of DriveFrontCover, paired with the drive's BooksBackCover
		/// through DriveIdBackCover.
		/// </summary>
		private Drive driveBackCover = null;
		/// <summary>
		///  Many-to-One association with Drive
		/// </summary>
		 [InverseProperty("BooksBackCover")]
		[ForeignKey("DriveIdBackCover")]
		public virtual Drive DriveBackCover
		{
			get { return driveBackCover; }
			set { SetProperty(ref driveBackCover, value); }
		}

		/// <summary>
		/// Holds the large fields: Thumb, TOC and Description read and write through it and create
		/// it on their first write.
		/// </summary>
		private BookFull bookFull = null;
		/// <summary>
		///  One-to-One association with BookFull
		/// </summary>
		public virtual BookFull BookFull
		{
			get { return bookFull; }
			set { SetProperty(ref bookFull, value); }
		}

		private Series series = null;
		/// <summary>
		///  Many-to-One association with Series
		/// </summary>
		public virtual Series Series
		{
			get { return series; }
			set { SetProperty(ref series, value); }
		}

		private Publisher publisher = null;
		/// <summary>
		///  Many-to-One association with Publisher
		/// </summary>
		public virtual Publisher Publisher
		{
			get { return publisher; }
			set { SetProperty(ref publisher, value); }
		}

		/// <summary>
		/// Plain auto property that Entity Framework may assign; handlers are attached only to the
		/// instance the public constructor creates.
		/// </summary>
		public virtual ObservableCollection<BookFile> BookFiles { get; set; }
		

		/// <summary>
		/// Stored copy of the joined author names, filled by UpdateAuthors; the plain setter raises
		/// no change notification.
		/// </summary>
		private string authorsLine = null;
		/// <summary>
		///  Field AuthorsLine
		/// </summary>
        [MaxLength()]
        [Display(Name = "AuthorsLine")]
        [Column(TypeName = "ntext")]
        public string AuthorsLine
		{
			get { return authorsLine; }
            set { authorsLine = value; }
		}

		/// <summary>
		/// Stored sort key, namely the first author's Name, filled by UpdateAuthors; it is null
		/// when there are no authors.
		/// </summary>
		private string authorsSort = null;
		/// <summary>
		///  Field AuthorsSort
		/// </summary>
        [MaxLength()]
        [Display(Name = "AuthorsSort")]
        [Column(TypeName = "ntext")]
        public string AuthorsSort
		{
			get { return authorsSort; }
            set { authorsSort = value; }
        }	
        
		#endregion

        #region Extended Property‐
		public virtual ObservableCollection<Genre> Genres { get; set; }
		public virtual ObservableCollection<Author> Authors { get; set; }
		public virtual ObservableCollection<Tag> Tags { get; set; }

        /// <summary>
        /// Re-exposes the base HasErrors under NotMapped, so Entity Framework creates no column for
        /// it.
        /// </summary>
        [NotMapped]
        public bool HasErrors { get { return base.HasErrors; } }

        /// <summary>
        /// Ignores both the format and the provider and returns the title in single quotes; a title
        /// of Dune gives 'Dune'.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("'{0}'", Title);
        }
        #endregion

        
        #region Validation Events

        /// <summary>
        /// Accepts values between nullDate and maxDate with both bounds included and returns
        /// ValidationResult.Success for them; anything outside yields a failed ValidationResult.
        /// </summary>
        public static ValidationResult ValidatePublishDate(DateTime value, ValidationContext context)
        {
            DateTime nullDate = new DateTime(1753, 1, 1);
            DateTime maxDate = new DateTime(9999, 12, 31);
            if (value < nullDate || value > maxDate)
            {
                return new ValidationResult(String.Format(System.Globalization.CultureInfo.CurrentCulture, SoltaRia.AEM.Resources.Strings.ValueMustBeBetween, value, nullDate, maxDate));
            }
            else
            {
                return ValidationResult.Success;
            }
        }

        #endregion

        /// <summary>
        /// Walks from the genre up through ParentGenre, putting each name in front with
        /// Path.Combine, and stops at a null parent. Example: "Fantasy" whose parent is "Fiction"
        /// (which has no parent): "" becomes "Fantasy", then "Fiction" plus the platform separator
        /// plus "Fantasy".
        /// </summary>
        private void GetFullGenre(Genre genre, ref string genrestring)
        {
            if (genre == null)
                return;
            
            genrestring = Path.Combine(genre.Name, genrestring);
            GetFullGenre(genre.ParentGenre, ref genrestring);
        }

		#region NotMapped

        /// <summary>
        /// A deferred LINQ query, sorted again by BookLocation each time it is enumerated, so it
        /// always reflects BookFiles as it is at the moment of reading.
        /// </summary>
        public virtual IEnumerable SortedBookFiles
        {
            get { return BookFiles.OrderBy(bf => bf.BookLocation); }
        }

        [NotMapped]
        public Guid OldBookId { get; set; }
        [NotMapped]
        public int AEMBookId { get; set; }
        [NotMapped]
        public bool IsValid { get; set; } 

        byte[] image = null;

        [NotMapped]
        public byte[] Image
        {
            get { 
                return image; }
            set {

                // Raises the notification on every set, even when the same array is assigned
                // again.
                image = value;
                RaisePropertyChanged("Image");
            }
        }

        [NotMapped]
        public bool IsNew
        {
            // True only when DateAdd falls on today's date by the local clock; the setter discards
            // its value, so the flag changes only through DateAdd or when the day changes.
            get { return (DateAdd.HasValue && DateAdd.Value.Date.CompareTo(DateTime.Now.Date) == 0); }
            set { }
        }

        bool isSelected = false;
        [NotMapped]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only on a real change, so assigning the same value again causes no
                // binding updates.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        [NotMapped]
        public byte[] Thumb
        {
            get { return this.BookFull != null ? this.BookFull.Thumb : null; }
            set
            {
                // Any write, even null, first creates a BookFull, so a book without one gains one.
                // The following check compares array references, not contents.
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                
                if (this.BookFull.Thumb == value) return;
                this.BookFull.Thumb = value;
                RaisePropertyChanged("Thumb");
            }
        }


        [NotMapped]
        public bool IsISBN13Exists
        {
            get { return isISBN13Exists; }
            set
            {
                // Unlike IsSelected, this setter raises the notification on every assignment, even
                // with an unchanged value.
                isISBN13Exists = value;
                RaisePropertyChanged("IsISBN13Exists");
            }
        }

        /// <summary>
        /// Returns BookId only so that bindings have a value to read; RefreshBookView raises this
        /// name to make those bindings evaluate again.
        /// </summary>
        [NotMapped]
        public Guid DummyThumb { get { return BookId; } }

        [NotMapped]
        public object NullThumb
        {
            // Always null, whatever the state of the book.
            get { return null; }
        }

        [NotMapped]
        public Guid DummyAuthors { get { return BookId; } }
        #endregion

        /// <summary>
        /// Joins every file's BookLocation with ", "; null or empty BookFiles gives an empty
        /// string. Example: locations "a.pdf" and "b.epub" give "a.pdf, b.epub".
        /// </summary>
        public string GetBookFilesLine()
        {
            StringBuilder cStr = new StringBuilder();
            if (BookFiles != null)
            {
                foreach (BookFile bookFile in BookFiles)
                {
                    if (cStr.Length == 0)
                        cStr.Append(bookFile.BookLocation);
                    else
                        cStr.Append(", " + bookFile.BookLocation);
                }
            }
            return cStr.ToString();
        }

        /// <summary>
        /// Joins the files' Extension values the same way as GetBookFilesLine joins locations.
        /// </summary>
        public string GetBookFilesExtensionLine()
        {
            StringBuilder cStr = new StringBuilder();
            if (BookFiles != null)
            {
                foreach (BookFile bookFile in BookFiles)
                {
                    if (cStr.Length == 0)
                        cStr.Append(bookFile.Extension);
                    else
                        cStr.Append(", " + bookFile.Extension);
                }
            }
            return cStr.ToString();
        }


        /// <summary>
        /// Sums Size over the files that have one, and files without a size add nothing. Example:
        /// sizes 100, none and 250 give 350; an empty list gives 0.
        /// </summary>
        public long FilesSize
        {
            get
            {
                long sum = 0;
                if (BookFiles.Any())
                {
                    sum = BookFiles.Where(book => book.Size.HasValue).Sum(book => book.Size.Value);
                }

                return sum;
            }
        }

        #region File & Drive Location
       	[NotMapped]
		public string FrontCoverLocation
        {
			get
			{
				// Empty unless both a drive and a relative path are set; otherwise it is the
				// drive's Letter combined with FrontCover. Path.Combine returns FrontCover alone
				// if it is already rooted.
				if(DriveFrontCover != null && !string.IsNullOrEmpty(FrontCover))
				{
					return Path.Combine(DriveFrontCover.Letter,FrontCover);
				}
				 return string.Empty;
			}
		}

        [NotMapped]
        public bool FrontCoverLocationExist
        {
            // Checks the file system on every read; an empty location gives false.
            get { return File.Exists(FrontCoverLocation); }
        }

        /// <summary>
        /// Stores the path relative to the drive: every occurrence of drive.Letter is removed, then
        /// leading directory separators are trimmed. Example: Letter "D:" and path
        /// "D:\covers\a.jpg" give FrontCover "covers\a.jpg". A null drive or empty path changes
        /// nothing. FrontCoverLocation is computed, so its notification is raised here by hand.
        /// </summary>
        public void SetFrontCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {
                DriveFrontCover = drive;
                path = path.Replace(drive.Letter, string.Empty);
                FrontCover =path.TrimStart(new char[] { System.IO.Path.DirectorySeparatorChar });
                this.RaisePropertyChanged("FrontCoverLocation");
            }
        }

		[NotMapped]
		public string BackCoverLocation
        {
			get
			{
				// Same rule as FrontCoverLocation, using DriveBackCover and BackCover.
				if(DriveBackCover != null && !string.IsNullOrEmpty(BackCover) )
				{
					return Path.Combine(DriveBackCover.Letter,BackCover);
				}
				 return string.Empty;
			}
		}

        [NotMapped]
        public bool BackCoverLocationExist
        {
            get { return File.Exists(BackCoverLocation); }
        }


        /// <summary>
        /// Same steps as SetFrontCoverLocation, applied to the back cover fields and
        /// BackCoverLocation.
        /// </summary>
        public void SetBackCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {
                DriveBackCover = drive;
                path = path.Replace(drive.Letter, string.Empty);
                BackCover = path.TrimStart(new char[] { System.IO.Path.DirectorySeparatorChar });
                this.RaisePropertyChanged("BackCoverLocation");
            }
        }		

		#endregion
        #region Helper

        [NotMapped]
        public string SaveFileName
        {
            get
            {
                // Prefers ISBN10, then ISBN13, then Title, and then strips every character the
                // platform forbids in file names. Example: no ISBNs and the title "What? Now" give
                // "What Now".
                string name = string.Empty;

                if (!string.IsNullOrEmpty(ISBN10))
                {
                    name = ISBN10;
                }
                else if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(ISBN13))
                {
                    name = ISBN13;
                }

                if (string.IsNullOrEmpty(name))
                {
                    name = Title;
                }

                char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
                foreach (char invalidChar in invalidChars)
                {
                    name = name.Replace(invalidChar.ToString(), string.Empty);
                }

                return name;
            }
        }

        [NotMapped]
        public string FrontCoverHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(FrontCoverLocation))
                {
                    string loc = FrontCoverLocation.Replace(@":", "|");
                    return string.Format(@"file:///{0}", loc);
                }
                else
                    return "#";
            }
        }

        [NotMapped]
        public string BackCoverHtml
        {
            get
            {
                // Same conversion as FrontCoverHtml, applied to BackCoverLocation.
                if (!string.IsNullOrEmpty(BackCoverLocation))
                {
                    string loc = BackCoverLocation.Replace(@":", "|");

                    return string.Format(@"file:///{0}", loc);
                }
                else
                    return "#";
            }
        }

        public string FirstAuthorToString()
        {
            // FullName of the first author, or null when the list is empty.
            return Authors.FirstOrDefault()?.FullName;
        }
	
        /// <summary>
        /// Takes at most count authors from the start and skips null entries. For a Name with a
        /// comma it joins the trimmed first two parts with a space; otherwise it uses the trimmed
        /// Name. Example: count 2 with "Lee, Ann" and "Kim" gives "Lee Ann, Kim". A count of zero
        /// or less gives an empty string. Authors.ToArray copies the collection on each index.
        /// </summary>
        public string AuthorsPureToString(int count)
        {
            if (!Authors.Any())
                return string.Empty;
            StringBuilder cStr = new StringBuilder();

            int authorCount = count;

            if (Authors.Count < authorCount)
                authorCount = Authors.Count;

            for (int i = 0; i < authorCount; i++)
            {
                if (Authors.ToArray()[i] == null)
                {
                    continue;
                }

                string name = Authors.ToArray()[i].Name;

                string[] names = name.Split(',');

                if (cStr.Length != 0)
                    cStr.Append(", ");

                cStr.Append(names.Length > 1
                    ? string.Format("{0} {1}", names[0].Trim(), names[1].Trim())
                    : name.Trim());
            }


            return cStr.ToString();
        }

        /// <summary>
        /// Joins every author's FullName with ", " over a snapshot list; UpdateAuthors stores this
        /// result in AuthorsLine.
        /// </summary>
        public string GetAuthorsLine()
        {
            if (!Authors.Any())
                return string.Empty;
            StringBuilder cStr = new StringBuilder();

            foreach (Author author in Authors.ToList())
            {
                if (cStr.Length != 0)
                    cStr.Append(", ");

                cStr.Append(author.FullName);
            }

            return cStr.ToString();
        }

        [NotMapped]
        public string GenresLine
        {
            get { return GenresToString(); }
        }

        /// <summary>
        /// Joins the genre names with ", " in collection order; no genres gives an empty string.
        /// </summary>
        public string GenresToString()
        {
            StringBuilder cStr = new StringBuilder();

            foreach (Genre genre in Genres)
            {
                cStr.Append(cStr.Length == 0 ? genre.Name : string.Format(", {0}", genre.Name));
            }

            return cStr.ToString();
        }

        /// <summary>
        /// Uses only the first genre's chain of parents; with no genres the result is an empty
        /// string.
        /// </summary>
        public string GetFullGenrePath()
        {
            string genrestring = string.Empty;
            if (Genres.Any())
                GetFullGenre(Genres.FirstOrDefault(), ref genrestring);
            return genrestring;
        }

        /// <summary>
        /// Joins the tag names with ", " in collection order; TagsLine exposes this for binding.
        /// </summary>
        public string TagsToString()
        {
            StringBuilder cStr = new StringBuilder();
            foreach (Tag tag in Tags)
            {
                if (cStr.Length == 0)
                    cStr.Append(tag.Name);
                else
                    cStr.Append(string.Format(", {0}", tag.Name));
            }

            return cStr.ToString();
        }

        [NotMapped]
        public string TagsLine
        {
            get { return TagsToString(); }
        }	

		[NotMapped]
        public string TOC
        {
            // Returns string.Empty when there is no BookFull, whereas Thumb returns null in the
            // same case.
            get { return this.BookFull != null ? this.BookFull.TOC : string.Empty; }

            set
            {
                // Same creation on first write as Thumb; the string comparison skips writes that
                // would change nothing.
                if (this.BookFull == null)
                    this.BookFull = new BookFull();

                if (this.BookFull.TOC == value) return;
                this.BookFull.TOC = value;
                RaisePropertyChanged("TOC");
            }
        }

        [NotMapped]
        public string Description
        {
            get { return this.BookFull != null ? this.BookFull.Description : string.Empty; }
            set
            {
                // Same pattern as TOC: creates BookFull if needed, ignores an unchanged value,
                // then notifies.
                if (this.BookFull == null)
                    this.BookFull = new BookFull();

                if (this.BookFull.Description == value) return;

                this.BookFull.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        [NotMapped]
        public string DimensionString
        {
            get
            {
                double lenght = 0;
                double width = 0;
                double height = 0;

                if (Lenght.HasValue)
                {
                    // Each present measure is divided by 100 and rounded to one decimal, and a
                    // missing one shows as 0. Example: Width 2147 gives 21.5. The values are
                    // passed to FormatDimension in the order width, height, length.
                    lenght = Math.Round(Lenght.Value/100, 1);
                }
                if (Width.HasValue)
                {
                    width = Math.Round(Width.Value/100, 1);
                }
                if (Height.HasValue)
                {
                    height = Math.Round(Height.Value/100, 1);
                }

                return string.Format(SoltaRia.AEM.Resources.Strings.FormatDimension, width, height, lenght);
            }
        }

        [NotMapped]
        public string WeightString
        {
            get
            {
                double weight = 0;
                if (!string.IsNullOrEmpty(Weight))
                {
                    // Parsing uses the current culture; empty or unparseable text shows 0, and
                    // "1530" gives 15.3.
                    if (double.TryParse(Weight, out weight))
                        weight = Math.Round(weight/100, 1);
                }

                return string.Format(SoltaRia.AEM.Resources.Strings.WeightFormat, weight);
            }
        }

        /// <summary>
        /// Name reads and writes Title, so both names refer to the same value and a write raises
        /// Title's notification.
        /// </summary>
        [NotMapped]
        public string Name { get { return Title; } set { Title = value; } }

        [NotMapped]
        public bool IsAnyBookFiles { get { return BookFiles.Any(); } }

        public void RefreshBookView()
        {
            // Raises change notifications for the key and the computed display values so bindings
            // read them again; it does not recompute AuthorsLine or AuthorsSort, which
            // UpdateAuthors does.
            RaisePropertyChanged("DummyThumb");

            RaisePropertyChanged("BookId");
            RaisePropertyChanged("AuthorsLine");
            RaisePropertyChanged("AuthorsSort");
            RaisePropertyChanged("Extension");
            RaisePropertyChanged("DimensionString");
            RaisePropertyChanged("WeightString");
            RaisePropertyChanged("GenresLine");
            RaisePropertyChanged("TagsLine");
        }
        #endregion

        #region Custom

        /// <summary>
        /// The result is ChangeTracker.HasChanges for the whole context, so pending changes on any
        /// other tracked entity also count, and a book the context does not track (Detached) always
        /// counts as changed. For Modified entries of the book and of its BookFull, it first calls
        /// EntryHelper.CheckIfPropertiesChanged, so a value set back to its original no longer
        /// counts when the tracker is asked.
        /// </summary>
        public bool HasChanges(DbContext context)
        {
            // Debug.WriteLine is compiled only into builds with DEBUG defined, so this trace does
            // not appear in release builds.
            Debug.WriteLine(string.Format("HasChanges '{0}'", this.Title));
            

            var entry = context.Entry(this);
            var entryBookFull=this.BookFull!=null ? context.Entry(this.BookFull) : null;

            if (entry.State == EntityState.Modified)
            {
                EntryHelper.CheckIfPropertiesChanged(entry);
            }

            if (entryBookFull != null)
            {
                if (entryBookFull.State == EntityState.Modified)
                {
                    EntryHelper.CheckIfPropertiesChanged(entryBookFull);
                }
            }

            var retVal = context.ChangeTracker.HasChanges();

            if (entry.State == EntityState.Detached)
            {
                retVal = true;
            }

            return retVal;
        }

        public bool Validate(object value, string memberName)
        {
            // Runs the base ValidateProperty on the given value for the named member and returns
            // its result.
            return base.ValidateProperty(value, memberName);
        }

        public override string ToString()
        {
            // Trace-style text: "Book:" followed by the title, for example "Book:Dune".
            return string.Format("Book:{0}", Title);
        }

        #endregion


        #region ViewModels


        public void Refresh()
        {
            // Raises only BookId's notification, which makes bindings keyed on BookId read again.
            RaisePropertyChanged("BookId");
        }
        #endregion

    }

}
