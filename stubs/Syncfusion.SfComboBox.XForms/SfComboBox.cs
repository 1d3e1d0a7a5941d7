// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms, namespace Syncfusion.XForms.ComboBox):
// a drop-down over DataSource showing each item through DisplayMemberPath. SelectedItem and
// SelectedIndex follow each other; SelectionChanged is raised whenever the selected item changes.
// The text screen lists the items with GetItemTexts and picks one with Select.
using System;
using Syncfusion.Core.XForms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class SfComboBox : SelectionView
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        protected override void RaiseSelectionChanged(object item) => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
    }
}
