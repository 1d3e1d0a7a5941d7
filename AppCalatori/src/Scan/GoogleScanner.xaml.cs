/*
 * Camera page that reads barcodes in six formats and hands the values to the rest of the app
 * through shared state in Constants. In continuous mode each detection adds new values to the
 * shared Constants.ScannedBarcode collection shown in the on-page list. Otherwise one value is
 * stored in Constants.BarcodeScanned and the page pops itself. Buttons toggle the torch, the
 * camera facing and scanning.
 */
using System;
using System.Linq;
using AppCalatori.Helpers;
using AppCalatori.Resx;
using GoogleVisionBarCodeScanner;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Scan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleScanner : ContentPage
    {
        public GoogleScanner()
        {
            InitializeComponent();
            Methods.SetSupportBarcodeFormat(BarcodeFormats.Code128 | BarcodeFormats.Code39 | BarcodeFormats.CodaBar | BarcodeFormats.Ean13 | BarcodeFormats.Itf | BarcodeFormats.QRCode);

            this.On<iOS>().SetUseSafeArea(true);
            // The list is bound to the shared collection, so codes added before this page opened
            // are shown too.
            if (Constants.ContinueScanning)
            {
                listCodeScanned.IsVisible = true;
                listCodeScanned.ItemsSource = Constants.ScannedBarcode;
            }
        }

        void CameraView_OnDetected(object sender, OnDetectedEventArg e)
        {
            var barcodeList = e.BarcodeResults;
            // The beep, alert, list update and navigation run on the main thread, whatever thread
            // raised the event.
            Device.BeginInvokeOnMainThread(async () => 
            {
                try
                {
                    DependencyService.Get<IFileHelper>().PlayAudioFile("beep-03.mp3");
                    Vibration.Vibrate(200);
                    if (Constants.ContinueScanning)
                    {
                        foreach (var oneData in barcodeList)
                        {
                            // Values already in the list are skipped, so scanning the same label
                            // twice leaves one entry.
                            if (Constants.ScannedBarcode.Where(rs => rs == oneData.DisplayValue).FirstOrDefault() == null)
                            {
                                Constants.ScannedBarcode.Add(oneData.DisplayValue);
                            }
                        }
                        listCodeScanned.ItemsSource = Constants.ScannedBarcode;
                        // Scanning is set back on so the camera keeps reading after each batch.
                        cameraScanner.IsScanning = true;
                    }
                    else
                    {
                        // If one frame holds several codes, only the last one is returned to the
                        // caller.
                        Constants.BarcodeScanned.BarcodeResult = barcodeList.LastOrDefault().DisplayValue;
                        await Navigation.PopAsync();
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResources.Error, ex.Message, "OK");
                }
            });
        }

        void FlashlisghtClicked(object sender, EventArgs e)
        {
            cameraScanner.TorchOn = !cameraScanner.TorchOn;
        }

        void SwitchCamera(object sender, EventArgs e)
        {
            cameraScanner.CameraFacing = cameraScanner.CameraFacing == CameraFacing.Back ? CameraFacing.Front : CameraFacing.Back;
        }

        void CancelScanning(object sender, EventArgs e)
        {
            // Pauses or resumes scanning without leaving the page.
            cameraScanner.IsScanning = !cameraScanner.IsScanning;
        }
    }
}
