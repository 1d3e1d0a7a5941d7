using AppCalatori.Resx;
using AppCalatori.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Intrare : ContentPage
    {
        public IntrareViewModel model { get; }

        public Intrare()
        {
            // The view model is taken from resx.viewModel, so every Intrare page shares that one
            // instance.
            model = resx.viewModel;
            InitializeComponent();
            // Bound after InitializeComponent so the XAML bindings resolve against the shared
            // model.
            this.BindingContext = model;
        }
    }
}
