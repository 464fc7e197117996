using System;
using qualenix;

namespace cyroVel
{
    /// <summary>
    /// Найденный при поиске по хостам элемент: путь в конфигурации хоста, пояснение и оценка
    /// совпадения (1 - лучшая). Сортировка ставит лучшие совпадения первыми. Элемент ищется по
    /// пути при первом обращении.
    /// </summary>
    public class Source : IComparable<Source>
    {
        private Item _item;
        private bool _resolved;

        public Source(string id, string info, float rating)
        {
            Id = id;
            Info = info;
            Rating = rating;
        }

        public string Id { get; private set; }

        public string Info { get; private set; }

        public float Rating { get; private set; }

        public Item Item
        {
            get
            {
                if (!_resolved)
                {
                    _resolved = true;
                    if (!string.IsNullOrEmpty(Id) && Common.Connection != null)
                        _item = Common.Connection.FindItem(Id);
                }
                return _item;
            }
        }

        public int CompareTo(Source other)
        {
            if (other == null) return -1;
            return other.Rating.CompareTo(Rating);
        }

        public override string ToString()
        {
            return Item != null ? Item.DisplayLabel : Id;
        }
    }
}
