/*
 * Calls two drop-down attribute editors the way the property grid would, through one object that
 * serves as both context and editor service. Its drop-down does nothing and its dialog returns
 * Cancel, so no pick is ever made. Each editor must therefore hand back the value it was given,
 * even one its list lacks.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using qualenix.AttributeEditors;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Lib
{
    /// <summary>The property grid's drop-down editors, called as the grid calls them.</summary>
    [Collection("Core")]
    public class AttributeEditorTests
    {
        private readonly CoreFixture core;

        public AttributeEditorTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>The grid's side of an edit: the edited item, and a drop-down the user closes without a pick.</summary>
        private sealed class Grid : ITypeDescriptorContext, IWindowsFormsEditorService, IServiceProvider
        {
            public object Instance { get; set; }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
            /// <summary>
            /// Only the editor service is served, and it is this object, so DropDownControl and
            /// ShowDialog return at once with no choice made.
            /// </summary>
            public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.Cancel; }
        }

        [Fact]
        public void AListClosedWithoutAPickKeepsAValueItDoesNotOffer()
        {
            // FormatEditor gets a field as its instance, and DomainTypeEditor gets a domain.
            var grid = new Grid { Instance = core.Clients.Fields.OfType<Field>().First() };
            Assert.Equal("dd.MM.yyyy", new FormatEditor().EditValue(grid, grid, "dd.MM.yyyy"));
            grid.Instance = core.Demo;
            Assert.Equal("BASE", new DomainTypeEditor().EditValue(grid, grid, "BASE"));
        }
    }
}
