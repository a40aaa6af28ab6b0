using System.Globalization;

namespace SELLELIN.Validations
{
    /// <summary>
    /// Checks a value. Validate returns null when the value is valid, else the message; the second
    /// form returns whether it is valid and gives the message.
    /// </summary>
    public interface IValidator<T>
    {
        string Validate(T value, CultureInfo cultureInfo);

        bool Validate(T value, out string msg, CultureInfo cultureInfo);
    }
}
