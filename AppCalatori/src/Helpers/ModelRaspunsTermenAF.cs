/*
 * Two plain response classes whose fields are all strings, so any numeric values arrive as text.
 */
#region Using Directives

using Xamarin.Essentials;

#endregion

namespace AppCalatori.Helpers
{
    public class VerificaSoferResult
    {
        public string ID { get; set; }
        public string Judet { get; set; }
        public string Localitate { get; set; }
        public string Nume { get; set; }
    }
    public class ResultDebarcare
    {
        public string Bilet { get; set; }
        public string NrFP { get; set; }
    }
}
