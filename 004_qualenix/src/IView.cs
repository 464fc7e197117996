using System;

namespace qualenix
{
    //--------------------------------------------------------------
    /// <summary>
    /// Базовый класс вида.
    /// Вид - набор настроек отображения одного или нескольких свойств объектов.
    /// Вид - интерфейс для работы со свойствами.
    /// </summary>
    public class IView : IDisposable, IEquatable<IView>
    {
        #region Properties

        #region Properties

        /// <summary>
        /// Сокращенное имя вида. 
        /// Смысл этого свойства - упрощенное обозначение вида для внутреннего использования. 
        /// Например, ID в списке переименованных видов для преобразования старых видов в новые.
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Имя вида в папке хранения. Добавляются постфиксы
        /// </summary>
        public virtual string SettingsName
        {
            get
            {
                // Includes the current time in ISO sortable form, so each read yields a different
                // key, e.g. "Main|Local|True|2020-01-31T10:05:00"; do not use it for lookup or
                // equality.
                return Name + "|" + Place.ToString() + "|" + IsDefault.ToString() + "|" + DateTime.Now.ToString("s");
            }
        }

        /// <summary>
        /// Префикс имени вида
        /// </summary>
        public virtual string NamePrefix
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Расширение файлов
        /// </summary>
        public virtual string Extension
        {
            get
            {
                return ".xml";
            }
        }
        
        /// <summary>
        /// Separate from the identically named fields in derived classes; each class reads only its
        /// own.
        /// </summary>
        private string _label = "";
        /// <summary>
        /// Название вида
        /// </summary>
        public virtual string Label
        {
            get
            {
                if (!string.IsNullOrEmpty(_label))
                {
                    // Strips only the extension suffix, so "a.b.xml" becomes "a.b".
                    if (_label.EndsWith(Extension))
                    {
                        _label = _label.Substring(0, _label.Length - Extension.Length);
                    }
                }
                else
                {
                    // An empty label copies Name once and keeps it, so a later rename does not
                    // refresh the label.
                    _label = Name;
                }
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        /// <summary>
        /// Вид - текущий
        /// </summary>
        public virtual bool IsDefault
        {
            get;
            set;
        }
        
        /// <summary>
        /// Вариант вида для пользователей
        /// </summary>
        public virtual bool DefaultForUsers
        {
            get;
            set;
        }
        
        /// <summary>
        /// Слой сохранения
        /// </summary>
        public virtual ViewsFactory.ViewPlace Place
        {
            get;
            set;
        }

        /// <summary>
        /// Источник свойств
        /// </summary>
        public virtual Class SourceClass
        {
            get;
            set;
        }

        public virtual Item Context
        {
            get;
            set;
        }

        /// <summary>
        /// Объект - владелец контекста
        /// </summary>
        public virtual Class OwnerClass
        {
            get
            {
                return Context as Class;
            }
        }

        #endregion

        /// <summary>
        /// Тип вида
        /// </summary>
        public virtual ViewType Type
        {
            // Derived views override this with a fixed type; this inference applies only to plain
            // IView instances.
            get
            {
                if (Context == null)
                {
                    return ViewType.EmptyView;
                }
                else if (SourceClass != null)
                {
                    return ViewType.FieldView;
                }
                else if (Context is Class)
                {
                    return ViewType.ClassGridView;
                }
                else
                {
                    return ViewType.TableView;
                }
            }
        }

        #endregion

        #region Creator

        public IView()
        {
        }
        public IView(string name, ViewsFactory.ViewPlace place, bool isDefault)
        {
            Name = name;
            Place = place;
            IsDefault = isDefault;
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Place is read here, so for FieldView Equals needs a non-null Context and two views
        /// stored as Default compare by their resolved layer.
        /// </summary>
        public bool Equals(IView other)
        {
            if (ReferenceEquals(other, null)) return false;
            // Compares Context and SourceClass by reference unless those types overload ==; Label
            // and IsDefault are not compared.
            return Type == other.Type &&
                Place == other.Place &&
                Name == other.Name &&
                Context == other.Context &&
                SourceClass == other.SourceClass;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hashes the Name, which Equals compares, so views equal by Equals share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
        /// <summary>
        /// Only drops the references to Context and SourceClass; afterwards Type reports EmptyView
        /// and context-dependent properties may fail.
        /// </summary>
        public void Dispose()
        {
            this.Context = null;
            this.SourceClass = null;
        }
        #endregion
    }
}
