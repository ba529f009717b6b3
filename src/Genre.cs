/*
 * Models one node of the genre tree stored in the Genre table: a nullable ParentGenreId links a
 * genre to its parent, and SubGenre holds its children as the other side of that link. The
 * constructor supplies a new key, a default name from the resources and empty collections. It also
 * watches Books, so any change to a genre's books re-announces BooksCount, GenreId and Name
 * through Refresh, which assigning ParentGenre does too. GetChildGenres flattens a subtree for
 * callers, and IsExpanded lives only in memory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
	/// <summary>
	/// Жанр
	/// </summary>

	[Table("Genre")]
	public class Genre : ValidatableModel, IFormattable, IItem
	{
		private string name;
		private Guid genreId;
        private byte[] image;
        private string about;
        private bool isExpanded;
		private Guid? parentGenreId;
        private Genre parentGenre;


		#region Constructors

		public Genre()
		{
		    GenreId = Guid.NewGuid();
			Name = Resources.Strings.NewGenre;

			// The collections exist from the start so a new genre can take children and books at
			// once. The handler is attached to this Books instance only, so a collection assigned
			// to Books later is not watched.
			SubGenre = new ObservableCollection<Genre>();
			Books = new ObservableCollection<Book>();
			Books.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Books_CollectionChanged);
		}

        private void Genre_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParentGenre")
            { }
        }

        private void Books_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        #endregion

        public Guid GenreId
		{
			get => genreId;
            set => SetProperty(ref genreId, value);
        }

        [Display(Name = "Name")]
        [Required(ErrorMessageResourceName = "GenreMandatory", ErrorMessageResourceType = typeof(Resources.Strings))]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        [MaxLength]
        [Column(TypeName = "image")]
        public byte[] Image
        {
            get => image;
            set => SetProperty(ref image, value);
        }

        [MaxLength]
        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        public string About
        {
            get => about;
            set => SetProperty(ref about, value);
        }

        public Guid? ParentGenreId
		{
            get => parentGenreId;
            set => SetProperty(ref parentGenreId, value);
        }

        [NotMapped]
        public new bool HasErrors
        {
            get => base.HasErrors;
        }

        /// <summary>
        /// InverseProperty pairs SubGenre with ParentGenre, and ForeignKey ties that pair to
        /// ParentGenreId, so one nullable column stores the whole tree; a null value marks a root
        /// genre.
        /// </summary>
        [InverseProperty("ParentGenre")]
		[ForeignKey("ParentGenreId")]
        public virtual ObservableCollection<Genre> SubGenre { get; set; }

		[InverseProperty("SubGenre")]
		public virtual Genre ParentGenre {
			get => parentGenre;
            set
			{
                SetProperty(ref parentGenre, value);
                // Refresh runs on every assignment, even when the same parent is set again, so
                // bindings re-read the three names after a move.
                Refresh();
			}
		}

        public virtual ObservableCollection<Book> Books { get; set; }

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider)
		{
            return String.Format(formatProvider, Resources.Strings.NameToString, this.Name);
		}

		#endregion
		#region Methods
		/// <summary>
		/// Gives this genre first and then every descendant in depth-first order, e.g. A with
		/// children B (holding C) and D gives A, B, C, D. The tree must not loop back on itself, or
		/// the recursion never ends.
		/// </summary>
		public List<Genre> GetChildGenres()
		{
			List<Genre> listSubGenres = new List<Genre>();
			GetSubNodes(this, listSubGenres);
			return listSubGenres;
		}

		private void GetSubNodes(Genre genre, List<Genre> listSubGenres)
		{
			listSubGenres.Add(genre);
			foreach (Genre item in genre.SubGenre)
			{
				GetSubNodes(item, listSubGenres);
			}
		}
		#endregion

		#region GUI FormProperty
		[NotMapped]
		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				// Notifies only on a real change, so repeated assignments stay silent.
				if (value != isExpanded)
				{
					isExpanded = value;
					RaisePropertyChanged("IsExpanded");
				}
			}
		}

		[NotMapped]
		public object BooksCount
		{
			// Hands back the genre's GenreId as an object; assigning it has no effect.
			get { return this.GenreId; }
			set {/**readonly**/}
		}

		#endregion

		#region IItem Members

		/// <summary>
		/// Only raises change notices so bindings re-read these values; nothing is recomputed.
		/// </summary>
		public void Refresh()
		{
			RaisePropertyChanged("BooksCount");
			RaisePropertyChanged("GenreId");
			RaisePropertyChanged("Name");
		}

		#endregion

		#region Object Overrides

		public override string ToString()
		{
			// Prefixes the name, e.g. Genre:Poetry.
			return String.Format("Genre:{0}", this.Name);
		}
		#endregion
	}
}
