/*
 * Two SQLite-mapped record types, Condus and Calatori, each keyed by an auto-incremented ID. Both
 * keep paired IN and OUT values such as user IDs, timestamps, coordinates and colour strings,
 * filled at two separate moments. Calatori's two DateTime fields are written to JSON by
 * DateFormatConverter in the "yyyy-MM-dd HH:mm:ss" form. Condus stores its start and end times
 * twice, as a DateTime and as a separate string property; setting one does not change the other.
 */
#region Using Directives

using System;

#endregion

namespace AppCalatori.Helpers
{
    public class Condus
    {

        #region --Public Properties--
        /// <summary>
        /// ID.
        /// </summary>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// IDServer and IDServerEND are independent ints, both 0 until assigned.
        /// </summary>
        public int IDServer { get; set; }
        public int IDServerEND { get; set; }
        public int Sofer { get; set; }
        public string SoferCNP { get; set; }
        public DateTime StartDrive { get; set; }
        public string StartDriveS { get; set; }
        public DateTime EndDrive { get; set; }
        public string EndDriveS { get; set; }
        public string FPP { get; set; }
        public int UserIDIN { get; set; }
        public int UserIDOUT { get; set; }
        /// <summary>
        /// Coordinates default to 0.0, so an unset value reads as a real point at 0,0 rather than
        /// as missing.
        /// </summary>
        public double LatitudeIN { get; set; }
        public double LatitudeOUT { get; set; }
        public double LongitudeIN { get; set; }
        public double LongitudeOUT { get; set; }
        public string TimestampIN { get; set; }
        public string TimestampOUT { get; set; }
        public string LocalitateImbarcare { get; set; }
        public string LocalitateDebarcare { get; set; }
        public string CuloareOUT { get; set; }


        #endregion
    }

    public class Calatori
    {


        #region --Public Properties--
        /// <summary>
        /// ID.
        /// </summary>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ID { get; set; }

        public string Bilet { get; set; }
        /// <summary>
        /// The converter only affects Newtonsoft JSON; SQLite storage of this column ignores the
        /// attribute.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd HH:mm:ss")]
        public DateTime dtain { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd HH:mm:ss")]
        public DateTime dtaout { get; set; }
        public string FPP { get; set; }
        public bool Imbarcat { get; set; }
        public string culoarein { get; set; }
        public int useridin { get; set; }
        public int useridout { get; set; }
        public string Timestampin { get; set; }
        public double Latitudein { get; set; }
        public double Longitudein { get; set; }
        public string Timestampout { get; set; }
        public double Latitudeout { get; set; }
        public double Longitudeout { get; set; }
        public string Speedout { get; set; }
        public string Headingout { get; set; }
        public string Altitudeout { get; set; }
        public bool Debarcat { get; set; }
        public string culoareout { get; set; }
        public string Calator { get; set; }
        public string LocalitatePlecare { get; set; }
        public string LocalitateDestinatie { get; set; }
        /// <summary>
        /// Here IDServer is a string, unlike the int of the same name in Condus.
        /// </summary>
        public string IDServer { get; set; }
        public string locimbarcare { get; set; }
        public string locdebarcare { get; set; }
        /// <summary>
        /// Two independent flags, both false by default.
        /// </summary>
        public bool sters { get; set; }
        public bool stersserver { get; set; }




        #endregion
    }
}
