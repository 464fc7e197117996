/*
 * Drives text, check and combo editors, and an editor made from a combo repository item, in code
 * with no form shown. It checks that EditValue and the visible state follow each other both ways.
 * One test counts EditValueChanged raises. The other checks that handlers attached to the
 * repository item receive the created editor as sender.
 */
using System;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>The editors' rule the forms rest on: EditValue is what the control shows, both ways, and EditValueChanged tells of each change.</summary>
    public class EditValueTests
    {
        [Fact]
        public void EditValueIsShownAndReadBackWithEachChangeReported()
        {
            var text = new TextEdit();
            int changes = 0;
            text.EditValueChanged += delegate { changes++; };
            text.EditValue = "from code";
            Assert.Equal("from code", text.Text);
            text.Text = "typed";
            Assert.Equal("typed", text.EditValue);
            // There are two raises, one from setting EditValue in code and one from setting Text,
            // so the event fires for either path.
            Assert.Equal(2, changes);

            var check = new CheckEdit();
            check.Properties.ValueChecked = "1";
            check.Properties.ValueUnchecked = "0";
            check.EditValue = "1";
            Assert.True(check.Checked);
            check.Checked = false;
            Assert.Equal("0", check.EditValue);

            var combo = new ComboBoxEdit();
            combo.Properties.Items.AddRange(new object[] { "a", "b" });
            combo.EditValue = "b";
            Assert.Equal(1, combo.SelectedIndex);
            // Clearing the selection clears the value too, so a null EditValue means no item is
            // chosen.
            combo.SelectedItem = null;
            Assert.Null(combo.EditValue);
        }

        [Fact]
        public void EditorBuiltFromARepositoryItemRaisesTheItemsEvents()
        {
            var item = new RepositoryItemComboBox();
            item.Items.Add("x");
            object sender = null;
            item.SelectedValueChanged += (s, e) => sender = s;
            BaseEdit edit = item.CreateEditor();
            edit.EditValue = "x";
            Assert.IsType<ComboBoxEdit>(edit);
            Assert.Same(edit, sender);
            Assert.Same(edit, item.OwnerEdit);
        }
    }
}
