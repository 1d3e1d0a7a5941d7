namespace AppCalatori.ServicesInterface
{
    /// <summary>
    /// Each check answers "Empty", "Invalid" or "Valid"; callers reject only the first two.
    /// </summary>
    public interface IValidationHelper
    {
        string ValidateEmail(string email);
        string ValidatePhone(string phone);
    }
}
