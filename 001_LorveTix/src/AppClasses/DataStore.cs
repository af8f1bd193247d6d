/*
 * Holds the application's serializable settings: API connection details, activation, trial and
 * setup flags, and a list of saved accounts that each carry their own API connection details.
 */
using LorveTix.AppClasses;
using System;
using System.Collections.Generic;

namespace LorveTix.AppClasses
{
    [Serializable]
    public class DataStore
    {
        /// <summary>
        /// Only the expiry, token and URL get starting values; the other strings and Accounts stay
        /// null until assigned, so callers must check them before use.
        /// </summary>
        public DataStore()
        {
            API_Expiry = System.DateTime.Now;
            API_Token = "";
            API_URL = "";
        }

        public bool Activated { get; set; }

        public bool AdvancedSetup { get; set; }

        public string API_Key { get; set; }

        public string API_Name { get; set; }

        public string API_Pool { get; set; }

        public string API_URL { get; set; }

        public string API_Client { get; set; }

        public bool API_Configured { get; set; }

        public string CompanyName { get; set; }

        public string Serial { get; set; }

        public string Device { get; set; }

        public string API_Token { get; set; }

        public DateTime API_Expiry { get; set; }

        public bool Free_Trial { get; set; }

        public DateTime LastUsed { get; set; }

        public bool Set_Up { get; set; }

        public List<Account> Accounts { get; set; }
    }

    /// <summary>
    /// One saved account, holding the same API fields as the settings plus a display name and an
    /// advanced flag.
    /// </summary>
    [Serializable]
    public class Account
    {
        public string Name { get; set; }

        public string API_Key { get; set; }

        public string API_Name { get; set; }

        public string API_Pool { get; set; }

        public string API_URL { get; set; }

        public string API_Client { get; set; }

        public bool Advanced { get; set; }
    }
}
