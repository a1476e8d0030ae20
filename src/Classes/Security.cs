/*
 * Keeps the login security settings in an XML file named Sec.sec. The file lives in the shared
 * folder and is mirrored to a private working copy. LoadSettings copies the shared file over the
 * local one, then reads from it the enabled flag, the stored password with its salt, the user list
 * and the view-rights list. SaveUsersAndSettings writes the two lists and the flag into the local
 * copy, then copies that back over the shared file. CheckPassword reloads the file before it
 * compares. CreateSecurityFile starts a new file with a salted password, empty lists and security
 * switched off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;


namespace ZalneLia.Classes
{
    class Security
    {

        /// <summary>
        /// Mirrors the SecurityEnabled element. It stays false until LoadSettings finds the shared
        /// file.
        /// </summary>
        public bool IsSecurityEnabled { get; set; }

        #region Class AccessMethods
        /// <summary>
        /// Pairs of login and full name from the Users element. LoadSettings clears and refills
        /// this list, and SaveUsersAndSettings writes Value as User_Name and Name as Full_Name.
        /// </summary>
        public List<MainData> UserList
        {
            get
            {
                return userlist;
            }
            set
            {
                userlist = value;
            }
        }

        /// <summary>
        /// Rights as pairs of view name (Value) and login (Name) from UsersRights. Callers change
        /// this list object in place, and SaveUsersAndSettings writes it exactly as they leave it.
        /// </summary>
        public List<MainData> ViewUserList
        {
            get
            {
                return viewUserlist;
            }
            set
            {
                viewUserlist = value;
            }
        }

        /// <summary>
        /// Set to true by CreateSecurityFile, and by CheckPassword whenever it runs.
        /// </summary>
        public bool IsAutorized
        {
            get
            {
                return isAutorized;
            }
            set
            {
                isAutorized = value;
            }

        }
        #endregion
        #region Class variables

        /// <summary>
        /// path is the shared copy that is read from and published to; localpath is the working
        /// copy that every XML load and save goes through.
        /// </summary>
        string path = "";
        string localpath = "";
        public readonly bool IsAdmin = false;
        bool isAutorized = false;
        /// <summary>
        /// The stored Code attribute: either a hash or, when the file has no Salt, the plain value.
        /// </summary>
        string Password = "";
        string Salt = null;


        List<MainData> userlist = new List<MainData>();
        List<MainData> viewUserlist = new List<MainData>();

        static Security securityObject = null;
        #endregion

        /// <summary>
        /// Private, so Instance is the only way to get an object and all forms share one set of
        /// lists.
        /// </summary>
        private Security()
        {
            path = Properties.Settings.Default.SharedFolder + @"\Sec.sec";
            localpath = Properties.Settings.Default.PrivateFolder + @"\Sec.sec";
            IsSecurityEnabled = false;
        }

        /// <summary>
        /// The first call creates the object; later calls return that same object.
        /// </summary>
        public static Security Instance()
        {
            if (securityObject == null)
                securityObject = new Security();

            return securityObject;
        }

        public void CreateSecurityFile(string password)
        {
            try
            {
                XDocument securityDoc = new XDocument();
                // A format "N" Guid gives 32 hex digits with no dashes; the UTF-8 bytes of that
                // text become the salt.
                string salt = Guid.NewGuid().ToString("N");
                XElement sec = new XElement("Sec",
                 new XElement("Password",
                     new XAttribute("Code", HashPassword(password, salt)),
                     new XAttribute("Salt", salt)
                 ),
                 new XElement("Users"),
                 new XElement("UsersRights"),
                 new XElement("SecurityEnabled", false)
                  );

                securityDoc.Add(sec);
                // The file is written locally first and then copied over any existing shared file.
                securityDoc.Save(localpath);
                File.Copy(localpath, path, true);

                isAutorized = true;
            }
            catch (Exception ex)
            {
                // On failure the message is shown and isAutorized keeps its earlier value.
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public void LoadSettings()
        {
            
            // When the shared folder or file is missing, nothing is read and the lists, Password
            // and Salt keep their previous values.
            if (this.IsEnabled())
            {
                // The lists are cleared first so that loading again does not add every entry
                // twice.
                userlist.Clear();
                ViewUserList.Clear();
                // The shared file overwrites the local copy, so both this read and a later
                // SaveUsersAndSettings start from the shared version.
                File.Copy(path, localpath, true);
                XDocument securityDoc = XDocument.Load(localpath);

                // bool.ToString writes "True", so the comparison lowercases the value first.
                IsSecurityEnabled = securityDoc.Element("Sec").Element("SecurityEnabled").Value.ToLower().Equals("true"); 

                XElement xelPassword = securityDoc.Element("Sec").Element("Password");
                Password = xelPassword.Attribute("Code").Value;
                // The explicit string cast gives null when the attribute is absent, where .Value
                // would throw.
                Salt = (string)xelPassword.Attribute("Salt");

                var xelUsers = securityDoc.Descendants("Sec").Elements("Users");
                foreach (var user in xelUsers.Elements())
                {
                    MainData md = new MainData(user.Attribute("User_Name").Value, user.Attribute("Full_Name").Value);
                    userlist.Add(md);
                }

                var userrights = securityDoc.Descendants("Sec").Elements("UsersRights");
                foreach (var userright in userrights.Elements())
                {
                    MainData md = new MainData(userright.Attribute("ViewName").Value, userright.Attribute("LoginName").Value);
                    viewUserlist.Add(md);
                }
            }
        }

        public void SaveUsersAndSettings()
        {
            // The local copy must already exist, either written by CreateSecurityFile or copied by
            // LoadSettings.
            XDocument securityDoc = XDocument.Load(localpath);

            securityDoc.Element("Sec").Element("SecurityEnabled").Value = IsSecurityEnabled.ToString();

            XElement users = securityDoc.Element("Sec").Element("Users");
            // RemoveAll drops the children and attributes, so the in-memory lists replace the
            // stored ones completely.
            users.RemoveAll();
            foreach (MainData item in UserList)
            {
                XElement xu = new XElement("User", new XAttribute("User_Name", item.Value), new XAttribute("Full_Name", item.Name));
                users.Add(xu); ;
            }

            XElement userRights = securityDoc.Element("Sec").Element("UsersRights");
            userRights.RemoveAll();
            foreach (MainData item in viewUserlist)
            {
                XElement xu = new XElement("UserRight", new XAttribute("ViewName", item.Value), new XAttribute("LoginName", item.Name));
                userRights.Add(xu); ;
            }

            securityDoc.Save(localpath);
            File.Copy(localpath, path, true);
        }

        public bool CheckPassword(string password)
        {
            // Reloading on every check picks up a password that was changed in the shared file.
            LoadSettings();
            // A file written before passwords were hashed has no Salt and holds the password itself.
            isAutorized = ((Salt == null ? password : HashPassword(password, Salt)) == Password);
            return isAutorized;
        }

        /// <summary>
        /// The password as it is kept in the security file: PBKDF2 with the file's own salt.
        /// </summary>
        static string HashPassword(string password, string salt)
        {
            // PBKDF2 with 10000 iterations; the 32 derived bytes Base64-encode to 44 characters.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, System.Text.Encoding.UTF8.GetBytes(salt), 10000))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }
        public bool IsEnabled()
        {
            // Starts as true and ends false only when the shared folder or the shared Sec.sec is
            // missing.
            bool isenabled = true;

            try
            {
                if (!Directory.Exists(Properties.Settings.Default.SharedFolder))
                {

                    isenabled = false;
                    throw new System.ApplicationException();
                }
                else if (!File.Exists(path))
                {
                    isenabled = false;
                    throw new System.ApplicationException();
                }

            }
            catch (System.ApplicationException appEx)
            {
            }
            catch (System.Exception ex)
            {
            }
            return isenabled;
        }

    }
}
