/*
 * Main page whose layout InitializeComponent loads from the page's XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
