/*
 * Records one stored file of a book: its path relative to the drive root, size, MD5 text and the
 * keys of its Book and Drive. The full location is rebuilt on each read by joining Drive.Letter
 * with Path. The file name, extension, access and write times, file link and formatted size are
 * all derived from that location, and some of them touch the file system whenever they are read.
 * SetPath is the public way to change Path and needs Drive set first, because it cuts the drive
 * letter out of the full path it receives.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.IO;
using System.Waf.Foundation;
using SoltaRia.AEM.Domain.Common;

namespace SoltaRia.AEM.Domain
{
	[Table("BookFile")]
	public class BookFile : ValidatableModel, IFormattable, IItem
	{
		private Guid bookFileId;
		private string path;
		private long? size;
		private Guid driveId;
		private Guid bookId;
		private string md5;

		#region Constructors

		public BookFile()
		{
			// A fresh key exists before saving; loading a row overwrites it.
			BookFileId = Guid.NewGuid();
		}

        #endregion

        public Guid BookFileId
		{
			get => bookFileId;
            set => SetProperty(ref bookFileId, value);
        }

		/// <summary>
		/// Относительный путь к файлу
		/// </summary>
		[Column(TypeName = "ntext")]
        public string Path
        {
            get => path;
            // The private setter limits outside code to SetPath, while Entity Framework can still
            // fill it when loading.
            private set => SetProperty(ref path, value);
        }

		/// <summary>
		/// Относительный путь
		/// </summary>
		/// <param name="newpath">Полный путь</param>
		public void SetPath(string newpath)
		{
			// Null or empty input leaves Path untouched. Otherwise every occurrence of
			// Drive.Letter is removed and leading separators trimmed, e.g. Letter D:\ and
			// D:\Books\a.pdf give Books\a.pdf. Drive and a non-empty Letter are required, since
			// Replace throws on a null or empty search value.
			if (String.IsNullOrEmpty(newpath))
				return;

			//удаляем из полного пути ключевой символ, полный путь хранится в Path
			newpath = newpath.Replace(this.Drive.Letter, String.Empty);

			//удаляем начальный символ (\)
			this.Path = newpath.TrimStart(System.IO.Path.DirectorySeparatorChar);

			// BookLocation is derived from Path, yet the Path setter announces only Path, so this
			// tells its listeners separately.
			RaisePropertyChanged("BookLocation");
		}


		public long? Size
		{
			get => size;
            set => SetProperty(ref size, value);
        }

        [Display(Name = "MD5")]
        [StringLength(32, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string MD5
        {
            get => md5;
            set => SetProperty(ref md5, value);
        }

        public Guid DriveId
		{
			get => driveId;
            set => SetProperty(ref driveId, value);
        }

        public Guid BookId
		{
			get => bookId;
            set => SetProperty(ref bookId, value);
        }

        public virtual Drive Drive { get; set; }
		public virtual Book Book { get; set; }

		[NotMapped]
		public new bool HasErrors => base.HasErrors;

		#region IFormattable Members

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return this.Path;
		}

		/// <summary>
		/// Plain ToString gives only the file name, while the formatted overload gives the relative
		/// path.
		/// </summary>
		public override string ToString()
		{
			return this.FileName;
		}

		#endregion

		#region IItem Members


		public void Refresh()
		{
		}

		#endregion

		[NotMapped]
		public string BookLocation
		{
			get
			{
				// Empty unless drive, letter and path are all present; otherwise Path.Combine
				// joins them, e.g. D:\ and Books\a.pdf give D:\Books\a.pdf.
				if (this.Drive != null && !string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(this.Drive.Letter))
				{
					return System.IO.Path.Combine(this.Drive.Letter, Path);
				}
				else
					return string.Empty;
			}
			set
			{
			}
		}

        [NotMapped]
        public string BookLocationLastAccess
        {
            get
            {
                // A missing file shows a dash. Otherwise the time is read from disk on every
                // access and printed in the current culture's short date and time forms.
                if (!BookLocationExist) return "-";
                else
                {
                    DateTime date = System.IO.File.GetLastAccessTime(BookLocation);
                    return string.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
                }
            }
        }
        [NotMapped]
        public string BookLocationLastWrite
        {
            get
            {
                // Same as the last-access value, using the last write time.
                if (!BookLocationExist) return "-";
                else
                {
                    DateTime date = System.IO.File.GetLastWriteTime(BookLocation);
                    return string.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
                }
            }
        }
        [NotMapped]
		public string DriveName
		{
			get
			{
				// Empty when no drive is attached.
				return (this.Drive != null) ? this.Drive.DriveName : String.Empty;
			}
		}
        [NotMapped]
		public string DriveImage
		{
			get
			{
				// Hands back the drive's Type text unchanged, or empty without a drive.
				if (this.Drive != null)
				{
					return this.Drive.Type;
				}
				return String.Empty;
			}
		}
        [NotMapped]
		public string Extension
		{
			get
			{
				// Includes the leading dot and is empty for an empty location, so the upper and
				// lower variants below never meet null.
				return System.IO.Path.GetExtension(BookLocation);
			}
		}
        [NotMapped]
		public string ExtensionUpper => Extension.ToUpper();

        [NotMapped]
		public string ExtensionLower => Extension.ToLower();

        [NotMapped]
		public string FileName => System.IO.Path.GetFileName(BookLocation);

        [NotMapped]
		public string FileNameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(BookLocation);


        /// <summary>
        /// File.Exists is false for an empty location, so a file without a drive counts as missing.
        /// </summary>
        [NotMapped]
		public bool BookLocationExist => System.IO.File.Exists(BookLocation);

        [NotMapped]
        public string BookLocationHtml
        {
            get
            {
                if (!String.IsNullOrEmpty(BookLocation))
                {
                    var bookLink = BookLocation.Replace(":", "|");
                    return $"file:///{bookLink}";
                }
                else
                {
                    return "#";
                }
            }
        }
        [NotMapped]
		public string FormatSize
		{
			get
			{
				// A missing size is shown as zero; the text comes from FileSizeFormatProvider with
				// its fs specifier.
				return String.Format(new FileSizeFormatProvider(), "{0:fs}", Size.HasValue ? Size : 0);
			}
		}
        [NotMapped]
		public string Name
		{
			// Reports the full location; assignments are ignored.
			get{ return BookLocation; }
			set{}
		}
	}
}
