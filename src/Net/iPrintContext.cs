/*
 * Keeps per-Windows-user state for network calls: the saved user profile, an authentication flag,
 * the character set and language, and the security object. A static registry holds contexts made
 * through Create. Default returns the one whose LocalUser matches the current identity and
 * registers a new one when none does. Profile methods replace or clear the profile and then raise
 * change events for UserName, UserDisplayName and Authenticated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using iPrint.Common.Net.Security;
using System.Security.Principal;

namespace iPrint.Common.Net
{
    public class iPrintContext : INotifyPropertyChanged
    {
        UserProfile _userProfile;
        bool _authenticated;
        string _charSet;
        string _naturalLanguage;
        string _localUser;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only Create adds entries, and nothing here removes them.
        /// </summary>
        static List<iPrintContext> listContext = new List<iPrintContext>();

        internal HttpSecurity security;    // Global security object. We need one per security realm. Currently there is one realm, so one object

        public bool ProfileExists { get { if (_userProfile == null) return false; return true; } }
        public string Server { get { if (ProfileExists == false) return ""; return _userProfile.Server; } }
        /// <summary>
        /// Returns the profile's display name, not its login name. The setter ignores its value and
        /// only raises change events.
        /// </summary>
        public string UserName {
            get {
                if (ProfileExists == false) return "";
                return _userProfile.UserDisplayName;
            }
            set {
                OnPropertyChanged("UserName");
                OnPropertyChanged("UserDisplayName");
            }
        }
        public string UserDisplayName {
            get {
                if (ProfileExists == false)
                    return "";
                // Given name "Ann", surname "Lee" and server "srv" give "Ann Lee@srv".
                return UserName+"@"+Server;
            }
            set {
            }
        }

        public bool Authenticated {
            get { return _authenticated; }
            // Setting false also drops the profile, while setting true keeps the current one. No
            // change event is raised.
            set {
                if (value==false) {
                    _userProfile = null;
                }
                _authenticated = value;
            }
        }
        public string CharSet { get { return _charSet; } }
        public string NaturalLanguage { get { return _naturalLanguage; } }
        public string LocalUser { get { return _localUser; } }

        public Action<int> progressCallBack;

        public static iPrintContext Default {
            get {
                iPrintContext context=null;
                string currentUser;
                // Identity names are compared exactly. If CreateNew has added several contexts for
                // one user, the last one wins.
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) currentUser = identity.Name;
                foreach (iPrintContext c in listContext) {
                    if(c.LocalUser==currentUser) {
                        context = c;
                    }
                }
                if (context == null) {
                    context = Create();
                }
                return context;
            }
        }

        public iPrintContext() {
            this._charSet = "utf-8";
            this._naturalLanguage = "en-us";

            // The public constructor does not register the instance, so Default never returns one
            // built this way.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) this._localUser = identity.Name;
        }

        static iPrintContext Create() {
            iPrintContext context = new iPrintContext();
            listContext.Add(context);

            return context;
        }

        public static iPrintContext CreateNew() {
            return Create();
        }

        #region Profile
        /// <summary>
        /// Get the current User Profile
        /// </summary>
        public UserProfile GetUserProfile() {
            return this._userProfile;
        }

        public void SaveProfile(string server, string username, string password) {
            // All three values must be non-empty, otherwise the profile is cleared. The events
            // fire in both cases.
            if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password)) {
                this._userProfile = new UserProfile(server, username, password);
                _authenticated = true;
            }
            else {
                this._userProfile = null;
                _authenticated = false;
            }
            OnPropertyChanged("UserName");
            OnPropertyChanged("UserDisplayName");
            OnPropertyChanged("Authenticated");
        }

        public void SaveProfile(UserProfile userProfile) {
            if (userProfile != null) {
                // Stores a copy, so later changes to the caller's object are not seen here.
                _userProfile = new UserProfile(userProfile);
                _authenticated = true;
            }
            else {
                _userProfile = null;
                _authenticated = false;
            }
            OnPropertyChanged("UserName");
            OnPropertyChanged("UserDisplayName");
            OnPropertyChanged("Authenticated");
        }

        public void RemoveProfile() {
            _userProfile = null;
            _authenticated = false;
            OnPropertyChanged("UserName");
            OnPropertyChanged("UserDisplayName");
            OnPropertyChanged("Authenticated");
        }
        #endregion
    }
}
