/*
 * Describes one storage drive recorded in the Drive table: a generated key, serial, volume name,
 * letter and type, each held to 100 characters by validation. Books and book files point back to
 * it through the three navigation collections, and BookFile reads Letter and Type from it to
 * rebuild full file paths and to fill its DriveImage. DriveLetter and DriveName are display
 * strings computed on each read and marked NotMapped, so they are never stored.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.IO;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
	[Table("Drive")]
	public class Drive : ValidatableModel, IFormattable, IItem
	{
		private Guid driveId;
		private string serial;
		private string name;
		private string letter;
		private string type;
		#region Constructors

		public Drive()
		{
			// A new drive gets a key before it is ever saved; when a row is loaded, Entity
			// Framework sets DriveId again from the stored value.
			DriveId = Guid.NewGuid();
			PropertyChanged += Drive_PropertyChanged;
		}

        private void Drive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Letter")
            {
				RaisePropertyChanged("DriveLetter");
            }
        }
        #endregion

        public Guid DriveId
		{
			get => driveId;
            set => SetProperty(ref driveId, value);
        }

        [Display(Name = "Serial")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Serial
        {
            get => serial;
            set => SetProperty(ref serial, value);
        }

        [Display(Name = "Name")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        [Display(Name = "Letter")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Letter
        {
            get => letter;
            set => SetProperty(ref letter, value);
        }

        [Display(Name = "Type")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        [NotMapped]
        public new bool HasErrors
        {
            get => base.HasErrors;
        }

        /// <summary>
        /// The constructor never creates these collections, so on a new instance they stay null
        /// until Entity Framework or a caller fills them.
        /// </summary>
        public virtual ObservableCollection<Book> BooksBackCover { get; set; }

        public virtual ObservableCollection<Book> BooksFrontCover { get; set; }

        public virtual ObservableCollection<BookFile> BookFiles { get; set; }

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Formats through the NameToString resource pattern with Name as its single argument.
            return String.Format(formatProvider, Resources.Strings.NameToString, this.Name);
        }


        public void Refresh()
        {
        }

        /// <summary>
        /// Letter with every directory separator removed, e.g. D:\ becomes D:; a null or empty
        /// Letter is handed back unchanged.
        /// </summary>
        [NotMapped]
        public string DriveLetter
        {
            get
            {
                if (!String.IsNullOrEmpty(Letter))
                {
                    return Letter.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), String.Empty);
                }
                else
                {
                    return Letter;
                }
            }
        }

        [NotMapped]
        public string DriveName
        {
            get
            {
                // Puts Name first, then the letter with separators trimmed from both ends, then
                // the serial, e.g. Name Data, Letter D:\ and Serial 1234 give Data (D:), Serial:
                // 1234. Letter must not be null here, or Trim throws.
                return string.Format("{1} ({0}), Serial: {2}", this.Letter.Trim(new char[] { Path.DirectorySeparatorChar }), this.Name, this.Serial);
            }
        }

        #endregion

        #region IItem Members
        /// <summary>
        /// NotMapped and never filled by Drive, so it holds only what a caller assigns.
        /// </summary>
        [NotMapped]
        public ObservableCollection<ILocationDirectory> ChildItems { get; set; }

        #endregion
    }


}
