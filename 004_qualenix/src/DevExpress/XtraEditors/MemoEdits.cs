using System.ComponentModel;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Combo box whose text wraps like a memo (its settings: RepositoryItemMemoComboBox).
    /// </summary>
    public class MemoComboBoxEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem()
        {
            return new RepositoryItemMemoComboBox();
        }

        public override string EditorTypeName
        {
            get { return "MemoComboBoxEdit"; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemMemoComboBox Properties
        {
            get { return base.Properties as RepositoryItemMemoComboBox; }
        }
    }

    /// <summary>
    /// Date editor whose text wraps like a memo (its settings: RepositoryItemMemoDateTime).
    /// </summary>
    public class MemoDateTimeEdit : DateEdit
    {
        protected override RepositoryItem CreateRepositoryItem()
        {
            return new RepositoryItemMemoDateTime();
        }

        public override string EditorTypeName
        {
            get { return "MemoDateTimeEdit"; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemMemoDateTime Properties
        {
            get { return base.Properties as RepositoryItemMemoDateTime; }
        }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    /// <summary>
    /// Painter of MemoComboBoxEdit: the button-edit painting, with the wrapped text layout of
    /// MemoComboBoxViewInfo.
    /// </summary>
    public class MemoComboBoxPainter : ButtonEditPainter
    {
    }

    /// <summary>
    /// Painter of MemoDateTimeEdit: the button-edit painting, with the wrapped text layout of
    /// MemoDateTimeViewInfo.
    /// </summary>
    public class MemoDateTimePainter : ButtonEditPainter
    {
    }
}
