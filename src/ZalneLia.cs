/*
 * Stores and restores application settings in files under the user's roaming application-data
 * folder, encrypting their text with Rijndael (AES block size) in CBC mode under a key derived
 * from fixed strings. LoadSettings decrypts two files line by line, copies prefixed values into
 * Properties.Settings.Default, and may rewrite the second file through SaveAppSettings, which goes
 * through Encrypt. The rest covers XML serialization, column-number-to-letter conversion, SQL
 * Server connection strings for SqlClient and OLE DB, and number and date parse checks. MainData
 * pairs a value with a name.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Management.Instrumentation;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Security;
using System.Security.Cryptography;

using ADODB;

namespace ZalneLia
{
    public static class Helper
    {
        /// <summary>
        /// Encrypt and Decrypt both derive their key and IV from these three values, so changing
        /// any of them leaves existing settings files undecryptable.
        /// </summary>
        private static readonly string PasswordHash = "P@@Sw0rd";
        private static readonly string SaltKey = "S@LT&KEY";
        /// <summary>
        /// Used as the IV, so its ASCII bytes must be 16 long to match the 128-bit block size.
        /// </summary>
        private static readonly string VIKey = "@1B2c3D4e5F6g7H8";
        public static string Encrypt(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // PBKDF2 with the library's default iteration count turns the fixed password and salt
            // into a 32-byte, 256-bit key; the same inputs always give the same key, which is why
            // Decrypt can rebuild it.
            var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            // Zero padding extends the text to a multiple of 16 bytes, so a 40-byte text yields 48
            // cipher bytes.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // The final padded block is only written on FlushFinalBlock, so ToArray must
                    // come after it or the last block would be missing.
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return Convert.ToBase64String(cipherTextBytes);
        }
        public static string Decrypt(string encryptedText)
        {
            var cipherTextBytes = Convert.FromBase64String(encryptedText);
            var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            // Padding None keeps the zero bytes added by Encrypt in the output; they are removed
            // by the TrimEnd on the returned string.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // With no padding removed, the plaintext is as long as the ciphertext, so this buffer
            // is large enough.
            var plainTextBytes = new byte[cipherTextBytes.Length];

            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            // Any real trailing NUL characters in the original text are trimmed along with the
            // padding.
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }

        /// <summary>
        /// Writes three "Prefix:value" lines that LoadSettings parses back; the ZalneLia folder
        /// must already exist or WriteAllText throws.
        /// </summary>
        public static void SaveAppSettings(string CompanyName, string LicenseType, string Key)
        {
            string datapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filename = datapath + @"\ZalneLia\Andresettings.txt";

            // When ManuallySetup is on, the arguments for company and license are replaced, so
            // callers cannot set them.
            if (Properties.Settings.Default.ManuallySetup)
            {
                LicenseType = "Gold";
                CompanyName = Properties.Settings.Default.CompanyOverride;
            }

            string stBody = "";
            stBody = "CompanyName:" + CompanyName + "\n";
            stBody += "LicenseType:" + LicenseType + "\n";
            stBody += "Key:" + Key + "\n";

            stBody = Encrypt(stBody);
            File.WriteAllText(filename, stBody);
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// settings.txt is optional, but Andresettings.txt is read without a check, so a missing
        /// file makes ReadAllText throw.
        /// </summary>
        public static void LoadSettings()
        {
            #region "Settings.txt

            String datapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            String filename = datapath + @"\ZalneLia\settings.txt";
            //does filename exist
            if (File.Exists(filename))
            {
                String[] Lines;
                String stBody = File.ReadAllText(filename);
                stBody = Decrypt(stBody);
                Lines = stBody.Split('\n');
                foreach(string ln in Lines)
                {
                    // Lines without a known prefix are ignored and a repeated prefix overwrites
                    // the earlier value; Replace strips every occurrence of the prefix, not only
                    // the leading one.
                    if (ln.StartsWith("dbName:")) Properties.Settings.Default.DatabaseName = ln.Replace("dbName:", "");
                    else if (ln.StartsWith("ServerName:")) Properties.Settings.Default.ServerName = ln.Replace("ServerName:", "");
                    else if (ln.StartsWith("chTrusted:")) Properties.Settings.Default.Trusted = ln.Replace("chTrusted:", "").ToLower() == "true";
                    else if (ln.StartsWith("DBUname:")) Properties.Settings.Default.DBUname = ln.Replace("DBUname:", "");
                    else if (ln.StartsWith("DBPwd:")) Properties.Settings.Default.DBPwd = ln.Replace("DBPwd:", "");
                    else if (ln.StartsWith("PrivateFolder:")) Properties.Settings.Default.PrivateFolder = ln.Replace("PrivateFolder:", "");
                    else if (ln.StartsWith("SharedFolder:")) Properties.Settings.Default.SharedFolder = ln.Replace("SharedFolder:", "");
                    else if (ln.StartsWith("UseConncetionString:")) Properties.Settings.Default.UseConncetionString = ln.Replace("UseConncetionString:", "").ToLower() == "true";
                    else if (ln.StartsWith("ConString:")) Properties.Settings.Default.ConString = ln.Replace("ConString:", "");
                    else if (ln.StartsWith("ViewType:")) Properties.Settings.Default.ViewType = Convert.ToInt16(ln.Replace("ViewType:", ""));
                }
            }

            #endregion

            #region "andsettings.txt"

            // A non-numeric ViewType value makes Convert.ToInt16 throw, which stops loading before
            // this second file is read.
            string datapath1 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filename1 = datapath1 + @"\ZalneLia\Andresettings.txt";

            string stBody1 = File.ReadAllText(filename1);
            stBody1 = Decrypt(stBody1);
            string[] Lines1 = stBody1.Split('\n');
            bool bFinnishDate = false;
            // The split leaves an empty last entry after the trailing newline, which this filter
            // drops.
            foreach (string ln in Lines1.Where(ln => ln.Length > 0))
            {
                if (ln.StartsWith("CompanyName:")) Properties.Settings.Default.CompanyName = ln.Replace("CompanyName:", "");
                else if (ln.StartsWith("FinnishDate:"))
                {
                    // Only the presence of this line matters; its value is never read.
                    bFinnishDate = true;
                    continue;
                }
                else if (ln.StartsWith("LicenseType:")) Properties.Settings.Default.LicenseType = ln.Replace("LicenseType:", "");
                else if (ln.StartsWith("Key:"))
                {
                    string key = ln.Replace("Key:", "");
                    // Clearing first means a line carrying the demo key leaves Key empty rather
                    // than keeping an older value.
                    Properties.Settings.Default.Key = "";
                    if (key != "88L7G-U568A-OSQAI-2UV6O-1R2OA") Properties.Settings.Default.Key = key;
                }
            }
            if (bFinnishDate)
            {
                // A stored key such as "ABC" gives Silver; an empty key gives Bronze.
                string license = (Properties.Settings.Default.Key.Length > 0 && Properties.Settings.Default.Key != "88L7G-U568A-OSQAI-2UV6O-1R2OA") ? "Silver" : "Bronze";

                // A company named "Demo" is renamed "Free"; any other name is kept.
                string company = (Properties.Settings.Default.CompanyName == "Demo") ? "Free" : Properties.Settings.Default.CompanyName;
                // The rewritten file has no FinnishDate line, so later loads skip this branch.
                if (license == "Bronze")
                    SaveAppSettings("Free", license, "88L7G-U568A-OSQAI-2UV6O-1R2OA");
                else
                    SaveAppSettings(company, license, Properties.Settings.Default.Key);

                // Set after SaveAppSettings, so the in-memory license is Silver or Bronze even
                // when ManuallySetup wrote Gold to the file.
                Properties.Settings.Default.LicenseType = license;
            }

            #endregion
            Properties.Settings.Default.Save();
        }
        public static object XmlDeserializeFromString(string objectData, Type type)
        {
            var serializer = new XmlSerializer(type);
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return result;
        }
        /// <summary>
        /// Gives one or two letters, so only 1 through 702 map to letters; 702 traces to
        /// ((701/26)+64)=90 and ((701%26)+65)=90, giving "ZZ", and larger numbers push the first
        /// character past 'Z'.
        /// </summary>
        public static string ColToLetter(int iCol)
        {
            // Function returns base on 26 alpha character set
            // For example: =ColToLetter(28) returns AB
            string stRet = "";
            if (iCol > 26)
            {
                // For 28: (27/26)+64=65 gives 'A' and (27%26)+65=66 gives 'B', giving "AB".
                int iTens = ((iCol - 1) / 26) + 64;
                int iOnes = ((iCol - 1) % 26) + 65;
                stRet = Convert.ToChar(iTens).ToString() + Convert.ToChar(iOnes).ToString();
            }
            else
                stRet = Convert.ToChar(iCol + 64).ToString();
            return stRet;
        }
        /// <summary>
        /// Extension method on any object; a null instance throws at GetType.
        /// </summary>
        public static string XmlSerializeToString(this object objectInstance)
        {
            var serializer = new XmlSerializer(objectInstance.GetType());
            var sb = new StringBuilder();

            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, objectInstance);
            }
            return sb.ToString();
        }
        public static T XmlDeserializeFromString<T>(string objectData)
        {
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }
        public static string GetConnectionStringReader(string ServerName, string DatabaseName, bool Trusted, string DBUname, string DBPwd)
        {
            // The {0} placeholder is filled below with either the Windows or the SQL login part; a
            // brace in the server or database name makes string.Format throw.
            string strConn = "Data Source=" + ServerName + ";Initial Catalog=" + DatabaseName + ";{0};"; 
            if (Trusted)
                strConn = string.Format(strConn, "Integrated Security=SSPI;Persist Security Info=True");
            else
            {
                strConn = string.Format(strConn, "User Id = " + DBUname + "; Password = " + DBPwd);
            }
            return strConn;

        }
        public static string GetConnectionString(string ServerName, string DatabaseName, bool Trusted, string DBUname, string DBPwd)
        {
            // OLE DB form of the same string, with SQLOLEDB as provider and fixed driver options;
            // the login part goes into {0} exactly as in GetConnectionStringReader.
            string strConn = "Provider=SQLOLEDB.1;{0};Data Source=" + ServerName;
            strConn = strConn + ";Use Procedure for Prepare=1;Auto Translate=True;Packet Size=4096;Use Encryption for Data=False;Tag with column collation when possible=False;";
            strConn = strConn + ";Initial Catalog=" + DatabaseName;
            if (Trusted)
                strConn = string.Format(strConn, "Integrated Security=SSPI;Persist Security Info=True");
            else
            {
                strConn = string.Format(strConn, "User Id = " + DBUname + "; Password = " + DBPwd);
            }
            return strConn;
        }
        /// <summary>
        /// Parsing uses the current culture, and Convert.ToDecimal returns 0 for a null string, so
        /// null counts as numeric.
        /// </summary>
        internal static bool IsNumeric(string Number)
        {
            try
            {
                Convert.ToDecimal(Number);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        internal static bool IsDate(string p)
        {
            try
            {
                // Convert.ToDateTime returns DateTime.MinValue for a null string, so null counts
                // as a date; parsing follows the current culture.
                Convert.ToDateTime(p);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Holds a value and its display name; the internal constructor lets only this assembly create
    /// instances.
    /// </summary>
    public class MainData
    {
        public string Value { get; set; }
        public string Name { get; set; }
        internal MainData(string value, string name)
        {
            Value = value;
            Name = name;
        }
    }
}
