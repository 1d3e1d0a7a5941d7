[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://127.0.0.1", ConfigurationName="interfaceSoap")]
public interface interfaceSoap {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.coachStationsList", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    System.Data.DataSet coachStationsList(string country, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.coachStationsList", ReplyAction="*")]
    System.Threading.Tasks.Task<System.Data.DataSet> coachStationsListAsync(string country, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.coachLinesList", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    System.Data.DataSet coachLinesList(long departure, long arrival, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.coachLinesList", ReplyAction="*")]
    System.Threading.Tasks.Task<System.Data.DataSet> coachLinesListAsync(long departure, long arrival, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.ratesPromosDiscounts", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    string ratesPromosDiscounts(string boardingDate, long departure, long arrival, long line, bool tripType, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.ratesPromosDiscounts", ReplyAction="*")]
    System.Threading.Tasks.Task<string> ratesPromosDiscountsAsync(string boardingDate, long departure, long arrival, long line, bool tripType, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.saveTicket", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    string saveTicket(string listCal, string listBilC, string listBilPTr, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.saveTicket", ReplyAction="*")]
    System.Threading.Tasks.Task<string> saveTicketAsync(string listCal, string listBilC, string listBilPTr, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.cancelTicket", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    string cancelTicket(string ticketSeries, long ticketNumber, string bookingCode, string cancellationReason, string cancellationKey, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.cancelTicket", ReplyAction="*")]
    System.Threading.Tasks.Task<string> cancelTicketAsync(string ticketSeries, long ticketNumber, string bookingCode, string cancellationReason, string cancellationKey, string username, string password);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.refundTicket", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    string refundTicket(string ticketSeries, long ticketNumber, string bookingCode, string refundKey, string username, string parola);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://127.0.0.1/webServices.WebAPI.interface.refundTicket", ReplyAction="*")]
    System.Threading.Tasks.Task<string> refundTicketAsync(string ticketSeries, long ticketNumber, string bookingCode, string refundKey, string username, string parola);
}
