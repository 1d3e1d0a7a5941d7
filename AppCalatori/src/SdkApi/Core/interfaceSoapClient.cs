namespace SdkApi.Core {
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    using System.Data;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class interfaceSoapClient : System.ServiceModel.ClientBase<interfaceSoap>, interfaceSoap {
        
        public interfaceSoapClient() {
        }
        
        public interfaceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public interfaceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public interfaceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public interfaceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, new System.ServiceModel.EndpointAddress(AppCalatori.Helpers.Constants.AdresaServer(remoteAddress.Uri.AbsoluteUri))) {
        }
        
        public string cancelTicket(
                    string ticketSeries, 
                    long ticketNumber, 
                    string bookingCode, 
                    string cancellationReason, 
                    string cancellationKey, 
                    string username, 
                    string password) {
            return base.Channel.cancelTicket(ticketSeries, ticketNumber, bookingCode, cancellationReason, cancellationKey, username, password);
        }
        
        public System.Threading.Tasks.Task<string> cancelTicketAsync(
                    string ticketSeries, 
                    long ticketNumber, 
                    string bookingCode, 
                    string cancellationReason, 
                    string cancellationKey, 
                    string username, 
                    string password) {
            return base.Channel.cancelTicketAsync(ticketSeries, ticketNumber, bookingCode, cancellationReason, cancellationKey, username, password);
        }
        
        public System.Data.DataSet coachLinesList(
                    long departure, 
                    long arrival, 
                    string username, 
                    string password) {
            return base.Channel.coachLinesList(departure, arrival, username, password);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> coachLinesListAsync(
                    long departure, 
                    long arrival, 
                    string username, 
                    string password) {
            return base.Channel.coachLinesListAsync(departure, arrival, username, password);
        }
        
        public System.Data.DataSet coachStationsList(string country, string username, string password) {
            return base.Channel.coachStationsList(country, username, password);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> coachStationsListAsync(string country, string username, string password) {
            return base.Channel.coachStationsListAsync(country, username, password);
        }
        
        public string ratesPromosDiscounts(
                    string boardingDate, 
                    long departure, 
                    long arrival, 
                    long line, 
                    bool tripType, 
                    string username, 
                    string password) {
            return base.Channel.ratesPromosDiscounts(boardingDate, departure, arrival, line, tripType, username, password);
        }
        
        public System.Threading.Tasks.Task<string> ratesPromosDiscountsAsync(
                    string boardingDate, 
                    long departure, 
                    long arrival, 
                    long line, 
                    bool tripType, 
                    string username, 
                    string password) {
            return base.Channel.ratesPromosDiscountsAsync(boardingDate, departure, arrival, line, tripType, username, password);
        }
        
        public string refundTicket(
                    string ticketSeries, 
                    long ticketNumber, 
                    string bookingCode, 
                    string refundKey, 
                    string username, 
                    string parola) {
            return base.Channel.refundTicket(ticketSeries, ticketNumber, bookingCode, refundKey, username, parola);
        }
        
        public System.Threading.Tasks.Task<string> refundTicketAsync(
                    string ticketSeries, 
                    long ticketNumber, 
                    string bookingCode, 
                    string refundKey, 
                    string username, 
                    string parola) {
            return base.Channel.refundTicketAsync(ticketSeries, ticketNumber, bookingCode, refundKey, username, parola);
        }
        
        public string saveTicket(string listCal, string listBilC, string listBilPTr, string username, string password) {
            return base.Channel.saveTicket(listCal, listBilC, listBilPTr, username, password);
        }
        
        public System.Threading.Tasks.Task<string> saveTicketAsync(string listCal, string listBilC, string listBilPTr, string username, string password) {
            return base.Channel.saveTicketAsync(listCal, listBilC, listBilPTr, username, password);
        }
    }
}
