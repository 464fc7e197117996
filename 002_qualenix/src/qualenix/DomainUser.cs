/*
 * Domain subtype for user domains, with a fixed type label, dark-blue text and an icon chosen from
 * the root class or from the kinds of its child domains.
 */
using System;
using System.Drawing;
using talriZa;

namespace qualenix {

    public class DomainUser : StorageDomain {

        public override String TypeLabel {
            get {
                return "Домен пользователя";
            }
        }

        public override ItemType ItemType {
            get {
                return ItemType.DomainUser;
            }
        }

        public override int ImageIndex {
            get {
                // The root class icon wins. Otherwise a users-and-tool image is used when some
                // direct child is exactly a DomainUser, and the single-user icon when none is. It
                // is recomputed on every read.
                if (Class != null && Class.Icon != null)
                    return Class.ImageIndex;
                return HasDomainsByThisType ? Images.GetImageIndex(new[] { Icons.Users, Icons.Tool }) : Images.GetImageIndex(Icons.User);
            }
        }

        public override Color ForeColor {
            get {
                return Color.DarkBlue;
            }
        }

        public DomainUser(QUALENIXDomain d, Item own) : base(d, own) {
        }
    }

}
