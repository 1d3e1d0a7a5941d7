/*
 * Checks the parcel form before sending. Each sender, consignee and parcel field is tested in
 * turn, its error marking is set or cleared, and the name of every empty field is added to one
 * list. If that list has entries, the user sees a single alert naming them and the method returns
 * false; otherwise it returns true. Text and numeric inputs are marked through their layouts'
 * HasError flags. The country picker and the two city-captioned location pickers are marked by
 * rewriting and recolouring their caption labels instead.
 */
using AppCalatori.Resx;
using AppCalatori.ServicesInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppCalatori.Helpers;
using Syncfusion.XForms;
using Newtonsoft.Json;

namespace AppCalatori.Coletarie
{
    public partial class AdaugaColet : ContentPage
    {
        /// <summary>
        /// Returns true only when every checked field has a value, so the caller should go on to
        /// send only on true.
        /// </summary>
        private async Task<bool> OnSend()
        {
            try
            {
                // Holds the display names of empty fields in check order (sender, consignee,
                // parcel), which is the order they appear in the alert. Every check runs even
                // after one fails, so all missing fields are flagged at once.
                List<string> listaCampuriLipsa = new List<string>();

                // IsNullOrEmpty counts whitespace-only text as filled in, so a name made only of
                // spaces passes.
                if (string.IsNullOrEmpty(entryNume.Text))
                {
                    listaCampuriLipsa.Add(AppResources.Name);
                    tilNume.HasError = true;
                }
                else
                {
                    // Clearing the flag matters on repeated calls: a field fixed since the
                    // previous attempt loses its error marking here.
                    tilNume.HasError = false;
                }

                if (string.IsNullOrEmpty(entryTelefon.Text))
                {
                    listaCampuriLipsa.Add(AppResources.Phone);
                    tilTelefon.HasError = true;
                }
                else
                {
                    tilTelefon.HasError = false;
                }

                // A SelectedIndex of -1 means nothing is picked. The caption then gets the empty
                // suffix and turns red, and the else branch restores the plain caption and blue
                // colour once a choice is made.
                if (cmbTara.SelectedIndex == -1)
                {
                    lblTara.Text = $"{AppResources.Country} ({AppResources.empty})";
                    lblTara.TextColor = Color.Red;
                    listaCampuriLipsa.Add(AppResources.Country);
                }
                else
                {
                    lblTara.Text = AppResources.Country;
                    lblTara.TextColor = Color.FromHex("#1B9CFC");
                }

                if (cmbJudet.SelectedIndex == -1)
                {
                    lblJudet.Text = $"{AppResources.City} ({AppResources.empty})";
                    lblJudet.TextColor = Color.Red;
                    listaCampuriLipsa.Add(AppResources.City);
                }
                else
                {
                    lblJudet.Text = AppResources.City;
                    lblJudet.TextColor = Color.FromHex("#1B9CFC");
                }

                if (cmbOras.SelectedIndex == -1)
                {
                    lblOras.Text = $"{AppResources.City} ({AppResources.empty})";
                    lblOras.TextColor = Color.Red;
                    listaCampuriLipsa.Add(AppResources.City);
                }
                else
                {
                    lblOras.Text = AppResources.City;
                    lblOras.TextColor = Color.FromHex("#1B9CFC");
                }

                if (string.IsNullOrEmpty(editorAdresa.Text))
                {
                    listaCampuriLipsa.Add(AppResources.Address);
                    tilAdresa.HasError = true;
                }
                else
                {
                    tilAdresa.HasError = false;
                }

                if (string.IsNullOrEmpty(entryNumeDestinatar.Text))
                {
                    // Consignee entries reuse the sender resource names with the Consignee word
                    // appended, so the alert can tell the two parties apart.
                    listaCampuriLipsa.Add($"{AppResources.Name} {AppResources.Consignee}");
                    tilNumeDestinatar.HasError = true;
                }
                else
                {
                    tilNumeDestinatar.HasError = false;
                }

                if (string.IsNullOrEmpty(entryTelefonDestinatar.Text))
                {
                    listaCampuriLipsa.Add($"{AppResources.Phone} {AppResources.Consignee}");
                    tilTelefonDestinatar.HasError = true;
                }
                else
                {
                    tilTelefonDestinatar.HasError = false;
                }

                if (cmbTaraDestinatar.SelectedIndex == -1)
                {
                    lblTaraDestinatar.Text = $"{AppResources.Country} ({AppResources.empty})";
                    lblTaraDestinatar.TextColor = Color.Red;
                    listaCampuriLipsa.Add($"{AppResources.Country} {AppResources.Consignee}");
                }
                else
                {
                    lblTaraDestinatar.Text = AppResources.Country;
                    lblTaraDestinatar.TextColor = Color.FromHex("#1B9CFC");
                }

                if (cmbJudetDestinatar.SelectedIndex == -1)
                {
                    lblJudetDestinatar.Text = $"{AppResources.City} ({AppResources.empty})";
                    lblJudetDestinatar.TextColor = Color.Red;
                    listaCampuriLipsa.Add($"{AppResources.City} {AppResources.Consignee}");
                }
                else
                {
                    lblJudetDestinatar.Text = AppResources.City;
                    lblJudetDestinatar.TextColor = Color.FromHex("#1B9CFC");
                }

                if (cmbOrasDestinatar.SelectedIndex == -1)
                {
                    lblOrasDestinatar.Text = $"{AppResources.City} ({AppResources.empty})";
                    lblOrasDestinatar.TextColor = Color.Red;
                    listaCampuriLipsa.Add($"{AppResources.City} {AppResources.Consignee}");
                }
                else
                {
                    lblOrasDestinatar.Text = AppResources.City;
                    lblOrasDestinatar.TextColor = Color.FromHex("#1B9CFC");
                }

                if (string.IsNullOrEmpty(editorAdresaDestinatar.Text))
                {
                    listaCampuriLipsa.Add($"{AppResources.Address} {AppResources.Consignee}");
                    tilAdresaDestinatar.HasError = true;
                }
                else
                {
                    tilAdresaDestinatar.HasError = false;
                }

                if (string.IsNullOrEmpty(editorContinut.Text))
                {
                    listaCampuriLipsa.Add(AppResources.Content);
                    tilContinut.HasError = true;
                }
                else
                {
                    tilContinut.HasError = false;
                }

                // Numeric inputs are checked for a null Value rather than for text. A value of
                // zero is not null, so it counts as filled.
                if (entryBucati.Value == null)
                {
                    listaCampuriLipsa.Add(AppResources.Pices);
                    tilBucati.HasError = true;
                }
                else
                {
                    tilBucati.HasError = false;
                }

                if (entryGreutate.Value == null)
                {
                    listaCampuriLipsa.Add(AppResources.Weight);
                    tilGreutate.HasError = true;
                }
                else
                {
                    tilGreutate.HasError = false;
                }

                // The type, currency and company pickers use their layouts' HasError like the text
                // fields, not the label recolouring used by the location pickers.
                if (cmbTip.SelectedIndex == -1)
                {
                    listaCampuriLipsa.Add(AppResources.Type);
                    tilTip.HasError = true;
                }
                else
                {
                    tilTip.HasError = false;
                }

                if (cmbMoneda.SelectedIndex == -1)
                {
                    listaCampuriLipsa.Add(AppResources.Currency);
                    tilMoneda.HasError = true;
                }
                else
                {
                    tilMoneda.HasError = false;
                }

                if (cmbFirma.SelectedIndex == -1)
                {
                    listaCampuriLipsa.Add(AppResources.Company);
                    tilFirma.HasError = true;
                }
                else
                {
                    tilFirma.HasError = false;
                }

                // Example: with only name and phone empty, the message becomes the Fields
                // resource, a space, "Name, Phone", a space and the notcompleted resource.
                if (listaCampuriLipsa.Count() > 0)
                {
                    string mesajCampuriLipsa = AppResources.Fields + " ";
                    int i = 0;
                    while (i < listaCampuriLipsa.Count())
                    {
                        // The last item gets no trailing separator, so a comma and space appear
                        // only between entries.
                        if(i == listaCampuriLipsa.Count()-1)
                        {
                            mesajCampuriLipsa += listaCampuriLipsa[i];
                        }
                        else
                        {
                            mesajCampuriLipsa += listaCampuriLipsa[i] + ", ";
                        }
                        
                        i++;
                    }
                    mesajCampuriLipsa += " " + AppResources.notcompleted;
                    // The alert is awaited, so false is returned only after the user dismisses it.
                    await DisplayAlert(AppResources.Error, mesajCampuriLipsa, "OK");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from reading a control or from showing the alert, ends
                // validation with false and shows the user no message.
                return false;
            }
        }
    }
}
