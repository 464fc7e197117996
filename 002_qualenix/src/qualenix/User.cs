/*
 * Wraps a remote user or role record so the explorer can show it and check its rights.
 * SecurityItem holds what both share: the remote record, the stored object behind it and the
 * access check, which it hands to the class. User adds online state, mail, category and the admin
 * flag, each read from the remote record at every call and falling back to false or an empty
 * string when there is none.
 */
using System;
using System.ComponentModel;
using talriZa;

namespace qualenix
{
    /// <summary>
    /// Общая основа пользователя и роли: тот, кому даются права на классы и домены.
    /// </summary>
    public class SecurityItem : QualenixItem
    {
        public SecurityItem(QUALENIXUser item, Item own) : base(item, own)
        {
        }

        [Browsable(false)]
        public QUALENIXUser RemoteUser
        {
            // Null when the wrapped remote item is not a QUALENIXUser, which every getter below
            // allows for.
            get { return RemoteItem as QUALENIXUser; }
        }

        /// <summary>
        /// Запись (объект) пользователя или роли в базе.
        /// </summary>
        [Browsable(false)]
        public Object Object
        {
            get
            {
                QUALENIXObject obj = RemoteUser != null ? RemoteUser.Object : null;
                // Goes from the remote user to its remote object and then to the storage item made
                // for it; null at any missing step or when that item is not an Object.
                return obj == null ? null : ItemFactory.getStorageItem(obj) as Object;
            }
        }

        /// <summary>
        /// Права этого пользователя или роли на класс.
        /// </summary>
        public AccessLevel GetAccess(Class cls)
        {
            // The class decides the level; a null class gives None.
            return cls == null ? AccessLevel.None : cls.GetAccess(this);
        }
    }

    public class User : SecurityItem
    {
        public User(QUALENIXUser item, Item own) : base(item, own)
        {
        }

        public override ItemType ItemType
        {
            get { return ItemType.User; }
        }

        public override int ImageIndex
        {
            get { return Images.GetImageIndex(OnLine ? Icons.GreenUser : Icons.User); }
        }

        [DisplayName("В сети")]
        public bool OnLine
        {
            get { return RemoteUser != null && RemoteUser.OnLine; }
        }

        [DisplayName("Почта")]
        public string EMail
        {
            get { return RemoteUser != null ? RemoteUser.EMail : string.Empty; }
        }

        [DisplayName("Категория")]
        public override string Category
        {
            get { return RemoteUser != null ? RemoteUser.Category : string.Empty; }
            // Assignments are ignored, so the category always comes from the remote user.
            set { }
        }

        /// <summary>
        /// Администратор (1) или встроенный администратор (2).
        /// </summary>
        [Browsable(false)]
        public bool IsAdmin
        {
            // Any positive user type counts, not just the two listed above.
            get { return RemoteUser != null && RemoteUser.UserType > 0; }
        }
    }

    public class Role : SecurityItem
    {
        public Role(QUALENIXRole item, Item own) : base(item, own)
        {
        }

        public override ItemType ItemType
        {
            get { return ItemType.Role; }
        }
    }
}
