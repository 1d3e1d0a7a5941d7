/*
 * Declares plain data types with auto-properties and no behaviour. Utilizatori, Localitati,
 * BiletEmis, Ticket and FoaieParcurs carry sqlite-net attributes, so each can be stored as a local
 * table with a generated integer key. The other types carry server results, positions, discounts,
 * lines and progress counts. Several fields share a name across types but differ in type, so
 * copying between them needs conversion.
 */
using System;
using System.ServiceModel;

namespace AppCalatori.Helpers
{
    public class EroareSalvare
    {
        public string Eroare { get; set; }

    }
    /// <summary>
    /// A reply wrapper whose IsError defaults to false, so a new instance reads as a success until
    /// it is set.
    /// </summary>
    public class ServerResult
    {
        public bool IsError { get; set; }

        public string Result { get; set; }
    }

    public class ResultID
    {
        public int ID { get; set; }
    }

    public class ResultIDNume
    {
        public int ID { get; set; }

        public string Nume { get; set; }
    }

    public class Utilizatori

    {
        /// <summary>
        /// With AutoIncrement on the primary key, sqlite-net assigns ID on insert and writes it
        /// back to the object, so ID stays 0 until the row is stored.
        /// </summary>
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// UserID is a separate value from the generated ID key and is not assigned by the table.
        /// </summary>
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string UserCode { get; set; }


        public string Password { get; set; }

        public Int32 Tip { get; set; }
        public string Firma { get; set; }

    }


    public class LocationData
    {
        /// <summary>
        /// Timestamp is a plain string, so nothing here parses or validates its format.
        /// </summary>
        public string Timestamp { get; set; }
        public Double Latitude { get; set; }
        public Double Longitude { get; set; }
        public string Strada { get; set; }
        public string Localitate { get; set; }
        public string Tara { get; set; }
    }

    public class Localitati
    {
        /// <summary>
        /// IDMobile is the generated local key, while LocalitateID is a separate long value that
        /// the table does not assign.
        /// </summary>
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }



        public string Country { get; set; }

        public long LocalitateID { get; set; }
        public string City { get; set; }
        public string coachStation { get; set; }
        public string CityStation { get; set; }
    }

    public class ParametriiBarCodeScan
    {
        public string EntryName { get; set; }
        public string BarcodeResult { get; set; }
    }

    public class BiletEmis
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// Dtain is a string here but a DateTime in FoaieParcurs, so copying between the two needs
        /// a conversion.
        /// </summary>
        public String Dtain { get; set; }
        public int ServerID { get; set; }
        public int UserID { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// LocalitateID is a string here but a long in Localitati, so a value copied from there
        /// must be converted.
        /// </summary>
        public string LocalitateID { get; set; }
        public string City { get; set; }
        public string coachStation { get; set; }
        public string FParcurs { get; set; }
        public string bookingCode { get; set; }
        public float fullprice { get; set; }
        public float price { get; set; }
        public string currency { get; set; }

        /// <summary>
        /// The d- and a-prefixed groups have the same four fields, and Ticket repeats these names,
        /// so values can be copied field by field between the two types.
        /// </summary>
        public string dcity { get; set; }
        public string dcoachStation { get; set; }
        public string ddepartureDate { get; set; }
        public string ddepartureTime { get; set; }

        public string acity { get; set; }
        public string acoachStation { get; set; }
        public string adepartureDate { get; set; }
        public string adepartureTime { get; set; }

        public int noOfLegs { get; set; }
        public int RoundTrip { get; set; }
        //Informatii despre pasageri
        public string Nume { get; set; }
        public string Adresa { get; set; }
        public string CNP { get; set; }
        /// <summary>
        /// Until it is set, DataNastere holds DateTime.MinValue, and that default is what gets
        /// stored.
        /// </summary>
        public DateTime DataNastere { get; set; }
        public string Emitent { get; set; }
        public string Email { get; set; }
        public string Tara { get; set; }
        public string Localitate { get; set; }
        public string Observatii { get; set; }
        public string NumarPasaport { get; set; }
        public string Telefon { get; set; }
        public string Sex { get; set; }
        public float Discount { get; set; }
        public string Discounttext { get; set; }


        //end info despre pasageri
        public long departure { get; set; }
        public long arrival { get; set; }
        public long line { get; set; }
        public string ticketSeries { get; set; }
        public string ticketNumber { get; set; }
        public string ticketfull { get; set; }
        public string issuedBy { get; set; }
        public string color { get; set; }
        public string DusIntorsText { get; set; }
        /// <summary>
        /// Coordinates are strings here, unlike the doubles in LocationData and FoaieParcurs, so
        /// they need parsing before any numeric use.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }


        /// <summary>
        /// Because of the false initializer, a new ticket starts with trimis unset until code
        /// changes it.
        /// </summary>
        public bool trimis { get; set; } = false;
    }

    public class Ticket
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int ID { get; set; }
        public string issuedBy { get; set; }
        public string ticketID { get; set; }
        public string ticketSeries { get; set; }
        public string ticketNumber { get; set; }
        public string PassengerID { get; set; }
        public string Bilet { get; set; }
        public string departure { get; set; }
        public string arrival { get; set; }
        /// <summary>
        /// amount and Discount are floats, so sums of many tickets can pick up rounding errors.
        /// </summary>
        public float amount { get; set; }
        public string rate { get; set; }
        public string dcity { get; set; }
        public string dcoachStation { get; set; }
        public string ddepartureDate { get; set; }
        public string ddepartureTime { get; set; }

        public string acity { get; set; }
        public string acoachStation { get; set; }
        public string adepartureDate { get; set; }
        public string adepartureTime { get; set; }
        public string NumarPasaport { get; set; }
        public string Nume { get; set; }
        public string Emitent { get; set; }
        public string FParcurs { get; set; }
        public string currency { get; set; }
        public float Discount { get; set; }
        public string Discounttext { get; set; }
        public int DusIntors { get; set; }
        public string coachStation { get; set; }
    }

    public class Discount
    {
        public string Descriere { get; set; }
        /// <summary>
        /// Procent has no enforced range, so callers that apply it must decide how to treat values
        /// below 0 or above 100.
        /// </summary>
        public float Procent { get; set; }
    }

    public class FoaieParcurs
    {
        /// <summary>
        /// IDMobile is the local generated key, and ServerID is kept separately as a plain integer.
        /// </summary>
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int ServerID { get; set; }
        public string NrFP { get; set; }
        public string Masina { get; set; }
        public string Traseu { get; set; }
        public DateTime DataFP { get; set; }
        public DateTime Dtain { get; set; }
        public int UserId { get; set; }
        public int CNTCalatori { get; set; }
        public int CNTSoferi { get; set; }
        public bool Server { get; set; }
        public string Culoare { get; set; }
        public string Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Localitate { get; set; }
    }

    public class Linie
    {
        /// <summary>
        /// Linie has no key attribute, and its ID is a long set by whatever fills it.
        /// </summary>
        public long ID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// DepartureTime is a DateTime, while StartDate and EndDate stay strings.
        /// </summary>
        public DateTime DepartureTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Schedule { get; set; }
    }

    /// <summary>
    /// Actual is not checked against Max. A fraction such as Actual 3 over Max 12 gives 0.25, but a
    /// Max of 0 leaves nothing to divide by.
    /// </summary>
    public class ProgressCreator
    {
        public int Actual { get; set; }
        public int Max { get; set; }
    }
}
