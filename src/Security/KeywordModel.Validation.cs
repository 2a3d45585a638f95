using System.Linq;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.Security
{
    public partial class KeywordModel
    {
        /// <summary>
        /// Shortest and longest keyword the device takes (the Min and Max of the configuration's
        /// keyword parameter).
        /// </summary>
        private const int KeywordMinLength = 4;

        private const int KeywordMaxLength = 10;

        /// <summary>
        /// Checks one keyword entry: 4 to 10 characters, Latin letters and digits only, as the
        /// device command carries it. Matching of the two entries is checked by the indexer.
        /// </summary>
        public Result CheckInput(string keyword)
        {
            if (keyword.Length < KeywordMinLength)
            {
                return Result.Fail(LanguageDictionary.Current.Translate("label.keyword_too_short", new object[] { KeywordMinLength }, "Keyword must have at least {0} characters"));
            }

            if (keyword.Length > KeywordMaxLength)
            {
                return Result.Fail(LanguageDictionary.Current.Translate("label.keyword_too_long", new object[] { KeywordMaxLength }, "Keyword must have at most {0} characters"));
            }

            if (!keyword.All(c => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')))
            {
                return Result.Fail(LanguageDictionary.Current.Translate("label.keyword_invalid_characters", null, "Only Latin letters and digits are allowed"));
            }

            return Result.Ok();
        }
    }
}
