using System.Collections.Generic;

namespace AppCalatori.Helpers
{
    class ClaseDB
    {
        public ClaseDB()
        {
        }
    }

    public class CreateBiletClass
    {
        public string TaraPlecare { get; set; }
        public string TaraSosire { get; set; }
        public Localitati OrasPlecare { get; set; }
        public Localitati OrasSosire { get; set; }
    }
    public class BluetoothDevicesClass
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    #region Colectarie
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
        public int? IDJudet { get; set; }
        public string Localitate { get; set; }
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
    #endregion
}
