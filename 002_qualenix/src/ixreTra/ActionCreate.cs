/*
 * A creation action that has no source, only a destination under which a new item is made.
 * DestinationCompatibleTypes maps the destination's type to the item types that may be created
 * there. The part checks reject items that belong to the root or public parts. Run creates nothing
 * itself: it passes CreateStructure to the method delegate, so a caller must fill in both before
 * calling Run.
 */
using System;
using System.Windows.Forms;


namespace ixreTra
{    public class ActionCreate : Action
    {
        /// <summary>
        /// The null handed to the base constructor as the source means the action is built from the
        /// destination alone.
        /// </summary>
        public ActionCreate(qualenix.Item to)
            : base(null, to)
        {
        }

        public override qualenix.ItemType DestinationCompatibleTypes
        {
            get
            {
                // Checks for a missing destination before ItemType is read, so the result is None
                // and not a NullReferenceException.
                if (_destination == null) return qualenix.ItemType.None;
                switch (_destination.ItemType)
                {
                    case qualenix.ItemType.Developer:
                        return
                            qualenix.ItemType.Developer | qualenix.ItemType.Module | qualenix.ItemType.Solution | qualenix.ItemType.Config |
                            qualenix.ItemType.Class | qualenix.ItemType.Executable;

                    case qualenix.ItemType.Dir:
                        return
                            qualenix.ItemType.Dir | qualenix.ItemType.File;

                    case qualenix.ItemType.Object:
                    case qualenix.ItemType.Field:
                    case qualenix.ItemType.XQuery:
                        // Object, Field and XQuery destinations accept only their own type; for
                        // example, a Field destination returns Field.
                        return _destination.ItemType;

                    case qualenix.ItemType.Module:
                        return
                            qualenix.ItemType.Class | 
                            qualenix.ItemType.Executable;

                    case qualenix.ItemType.Solution:
                        return
                            qualenix.ItemType.OnlyClassView | qualenix.ItemType.Solution;

                    case qualenix.ItemType.Executable:
                        return
                            qualenix.ItemType.ClassView;

                    case qualenix.ItemType.Config:
                        return
                            qualenix.ItemType.OnlyClassView | qualenix.ItemType.DomainView | qualenix.ItemType.Solution | qualenix.ItemType.Config |
                            qualenix.ItemType.Class;

                    case qualenix.ItemType.Organization:
                        return
                            qualenix.ItemType.DomainView | qualenix.ItemType.Module | qualenix.ItemType.Solution | qualenix.ItemType.Config | qualenix.ItemType.Organization |
                            qualenix.ItemType.Class | 
                            qualenix.ItemType.Executable;

                    case qualenix.ItemType.DevPart:
                        return qualenix.ItemType.Developer;

                    case qualenix.ItemType.WorkPart:
                    case qualenix.ItemType.UsersPart:
                        return qualenix.ItemType.Organization;

                    case qualenix.ItemType.NetPart:
                    case qualenix.ItemType.Class:
                        return qualenix.ItemType.Class;

                    case qualenix.ItemType.RootPart:
                    case qualenix.ItemType.PublicPart:
                        // Root and public part items accept only three types;
                        // IsValidDestinationPart below tests the item's Part, not this type.
                        return qualenix.ItemType.Module | qualenix.ItemType.Solution | qualenix.ItemType.Class;

                    default:
                        return qualenix.ItemType.None;
                }
            }
        }

        protected override string Text
        {
            get { return "Создать"; }
        }

        public override int ImageIndex
        {
            get { return qualenix.Images.getIndex(qualenix.Icons.Plus); }
        }
        
        /// <summary>
        /// Created along with the action; Run refuses it while its IsEmpty is true.
        /// </summary>
        public qualenix.CreateItemStructure CreateStructure = new qualenix.CreateItemStructure();
        /// <summary>
        /// The delegate that does the creation; Run calls it once with CreateStructure and throws
        /// if it was never assigned.
        /// </summary>
        public CreateItemMethod method;

        public override void Run()
        {
            // The structure is checked before the delegate, so when both are missing the exception
            // about the structure is the one raised.
            if (CreateStructure.IsEmpty) 
                throw new Exception("Нет параметра создания");

            if (method == null)
                throw new Exception("Нет метода создания");

            method(CreateStructure);
        }

        #region переопределяемые методы

        protected override bool IsValidSourcePart(qualenix.Item source)
        {
            // Returns false when the source belongs to the root or public part, and true for any
            // other part.
            return source.Part.ItemType != qualenix.ItemType.RootPart
                && source.Part.ItemType != qualenix.ItemType.PublicPart;
        }

        protected override bool IsValidDestinationPart(qualenix.Item destination)
        {
            // Applies the same rule to the destination's part.
            return destination.Part.ItemType != qualenix.ItemType.RootPart
                && destination.Part.ItemType != qualenix.ItemType.PublicPart;
        }
        #endregion
    }
}
