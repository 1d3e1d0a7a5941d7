/*
 * A DatePicker subclass adding no behaviour; Preserve keeps all its members from linker removal.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppCalatori.Helpers.Controlers
{
    [Preserve(AllMembers = true)]
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker()
        {
        }
    }
}
