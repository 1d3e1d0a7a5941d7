using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using SdkApi.Core.Interfaces;
using SQLite;
using AppCalatori.Helpers.Controlers;
using SdkApi.Models.Models.Incarcare;
using System.Linq;
using SdkApi.Models.Models.Conexiune;
using AppCalatori.Main.Driver;
using SdkApi.Models.Models;
using AppCalatori.Helpers.Interfaces.IData;
using Newtonsoft.Json;
using System.Threading.Tasks;
using BarcodeScanner.XF;
using AppCalatori.Main.Livrare;
using SdkApi.Models.Models.Handshake;
using AppCalatori.Api;
using SdkApi.Models.Models.TransferStations;
using SdkApi.Models.Enum;
using AppCalatori.Helpers.Consts;
using AppCalatori.Resx;

namespace AppCalatori.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoiParcursPage : ContentPage
    {
        private CerereTransfer cerereTransfer;
        public FoiParcursPage()
        {
            InitializeComponent();
            // The held transfer request is read once when the page is created.
            cerereTransfer = (CerereTransfer)App.CerereTransferSenatura;
            ListFoiParcurs = new List<FoiParcurs>();
            FoiParcursList = new List<Incarcare>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // While a warning dialog from an earlier load is open, appearing again does not start
            // another load or add subscriptions.
            if (App.AlertVisible)
                return;
            this.LoadData();
            // A ReloadData broadcast reloads everything from the network.
            MessagingCenter.Subscribe<AlarmManagerBroadReceiver>(this, Constants.ReloadData, (s) =>
            {
                    this.LoadData();
            });
            // Finishing a transfer station only rebinds the current list and does not refetch it.
            MessagingCenter.Subscribe<Messages>(this, Constants.FinalizeTransferStation, (s) =>
            {
                ViewFP();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #region Events

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filtering narrows the current ListFoiParcurs, not the full set. An empty search
            // matches nothing and hides the list, and rows still being edited are always dropped.
            ListFoiParcurs = ListFoiParcurs.Where(x => !x.IsBeingEdited).Where(x => (!string.IsNullOrEmpty(SearchBy) && x.Awb.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.Client.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.InfoFilter.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.RefClientLivrare.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.DateAdresa.InfoAdrese.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.Hour.TinereData.Contains(SearchBy)) ||
                  (!string.IsNullOrEmpty(SearchBy) && x.Hour.NumeCurier.Contains(SearchBy))).ToList();
            // The list is hidden when no row matches.
            if (ListFoiParcurs != null && ListFoiParcurs.Count > 0)
            {
                listFoiParcurs.IsVisible = true;
            }
            else
            {
                listFoiParcurs.IsVisible = false;
            }
        }

        protected async void ManualFP(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ScanAndVerify());
        }


        protected async void ScaneazaFP(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ScanAndVerify());
        }

        protected async void ViewFPDetails(object sender, Syncfusion.ListView.XForms.ItemDoubleTappedEventArgs e)
        {
            var foiParcurs = (FoiParcurs)e.ItemData;
            // Pickups open CamerePage and deliveries open CamereLivrare.
            if (foiParcurs.PickUpBool)
            {
                await Navigation.PushModalAsync(new CamerePage(foiParcurs));
            }
            else
            {
                await Navigation.PushModalAsync(new CamereLivrare(foiParcurs));
            }
        }

        public void SwipeStartedList(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Scrolling and long press are disabled while a swipe is in progress so the gesture is
            // not taken over.
            listFoiParcurs.IsLongPressEnabled = false;
            listFoiParcurs.IsScrollingEnabled = false;
        }


        public void SwipeEndedList(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            listFoiParcurs.IsLongPressEnabled = true;
            listFoiParcurs.IsScrollingEnabled = true;

            // A swipe that stays within the offset keeps its template open. Anything beyond the
            // offset is reset.
            if (e.SwipeOffset <= listFoiParcurs.SwipeOffset && e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Left)
            {
            }
            else if (e.SwipeOffset <= listFoiParcurs.SwipeOffset && e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right)
            {
            }
            else
            {
                listFoiParcurs.ResetSwipe();
            }
        }

        #endregion

        #region Gets
        private async void LoadData()
        {
            try
            {
                ListFoiParcurs = new List<FoiParcurs>();
                FoiParcursList = new List<Incarcare>();

                // Connectivity is read once for both network blocks. The station upload and the
                // address upload check it again at their own call.
                var connectionAvaible = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet ;                
                if (connectionAvaible)
                {
                    SdkApi.Models.Models.Base.ResponseBase response = null;
                    bool i;
                    // GetFlota is called again until a response reports Success. Every pass
                    // appends its rows to ListFoiParcurs, so rows from earlier passes stay in the
                    // list.
                    for (i = false; i==false; i = response.Success)
                    {
                        var apiConnection = new AppCalatori.Api.Api();
                        response = await apiConnection.GetFlota(Messages.GetHeader());
                        foreach (var item in response.Data as List<FoiParcurs>)
                        {
                            ListFoiParcurs.Add(item);
                        }

                        // If the first sheet has no AWB ids, a second GetFlota result is appended
                        // in the same pass. The list then holds both results.
                        if (ListFoiParcurs.Count > 0 && !ListFoiParcurs[0].IdsAwbs.Any())
                        {
                            response = await apiConnection.GetFlota(Messages.GetHeader());
                            foreach (var item in response.Data as List<FoiParcurs>)
                            {
                                ListFoiParcurs.Add(item);
                            }
                        }                            
                    }

                    // DoneStart is sent once the sheet fetch has finished.
                    MessagingCenter.Send(this, Constants.DoneStart);
                    //pentru broadcast - click on notification - start map                    
                    if (ListFoiParcurs.Count > 0)
                    {
                        if (App.MapDriverStartStop != null)
                        {
                            // When a notification asked to start the map for this board and route
                            // and it has not started yet, the map opens for the first matching
                            // sheet.
                            var mapStart = ListFoiParcurs.Where(x => x.CodBord == App.MapDriverStartStop.CodBord &&
                               x.NrRuta == App.MapDriverStartStop.NrRuta && App.MapDriverStartStop.Started == false);
                            if (mapStart.Any())
                            {
                                if (App.CerereTransferSenatura == null)
                                {
                                    await Navigation.PushModalAsync(new DriverMap(mapStart.FirstOrDefault().IdsAwbs.FirstOrDefault())
                                    { BindingContext = mapStart.FirstOrDefault() });
                                    // Marking the map as started prevents it from opening again on
                                    // a later reload.
                                    App.MapDriverStartStop.Started = true;
                                }
                                else
                                {
                                    // With a transfer request held, the list is shown instead of
                                    // the map.
                                    ViewFP();
                                }
                            }
                        }
                    }
                }
                else
                {
                    var result = await UserDialogs.Instance.ConfirmAsync(AppResources.Text_NoIntAlarm, AppResources.Title_Warning, AppResources.Button_Ok,
                         AppResources.Button_Cancel);
                    // Cancelling the offline warning closes this modal page.
                    if (!result)
                        await Navigation.PopModalAsync();
                }
                         
                         
                
                // The alert flag is reset so later loads are not blocked.
                App.AlertVisible = false;
                
                LoadAdrese();
                // The removal below runs only when at least one incomplete address row still lacks
                // DateAdresa.
                var adrese = FoiParcursList.Where(x => x.Type == SdkApi.Models.Enum.TypeEnum.Adresa &&
                   x.DateAdresa == null && x.IsCompleted == false).ToList();
                if (adrese != null && adrese.Count > 0)
                {
                    foreach (var foiParcurs in FoiParcursList)
                    {
                        if (foiParcurs.DateAdresa == null && foiParcurs.Type == SdkApi.Models.Enum.TypeEnum.Adresa)
                        {
                            FoiParcursList.Remove(foiParcurs);
                            // Removing from FoiParcursList inside its own foreach would invalidate
                            // the enumerator, so the loop stops after the first removal. Each call
                            // drops at most one address row that has no DateAdresa.
                            break;
                        }
                    }
                }

                SdkApi.Models.Models.Base.ResponseBase responseTransfer = null;
                SdkApi.Models.Models.Base.ResponseBase responseListTransfer = null;
                SdkApi.Models.Models.Base.ResponseBase responsFP = null;
                SdkApi.Models.Models.Base.ResponseBase responseAtributeAwb = null;

                var lst = new List<string>();
                if (connectionAvaible)
                {
                    var apiConnection = new AppCalatori.Api.Api();                    
                    responseTransfer = await apiConnection.GetCerereTransfer(Messages.GetHeader());
                    if (responseTransfer.Success)
                    {
                        CerereTransfer cerereTransfer = null;
                        if(responseTransfer.Data != null)
                        {
                            cerereTransfer = (CerereTransfer)responseTransfer.Data; 
                            if (cerereTransfer != null && App.CerereTransferSenatura == null)
                            {
                                foreach (var item in cerereTransfer.TransferType.IdsAwb)
                                {
                                    lst.Add(item);
                                }

                                if (cerereTransfer.TransferType.Type == TransferTypeEnum.PickupAndTransfer)
                                {
                                    try
                                    {
                                        responseListTransfer = await apiConnection.GetAwbIdFlota(lst, Messages.GetHeader());
                                        if (responseListTransfer.Success)
                                        {
                                            foreach (var foiParcurs in ListFoiParcurs)
                                            {
                                                if (foiParcurs.IdsAwbs.Any())
                                                {
                                                    if (lst.Contains(foiParcurs.IdsAwbs[0]))
                                                    {
                                                        // Once a transfer AWB already appears in today's
                                                        // sheets, the held request and its saved notes are
                                                        // cleared.
                                                        App.CerereTransferSenatura = null;
                                                        App.MapTransferStart = null;
                                                        Preferences.Set(Constants.LocalareNoteTransferStaion, string.Empty);
                                                        Preferences.Set(Constants.BordNoteTransferStaion, string.Empty);
                                                        Preferences.Set(Constants.NumeGrupNoteTransferStaion, string.Empty);
                                                        Preferences.Set(Constants.IdGrupNoteTransferStaion, string.Empty);
                                                        Preferences.Set(Constants.IdMainTransfer, string.Empty);
                                                    }                                                        
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }                   
                                
                            }
                            else if (cerereTransfer != null && App.CerereTransferSenatura != null && App.CerereTransferSenatura.TransferType.Type == TransferTypeEnum.PickupAndTransfer
                                && App.ListTransferState != null && App.ListTransferState.Count == 0)
                            {
                                // A held pickup-and-transfer request with no station state left is
                                // discarded together with its saved notes.
                                App.ListTransferState = new List<Senatura>();
                                App.ListTransferStateFinal = new List<Senatura>();
                                App.MapTransferStart = null;
                                App.ListNoScanRetained = new List<Pachet>();
                                App.CerereTransferSenatura = null;
                                App.MapTransferStart = null;
                                Preferences.Set(Constants.LocalareNoteTransferStaion, string.Empty);
                                Preferences.Set(Constants.BordNoteTransferStaion, string.Empty);
                                Preferences.Set(Constants.NumeGrupNoteTransferStaion, string.Empty);
                                Preferences.Set(Constants.IdGrupNoteTransferStaion, string.Empty);
                                Preferences.Set(Constants.IdMainTransfer, string.Empty);
                            }
                        }
                        else
                        {
                            // When the server reports no transfer request, all local transfer
                            // state and saved notes are reset.
                            App.ListTransferState = new List<Senatura>();
                            App.ListTransferStateFinal = new List<Senatura>();
                            App.MapTransferStart = null;
                            App.ListNoScanRetained = new List<Pachet>();
                            App.CerereTransferSenatura = null;
                            App.MapTransferStart = null;
                            Preferences.Set(Constants.LocalareNoteTransferStaion, string.Empty);
                            Preferences.Set(Constants.BordNoteTransferStaion, string.Empty);
                            Preferences.Set(Constants.NumeGrupNoteTransferStaion, string.Empty);
                            Preferences.Set(Constants.IdGrupNoteTransferStaion, string.Empty);
                            Preferences.Set(Constants.IdMainTransfer, string.Empty);
                        }
                    }
                    else
                    {
                        var result = await UserDialogs.Instance.ConfirmAsync(AppResources.Text_GetGetCerereTransferPBFailed,
                            AppResources.Title_Warning, AppResources.Button_Retry, AppResources.Button_Cancel);
                        // A retry only refreshes responseTransfer, which is read again later when
                        // address rows are built.
                        if (result)
                            responseTransfer = await apiConnection.GetCerereTransfer(Messages.GetHeader());
                        else
                            responseTransfer = null;
                    }
                }                
                else
                {
                    var result = await UserDialogs.Instance.ConfirmAsync(AppResources.Text_NoIntCCTransfer,
                        AppResources.Title_Warning, AppResources.Button_Retry, AppResources.Button_Cancel);
                    if (result)
                        responseTransfer = await new AppCalatori.Api.Api().GetCerereTransfer(Messages.GetHeader());
                    else
                        responseTransfer = null;

                }                

                // When the current transfer state belongs to a request already in lst, the stored
                // stations are not re-sent.
                if (App.ListTransferState != null && App.ListTransferState.Count > 0 && lst.Contains(App.ListTransferState[0].IdCursa))
                {}
                else
                {
                    try
                    {
                        var trasnfer = new SdkApi.Models.Models.Base.ResponseBaseSql();
                        var localStation = new SdkApi.Models.Models.Base.ResponseBaseSql();
                        var listForTranferManifest = new List<object>();
                        if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                        {
                            // Stations left over from earlier sessions are uploaded before the
                            // saved ones are read.
                            await RestApiConnect.UploadTransferLeft(listForTranferManifest);
                        }

                        {
                            // The transfer station query reads saved stations marked "true"
                            // through the local database.
                            trasnfer = await DataBase.SelecttransferStation("100", "1", "true");
                            var chartRequestlocalItems = trasnfer.Data.ToList<object>();

                            foreach (var item in chartRequestlocalItems)
                            {
                                var incarcareTransfer = (TransferManifest)item;
                                listForTranferManifest.Add(incarcareTransfer);
                            }
                        }

                        foreach (var item in listForTranferManifest)
                        {
                            var incarcareTransfer = (TransferManifest)item;
                            // Before each station is reported, its board, route and courier are
                            // overwritten with the logged-in user's values. IdCourier falls back
                            // to the API user's id when it is null.
                            incarcareTransfer.CodBord = App.ApiUser.CodBord;
                            incarcareTransfer.NrRuta = App.ApiUser.Ruta;
                            incarcareTransfer.IdCurier = App.User.IdCourier ?? App.ApiUser.IdCurier;

                            // The local station is looked up by the manifest's IdTransfer.
                            localStation = await DataBase.SelectlocalTransferStation("100", "1"
                                    , incarcareTransfer.IdTransfer);

                            Senatura senatura = null;
                            List<string> listLocal = null;
                            // Only stations flagged as synchronized from the app are reported. A
                            // saved local station row takes priority, and the transfer manifest's
                            // first row is used only when no local row exists.
                            if (incarcareTransfer.SynchronizedFromApp == "true")
                            {
                                if (localStation.Data?.ToList().Count > 0)
                                {
                                    var listLocalStation = localStation.Data?.ToList();
                                    senatura = new Senatura
                                    {
                                        IdGrup = ((LocalStation)listLocalStation[0]).IdGrup,
                                        TimeClose = ((LocalStation)listLocalStation[0]).TimeClose,
                                        Gen = ((LocalStation)listLocalStation[0]).Gen,
                                        Awb = ((LocalStation)listLocalStation[0]).Awb,
                                        CodBord = incarcareTransfer.CodBord,
                                        NrRuta = incarcareTransfer.NrRuta,
                                        Masa = ((LocalStation)listLocalStation[0]).Weight,
                                        NrBucati = ((LocalStation)listLocalStation[0]).NrBucati,
                                        IdCursa = ((LocalStation)listLocalStation[0]).IdCursa,
                                        StatusLivrare = ((LocalStation)listLocalStation[0]).StatusLivrare,
                                        IdCurier = incarcareTransfer.IdCurier,
                                        Date = ((LocalStation)listLocalStation[0]).Date,
                                        TimeOpen = ((LocalStation)listLocalStation[0]).TimeOpen,
                                        Observatii = ((LocalStation)listLocalStation[0]).Observatii,
                                        ObservatiiRecipient = ((LocalStation)listLocalStation[0]).ObservatiiRecipient,
                                        Client = ((LocalStation)listLocalStation[0]).Client,
                                        DestinatiaFinala = ((LocalStation)listLocalStation[0]).DestinatiaFinala,
                                        Magazin = ((LocalStation)listLocalStation[0]).Magazin,
                                        TimeFinish = ((LocalStation)listLocalStation[0]).TimeFinish,
                                        TimeStart = ((LocalStation)listLocalStation[0]).TimeStart,
                                    };
                                    responseAtributeAwb = await new AppCalatori.Api.Api().SaveAtributeAwbStatus(senatura, AtributeAwb.TransState,
                                        ((LocalStation)listLocalStation[0]).DestinatiaFinala, Messages.GetHeader());
                                }
                                else if (trasnfer.Data?.ToList().Count > 0)
                                {
                                    var listTransfer = trasnfer.Data?.ToList();
                                    // NrBucati holds comma-separated parcels, so "3,5" becomes
                                    // ["3","5"]. A master manifest uses ListOfParcels instead, and
                                    // the result is stored as a JSON array string.
                                    listLocal = ((TransferManifest)listTransfer[0]).NrBucati.Split(',').ToList();
                                    if (((TransferManifest)listTransfer[0]).Master)
                                    {
                                        listLocal = ((TransferManifest)listTransfer[0]).ListOfParcels;
                                    }
                                    senatura = new Senatura
                                    {
                                        IdGrup = ((TransferManifest)listTransfer[0]).IdGroup.ToString(),
                                        TimeClose = ((TransferManifest)listTransfer[0]).TimeClose.ToString(),
                                        Gen = ((TransferManifest)listTransfer[0]).IdTransfer,
                                        Awb = ((TransferManifest)listTransfer[0]).IdTransfer,
                                        CodBord = incarcareTransfer.CodBord,
                                        NrRuta = incarcareTransfer.NrRuta,
                                        Masa = ((TransferManifest)listTransfer[0]).Weight.ToString(),
                                        NrBucati = JsonConvert.SerializeObject(listLocal),
                                        IdCursa = ((TransferManifest)listTransfer[0]).RequestId,
                                        StatusLivrare = AtributeAwb.TransState,
                                        IdCurier = incarcareTransfer.IdCurier,
                                        Date = ((TransferManifest)listTransfer[0]).Date,
                                        TimeOpen = ((TransferManifest)listTransfer[0]).TimeOpen.ToString(),
                                        Observatii = ((TransferManifest)listTransfer[0]).ClientObs,
                                        ObservatiiRecipient = ((TransferManifest)listTransfer[0]).ObservatiiRecipient,
                                        Client = ((TransferManifest)listTransfer[0]).Client,
                                        DestinatiaFinala = ((TransferManifest)listTransfer[0]).TransferTo,
                                        Magazin = ((TransferManifest)listTransfer[0]).Store.ToString(),
                                        TimeFinish = ((TransferManifest)listTransfer[0]).TimeOpen.ToString(),
                                        TimeStart = ((TransferManifest)listTransfer[0]).TimeStart,
                                    };
                                    responseAtributeAwb = await new AppCalatori.Api.Api().SaveAtributeAwbStatus(senatura, AtributeAwb.TransState,
                                        ((TransferManifest)listTransfer[0]).TransferTo, Messages.GetHeader());

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reporting stations ends LoadData here, before the
                        // sheet list is fetched.
                        return;
                    }
                }


                if (connectionAvaible)
                {
                    var apiConnection = new AppCalatori.Api.Api();
                    responsFP = await apiConnection.GetFoiParcursList(connectionAvaible, Messages.GetHeader());
                    if (responsFP.Success)
                    {
                        CerereTransfer cerereTransfer = null;
                        List<DateAdresa> dateadresa = null;
                        var list = (object)responsFP.Data;
                        try
                        {
                            // If the transfer data is null or empty text, cerereTransfer stays
                            // null and no address rows are matched below.
                            if (!string.IsNullOrEmpty(responseTransfer.Data?.ToString()))
                                cerereTransfer = (CerereTransfer)responseTransfer.Data;
                            dateadresa = new List<DateAdresa>();
                            // The sheet list is rebuilt from scratch, replacing rows that
                            // LoadAdrese added earlier.
                            FoiParcursList = new List<Incarcare>();                            
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // The server returns either a plain list of sheets or a completed-load
                        // wrapper. Both are mapped to Incarcare the same way.
                        if (list is List<FoiParcursList>)
                        {
                            foreach (var item in list as List<FoiParcursList>)
                            {
                                // ListInfoInt is set only when the sheet has systems. Otherwise it
                                // stays unset, and such rows are not expanded into list rows.
                                if (item.ListaSisteme != null && item.ListaSisteme.Count > 0)
                                {
                                    FoiParcursList.Add(new Incarcare
                                    {
                                        ListInfoInt = item.ListaSisteme,
                                        IdCursa = item.IdCursa,
                                        ListAwb = item.ListAwb,
                                        List = item.List,
                                        Swipe = item.Swipe,
                                        IdRecipient = item.IdRecipient,
                                        NumeRuta = item.NumeRuta,
                                        NumeCurier = item.NumeCurier,
                                        TimpStatic = item.TimpStatic,
                                        TinereData = item.TinereData,
                                        IdClientSediu = item.Regions,
                                        Store = item.Store,
                                        AwbTransferAdd = item.AwbTransferAdd
                                    });
                                }
                                else
                                {
                                    FoiParcursList.Add(new Incarcare
                                    {
                                        IdCursa = item.IdCursa,
                                        ListAwb = item.ListAwb,
                                        List = item.List,
                                        Swipe = item.Swipe,
                                        IdRecipient = item.IdRecipient,
                                        NumeRuta = item.NumeRuta,
                                        NumeCurier = item.NumeCurier,
                                        TimpStatic = item.TimpStatic,
                                        TinereData = item.TinereData,
                                        IdClientSediu = item.Regions,
                                        Store = item.Store,
                                        AwbTransferAdd = item.AwbTransferAdd
                                    });
                                }

                            }
                        }
                        else
                        {
                            var listInc = (IncarcareCompleted)responsFP.Data;
                            if (listInc.FoiParcursList != null)
                            {
                                foreach (var item in listInc.FoiParcursList)
                                {
                                    if (item.ListaSisteme != null && item.ListaSisteme.Count > 0)
                                    {
                                        FoiParcursList.Add(new Incarcare
                                        {
                                            ListInfoInt = item.ListaSisteme,
                                            IdCursa = item.IdCursa,
                                            ListAwb = item.ListAwb,
                                            List = item.List,
                                            Swipe = item.Swipe,
                                            IdRecipient = item.IdRecipient,
                                            NumeRuta = item.NumeRuta,
                                            NumeCurier = item.NumeCurier,
                                            TimpStatic = item.TimpStatic,
                                            TinereData = item.TinereData,
                                            IdClientSediu = item.Regions,
                                            Store = item.Store,
                                            AwbTransferAdd = item.AwbTransferAdd
                                        });
                                    }
                                    else
                                    {
                                        FoiParcursList.Add(new Incarcare
                                        {
                                            IdCursa = item.IdCursa,
                                            ListAwb = item.ListAwb,
                                            List = item.List,
                                            Swipe = item.Swipe,
                                            IdRecipient = item.IdRecipient,
                                            NumeRuta = item.NumeRuta,
                                            NumeCurier = item.NumeCurier,
                                            TimpStatic = item.TimpStatic,
                                            TinereData = item.TinereData,
                                            IdClientSediu = item.Regions,
                                            Store = item.Store,
                                            AwbTransferAdd = item.AwbTransferAdd
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // An empty wrapper shows the loading indicator, and a second empty
                                // result while it is still running ends the load.
                                if (activityLoading.IsRunning)
                                    return;

                                activityLoading.IsRunning = true;
                                activityLoading.IsVisible = true;
                            }
                        }

                        // Attribute loading runs in the background and is not awaited. Rows are
                        // shown before their attributes arrive.
                        LoadAtributesAsync(FoiParcursList);

                        foreach (var item in FoiParcursList)
                        {
                            if (cerereTransfer != null)
                            {
                                // A row matches when its regions include the request's region and
                                // its first AWB is the parent AWB.
                                if (item.IdClientSediu.Contains(cerereTransfer.Region)
                                && item.IdsAwbs[0] == cerereTransfer.ParentAwb)
                                {
                                    dateadresa.Add(new DateAdresa
                                    {
                                        IdCursa = item.IdCursa
                                    });
                                }
                            }
                        }

                        // Distinct by IdCursa sends one additional-status request per trip, even
                        // when several rows matched.
                        var listDateAdresa = dateadresa.Distinct(new DataAdresaIdCursaComparer()).ToList();
                        if (listDateAdresa != null && listDateAdresa.Count > 0)
                        {
                            try
                            {
                                responseAtributeAwb = await new AppCalatori.Api.Api()
                                    .GetAwbAdditionalStatusAsync(listDateAdresa, Messages.GetHeader());
                                if (responseAtributeAwb.Success)
                                {
                                    var counter = 0;
                                    if (responseAtributeAwb.Data?.ToList<DateAdresa>().Count > 0)
                                    {
                                        foreach (var item in responseAtributeAwb.Data.ToList<DateAdresa>())
                                        {
                                            foreach (var dateAdrese in cerereTransfer.CourierLocation)
                                            {
                                                // An address row is added only for courier locations
                                                // newer than the trip's last position.
                                                if (dateAdrese.DateTimeStamp > item.DateTimePos)
                                                {
                                                    // The predicate is evaluated lazily, so the counter
                                                    // is read each time the row is enumerated. After the
                                                    // first address row is added, counter is 1 and no
                                                    // further row matches, so at most one copy is
                                                    // appended.
                                                    var row = FoiParcursList.Where(x => x.IdCursa == item.IdCursa && counter <= 0);
                                                    if (row.Any())
                                                    {
                                                        foreach (var fp in row)
                                                        {
                                                            FoiParcursList.Add(new Incarcare
                                                            {
                                                                IdCursa = fp.IdCursa,
                                                                ListAwb = fp.ListAwb,
                                                                List = fp.List,
                                                                Swipe = fp.Swipe,
                                                                IdRecipient = fp.IdRecipient,
                                                                NumeRuta = fp.NumeRuta,
                                                                NumeCurier = fp.NumeCurier,
                                                                TimpStatic = fp.TimpStatic,
                                                                TinereData = fp.TinereData,
                                                                IdClientSediu = fp.IdClientSediu,
                                                                Store = fp.Store,
                                                                AwbTransferAdd = fp.AwbTransferAdd,
                                                                DateAdresa = new DateAdresa
                                                                {
                                                                    InfoAdrese = dateAdrese.Locality,
                                                                    Latitude = dateAdrese.Latitude,
                                                                    Longitude = dateAdrese.Longitude,
                                                                    Type = AdresaTypeEnum.Redare
                                                                },
                                                                Type = SdkApi.Models.Enum.TypeEnum.Adresa
                                                            });
                                                            counter++;
                                                        }
                                                    }
                                                    
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var index = 0;
                                        // Without additional status, address rows are matched by
                                        // recipient first and by AWB list second.
                                        var row = FoiParcursList.Where(x => x.IdRecipient == cerereTransfer.ParentAwb);
                                        if (row.Any())
                                        {

                                            foreach (var incarcare in FoiParcursList)
                                            {
                                                foreach (var dateAdrese in cerereTransfer.CourierLocation)
                                                {
                                                    // Each row's pieces are uploaded before its address
                                                    // is set, and this repeats for every row.
                                                    if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                                                        await RestApiConnect.UploadBucatiTransferAdresaAsync(incarcare);

                                                    // Only the first Incarcare whose first IdClientSediu
                                                    // equals the request's IdCurier gets a Final
                                                    // address. Every other row gets Redare.
                                                    if (index == 0 && cerereTransfer.IdCurier == incarcare.IdClientSediu[0])
                                                    {
                                                        incarcare.DateAdresa = new DateAdresa
                                                        {
                                                            InfoAdrese = dateAdrese.Locality,
                                                            Latitude = dateAdrese.Latitude,
                                                            Longitude = dateAdrese.Longitude,
                                                            Type = AdresaTypeEnum.Final
                                                        };
                                                    }
                                                    else
                                                    {
                                                        incarcare.DateAdresa = new DateAdresa
                                                        {
                                                            InfoAdrese = dateAdrese.Locality,
                                                            Latitude = dateAdrese.Latitude,
                                                            Longitude = dateAdrese.Longitude,
                                                            Type = AdresaTypeEnum.Redare
                                                        };
                                                    }
                                                    incarcare.Type = SdkApi.Models.Enum.TypeEnum.Adresa;
                                                    // The break means only CourierLocation[0] is ever
                                                    // applied to a row. The inner loop never goes past
                                                    // one location.
                                                    break;
                                                }
                                                index++;
                                            }
                                        }
                                        else
                                        {
                                            var rows = FoiParcursList.Where(x => x.IdsAwbs.Contains(cerereTransfer.ParentAwb));
                                            if (rows.Any())
                                            {
                                                foreach (var incarcare in FoiParcursList)
                                                {
                                                    foreach (var dateAdrese in cerereTransfer.CourierLocation)
                                                    {
                                                        if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                                                            await RestApiConnect.UploadBucatiTransferAdresaAsync(incarcare);

                                                        if (index == 0 && cerereTransfer.IdCurier == incarcare.IdClientSediu[0])
                                                        {
                                                            incarcare.DateAdresa = new DateAdresa
                                                            {
                                                                InfoAdrese = dateAdrese.Locality,
                                                                Latitude = dateAdrese.Latitude,
                                                                Longitude = dateAdrese.Longitude,
                                                                Type = AdresaTypeEnum.Final
                                                            };
                                                        }
                                                        else
                                                        {
                                                            incarcare.DateAdresa = new DateAdresa
                                                            {
                                                                InfoAdrese = dateAdrese.Locality,
                                                                Latitude = dateAdrese.Latitude,
                                                                Longitude = dateAdrese.Longitude,
                                                                Type = AdresaTypeEnum.Redare
                                                            };
                                                        }
                                                        incarcare.Type = SdkApi.Models.Enum.TypeEnum.Adresa;
                                                        break;
                                                    }

                                                    index++;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When the status request fails, the list is built from what
                                    // is already loaded.
                                    LoadAdrese();
                                }
                            }
                            catch (Exception ex)
                            {
                            }

                        }
                        else
                        {
                            LoadAdrese();
                        }

                        var adres = FoiParcursList.Where(x => x.Type == SdkApi.Models.Enum.TypeEnum.Adresa).ToList();
                        // Keep only the first address row. With three rows A, B, C, A stays and B
                        // and C are removed. Iterating the separate adres copy is what allows
                        // removing from FoiParcursList here.
                        if(adres != null && adres.Count > 1)
                        {
                            var index = 0;
                            foreach (var item in adres)
                            {
                                if (index == 0)
                                {
                                    index++;
                                    continue;
                                }
                                else
                                {
                                    FoiParcursList.Remove(item);
                                    continue;
                                }
                            }
                        }

                    }
                    else
                    {
                        if (App.AlertVisible)
                            return;
                        // The flag is set before the dialog opens, so reentrant loads return early
                        // instead of stacking dialogs.
                        App.AlertVisible = true;

                        var result = await UserDialogs.Instance.ConfirmAsync(AppResources.Text_GetFPListFailed + responsFP.Errors,
                            AppResources.Title_Warning,
                               AppResources.Button_Retry, AppResources.Button_Cancel);
                        // Retry starts a new load, and the current call continues without waiting
                        // for it.
                        if (result)
                            LoadData();
                        else
                        {
                            App.AlertVisible = false;
                            // Cancelling clears the flag and closes the page.
                            await Navigation.PopModalAsync();
                        }
                    }
                }    
                else
                {
                    if (App.AlertVisible)
                        return;
                    App.AlertVisible = true;

                    var result = await UserDialogs.Instance.ConfirmAsync(AppResources.Text_NoInt,
                        AppResources.Title_Warning,
                           AppResources.Button_Retry, AppResources.Button_Cancel);
                    if (result)
                    {
                        LoadData();
                        // DoneStart is sent on both choices, so listeners always stop waiting.
                        MessagingCenter.Send(this, Constants.DoneStart);
                    }
                    else
                    {
                        MessagingCenter.Send(this, Constants.DoneStart);
                        App.AlertVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure offers a retry or closes the page.
                var result = await UserDialogs.Instance.ConfirmAsync(ex.Message + " " + AppResources.Text_RetryNetwork, AppResources.Title_Warning,
                   AppResources.Button_Retry, AppResources.Button_Cancel);
                if (result)
                    LoadData();
                else
                {
                    App.AlertVisible = false;
                    await Navigation.PopModalAsync();
                }
            }
        }

        private void LoadAdrese()
        {
            try
            {
                // When a transfer request with courier locations is held, a synthetic address row
                // is added from the first location, keyed by the parent AWB.
                if (App.CerereTransferSenatura != null && App.CerereTransferSenatura.CourierLocation != null && App.CerereTransferSenatura.CourierLocation.Count > 0)
                {
                    FoiParcursList.Add(new Incarcare
                    {
                        IdCursa = App.CerereTransferSenatura.ParentAwb,
                        DateAdresa = new DateAdresa
                        {
                            InfoAdrese = App.CerereTransferSenatura.CourierLocation[0].Locality,
                            Latitude = App.CerereTransferSenatura.CourierLocation[0].Latitude,
                            Longitude = App.CerereTransferSenatura.CourierLocation[0].Longitude
                        },
                        NumeCurier = App.User.FirstName + " " + App.User.LastName,
                        NumeRuta = App.CerereTransferSenatura.IdRuta,
                        ListInfoInt = new List<ListInfo>(),
                        Type = SdkApi.Models.Enum.TypeEnum.Adresa
                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
            

            try
            {
                ListFoiParcurs = new List<FoiParcurs>();
                // Only trips with delivery info whose first entry is not a pickup are expanded
                // into list rows.
                var fit = FoiParcursList.Where(x => x.ListInfoInt != null && x.ListInfoInt.Count > 0 && x.ListInfoInt[0].PickUpBool == false);
                if (fit.Any())
                {
                    ListFoiParcurs = new List<FoiParcurs>();

                    // Number2 counts down per trip. With 3 matching trips, every item of the first
                    // trip gets 3, the second 2 and the third 1.
                    var countFit = fit.Count();
                    foreach (var foiParcurs in fit)
                    {                        
                        foreach (var m in foiParcurs.ListInfoInt)
                        {
                            // Each info entry becomes its own row with a single AWB. A trip with
                            // two entries therefore produces two rows that share IdCursa.
                            ListFoiParcurs.Add(new FoiParcurs
                            {
                                IdCursa = foiParcurs.IdCursa,
                                IdsAwbs = new List<string> { m.Awb },
                                CodBord = m.CodBord,
                                NrRuta = m.NrRuta,
                                IdCurier = m.IdCurier,
                                FixedTime = m.FixedTime,
                                ClosesAt = m.ClosesAt,
                                OpensAt = m.OpensAt,
                                Lat = foiParcurs.Lat,
                                Long = foiParcurs.Long,
                                Regions = foiParcurs.Regions,
                                NumeClient = foiParcurs.NumeClient,
                                PickUpBool = false,
                                Status = m.Status,
                                Adresa = m.Adresa,
                                Contact = m.Contact,
                                Data = m.Data,
                                Date = m.Date,
                                Greutate = m.Greutate,
                                InfoFilter = m.Awb,
                                Localitate = m.Localitate,
                                Observatii = m.Observatii,
                                Parcele = m.Parcele,
                                RefClientLivrare = m.RefClientLivrare,
                                Tari = m.Tari,
                                Telefon = m.Telefon,
                                TipLivrare = m.TipLivrare,
                                Ridicare = new Ridicare
                                {
                                    Bucati = (m.Bucati ?? default(int)).ToString(),
                                    Greutate = (m.Greutate ?? default(decimal)).ToString()
                                },
                                Timpi = JsonConvert.DeserializeObject<Timing>(m.TimeWindows),
                                ZI = m.ZI,
                                DLRO = m.DLRO,
                                FIT = m.FIT.Any() ? m.FIT.ToList() : null,
                                IA = m.IA.Any() ? m.IA.ToList() : null,
                                SV = m.SV.Any() ? m.SV.ToList() : null,
                                Number1 = -1,
                                Number2 = countFit,
                                TransferStation = m.TransferStation,
                                IdsAwbParents = m.IdsAwbParents,
                                Store = m.Store,
                                StatusGeneral = m.StatusGeneral,
                                Facultate = m.Facultate,
                                Promotie = m.Promotie,
                                TransferTo = m.TransferTo,
                                SourceNoAwb = m.SourceNoAwb,
                                IdGrup = m.IdGrup,
                                Fit = m.Fit,
                                SynchronizeOffline = m.SynchronizeOffline,
                                Type = SdkApi.Models.Enum.TypeEnum.Fit,
                                TimpStatic = foiParcurs.TimpStatic

                            });
                        }

                        countFit--;

                    }

                    // OrderBy is stable, so items keep their order inside a trip, while the trip
                    // taken last is shown first.
                    ListFoiParcurs = ListFoiParcurs.OrderBy(x => x.Number2).ToList();
                    if (ListFoiParcurs != null && ListFoiParcurs.Count > 0)
                    {
                        this.ViewFP();
                    }
                }
                // The alert flag is reset after the rows are built.
                App.AlertVisible = false;        
            } 
            catch (Exception ex)
            {
                throw;
            }
        }

        public void ViewFP()
        {
            try
            {
                listFoiParcurs.IsVisible = true;
                // ToList hands the list view a copy, so later reassignments of ListFoiParcurs do
                // not change the shown items until ViewFP runs again.
                this.listFoiParcurs.ItemsSource = ListFoiParcurs.ToList();
                // The search text is cleared after the list is rebound.
                this.SearchBy = string.Empty;

                MessagingCenter.Send(this, Constants.RemoveSpinnerFP);
            }
            catch (Exception)
            {
                throw;
            }            
        }

        private void LoadAtributesAsync(List<Incarcare> listAte)
        {
            try
            {
                SdkApi.Models.Models.Base.ResponseBase listAwbAtt = null;
                // Exceptions inside the task are swallowed. The caller never learns that an
                // attribute fetch failed.
                Task.Run(async () =>
                {
                    try
                    {
                        var morning = false;
                        // Depart statuses are reported only while the app holds no transfer
                        // request.
                        var adreseBool = App.CerereTransferSenatura == null ? false : true;
                        if(listAte.Where(x => x.ListInfoInt != null && x.ListInfoInt.Count == 0).Any())
                        {
                            foreach (var item in listAte.Where(x => x.ListInfoInt != null && x.ListInfoInt.Count == 0).ToList())
                            {
                                listAwbAtt = await new AppCalatori.Api.Api()
                                     .GetAwbAdditionalData(item.IdCursa, Messages.GetHeader());
                                if (listAwbAtt.Success)
                                {
                                    item.ListAwbAtributes = (AwbAttributes)listAwbAtt.Data;
                                    if (item.ListAwbAtributes != null)
                                    {
                                        // Attributes are copied only onto the first AWB of the
                                        // trip.
                                        item.ListAwb[0].Observatii = item.ListAwbAtributes.Observatii;
                                        item.ListAwb[0].Zi = item.ListAwbAtributes.Zi;
                                        item.ListAwb[0].Dlro = item.ListAwbAtributes.Dlro;
                                        item.ListAwb[0].Sv = item.ListAwbAtributes.Sv;
                                        item.ListAwb[0].Fit = item.ListAwbAtributes.Fit;
                                        item.ListAwb[0].Ia = item.ListAwbAtributes.Ia;
                                        item.ListAwb[0].TransferStation = item.ListAwbAtributes.TransferStation;
                                        item.ListAwb[0].Store = item.ListAwbAtributes.Store;
                                        item.IsBeingEdited = false;
                                    }

                                    // The spinner is removed after each successful attribute
                                    // fetch, not only after the last one.
                                    MessagingCenter.Send(this, Constants.RemoveSpinnerFP);
                                }

                                // The Morning status is sent once per call, for the first trip
                                // that has empty ListInfoInt.
                                if (!morning)
                                {
                                    // Status reports are not awaited, so their failures do not
                                    // stop the loop.
                                    new AppCalatori.Api.Api().ReportStatusCodeAsync(SdkApi.Models.Enum.AwbStatusCodeEnum.Morning,
                                    string.Empty, AwbErrorCodeEnum.None, item.IdCursa, null, null);

                                    morning = true;
                                }

                                if (!adreseBool)
                                {
                                    new AppCalatori.Api.Api().ReportStatusCodeAsync(SdkApi.Models.Enum.AwbStatusCodeEnum.Depart,
                                    string.Empty, AwbErrorCodeEnum.None, item.IdCursa, Convert.ToDecimal(item.Lat),
                                    Convert.ToDecimal(item.Long), null, false, AwbAdditionalInfoEnum.DepartURCourier);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        public List<FoiParcurs> ListFoiParcurs { get; set; }
        public List<Incarcare> FoiParcursList { get; set; }
        #endregion

    }

}
