/*
 * Backs the keyword (password-like) section of a security screen: flags for support, secured,
 * authorized and locked state, retries left, the text of three forms (set, change, remove), and
 * message flags. The indexer implements IDataErrorInfo, so WPF validation asks it for an error
 * string by property name on each bound edit. Two field pairs validate each other: set keyword
 * with its repeat, and old with new keyword when changing. A field re-checks its partner by
 * raising that partner's property change, and ValidationIsActive stops the pair bouncing back and
 * forth. Besides returning a message, each check also updates the matching validity flag and
 * Error.
 */
using System;
using System.ComponentModel;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;

namespace NORBETRA.Configurator.Security
{
    public partial class KeywordModel : Jalterex.WPF.Base.Model, IDataErrorInfo
    {
        private bool _keywordSupported;

        private bool _showError;

        private bool _showSuccess;

        private string _message;

        private bool _isSecured;

        private bool _isAuthorized;
        
        private bool _isLocked;
        
        private int _retryLeft;

        private string _setKeywordText;

        private string _setKeywordTextRepeat;

        private bool _setKeywordValid;

        private string _changeOldKeyword;

        private string _changeNewKeyword;

        private bool _changeOldKeywordValid;

        private bool _changeNewKeywordValid;

        private string _removeKeyword;

        /// <summary>
        /// Guard that stops the keyword field and its repeat field, or the old and new keyword
        /// fields, from re-validating each other without end.
        /// </summary>
        private bool _validationIsActive;
        
