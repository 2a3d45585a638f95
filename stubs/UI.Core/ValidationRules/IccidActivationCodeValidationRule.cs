// Stand-in for UI.Core's ICCID activation code rule: digits only, 4 to 16 of them.
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace UI.Core.ValidationRules
{
    public class IccidActivationCodeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string code = value as string ?? string.Empty;
            return code.Length >= 4 && code.Length <= 16 && code.All(char.IsDigit)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, "The activation code must be 4 to 16 digits");
        }
    }
}
