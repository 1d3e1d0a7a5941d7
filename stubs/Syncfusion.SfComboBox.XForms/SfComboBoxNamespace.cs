// Stand-in for the Syncfusion.SfComboBox.XForms namespace of Syncfusion's combo box assembly: the app only
// imports it (Coletarie/Adauga/Destinatar.xaml.cs has `using Syncfusion.SfComboBox.XForms;`) and uses none of its
// members, so this empty type just makes the namespace exist.
namespace Syncfusion.SfComboBox.XForms
{
    public static class SfComboBoxNamespace
    {
    }
}
