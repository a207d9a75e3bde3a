/*
 * Keeps the app's accounts as one JSON string in isolated storage and tracks which account is
 * current. Every Account field is held as ProtectedData output in Base64, so lookups by uid go
 * through Account.Decode to compare plain text. Add builds the account, clears every other current
 * flag, inserts or replaces by decoded uid, and then saves. SetCurrentUser and Remove change only
 * the in-memory list until Save is called.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;

namespace dratania.Models
{


    public class Accounts
    {
        private const string KEY_ACCOUNTS_SETTINGS = "Accounts";
        private List<Account> _accounts;
        /// <summary>
        /// Set by the constructor, Add and SetCurrentUser, and cleared by Remove when the removed
        /// account was the current one.
        /// </summary>
        private Account _currentUser;
        

        /// <summary>
        /// Loads the saved list once, when the object is built. Later changes made by another
        /// Accounts instance are not picked up.
        /// </summary>
        public Accounts()
        {
            var iso = IsolatedStorageSettings.ApplicationSettings;
            if (iso.Contains(KEY_ACCOUNTS_SETTINGS))
            {
                var data = iso[KEY_ACCOUNTS_SETTINGS] as string;
                AccountsList =
                    JsonConvert.DeserializeObject<List<Account>>(data);
                
                // If several stored accounts are flagged current, the last one wins. If none is
                // flagged, CurrentUser stays null.
                foreach (var item in AccountsList)
                {
                    if (item.IsCurrentUser)
                        CurrentUser = item;
                }
            }
            else
            {
                // Nothing is written to storage until Save runs.
                AccountsList = new List<Account>();
            }
        }

        public List<Account> AccountsList
        {
            get { return _accounts; }
            private set { _accounts = value; }
        }

        public int Count
        {
            get
            {
                return AccountsList != null ? AccountsList.Count : 0;
            }
        }

        public Account CurrentUser
        {
            get { return _currentUser; }
            private set { _currentUser = value; }
        }

        /// <summary>
        /// The byte arrays are plain values that are protected inside Account. Decode reads them
        /// back as UTF-8, so text should be passed in UTF-8 form.
        /// </summary>
        public void Add(
            byte[] name,
            byte[] password,
            byte[] uid,
            byte[] token,
            byte[] expiresin,
            byte[] remindin,
            bool iscurrent)
        {
            var newAccount = new Account(
                    name,
                    password,
                    uid,
                    token,
                    expiresin,
                    remindin,
                    iscurrent);

            // A new uid goes to the front of the list, so the most recently added account comes
            // first.
            if (!AccountExist(newAccount))
            {
                ClearCurrentAccount();
                AccountsList.Insert(0,newAccount);
                CurrentUser = newAccount;
            }
            else
            {
                ClearCurrentAccount();
                // For a known uid the newly built account takes the stored one's place and becomes
                // current, so a new token or password passed here is stored.
                AccountsList[AccountsList.IndexOf(AccountOf(Account.Decode(newAccount.Uid)))] = newAccount;
                CurrentUser = newAccount;
            }
            // The whole list is rewritten on every Add, including the changed current flags.
            Save();
        }

        /// <summary>
        /// Serializes the full list and either overwrites the existing key or adds it. iso.Save
        /// then commits the settings to storage.
        /// </summary>
        public void Save()
        {
            var iso = IsolatedStorageSettings.ApplicationSettings;
            var data = JsonConvert.SerializeObject(AccountsList);
            if (iso.Contains(KEY_ACCOUNTS_SETTINGS))
                IsolatedStorageSettings.ApplicationSettings[KEY_ACCOUNTS_SETTINGS] = data;
            else
                iso.Add(KEY_ACCOUNTS_SETTINGS, data);
            iso.Save();
        }

        private void ClearCurrentAccount()
        {
            if (AccountsList.Count > 0)
            {
                foreach (var item in AccountsList)
                {
                    item.IsCurrentUser = false;
                }
            }
        }

        /// <summary>
        /// Compares decoded plain-text uids rather than the stored strings, since protecting the
        /// same bytes twice need not give the same output.
        /// </summary>
        private bool AccountExist(Account newAccount)
        {
            if (AccountsList.Count == 0)
                return false;
            var uid = Account.Decode(newAccount.Uid);
            foreach (var item in AccountsList)
            {
                if (Account.Decode(item.Uid).Equals(uid))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first account with that plain uid, or null. Add calls it only after
        /// AccountExist has found a match, so IndexOf gets an item that is in the list.
        /// </summary>
        private Account AccountOf(string id)
        {
            if (AccountsList.Count == 0)
                return null;
            foreach (var item in AccountsList)
            {
                if (Account.Decode(item.Uid).Equals(id))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// id is the plain uid. Every flag is cleared before the search, so when no account
        /// matches, the method returns null and no account is left flagged current.
        /// </summary>
        public Account SetCurrentUser(string id)
        {
            if (AccountsList.Count == 0)
                return null;
            ClearCurrentAccount();
            foreach (var item in AccountsList)
            {
                if (Account.Decode(item.Uid).Equals(id))
                {
                    item.IsCurrentUser = true;
                    CurrentUser = item;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike SetCurrentUser, this matches id against the stored, protected Base64 Uid, not the
        /// decoded one. Only the first match is removed. The return right after List.Remove ends
        /// the foreach before it can move on over the changed list.
        /// </summary>
        public void Remove(string id)
        {
            if (AccountsList.Count == 0)
                return;
            foreach (var item in AccountsList)
            {
                if (item.Uid == id)
                {
                    AccountsList.Remove(item);
                    if (item.IsCurrentUser)
                        CurrentUser = null;
                    return;
                }
            }
        }

    }

    /// <summary>
    /// Each string field holds ProtectedData output encoded as Base64, not plain text. The
    /// properties expose those stored forms, and Decode turns one back into text.
    /// </summary>
    public class Account
    {
        private bool _isCurrentUser;
        private string _name;
        private string _password;
        private string _uid;
        private string _token;
        private string _tokenSecret;
        private string _remindin;
        private string _expiresin;

        /// <summary>
        /// Reverses the constructor's steps: Base64 to bytes, ProtectedData.Unprotect with no extra
        /// entropy, then UTF-8 text. A null value gives an empty string.
        /// </summary>
        public static string Decode(string userData)
        {
            if (userData != null)
            {
                byte[] value = System.Convert.FromBase64String(userData);
                value = ProtectedData.Unprotect(value, null);
                return Encoding.UTF8.GetString(value, 0, value.Length);
            }
            return "";
        }

        /// <summary>
        /// Json.NET uses this constructor when Accounts loads the saved list. The stored strings
        /// then come back through the property setters without being protected again.
        /// </summary>
        public Account()
        {   
        }

        // 标记用户为CurrentUser
        public Account(
            byte[] name,
            byte[] password,
            byte[] uid,
            byte[] token,
            byte[] expiresin,
            byte[] remindin,
            bool iscurrent)
        {
            // Each value is protected with no extra entropy and then Base64-encoded, so that it
            // fits in the JSON string kept by Accounts.
            byte[] plainData = ProtectedData.Protect(name, null);
            _name = System.Convert.ToBase64String(plainData);

            plainData = ProtectedData.Protect(password, null);
            _password = Convert.ToBase64String(plainData);

            plainData = ProtectedData.Protect(uid, null);
            _uid = Convert.ToBase64String(plainData);

            plainData = ProtectedData.Protect(token, null);
            _token = Convert.ToBase64String(plainData);

            plainData = ProtectedData.Protect(expiresin, null);
            _expiresin = Convert.ToBase64String(plainData);

            plainData = ProtectedData.Protect(remindin, null);
            _remindin = Convert.ToBase64String(plainData);

            // No token secret is stored. The new account is always marked current, and
            // Accounts.Add then clears the flag on every other account.
            _tokenSecret = null;
            _isCurrentUser = true;
        }

        /// <summary>
        /// Encodes the new token the same way the constructor does. The change reaches storage only
        /// when Accounts.Save runs.
        /// </summary>
        public void ResetToken(string newToken)
        {   
            byte[] plainData = System.Text.Encoding.UTF8.GetBytes(newToken);
            plainData = ProtectedData.Protect(plainData, null);
            Token = Convert.ToBase64String(plainData);
        }

        public string GetUserName()
        {
            try
            {
                // The setting key is built from this account's Uid, and any failure, such as no
                // saved user info, gives an empty name.
                var rawuser = new RawUser(JToken.Parse(FileHelper.LoadSetting("AccountUserInfo" + this.Uid).ToString()));
                return rawuser == null ? string.Empty : rawuser.name;
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool IsCurrentUser
        {
            get { return _isCurrentUser; }
            set { _isCurrentUser = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string PassWord
        {
            get { return _password; }
            set { _password = value; }
        }

        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        public string TokenSecret
        {
            get { return _tokenSecret; }
            set { _tokenSecret = value; }
        }

        public string ExpiresIn
        {
            get { return _expiresin; }
            set { _expiresin = value; }
        }

        public string RemindIn
        {
            get { return _remindin; }
            set { _remindin = value; }
        }
    }
}
