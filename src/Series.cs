/*
 * Series entity that validates its fields and notifies bound views through ValidatableModel and
 * SetProperty. A newly built series gets a fresh Guid key, a localized default name and an
 * observable Books collection. Every add, removal or reset in that collection raises a BooksCount
 * notification.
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

    [Table("Series")]
    public class Series : ValidatableModel, IFormattable, IItem {
        private string name;
        private Guid seriesId;
        private byte[] image;
        private string about;

        public Series() {
            // The key is generated client-side, and the default name keeps a new series valid
            // before the user edits it.
            SeriesId = System.Guid.NewGuid();
            Name = Strings.NewSeries;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        /// <summary>
        /// Sets nothing: key and name stay default and Books stays null with no change handler.
        /// </summary>
        protected Series(bool indesign)
        {
            
        }

        private void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        /// <summary>
        /// Named so EF's convention takes it as the primary key.
        /// </summary>
        public Guid SeriesId {
            get { return seriesId; }
            set { SetProperty(ref seriesId, value); }
        }

        /// <summary>
        /// Required fails on null, empty or whitespace-only names; StringLength limits them to 255
        /// characters, with messages from the Strings resources.
        /// </summary>
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceType = typeof(Resources.Strings), ErrorMessageResourceName = "SeriesMandatory")]
        [StringLength(255, ErrorMessageResourceType = typeof(Resources.Strings), ErrorMessageResourceName = "FieldMaxLenght")]
        public string Name {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public void Refresh() {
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
        /// Virtual lets EF lazy-load it; a collection assigned later through this setter raises no
        /// BooksCount notification.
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
                return SeriesId;
            }
            // Any assigned value is discarded; the setter only raises the notification.
            set {
                RaisePropertyChanged("BooksCount");
            }
        }

        /// <summary>
        /// Ignores the format string and places Name into Strings.NameToString.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// For a series named Saga this returns Series:Saga.
        /// </summary>
        public override string ToString() {
            return string.Format("Series:{0}", Name);
        }
    }
}
