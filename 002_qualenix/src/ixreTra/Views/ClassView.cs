/*
 * Base for class views. It adds a source item, which is null here, plus hide, access and removed
 * flags that subclasses back with link attributes, and it resolves class paths through FindClass.
 */
using System.ComponentModel;
using qualenix;
using telveTor;

namespace ixreTra.Views
{
    public class ClassView : Class
    {
        public virtual StructureItem Source
        {
            get { return null; }
        }

        [DisplayName(@"Скрывать")]
        public virtual bool Hide { get; set; }
        [DisplayName(@"Права доступа")]
        [Category(@"Безопасность")]
        public virtual AccessLevel Access { get; set; }
        public virtual bool Removed { get; set; }

        public override Class GetClass(string path)
        {
            return FindClass(path);
        }
        public override Class GetClass(string path, bool anywhere)
        {
            return FindClass(path, anywhere);
        }
    }
}
