/*
 * Plain data holders with no behaviour: AWBInfo carries one shipment record entirely as strings,
 * with two parallel groups of contact fields prefixed Exp and Dest, while GreutateAWB is a row
 * kept in a local SQLite table.
 */
using System.Collections.Generic;

namespace AppCalatori.Helpers
{
    public class AWBInfo
    {
        public string Data { get; set; }
        public string Suma { get; set; }
        public string Monedaplata { get; set; }
        public string Tiptrimitere { get; set; }
        public string Expnume { get; set; }
        public string Expadresa { get; set; }
        public string Bucati { get; set; }
        public string Exporas { get; set; }
        public string Exptelefon { get; set; }
        public string Expjudet { get; set; }
        public string Exptara { get; set; }
        public string Expemail { get; set; }
        public string Destnume { get; set; }
        public string Destoras { get; set; }
        public string Destadresa { get; set; }
        public string Desttelefon { get; set; }
        public string Destjudet { get; set; }
        public string Desttara { get; set; }
        public string Destemail { get; set; }
        public string Greutate { get; set; }
        public string Continut { get; set; }
        public string Sumaramburs { get; set; }
        public string Serie { get; set; }
        public string Chitanta { get; set; }
        public string Firmabilet { get; set; }
        public string Coduribara { get; set; }
        /// <summary>
        /// Unlike Coduribara, which is a single string, this holds codes as separate list entries;
        /// it stays null until assigned, since no initializer creates the list.
        /// </summary>
        public List<string> CoduribaraFix { get; set; }
    }

    public class GreutateAWB
    {
        /// <summary>
        /// SQLite fills IDMobile on insert, so callers do not choose its value.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDMobile { get; set; }
        public int IDColet { get; set; }
        public double Cantitate { get; set; }
    }
}
