using System.Text.RegularExpressions;
using AppCalatori.Services;
using AppCalatori.ServicesInterface;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValidationHelper))]
namespace AppCalatori.Services
{
    class ValidationHelper : IValidationHelper
    {
        public string ValidateEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return "Empty";
            }
            return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$") ? "Valid" : "Invalid";
        }

        public string ValidatePhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return "Empty";
            }
            // Digits may be split by spaces, dots or dashes; "+" only at the start.
            return Regex.IsMatch(phone.Trim(), @"^\+?[0-9][0-9 .\-]{5,18}[0-9]$") ? "Valid" : "Invalid";
        }
    }
}
