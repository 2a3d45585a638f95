// Stand-in for UI.Core's ICCID activation code rule: digits only, 4 to 16 of them. Plain (no WPF base), so the page that uses it loads under test.
using System.Globalization;
using System.Linq;

namespace UI.Core.ValidationRules
{
    public class IccidActivationCodeValidationRule
    {
        public (bool IsValid, string ErrorContent) Validate(object value, CultureInfo cultureInfo)
        {
            string code = value as string ?? string.Empty;
            return code.Length >= 4 && code.Length <= 16 && code.All(char.IsDigit)
                ? (true, null)
                : (false, "The activation code must be 4 to 16 digits");
        }
    }
}
