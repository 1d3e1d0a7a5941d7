/*
 * Shows in the page title how long the current driver has been driving for the trip sheet in
 * foiParcurs. ShowTime loads that sheet's driving records and drivers from the local database and
 * pairs them by CNP. It then queues title changes on the main thread, and colours the navigation
 * bar text once a stint passes five hours. Any exception is swallowed.
 */
using AppCalatori.Helpers;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Sofer
{
    public partial class AdaugaSofer : ContentPage
    {
        private async Task ShowTime() {


            try
            {
                double totalSecounds=0;
        
                var condusList = await App.databaseLocal.GetCondusByFP(foiParcurs.NrFP);
            
                var soferList = await App.databaseLocal.GetSoferiByFP(foiParcurs.NrFP);






                // With no driving records, the title shows the travellers label and sheet number
                // instead.
                if (condusList.Count == 0)
                {


                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Title = Resx.AppResources.Travellers + ": " + foiParcurs.NrFP;
                    });
                }



                // Each matched record sets the title again, so the last match in the list is what
                // stays.
                foreach (var oneData in condusList)
                {


                    var sofer = soferList.Where(rs => rs.CNP == oneData.SoferCNP).FirstOrDefault();

                    if (sofer != null)
                    {
                        totalSecounds = (DateTime.UtcNow - oneData.StartDrive).TotalSeconds;
                        Device.BeginInvokeOnMainThread(() =>
                        {


                            if (sofer.Nume != null)
                            {


                                TimeSpan t = TimeSpan.FromSeconds(totalSecounds);

                                // Long names keep only their first 13 characters, so a
                                // 20-character name loses 7.
                                int lenStr = Math.Min(sofer.Nume.Length, 13);

                            // The hh format shows only the hours part of the time, without days,
                            // so 25 hours reads 01:00:00.
                            this.Title = sofer.Nume.Substring(0, lenStr) + " " + t.ToString(@"hh\:mm\:ss");

                                // Past five hours the bar text is red while runtimer is set and
                                // white otherwise; below five hours the colour is left as it is.
                                if (t.TotalHours > 5)
                                {
                                    if (runtimer)
                                    {
                                        ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Red;
                                    }
                                    else
                                    {
                                        ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                                    }
                                }


                            }


                        });

                    }

                }
            }
            catch
            {

            }
        }
    }
}
