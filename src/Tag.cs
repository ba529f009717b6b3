/*
 * Tag entity with validation and change notification from ValidatableModel, its setters going
 * through SetProperty. The public constructor gives each tag a new Guid key and a localized
 * default name, and creates a Books collection. A handler on that collection raises BooksCount
 * whenever books are added, removed or reset, and Refresh re-notifies BooksCount and TagId on
 * demand.
 */
namespace SoltaRia.AEM.Domain
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Waf.Foundation;
    using SoltaRia.AEM.Resources;
    using System.Xml.Serialization;

    [Table("Tag")]
    public class Tag : ValidatableModel, IFormattable, IItem {
        private string name;
        private Guid tagId;
        private byte[] image;
        private string about;


        public Tag() {
            // The key exists before saving, and the default name passes the Required check.
            TagId = System.Guid.NewGuid();
            Name = Strings.NewTag;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        /// <summary>
        /// Leaves key, name and Books at their defaults, so Books is null and no handler is
        /// attached.
        /// </summary>
        protected Tag(bool indesign)
        {
            
        }

        private void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        /// <summary>
        /// EF's naming convention makes this the primary key.
        /// </summary>
        public Guid TagId {
            get { return tagId; }
            set { SetProperty(ref tagId, value); }
        }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; StringLength allows at most 255
        /// characters; messages are read from the Strings resources.
        /// </summary>
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceType = typeof(Resources.Strings), ErrorMessageResourceName = "AuthorMandatory")]
        [StringLength(255, ErrorMessageResourceType = typeof(Resources.Strings), ErrorMessageResourceName = "FieldMaxLenght")]
        public string Name {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [MaxLength]
        [Column(TypeName = "image")]
        public byte[] Image {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        [MaxLength]
        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        public string About {
            get { return about; }
            set { SetProperty(ref about, value); }
        }

        /// <summary>
        /// Virtual permits lazy-loading proxies; a collection set through this setter is not
        /// watched for changes.
        /// </summary>
        public virtual ObservableCollection<Book> Books { get; set; }

        [NotMapped]
        public bool HasErrors {
            get {
                return base.HasErrors;
            }
        }

        [NotMapped]
        public object BooksCount {
            get {
                return TagId;
            }
            // Keeps no value; it only raises the change notification.
            set {
                RaisePropertyChanged("BooksCount");
            }
        }

        /// <summary>
        /// The format argument is unused; Name fills the Strings.NameToString pattern.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// Makes bindings re-read BooksCount and TagId without changing any value.
        /// </summary>
        public void Refresh() {
            RaisePropertyChanged("BooksCount");
            RaisePropertyChanged("TagId");
        }

        /// <summary>
        /// For a tag named Poetry this returns Tag:Poetry.
        /// </summary>
        public override string ToString() {
            return string.Format("Tag:{0}", Name);
        }
    }
}