        public bool KeywordSupported
        {
            get => _keywordSupported;
            set => SetProperty(ref _keywordSupported, value);
        }

        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        public bool ShowSuccess
        {
            get => _showSuccess;
            set => SetProperty(ref _showSuccess, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public bool IsSecured
        {
            get => _isSecured;
            set => SetProperty(ref _isSecured, value);
        }

        public bool IsAuthorized
        {
            get => _isAuthorized;
            set => SetProperty(ref _isAuthorized, value);
        }

        public bool IsLocked
        {
            get => _isLocked;
            set => SetProperty(ref _isLocked, value);
        }

        public int RetryLeft
        {
            get => _retryLeft;
            set => SetProperty(ref _retryLeft, value);
        }

        public string SetKeywordText
        {
            get => _setKeywordText;
            set => SetProperty(ref _setKeywordText, value);
        }

        public string SetKeywordTextRepeat
        {
            get => _setKeywordTextRepeat;
            set => SetProperty(ref _setKeywordTextRepeat, value);
        }

        public bool SetKeywordValid
        {
            get => _setKeywordValid;
            set => SetProperty(ref _setKeywordValid, value);
        }

        public string ChangeOldKeyword
        {
            get => _changeOldKeyword;
            set => SetProperty(ref _changeOldKeyword, value);
        }

        public string ChangeNewKeyword
        {
            get => _changeNewKeyword;
            set => SetProperty(ref _changeNewKeyword, value);
        }

        public bool ChangeOldKeywordValid
        {
            get => _changeOldKeywordValid;
            set => SetProperty(ref _changeOldKeywordValid, value);
        }

        public bool ChangeNewKeywordValid
        {
            get => _changeNewKeywordValid;
            set => SetProperty(ref _changeNewKeywordValid, value);
        }

        public string RemoveKeyword
        {
            get => _removeKeyword;
            set => SetProperty(ref _removeKeyword, value);
        }

        /// <summary>
        /// Public, so setting it from outside changes whether the next matching check raises its
        /// partner field.
        /// </summary>
        public bool ValidationIsActive
        {
            get => _validationIsActive;
            set => SetProperty(ref _validationIsActive, value);
        }

        /// <summary>
        /// Returns null for no error or a message to show; unknown column names also return null.
        /// Each branch first passes the value through CheckInput and returns its error unchanged on
        /// failure.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // Empty text means invalid with no message; a mismatch with the repeat field is
                // reported on the repeat field, not here.
                if (string.Equals(columnName, nameof(SetKeywordText), StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(SetKeywordText))
                    {
                        var checkResult = CheckInput(SetKeywordText);

                        if (checkResult.IsFailure)
                        {
                            Error = checkResult.Error;

                            SetKeywordValid = false;

                            return Error;
                        }

                        // For example text "abcd" with repeat "abce": this field returns no error,
                        // and raising SetKeywordTextRepeat makes the repeat field re-validate and
                        // show the mismatch message.
                        if (!string.Equals(SetKeywordText, SetKeywordTextRepeat))
                        {
                            OnPropertyChanged(nameof(SetKeywordTextRepeat));

                            return null;
                        }

                        if (!string.IsNullOrEmpty(SetKeywordText) &&
                            string.Equals(SetKeywordText, SetKeywordTextRepeat, StringComparison.Ordinal))
                        {
                            SetKeywordValid = true;

                            Error = null;

                            // Set when the repeat field matched first and raised this field;
                            // clearing it here and returning ends the exchange, so each pair check
                            // runs at most one round in each direction.
                            if (ValidationIsActive)
                            {
                                ValidationIsActive = false;

                                return null;
                            }

                            ValidationIsActive = true;

                            OnPropertyChanged(nameof(SetKeywordTextRepeat));

                            return null;
                        }
                    }
                   
                    // Reached only when SetKeywordText is null or empty, since every non-empty
                    // path returns above.
                    SetKeywordValid = false;
                    
                    return null;
                }
                else if (string.Equals(columnName, nameof(SetKeywordTextRepeat), StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(SetKeywordTextRepeat))
                    {
                        var checkResult = CheckInput(SetKeywordTextRepeat);

                        if (checkResult.IsFailure)
                        {
                            Error = checkResult.Error;

                            SetKeywordValid = false;

                            return Error;
                        }

                        // The mismatch message lives on the repeat field, translated through
                        // LanguageDictionary with an English fallback.
                        if (!string.Equals(SetKeywordText, SetKeywordTextRepeat))
                        {
                            Error = LanguageDictionary.Current.Translate("label.keywords_not_match", null, "Entered keywords do not match");

                            SetKeywordValid = false;

                            return Error;
                        }

                        if (!string.IsNullOrEmpty(SetKeywordTextRepeat) &&
                            string.Equals(SetKeywordText, SetKeywordTextRepeat, StringComparison.Ordinal))
                        {
                            SetKeywordValid = true;

                            Error = null;

                            if (ValidationIsActive)
                            {
                                ValidationIsActive = false;

                                return null;
                            }

                            // Trace with text "abcd" then repeat "abcd": this branch sets the flag
                            // and guard and raises SetKeywordText; that branch sees the guard,
                            // clears it and returns without raising this field again.
                            ValidationIsActive = true;

                            OnPropertyChanged(nameof(SetKeywordText));

                            return null;
                        }
                    }

                    // Reached only for an empty repeat field; the pair stays invalid with no
                    // message.
                    SetKeywordValid = false;

                    return null;
                }
                else if (string.Equals(columnName, nameof(ChangeOldKeyword), StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(ChangeOldKeyword))
                    {
                        var checkResult = CheckInput(ChangeOldKeyword);

                        if (checkResult.IsFailure)
                        {
                            Error = checkResult.Error;

                            ChangeOldKeywordValid = false;

                            return Error;
                        }

                        // For example old "1111" with new still empty: this field shows "New
                        // keyword is missing" and stays invalid until the new keyword branch
                        // raises it again.
                        if (string.IsNullOrEmpty(ChangeNewKeyword))
                        {
                            ChangeOldKeywordValid = false;
                            
                            Error = LanguageDictionary.Current.Translate("label.new_keyword_missing", null, "New keyword is missing");
                            
                            return Error;
                        }
                        
                        ChangeOldKeywordValid = true;

                        // A new keyword entered first still holds "Old keyword is missing", so it
                        // is re-validated; the guard stops its re-validation of this field from
                        // coming back here.
                        if (!ChangeNewKeywordValid && !ValidationIsActive)
                        {
                            ValidationIsActive = true;
                            OnPropertyChanged(nameof(ChangeNewKeyword));
                            ValidationIsActive = false;
                        }

                        Error = null;
                        
                        return Error;
                    }

                    // An empty old keyword clears its flag without a message.
                    ChangeOldKeywordValid = false;

                    return null;
                }
                else if (string.Equals(columnName, nameof(ChangeNewKeyword), StringComparison.Ordinal))
                {
                    // The new keyword needs an old keyword beside it; the two fields only become
                    // valid together.
                    if (!string.IsNullOrEmpty(ChangeNewKeyword))
                    {
                        var checkResult = CheckInput(ChangeNewKeyword);

                        if (checkResult.IsFailure)
                        {
                            Error = checkResult.Error;

                            ChangeNewKeywordValid = false;

                            return Error;
                        }

                        if (string.IsNullOrEmpty(ChangeOldKeyword))
                        {
                            ChangeNewKeywordValid = false;

                            Error = LanguageDictionary.Current.Translate("label.old_keyword_missing", null, "Old keyword is missing");

                            return Error;
                        }

                        // Re-validates the old keyword so its "New keyword is missing" message
                        // clears now that a new keyword exists. The old-keyword branch raises this
                        // field back at most once, behind the guard.
                        OnPropertyChanged(nameof(ChangeOldKeyword));

                        // Set only after the raise above, so during that raise it is still false;
                        // the old keyword branch therefore raises this field once more behind the
                        // guard, the nested pass raises the old field again, and that third call
                        // finds the guard set and stops.
                        ChangeNewKeywordValid = true;

                        Error = null;
                        
                        return Error;
                    }

                    ChangeNewKeywordValid = false;

                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Holds the last message any branch set; the paths for empty fields and the set-keyword
        /// mismatch path leave it as it was.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Clears only the result message and its flags; keyword texts, validity flags, the guard
        /// and Error are left unchanged.
        /// </summary>
        public void Reset()
        {
            ShowError = false;
            ShowSuccess = false;
            Message = null;
        }
    }
}
