/*
 * Defines models that can be bound to views and stored in SQLite, plus a JSON date converter with
 * a fixed format. The two model classes keep each value behind a property whose setter stores it
 * and then raises PropertyChanged with the property's name. A bound view is therefore told after
 * every assignment, even when the new value equals the old one. ID and IDMobile carry SQLite-net
 * PrimaryKey and AutoIncrement attributes, so the database supplies their values on insert.
 * DateFormatConverter reuses Newtonsoft's ISO converter with a format chosen by the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;

namespace AppCalatori.Helpers
{
    /// <summary>
    /// Holds one record of paired IN and OUT values: timestamp, latitude, longitude, user id,
    /// colour and locality. It also has flags for boarding and leaving, display fields such as
    /// DrivingImage and BkcColor, and an accumulated TimpCondus duration.
    /// </summary>
    public class Soferi : INotifyPropertyChanged
    {
        int id;
        /// <summary>
        /// The attributes mark ID as the table key whose value the database generates. Before an
        /// insert, ID is still the int default of zero.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ID
        { get { return id; }
            set
            {
                // The field is assigned before the notification so that a handler reading ID
                // during the event already sees the new value. Every setter in this file keeps
                // this order.
                id = value;
                OnPropertyChanged("ID");
            }
        }
        /// <summary>
        /// IDServer is a string kept apart from the local auto-incremented ID, so the two
        /// identifiers never share a value space.
        /// </summary>
        string idServer;
        public string IDServer
        {
            get
            {
                return idServer;
            }
            set
            {
                idServer = value;
                OnPropertyChanged("IDServer");
            }
        }
        string cnp;
        public string CNP
        {
            get
            {
                return cnp;
            }
            set
            {
                cnp = value;
                OnPropertyChanged("CNP");
            }
        }
        string nume;
        public string Nume
        {
            get
            {
                return nume;
            }
            set
            {
                nume = value;
                OnPropertyChanged("Nume");
            }
        }
        string localitate;
        public string Localitate
        {
            get
            {
                return localitate;
            }
            set
            {
                localitate = value;
                OnPropertyChanged("Localitate");
            }
        }
        string detalii;
        public string Detalii
        {
            get
            {
                return detalii;
            }
            set
            {
                detalii = value;
                OnPropertyChanged("Detalii");
            }
        }
        /// <summary>
        /// DataIN and DataOUT are plain strings, so no date format is parsed or checked when they
        /// are set.
        /// </summary>
        string dataIN;
        public string DataIN
        {
            get
            {
                return dataIN;
            }
            set
            {
                dataIN = value;
                OnPropertyChanged("DataIN");
            }
        }
        string dataOUT;
        public string DataOUT
        {
            get
            {
                return dataOUT;
            }
            set
            {
                dataOUT = value;
                OnPropertyChanged("DataOUT");
            }
        }
        string fpp;
        public string FPP
        {
            get
            {
                return fpp;
            }
            set
            {
                fpp = value;
                OnPropertyChanged("FPP");
            }
        }
        /// <summary>
        /// Stare accepts any int, because the setter applies no range check.
        /// </summary>
        int stare;
        public int Stare
        {
            get
            {
                return stare;
            }
            set
            {
                stare = value;
                OnPropertyChanged("Stare");
            }
        }
        /// <summary>
        /// CuloareIN and CuloareOUT are stored as strings with no validation, and any text is
        /// accepted.
        /// </summary>
        string culoareIN;
        public string CuloareIN
        {
            get
            {
                return culoareIN;
            }
            set
            {
                culoareIN = value;
                OnPropertyChanged("CuloareIN");
            }
        }
        int userIdIN;
        public int UserIdIN
        {
            get
            {
                return userIdIN;
            }
            set
            {
                userIdIN = value;
                OnPropertyChanged("UserIdIN");
            }
        }
        int userIdOUT;
        public int UserIdOUT
        {
            get
            {
                return userIdOUT;
            }
            set
            {
                userIdOUT = value;
                OnPropertyChanged("UserIdOUT");
            }
        }
        string timestampIN;
        public string TimestampIN
        {
            get
            {
                return timestampIN;
            }
            set
            {
                timestampIN = value;
                OnPropertyChanged("TimestampIN");
            }
        }
        /// <summary>
        /// The coordinates are doubles that stay 0.0 until assigned, so an unset position cannot be
        /// told apart from a real zero coordinate.
        /// </summary>
        double latitudeIN;
        public double LatitudeIN
        {
            get
            {
                return latitudeIN;
            }
            set
            {
                latitudeIN = value;
                OnPropertyChanged("LatitudeIN");
            }
        }
        double longitudeIN;
        public double LongitudeIN
        {
            get
            {
                return longitudeIN;
            }
            set
            {
                longitudeIN = value;
                OnPropertyChanged("LongitudeIN");
            }
        }
        string timestampOUT;
        public string TimestampOUT
        {
            get
            {
                return timestampOUT;
            }
            set
            {
                timestampOUT = value;
                OnPropertyChanged("TimestampOUT");
            }
        }
        double latitudeOUT;
        public double LatitudeOUT
        {
            get
            {
                return latitudeOUT;
            }
            set
            {
                latitudeOUT = value;
                OnPropertyChanged("LatitudeOUT");
            }
        }
        double longitudeOUT;
        public double LongitudeOUT
        {
            get
            {
                return longitudeOUT;
            }
            set
            {
                longitudeOUT = value;
                OnPropertyChanged("LongitudeOUT");
            }
        }
        string localitateImbarcare;
        public string LocalitateImbarcare
        {
            get
            {
                return localitateImbarcare;
            }
            set
            {
                localitateImbarcare = value;
                OnPropertyChanged("LocalitateImbarcare");
            }
        }
        string localitateDebarcare;
        public string LocalitateDebarcare
        {
            get
            {
                return localitateDebarcare;
            }
            set
            {
                localitateDebarcare = value;
                OnPropertyChanged("LocalitateDebarcare");
            }
        }
        string culoareOUT;
        public string CuloareOUT
        {
            get
            {
                return culoareOUT;
            }
            set
            {
                culoareOUT = value;
                OnPropertyChanged("CuloareOUT");
            }
        }
        /// <summary>
        /// Imbarcat and Debarcat are independent flags. Nothing here ties them to each other or to
        /// TimestampIN and TimestampOUT, so callers must keep them consistent.
        /// </summary>
        bool imbarcat;
        public bool Imbarcat
        {
            get
            {
                return imbarcat;
            }
            set
            {
                imbarcat = value;
                OnPropertyChanged("Imbarcat");
            }
        }
        bool debarcat;
        public bool Debarcat
        {
            get
            {
                return debarcat;
            }
            set
            {
                debarcat = value;
                OnPropertyChanged("Debarcat");
            }
        }
        string drivingImage;
        public string DrivingImage
        {
            get
            {
                return drivingImage;
            }
            set
            {
                drivingImage = value;
                OnPropertyChanged("DrivingImage");
            }
        }
        string bkcColor;
        public string BkcColor
        {
            get
            {
                return bkcColor;
            }
            set
            {
                bkcColor = value;
                OnPropertyChanged("BkcColor");
            }
        }
        /// <summary>
        /// TimpCondus is a TimeSpan value, so it defaults to TimeSpan.Zero rather than null.
        /// </summary>
        TimeSpan timpCondus;
        public TimeSpan TimpCondus
        {
            get
            {
                return timpCondus;
            }
            set
            {
                timpCondus = value;
                OnPropertyChanged("TimpCondus");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The method is public, so outside code can raise a change notice for any name, including
        /// one that matches no property. The string is passed through unchecked.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null and the method returns without doing anything,
            // so setters work the same way outside data binding.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    /// <summary>
    /// Holds one record with a local key, a SendServer flag, a Code string and a DateTime. Each
    /// public property reads and writes a private auto-property of the same name in lower camel
    /// case and raises PropertyChanged afterwards.
    /// </summary>
    public class PredareColet : INotifyPropertyChanged
    {
        /// <summary>
        /// The private auto-property is the backing store. The SQLite attributes sit on the public
        /// IDMobile that wraps it.
        /// </summary>
        int idMobile { get; set; }
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDMobile
        {
            get { return idMobile; }
            set
            {
                idMobile = value;
                OnPropertyChanged("IDMobile");
            }
        }
        /// <summary>
        /// SendServer starts as false. Only code that calls the setter changes it, and each change
        /// raises a notification.
        /// </summary>
        bool sendServer { get; set; }
        public bool SendServer
        {
            get { return sendServer; }
            set
            {
                sendServer = value;
                OnPropertyChanged("SendServer");
            }
        }
        string code { get; set; }
        public string Code
        {
            get { return code; }
            set
            {
                code = value;
                OnPropertyChanged("Code");
            }
        }
        /// <summary>
        /// Unlike the string dates in Soferi, Date is a DateTime, which defaults to
        /// DateTime.MinValue until set.
        /// </summary>
        DateTime date { get; set; }
        public DateTime Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged("Date");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Works the same way as the Soferi method: with no subscriber nothing is raised, and the
        /// name is not checked.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    /// <summary>
    /// Adds only a constructor that takes the format. The inherited IsoDateTimeConverter applies
    /// DateTimeFormat both when writing dates and when parsing them. For example, "yyyy-MM-dd"
    /// writes only the date part and expects that exact shape when reading.
    /// </summary>
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            // The format is set once at construction, and every date this converter handles
            // afterwards uses it.
            DateTimeFormat = format;
        }
    }
}
