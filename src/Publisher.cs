/*
 * Publisher entity whose validation and change notification come from ValidatableModel, with every
 * setter going through SetProperty. The public constructor assigns a new Guid key and a localized
 * default name. It also subscribes to the Books collection, so any change there raises a
 * BooksCount notification for bound views.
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

    [Table("Publisher")]
    public class Publisher : ValidatableModel, IFormattable, IItem {
        private string name;
        private Guid publisherId;
        private byte[] image;
        private string about;

        /// <summary>
        /// The key is made here, not by the database, and the default name already satisfies the
        /// Required rule.
        /// </summary>
        public Publisher() {
            PublisherId = System.Guid.NewGuid();
            Name = Strings.NewPublisher;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        /// <summary>
        /// Leaves key, name and Books unset, so no BooksCount notification is wired.
        /// </summary>
        protected Publisher(bool indesign)
        {
            
        }

        private void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        /// <summary>
        /// The ClassName plus Id name lets EF's convention pick this as the primary key.
        /// </summary>
        public Guid PublisherId {
            get { return publisherId; }
            set { SetProperty(ref publisherId, value); }
        }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; StringLength caps them at 255
        /// characters; both messages come from the Strings resources.
        /// </summary>
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceType = typeof(Resources.Strings), ErrorMessageResourceName = "PublisherMandatory")]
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
        /// Virtual allows lazy-loading proxies; a collection assigned through this setter has no
        /// CollectionChanged handler.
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
                return PublisherId;
            }
            // Stores nothing; it only raises the notification so bindings re-read the property.
            set {
                RaisePropertyChanged("BooksCount");
            }
        }

        public void Refresh() {
            RaisePropertyChanged("Name");
        }

        /// <summary>
        /// The format argument is ignored; Name fills the Strings.NameToString pattern.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        public override string ToString() {
           return  string.Format("Publisher:{0}", Name);
        }
    }
}
