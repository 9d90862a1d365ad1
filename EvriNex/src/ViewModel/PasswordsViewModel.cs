/*
 * Compares a typed password with the one given at construction and exposes a localized error text
 * through ErrMessage for binding.
 */
using System.Windows;

namespace EvriNex.ViewModel
{
    class PasswordsViewModel : ViewModelBase
    {
        public string ErrMessage
        {
            get { return _errmessage; }
            set
            {
                _errmessage = value;
                RaisePropertyChanged("ErrMessage");
            }
        }

        string _errmessage = string.Empty;
        string correctPasswords;
        /// <summary>
        /// Starts false; ToPlaying never sets it, so callers must.
        /// </summary>
        public bool Result { get; set; }

        public PasswordsViewModel(string _correct)
        {
            Result = false;

            correctPasswords = _correct;
        }

        /// <summary>
        /// Null or empty input sets "pempty"; otherwise only an exact, case-sensitive match returns
        /// true, and a mismatch sets "pincorrect". ErrMessage is not cleared on success.
        /// </summary>
        public bool ToPlaying(string inputPasswords)
        {
            if (string.IsNullOrEmpty(inputPasswords))
            {
                ErrMessage = Application.Current.TryFindResource("pempty") as string;
                return false;
            }

            if (inputPasswords == correctPasswords)
            {
                return true;
            }
            else
            {
                ErrMessage = Application.Current.TryFindResource("pincorrect") as string;
                return false;
            }
        }
    }
}
