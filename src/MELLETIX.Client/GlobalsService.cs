/*
 * Holds app-wide UI state: the admin flag, the dialogue width, a User record and whether the
 * new-user dialogue may open. Each setter compares with object.Equals and, only on a change,
 * stores the value and raises PropertyChanged with the name plus the old and new values.
 * OnUserChange is separate: assigning additional_user_data does not raise it, so callers must call
 * InvokeOnUserChange themselves.
 */
using Radzen;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client
{
    public class GlobalsService
    {
        private User _additional_user_data;
        public event Action<PropertyChangedEventArgs> PropertyChanged;
        public event Action OnUserChange;

        private bool _NewUserDialogueAvailable = true;

        public bool NewUserDialogueAvailable
        {
            get
            {
                return _NewUserDialogueAvailable;
            }
            set
            {
                if (!object.Equals(_NewUserDialogueAvailable, value))
                {
                    // The args are built before the field is overwritten so OldValue keeps the
                    // previous value; handlers then run after the store and read the new value
                    // through the getter.
                    var args = new PropertyChangedEventArgs { Name = "NewUserDialogueAvailable", NewValue = value, OldValue = _NewUserDialogueAvailable, IsGlobal = true };
                    _NewUserDialogueAvailable = value;
                    PropertyChanged?.Invoke(args);
                }
            }
        }

        public void InvokeOnUserChange()
        {
            OnUserChange?.Invoke();
        }


        public User additional_user_data
        {
            get
            {
                return _additional_user_data;
            }
            set
            {
                // Whether two User objects count as equal depends on User's Equals; setting the
                // same value again raises nothing.
                if (!object.Equals(_additional_user_data, value))
                {
                    var args = new PropertyChangedEventArgs { Name = "additional_user_data", NewValue = value, OldValue = _additional_user_data, IsGlobal = true };
                    _additional_user_data = value;
                    PropertyChanged?.Invoke(args);
                }
            }
        }
        private string _dialogueWidth = "80%";

        public string dialogueWidth
        {
            get
            {
                return _dialogueWidth;
            }
            set
            {
                if (!object.Equals(_dialogueWidth, value))
                {
                    var args = new PropertyChangedEventArgs { Name = "dialogueWidth", NewValue = value, OldValue = _dialogueWidth, IsGlobal = true };
                    _dialogueWidth = value;
                    PropertyChanged?.Invoke(args);
                }
            }
        }
        /// <summary>
        /// Starts false, so handlers see a change event only once it is first set to true.
        /// </summary>
        private bool _isAdmin = false;

        public bool isAdmin
        {
            get
            {
                return _isAdmin;
            }
            set
            {
                if (!object.Equals(_isAdmin, value))
                {
                    var args = new PropertyChangedEventArgs { Name = "isAdmin", NewValue = value, OldValue = _isAdmin, IsGlobal = true };
                    _isAdmin = value;
                    PropertyChanged?.Invoke(args);
                }
            }
        }
    }

    /// <summary>
    /// Payload for PropertyChanged; every setter in GlobalsService sets IsGlobal to true.
    /// </summary>
    public class PropertyChangedEventArgs
    {
        public string Name { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public bool IsGlobal { get; set; }
    }
}
