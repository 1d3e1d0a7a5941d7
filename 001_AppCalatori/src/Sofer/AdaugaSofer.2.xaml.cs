using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppCalatori.Api.Nomenclatoare;
using AppCalatori.Api.Sofer;
using AppCalatori.Helpers;
using AppCalatori.Models;
using AppCalatori.Resx;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Sofer {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaugaSofer : ContentPage {
        public AdaugaSofer() => InitializeComponent();


        private void ScaneazaFP( object sender, EventArgs e ) => ScanFP();
        
        /// <summary>
        /// Scaneaza barcode-urile pentru a adauga un sofer
        /// </summary>
        private async Task ScanFP() {
            AdaugaSoferProg scanPageNew = new AdaugaSoferProg();
            await Navigation.PushAsync(scanPageNew);
        }


        private async void ManualFP( object sender, EventArgs e ) => await FolosestePersoaneAsync();
        
        
        /// <summary>
        /// Introduce datele persoanelor in mod manual pentru a adauga sofer
        /// </summary>
        private async Task FolosestePersoaneAsync() {
            AdaugaSoferProg scanPageManual = new AdaugaSoferProg( true );
            await Navigation.PushAsync(scanPageManual);
        }

        
        private void TextChanged( object sender, Xamarin.Forms.TextChangedEventArgs e ) {
            string searchText = entrySearch.Text.Trim();

            bool daNumar = Int32.TryParse(searchText, out int searchNumarInt);
            Regex rgx = new Regex(@"^[0-9]{13}$");
            bool daCnp = rgx.IsMatch(searchText);
            
            // Branch order matters: any non-numeric text of 3+ chars is searched by name; the
            // search runs over the current ItemsSource, so each keystroke narrows the previous
            // result.
            if (searchText.Length >= 3 && !daNumar) {
                listSoferi.ItemsSource = textesc.Searching<SoferPersInfo>(listSoferi.ItemsSource as List<SoferPersInfo>, searchText);
            } else if (searchText.Length == 4 && daNumar) {
                listSoferi.ItemsSource = soferi.FilterListByCnpSfLocal(tabel, searchText);
            } else if (daCnp) {
                listSoferi.ItemsSource = soferi.FilterListByCnpSfLocal(tabel, searchText);
            } else if (searchText.Length == 0 && listSoferi.ItemsSource is null) {
                listSoferi.ItemsSource = Adauga_el.ListaSoferiAdaugati; 
            }
        }


        private void ScrollStateChanged( object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e ) {
            if (e.ScrollState == ScrollState.Fling) {
                if (e.Direction == TouchDirection.Up) {
                    // The flag makes a run of flings in the same direction hide or show the
                    // buttons only once.
                    if (_ScrolledDownRemoveButtons == false) {
                        _ScrolledDownRemoveButtons = true;
                        // Which buttons toggle depends on the last layout loaded; any other state
                        // leaves the buttons as they are.
                        if (pageLastLoaded == PageLoaded.WithBottomButtons)
                            RemoveBottomButtons(_soferActiv);
                        else if (pageLastLoaded == PageLoaded.TopButtons)
                            RemoveTopButtons();
                    }
                } else if (e.Direction == TouchDirection.Down) {
                    if (_ScrolledDownRemoveButtons == true) {
                        _ScrolledDownRemoveButtons = false;
                        if (pageLastLoaded == PageLoaded.WithBottomButtons)
                            AddBottomButtons(_soferActiv);
                        else if (pageLastLoaded == PageLoaded.TopButtons)
                            AddTopButtons();
                    }
                }
            }
        }
    }
}
