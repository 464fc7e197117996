/*
 * Represents one file entry of the database, backed by an XML element whose attributes supply
 * name, version, size and update time. Getters read these attributes lazily and keep them in
 * fields, with sentinel values marking what is not loaded yet. Names, paths and labels are built
 * by joining the owning Dir's value, or else the Class's value, with this file's own part.
 * Renaming, loading, querying, copying and removal are passed on to the owning Dir and its
 * RemoteFolder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Text;

namespace qualenix
{
	/// <summary>
	/// Класс, описывающий файл в БД.
	/// </summary>
	public class File : QualenixItem
	{
        [Browsable(false)]
        public override Int32 SortIndex
        {
            get { return -4; }
        }

        #region -------------------------------- ItemKey -------------------------------------

        [Browsable(false)]
		public override Int32 ImageIndex
		{
			get { return Images.GetExtIndex( this.Extension ); }
		}
        
		[DisplayName("Полное имя")]
		public override String FullName
		{
			get
			{
				var sb = new StringBuilder();

				// Dir wins over Class. For example, Dir FullName "a/b" and Name "x.txt" give
				// "a/b/x.txt", and with neither owner the result is just the name.
				if( this.Dir != null )
					sb.Append( this.Dir.FullName );
				else
				if( this.Class != null )
					sb.Append( this.Class.FullName );

				// The separator is added only after a non-empty prefix, so the result never starts
				// with '/'.
				if( sb.Length > 0 )
					sb.Append( '/' );

				sb.Append( Name );

				return sb.ToString();
			}
		}
		
		[Browsable(false)]
		public override String Id
		{
			// Id and ItemKey both equal FullName, so both depend on the current owner and name.
			get { return FullName; }
		}

		[Browsable(false)]
		public override String ItemKey
		{
			get { return FullName; }
		}

        public override String FullId
        {
            get
            {
                // Built once and stored in _id. An owner with FullId "root" and Name "f" gives
                // "root\f", and an owner with an empty name gets Name appended without a
                // backslash.
                if (_id == null)
                {
                    if (string.IsNullOrEmpty(Owner.Name))
                        _id = Owner.FullId + Name;
                    else
                        _id = Owner.FullId + "\\" + Name;
                }

                return _id;
            }
        }

        public override String FullPath
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Unlike FullName, the Class branch takes Class.FullId here.
                if (this.Dir != null)
                    sb.Append(this.Dir.FullPath);
                else
                    if (this.Class != null)
                        sb.Append(this.Class.FullId);

                if (sb.Length > 0)
                    sb.Append('/');

                sb.Append(Name);

                return sb.ToString();
            }
        }

        public override String FullLabel
        {
            get
            {
                var sb = new StringBuilder();

                if (this.Dir != null)
                    sb.Append(this.Dir.FullLabel);
                else
                    if (this.Class != null)
                        sb.Append(this.Class.FullLabel);

                if (sb.Length > 0)
                    sb.Append('/');

                sb.Append(Label);

                return sb.ToString();
            }
        }

        int _short_version = -1;

        internal int ShortVersion
        {
            get
            {
                // -1 means not computed yet, and the first read stores the result of
                // Utils.GetShortVersion.
                if (_short_version < 0)
                    _short_version = Utils.GetShortVersion(Version);

                return _short_version;
            }
        }

        public override ItemType ItemType { get { return qualenix.ItemType.File; } }

        #endregion

        [Browsable(false)]
		public String RemoteFilePath
		{
			get { return GetRemoteFilePath(talriZa.QUALENIXFolder.RemoteFileBaseType.BASE_TYPE_FULL); }
		}

		[Browsable(false)]
		public override string Label
		{
			get
			{
				// Falls back to Name when no label is set. The empty setter ignores every
				// assignment.
				if (String.IsNullOrEmpty(_label))
					return Name;

				return _label;
			}

			set { }
		}

		[Browsable(false)]
		public override string Hint
		{
			get { return base.Hint; }

			set { base.Hint = value; }
		}

		const String INXML_FILE_NAME		= "Name";
		const String INXML_FILE_SIZE		= "Size";
		const String INXML_FILE_DATE_UPDATE	= "Time";

		const String INXML_FILE_VER			= "Ver";
		const String INXML_FILE_VER64		= "Ver64";

		[Browsable( true )]
		public override String Version
		{
			get 
			{ 
				// The attribute is read only while Root exists and is not disposed; otherwise the
				// stored value is returned, which may be null.
				if( String.IsNullOrEmpty(_version) && Root != null && ! Root.IsDisposed )
					_version = Root.GetAttribute( INXML_FILE_VER );

				return _version;
			}
		}

		[Browsable( true ), DisplayName("Уровень наследования")]
		public Int32 InheritLevel
		{
			get 
			{
				// With no XML element the level is 0, which lets CopyTo go ahead.
				if( Root == null )
					return 0;

				return Root.GetInt("Level");
			}
		}

		public override qualenix.xmlElement Root { get { return _root; } }

		Int64	_ver64 = -1L;

		[Browsable( false )]
		public Int64 Ver64
		{
			get			
			{
				// -1 marks not loaded. A failed TryParse leaves _ver64 at 0, so an unparsable
				// attribute gives 0 and is not read again.
				if( _ver64 < 0L )
					Int64.TryParse( Root.GetAttribute( INXML_FILE_VER64 ), out _ver64 );
					
				return _ver64;
			}
		}

		#region --------------------------------------- Size --------------------------------------

		protected Int64	_size = -1L;

		[Browsable( false )]
		public virtual Int64 Size 
		{
			get			
			{
				// Same -1 sentinel as Ver64, and the setter can replace the loaded value.
				if( _size < 0L )
					_size = Root.GetInt64( INXML_FILE_SIZE );
					
				return _size;
			}

			set { _size = value; }
		}

		[DisplayName( "Размер" )]
		public String SZ { get { return Utils.ByteSizeToString( (Decimal) Size ); } }

		#endregion

		#region -------------------------------- DateUpdate ---------------------------------

		DateTime _date_update = DateTime.MinValue;

		[DisplayName( "Дата изменения" )]
		public virtual DateTime DateUpdate
		{
			get
			{
				// MinValue marks the date as not loaded yet.
				if( _date_update.Equals( DateTime.MinValue ) )
					_date_update = Root.GetDateTime( INXML_FILE_DATE_UPDATE );

				return _date_update;
			}
		}

		#endregion

		[Browsable( false )]
		public override Dir Dir
		{
			get
			{
				// Null when the owner is not a Dir, which sends the path properties to their Class
				// branch.
				return Owner as Dir;
			}
		}

		#region ---------------------------------------- Path -------------------------------------

		[Browsable( true ), DisplayName("Относительный путь")]
		public virtual String Path
		{
			get
			{
				// Empty when there is no directory path. Otherwise Dir.Path "docs" and Name
				// "a.txt" are combined with the platform separator.
				if( Dir == null || Dir.Path == null )
					return String.Empty;

				return System.IO.Path.Combine( Dir.Path, Name );
			}
		}

		#endregion

		#region ---------------------------------------- Name  ----------------------------------------

		[Browsable(false)]
		public String ShortName
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(Name); }
		}

		[DisplayName( "Имя файла" ), ReadOnly( true )]
		public override String Name
		{
			get
			{
				if( String.IsNullOrEmpty( _name ) )
					_name = Root.GetAttribute( INXML_FILE_NAME );

				return _name;
			}

			set
			{
				// The rename runs in the remote folder first. _name changes only when Rename
				// succeeds; otherwise an exception carries rf.error.
				var rf = Dir.RemoteFolder;

				if( rf == null )
					throw new Exception("Переименовать не удалось! Dir.RemoteFolder == null!");

				if (rf.Rename(Name, value))
                    _name = value;
				else
					throw new Exception("Переименовать не удалось! "+rf.error);
            }
		}

		[Browsable( false )]
		public String Extension
		{
			get { return System.IO.Path.GetExtension( Name ); }
		}

		#endregion

		protected File()
		{
		}

		/// <summary>
		/// конструктор класса, который создает этот класс исходя из данных о файле в ресурсной базе данных
		/// с сохранением XML-элемента, содержащего эти данные
		/// </summary>
		/// <param name="el">XML-элемент, содержащий данные о файле</param>
		public File( xmlElement el, Dir own )
		{
			// All attributes are read eagerly here, so the lazy getters read them again only when
			// a value is empty or still a sentinel.
			_root		= el;
			_version	= el.GetAttribute(INXML_FILE_VER);
			_name		= el.GetAttribute(INXML_FILE_NAME);
			_date_update= el.GetDateTime(INXML_FILE_DATE_UPDATE);
			
			Int64.TryParse( el.GetAttribute(INXML_FILE_VER64), out _ver64 );

			_size		= el.GetInt64(INXML_FILE_SIZE);
			_owner		= own;
		}

		/// <summary>
		/// конструктор класса, который создает этот класс исходя из данных о файле в ресурсной базе данных
		/// </summary>
		/// <param name="dbpath">относительный путь к файлу в ресурсной базе данных</param>
		/// <param name="own">объект класса, которому принадлежит этот файл</param>
		public File( String dbpath, Class own ) : this( dbpath, own.Dir ){}

		/// <summary>
		/// A null item leaves _name empty, so the Name getter later reads it from Root.
		/// </summary>
		public File( talriZa.QUALENIXItem item, Item owner ) : base( item, owner )
		{
			if( item == null )
				return;

			_name = item.Name;
		}

		public File( String name, Dir own )
		{
			// Leading backslashes are stripped. "\sub\a.txt" becomes name "a.txt" under the folder
			// "sub", which own.OpenOrCreateFolder supplies as the owner.
			while( name.StartsWith(@"\", StringComparison.Ordinal) )
				name = name.Substring(1);

			_name = System.IO.Path.GetFileName( name );

			string dn = System.IO.Path.GetDirectoryName( name );

			if( String.IsNullOrEmpty( dn ) )
				_owner = own;
			else
				_owner = own.OpenOrCreateFolder( dn );
		}
		
		#region --------------------- Object ---------------------

		public override Int32 GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion
		
		/// <summary>
		/// Получить путь к файлу в удалённой папке
		/// </summary>
		public String GetRemoteFilePath(talriZa.QUALENIXFolder.RemoteFileBaseType base_type)
		{
			// Returns an empty string when there is no Dir or no RemoteFolder.
			if( Dir == null )
				return String.Empty;

			var rf = Dir.RemoteFolder;

			if( rf == null )
				return String.Empty;

			return rf.RemoteFilePath( Name, base_type );
		}
		
		public override Boolean Remove()
		{
			// The file is detached from Dir first, then disposed, then the Dir's change
			// notification fires. The method always reports true.
			Dir.RemoveFile( this );
			Dispose();
			Dir.FireOnChange();

			return true;
		}

		public String XQuery( String xq )
		{
			// Runs the query against this file in the remote folder, or returns an empty string
			// when there is none.
			if( Dir == null || Dir.RemoteFolder == null )
				return String.Empty;

			return Dir.RemoteFolder.XQueryFile( Name, xq );
		}

		public String Load()
		{
			return Dir.LoadFile( Name );
		}

		public Boolean LoadToCache()
		{
			// An already cached file counts as success. Otherwise success means the loaded content
			// is non-empty.
			if( Dir.IsCachedFile( Name ) )
				return true;

			return ! String.IsNullOrEmpty( Dir.LoadFile( Name ) );
		}

		#region --------------------- Object ---------------------

		public override String ToString()
		{
			return Name;
		}
		
		public override Boolean Equals( object obj )
		{
			var it = obj as Item;

			// Equality compares only Name against any Item, so same-named entries under different
			// owners compare equal.
			return it != null && Name == it.Name;
		}

		#endregion

		public void CopyTo( Dir dir )
		{
			CopyTo( dir, false );
		}

		public virtual void CopyTo( Dir dir, Boolean force )
		{
			// Nothing is copied without a target, or when the file is inherited (InheritLevel
			// above 0).
			if( dir == null || InheritLevel > 0 )
				return;

			// Unless forced, an existing file of the same name with equal DateUpdate and Size
			// counts as up to date, for example both 1024 bytes with the same time.
			if( dir.Files.ContainsKey( Name ) && ! force  )
			{
				var fl = dir.Files[Name] as File;
                
				if( fl != null && DateUpdate == fl.DateUpdate && Size == fl.Size )
					return ;
			}

			// The content is loaded through this file's own Dir and saved into the target, whose
			// listeners are then notified.
			dir.SaveFile( Load(), force );

			dir.FireOnChange();
		}
	}
}
