/*
 * Plain data classes with no behaviour. Wrapper types hold a Children list of countries, counties,
 * localities, vehicles or drivers. Flat table classes keep those records and the parcel data in
 * SQLite on the device. Two small holders carry a ticket route and a Bluetooth device. Each table
 * class has an IDMobile key that SQLite assigns on insert, kept apart from the server-side
 * identifier so the two never have to agree.
 */
using System;
using System.Collections.Generic;

namespace AppCalatori.Helpers
{
    /// <summary>
    /// Has only an empty constructor and no members.
    /// </summary>
    class ClaseDB
    {
        public ClaseDB()
        {
        }
    }

    public class CreateBiletClass
    {
        /// <summary>
        /// Countries are kept as plain strings, while the two cities are whole Localitati objects.
        /// </summary>
        public string TaraPlecare { get; set; }
        public string TaraSosire { get; set; }
        public Localitati OrasPlecare { get; set; }
        public Localitati OrasSosire { get; set; }
    }
    public class BluetoothDevicesClass
    {
        /// <summary>
        /// Name and Address are both plain strings; nothing here checks their format.
        /// </summary>
        public string Name { get; set; }
        public string Address { get; set; }
    }

    #region Colectarie
    /// <summary>
    /// Each ...ClassMain type only wraps a Children list, so a JSON object of the form {"Children":
    /// [...]} deserializes straight into it. If the array is missing, Children stays null rather
    /// than empty.
    /// </summary>
    public class TariColetarieClassMain
    {
        public List<TariChildren> Children { get; set; }
    }
    public class TariChildren
    {        
        public int Id { get; set; }
        public string Denumire { get; set; }
    }

    public class JudeteColetarieClassMain
    {
        public List<JudeteChildren> Children { get; set; }
    }
    public class JudeteChildren
    {
        public int Id { get; set; }
        public int IDTara { get; set; }
        public string Denumire { get; set; }
    }

    public class LocalitatiColetarieClassMain
    {
        public List<LocalitatiChildren> Children { get; set; }
    }
    public class LocalitatiChildren
    {
        public int ID { get; set; }
        public int IDTara { get; set; }
        /// <summary>
        /// Nullable, so a JSON null or an absent value stays null here instead of becoming 0.
        /// </summary>
        public int? IDJudet { get; set; }
        public string Localitate { get; set; }
        /// <summary>
        /// LocalitatiColetarie has no matching column for Judet, so this value is lost when a child
        /// is copied into the local table.
        /// </summary>
        public string Judet { get; set; }
    }

    public class AutoColetarieClassMain
    {
        public List<AutoChildren> Children { get; set; }
    }
    public class AutoChildren
    {
        public int IDAuto { get; set; }
        public string NrInmatriculare { get; set; }
    }

    public class SoferColetarieClassMain
    {
        public List<SoferChildren> Children { get; set; }
    }
    public class SoferChildren
    {
        public int IDSofer { get; set; }
        public string NumeSofer { get; set; }
    }

    public class TariColetarie
    {
        /// <summary>
        /// sqlite-net treats IDMobile as an auto-increment primary key: on insert SQLite picks the
        /// value and writes it back into the object. Id below is an ordinary column with no
        /// uniqueness rule, so the same value may appear in several rows.
        /// </summary>
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int Id { get; set; }
        public string Denumire { get; set; }
    }

    public class JudeteColetarie
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int ID { get; set; }
        public int IDTara { get; set; }
        public string Denumire { get; set; }
    }

    public class LocalitatiColetarie
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int ID { get; set; }
        public int IDTara { get; set; }
        public int? IDJudet { get; set; }
        public string Localitate { get; set; }
    }

    public class AutoColetarie
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int IDAuto { get; set; }
        public string NrInmatriculare { get; set; }
    }

    public class SoferColetarie
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int IDSofer { get; set; }
        public string NumeSofer { get; set; }
    }

    public class FirmaColet
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int ID { get; set; }
        public string Denumire { get; set; }
    }

    public class DateColete
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        /// <summary>
        /// IDServer is an ordinary column, independent of the IDMobile key that SQLite assigns;
        /// IsIntrare is stored by sqlite-net as an integer column.
        /// </summary>
        public int IDServer { get; set; }
        public bool IsIntrare { get; set; }
        public string CodBare { get; set; }
        public DateTime DataOra { get; set; }
        public int IDTara { get; set; }
        public string Tara { get; set; }
        public int IDLocalitate { get; set; }
        public string Localitate { get; set; }
        public int IDAuto { get; set; }
        public string Masina { get; set; }
        public int IDSofer { get; set; }
        public string Sofer { get; set; }
        public int IDOperator { get; set; }
        public string OperatorDenumire { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Culoare { get; set; }
    }

    public class SaveAddColet
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDMobile { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// ID and GUID are ordinary columns beside the IDMobile key; the mapping shown makes
        /// neither of them unique or required.
        /// </summary>
        public string GUID { get; set; }
        public DateTime CreateDate { get; set; }
        public string Barcode { get; set; }
        //Expeditor
        public string Nume { get; set; }
        public string Telefon { get; set; }
        public int TaraID { get; set; }
        public string Tara { get; set; }
        public int JudetID { get; set; }
        public string Judet { get; set; }
        public int OrasID { get; set; }
        public string Oras { get; set; }
        public string Adresa { get; set; }
        //Destinatar
        public string NumeDestinatar { get; set; }
        public string TelefonDestinatar { get; set; }
        public int TaraDestinatarID { get; set; }
        public string TaraDestinatar { get; set; }
        public int JudetDestinatarID { get; set; }
        public string JudetDestinatar { get; set; }
        public int OrasDestinatarID { get; set; }
        public string OrasDestinatar { get; set; }
        public string AdresaDestinatar { get; set; }
        //Bunuri
        public string Continut { get; set; }
        /// <summary>
        /// Bucati and Greutate are doubles, so fractional values are stored as given. TextGreutate
        /// is a separate string column that nothing here ties to Greutate.
        /// </summary>
        public double Bucati { get; set; }
        public double Greutate { get; set; }
        public string TextGreutate { get; set; }
        public string Tip { get; set; }
        public string Moneda { get; set; }
        /// <summary>
        /// FirmaID and Firma, like the other ID/name pairs in this class, store a key and its text
        /// side by side, so changing one does not update the other.
        /// </summary>
        public int FirmaID { get; set; }
        public string Firma { get; set; }
        public double Suma { get; set; }
    }
    #endregion
}
