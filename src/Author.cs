/*
 * Entity for the Author table whose property setters go through SetProperty to raise change
 * notifications, with data annotations validated by the base model. Changing FirstName or LastName
 * rebuilds the stored Name in "Last, First" form and notifies the derived display names. Refresh
 * re-raises the bound properties without changing values, and UpdateBooks asks each linked book to
 * update its authors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using SoltaRia.AEM.Resources;
using System.Waf.Foundation;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SoltaRia.AEM.Domain
{
    [Table("Author")]
    public class Author : ValidatableModel, IItem
    {
        public Author()
        {
            AuthorId = Guid.NewGuid();
            // LastName is assigned first; its setter rebuilds Name from FullNameReverse, which
            // with no first name is just the placeholder, so both end up equal and the required
            // last name is filled.
            Name = LastName = Strings.NewAuthor;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        /// <summary>
        /// Skips all setup: AuthorId keeps its default, Books stays null and no name is set.
        /// </summary>
        protected Author(bool indesign):base()
        {
        }
        void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, Move and Reset are ignored; only adds and removes re-raise the bound
            // properties.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
                Refresh();
        }

        private string name;
        private Guid authorId;
        public Guid AuthorId { get { return authorId; } set { SetProperty<Guid>(ref authorId, value, "AuthorId"); } }
        [Display(Name = "Name")]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string Name { get { return name; } set { SetProperty<string>(ref name, value, "Name"); } }
        private string firstname;
        [Display(Name = "FirstName")]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string FirstName { get { return firstname; } set { if (SetProperty<string>(ref firstname, value, "FirstName")) { Name = FullNameReverse; RaisePropertyChanged("FullName"); RaisePropertyChanged("FullNameReverse"); } } }
        private string lastname;
        [Display(Name = "LastName")]
        [Required(ErrorMessageResourceName = "AuthorMandatory", ErrorMessageResourceType = typeof(Strings))]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string LastName { get { return lastname; } set { if (SetProperty<string>(ref lastname, value, "LastName")) { Name = FullNameReverse; RaisePropertyChanged("FullName"); RaisePropertyChanged("FullNameReverse"); } } }
        private string role;
        [Display(Name = "Role")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string Role { get { return role; } set { SetProperty<string>(ref role, value, "Role"); } }
        private string birthDate;
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string BirthDate { get { return birthDate; } set { SetProperty<string>(ref birthDate, value, "BirthDate"); } }
        private string deathDate;
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string DeathDate { get { return deathDate; } set { SetProperty<string>(ref deathDate, value, "DeathDate"); } }
        private string link;
        /// <summary>
        /// MaxLength without a limit, together with the ntext type, gives an unbounded text column.
        /// </summary>
        [MaxLength]
        [Display(Name = "Link")]
        [Column(TypeName = "ntext")]
        public string Link { get { return link; } set { SetProperty<string>(ref link, value, "Link"); } }
        private byte[] image;
        [MaxLength]
        [Column(TypeName = "image")]
        public byte[] Image { get { return image; } set { SetProperty<byte[]>(ref image, value, "Image"); } }
        private string about;
        [MaxLength]
        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        public string About { get { return about; } set { SetProperty<string>(ref about, value, "About"); } }
        /// <summary>
        /// Declared virtual so Entity Framework can supply a lazy-loading proxy for the book list.
        /// </summary>
        public virtual ObservableCollection<Book> Books { get; set; }
        [NotMapped]
        public string FullName {
            get { 
                return string.IsNullOrEmpty(FirstName) ? LastName : String.Format("{0} {1}", FirstName, LastName); 
            }
        }
        [NotMapped]
        public string FullNameReverse
        {
            get
            {
                // A null or empty first name falls back to the last name alone, with no comma.
                return string.IsNullOrEmpty(FirstName) ? LastName : String.Format("{0}, {1}", LastName, FirstName);
            }
        }
        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }
        /// <summary>
        /// Not stored; its setter notifies even when the value is unchanged, and the class never
        /// sets it itself.
        /// </summary>
        private int booksCount;
        [NotMapped]
        public int BooksCount { get { return booksCount; } set { booksCount = value; RaisePropertyChanged("BooksCount"); } }
        /// <summary>
        /// No values change; listeners just re-read the count, id and names.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("BooksCount");
            RaisePropertyChanged("AuthorId");
            RaisePropertyChanged("FullName");
            RaisePropertyChanged("FullNameReverse");
            RaisePropertyChanged("Name");
        }
        public void UpdateBooks()
        {
            // Iterates a copy, so changes to Books during the loop don't break enumeration.
            foreach (var book in Books.ToList())
            {
                book.UpdateAuthors();
            }
        }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format argument is ignored; the resource pattern receives only Name.
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
        public override string ToString()
        {
            return string.Format("Author: {0}", FullName);
        }
    }
}
