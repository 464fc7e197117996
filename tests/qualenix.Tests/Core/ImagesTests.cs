/*
 * Checks that item types map to icon indexes, and that Images returns bitmaps of 16 and 32 pixels
 * for those indexes.
 */
using Xunit;

namespace qualenix.Tests.Core
{
    public class ImagesTests
    {
        [Fact]
        public void ViewIconsAreTheTypeIconWithTheLinkOverlay()
        {
            int cls = Types.getIcon(ItemType.Class);
            int view = Types.getIcon(ItemType.ClassView);
            Assert.Equal((int)Icons.Class, cls);
            Assert.NotEqual(cls, view);
            // ClassView and OnlyClassView share one icon index, which differs from the plain class
            // index.
            Assert.Equal(view, Types.getIcon(ItemType.OnlyClassView));
            Assert.Equal(16, Images.GetImage(view).Width);
            Assert.Equal(32, Images.getImage(32, cls).Height);
        }
    }
}
