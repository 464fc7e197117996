/*
 * Presents a search view made of a text box that shows a grey prompt, a search button, and a grid
 * that stays hidden until the first search. Typing recolours the box and re-enables the button
 * through SetControls. Clicking the button hands the typed text to the grid as its filter and
 * shows the grid. A row selected in the grid becomes the run context; until then the view's class
 * is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace qualenix
{
    public partial class FinderViewControl : ViewControl
    {
        #region constant

        /// <summary>
        /// The prompt is stored as the box's real text, so checks compare against it to tell the
        /// prompt apart from a query.
        /// </summary>
        private const string EMPTY_TEXT = "Введите запрос для поиска";

        #endregion

        #region private fields

        private Item runContext;

        #endregion

        #region public methods

        public override string ControlType => "Поиск";

        public override int ImageIndex => Images.GetImageIndex(Icons.Search);

        /// <summary>
        /// runContext stays null until the grid reports a selection, so Class is returned before
        /// that.
        /// </summary>
        public override Item RunContext => runContext ?? Class;

        private bool EmptyFilter => EMPTY_TEXT == tsTextBoxFind.Text;

        /// <summary>
        /// конструктор
        /// </summary>
        public FinderViewControl()
        {
            InitializeComponent();
        }


        public FinderViewControl(Control parent, Class cls): this()
        {
            Init(parent, cls);
        }
        /// <summary>
        /// инициализация
        /// </summary>
        protected override void Init(Control parent, Item runable)
        {
            base.Init(parent, runable);
            Text = @"Поиск: " + runable.Label;
            SetControls();
        }

        private void Find()
        {
            // Blank text or the prompt leaves the grid's filter unchanged and the grid hidden.
            if (string.IsNullOrEmpty(tsTextBoxFind.Text) || EmptyFilter)
                return;

            gridControl1.Filter = tsTextBoxFind.Text;

            // Class is assigned only when the grid has no context yet, so later searches keep
            // whatever context the grid already holds.
            if (gridControl1.ViewContext == null)
                gridControl1.ViewContext = Class;

            gridControl1.Show();
            tsTextBoxFind.Focus();
        }

        #endregion

        #region protected & private methods

        protected override void SetControls()
        {
            btSearch.Enabled = !EmptyFilter && !string.IsNullOrEmpty(tsTextBoxFind.Text);
            base.SetControls();
        }

        private void FinderViewControl_OnActivateControl(QualenixForm host_horm)
        {
            UpdateServicePanel(gridControl1.GridToolBar);
            UpdateToolBar(toolStripSearch);
        }

        #endregion

        #region control event

        private void gridControl1_OnChangeSelected(Item sender)
        {
            // The selected item now takes precedence over Class in RunContext; SetControls then
            // refreshes the state of the controls.
            runContext = sender;                       
            SetControls();                       
        }

        #endregion

        private void btSearch_Click(object sender, EventArgs e)
        {
            Find();
        }

        private void tsTextBoxFind_KeyUp(object sender, KeyEventArgs e)
        {

        }

        private void tsTextBoxFind_TextChanged(object sender, EventArgs e)
        {
            tsTextBoxFind.ForeColor = EmptyFilter ? Color.Gray : Color.Black;
            SetControls();
        }

        private void FinderViewControl_Load(object sender, EventArgs e)
        {
            tsTextBoxFind.Focus();
        }

        private void tsTextBoxFind_Enter(object sender, EventArgs e)
        {
            // Clearing on entry removes the prompt before typing starts; Leave restores it if the
            // box is left empty.
            if (EmptyFilter)
                tsTextBoxFind.Clear();
        }

        private void tsTextBoxFind_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tsTextBoxFind.Text))
                tsTextBoxFind.Text = EMPTY_TEXT;
        }
    }
}
