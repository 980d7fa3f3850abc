/*
 * Holds the accounting data (one ABOUT record and a list of suppliers, each with transactions made
 * of line items) and moves it to and from a text file. JsonUtility turns any data-contract object
 * into a JSON string and back, and that round trip also drives the deep copies and the equality
 * test. writeFile writes a header line, then either two JSON lines or one Base64 line of AES
 * output, and readFile chooses its branch from that header. encrypt and decode build the same key
 * from the password through createLongKey, so reading an encrypted file needs the password it was
 * written with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace tsAccounting
{
    /// <summary>
    /// Tax settings of one transaction. The serializer stores the enums as numbers, so reordering
    /// TAX_TYPE or FRACTION_TYPE changes what saved files mean.
    /// </summary>
    [DataContract]
    struct TAX
    {
        [DataMember]
        internal TAX_TYPE taxType { get; set; }
        [DataMember]
        internal float taxRate { get; set; }
        [DataMember]
        internal FRACTION_TYPE fractionType { get; set; }
    }

    /// <summary>
    /// getTax adds tax only for EXT; INC and EXE both add zero.
    /// </summary>
    enum TAX_TYPE
    {
        EXT,
        INC,
        EXE
    }

    /// <summary>
    /// Chooses how getTax turns a fractional tax into a whole number: ROUND takes halves away from
    /// zero, DOWN floors and UP ceils.
    /// </summary>
    enum FRACTION_TYPE
    {
        ROUND,
        DOWN,
        UP
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Uses the runtime type of graph, so a derived object keeps its own members. A null graph
        /// throws at GetType.
        /// </summary>
        public static string Serialize(object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(graph.GetType()).WriteObject(stream, graph);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// A null string throws in GetBytes and malformed JSON throws in ReadObject; readFile
        /// catches both.
        /// </summary>
        public static T Deserialize<T>(string data)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return (T)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }

    internal class CommonData
    {
        /// <summary>
        /// readFile compares the first line of a file exactly against this and HEADER_ENC.
        /// </summary>
        const string HEADER = "[tsAccountingData]";
        const string HEADER_ENC = "[tsAccountingEncData]";
        /// <summary>
        /// These 16 ASCII characters become the 16-byte CBC IV that encrypt and decode share.
        /// </summary>
        const string AES_IV = "pf69DL6GrWFyZcMK";
        enum DATA_TYPE
        {
            NONE,
            ABOUT,
            SUPPLIERS
        }

        [DataContract]
        public class ABOUT
        {
            [DataMember]
            internal string companyName { get; set; }
            [DataMember]
            internal string postalCode { get; set; }
            [DataMember]
            internal string address1 { get; set; }
            [DataMember]
            internal string address2 { get; set; }
            [DataMember]
            internal string department { get; set; }
            [DataMember]
            internal string person { get; set; }
            [DataMember]
            internal string tel { get; set; }
            [DataMember]
            internal string mail { get; set; }
            [DataMember]
            internal string fax { get; set; }
            [DataMember]
            internal string account { get; set; }
        }

        [DataContract]
        public class SUPPLIERS
        {
            /// <summary>
            /// Not a data member, so saving, clone and equals all ignore it, and a clone has it at
            /// 0.
            /// </summary>
            internal int tag;
            [DataMember]
            public DateTime registDate { get; set; }
            [DataMember]
            internal string companyName { get; set; }
            [DataMember]
            internal string postalCode { get; set; }
            [DataMember]
            internal string address1 { get; set; }
            [DataMember]
            internal string address2 { get; set; }
            [DataMember]
            internal string department { get; set; }
            [DataMember]
            internal string person { get; set; }
            [DataMember]
            internal string tel { get; set; }
            [DataMember]
            internal string mail { get; set; }
            [DataMember]
            internal string fax { get; set; }
            [DataMember]
            internal string memo { get; set; }
            /// <summary>
            /// The initializer runs only for objects built with new. Deserialization fills the list
            /// from the JSON instead.
            /// </summary>
            [DataMember]
            internal List<TRANSACTION> transaction = new List<TRANSACTION>();

            /// <summary>
            /// Deep copy through a JSON round trip that includes the transactions; tag comes back
            /// as 0.
            /// </summary>
            public SUPPLIERS clone()
            {
                return JsonUtility.Deserialize<SUPPLIERS>(JsonUtility.Serialize(this));
            }
        }

        [DataContract]
        public class TRANSACTION
        {
            [DataMember]
            internal DateTime registDate { get; set; }
            [DataMember]
            internal string serialNo { get; set; }
            [DataMember]
            internal string subject { get; set; }
            [DataMember]
            internal string memo;
            [DataMember]
            internal string validityPeriod;
            [DataMember]
            internal DateTime estimateDate { get; set; }
            [DataMember]
            internal DateTime billDate { get; set; }
            [DataMember]
            internal TAX tax { get; set; }
            [DataMember]
            internal int status;
            [DataMember]
            internal List<ITEM> item = new List<ITEM>();
            /// <summary>
            /// check1, check2 and tag are not data members, so they are never saved and clone
            /// resets them to false and 0.
            /// </summary>
            internal bool check1;
            internal bool check2;
            internal int tag;
            /// <summary>
            /// Adds up each item's totalPrice; quantity and unitPrice are not used here. An empty
            /// item list gives 0.
            /// </summary>
            public double getSubTotal()
            {
                double result = 0;
                foreach (ITEM i in item)
                {
                    result += i.totalPrice;
                }

                return result;
            }

            public double getTax()
            {
                // Computes subtotal × rate / 100 in decimal for EXT only. Example: a subtotal of
                // 1234 at rate 10 gives 123.4.
                double tax = (double)((decimal)getSubTotal() * (this.tax.taxType == TAX_TYPE.EXT ? (decimal)this.tax.taxRate / 100 : 0));
                // Continuing the example, 123.4 becomes 123 with ROUND or DOWN and 124 with UP,
                // while 12.5 with ROUND would give 13. Any other enum value leaves the fraction as
                // it is.
                switch (this.tax.fractionType)
                {
                    case FRACTION_TYPE.ROUND:
                        tax = Math.Round(tax, MidpointRounding.AwayFromZero);
                        break;
                    case FRACTION_TYPE.DOWN:
                        tax = Math.Floor(tax);
                        break;
                    case FRACTION_TYPE.UP:
                        tax = Math.Ceiling(tax);
                        break;
                }
                return tax;
            }

            public double getTotal()
            {
                // Recomputes the subtotal on each call, so changes to item show up at once.
                return getSubTotal() + getTax();
            }

            public TRANSACTION clone()
            {
                return JsonUtility.Deserialize<TRANSACTION>(JsonUtility.Serialize(this));
            }
        }

        /// <summary>
        /// A value type, so foreach and list indexers hand out copies; changing an item in a list
        /// means writing the whole struct back.
        /// </summary>
        [DataContract]
        internal struct ITEM
        {
            [DataMember]
            internal string item { get; set; }
            [DataMember]
            internal string Name { get; set; }
            [DataMember]
            internal bool quantityEnable { get; set; }
            [DataMember]
            internal int quantity { get; set; }
            [DataMember]
            internal bool unitPriceEnable { get; set; }
            [DataMember]
            internal long unitPrice { get; set; }
            [DataMember]
            internal bool totalPriceEnable { get; set; }
            [DataMember]
            internal long totalPrice { get; set; }
        }

        /// <summary>
        /// Together with suppliers, these two fields are all that gets saved, loaded, cloned and
        /// compared.
        /// </summary>
        internal ABOUT about = new ABOUT();
        internal List<SUPPLIERS> suppliers = new List<SUPPLIERS>();

        /// <summary>
        /// Returns true on success. An unknown first line, or any exception, shows a message box
        /// and returns false. password is used only for the encrypted format.
        /// </summary>
        public bool readFile(string fileName, string password)
        {

            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string header = sr.ReadLine();
                    if (header == HEADER)
                    {
                        // suppliers is assigned only after the about line has parsed, and about
                        // only after suppliers has, so a failure on either line leaves the current
                        // data unchanged.
                        ABOUT newAbout = JsonUtility.Deserialize<ABOUT>(sr.ReadLine());
                        suppliers = JsonUtility.Deserialize<List<SUPPLIERS>>(sr.ReadLine());
                        about = newAbout;
                    }
                    else if (header == HEADER_ENC)
                    {
                        // Everything after the header is one Base64 block, and the trailing line
                        // break is whitespace that Base64 decoding skips. The decrypted text holds
                        // the same two JSON lines as the plain format. A wrong password usually
                        // throws in decode and is reported by the catch below.
                        using (StreamReader sr2 = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(decode(sr.ReadToEnd(), password))), Encoding.UTF8))
                        {
                            ABOUT newAbout = JsonUtility.Deserialize<ABOUT>(sr2.ReadLine());
                            suppliers = JsonUtility.Deserialize<List<SUPPLIERS>>(sr2.ReadLine());
                            about = newAbout;
                        }
                    }
                    else
                    {
                        // An empty file also lands here, because ReadLine then returns null.
                        MessageBox.Show("請求書データファイルではありません\n読み込みを中止します", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Serializes both fields before opening the file, so a serialization error throws before
        /// fileName is touched. StreamWriter overwrites any existing file.
        /// </summary>
        public bool writeFile(string fileName,bool encrypt,string password)
        {
            try
            {
                string aboutJSON = JsonUtility.Serialize(about);
                string suppliersJSON = JsonUtility.Serialize(suppliers);

                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    if (encrypt)
                    {
                        sw.WriteLine(HEADER_ENC);
                        // Joins the two JSON strings with \n so that decoding yields the two-line
                        // layout readFile expects.
                        sw.WriteLine(this.encrypt(aboutJSON + "\n" + suppliersJSON,password));
                    }
                    else
                    {
                        sw.WriteLine(HEADER);
                        sw.WriteLine(aboutJSON);
                        sw.WriteLine(suppliersJSON);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Uses AES-256 in CBC mode with PKCS7 padding, the fixed IV and the key from
        /// createLongKey. The output is Base64 so that it fits on one text line.
        /// </summary>
        private string encrypt(string data, string password)
        {
            using (RijndaelManaged AES = new RijndaelManaged())
            {
                AES.BlockSize = 128;
                AES.KeySize = 256;
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                AES.IV = Encoding.UTF8.GetBytes(AES_IV);
                // createLongKey yields 32 characters, hence at least 32 UTF-8 bytes. Take(32)
                // trims the extra bytes of multi-byte characters, so the key is always 256 bits.
                AES.Key = Encoding.UTF8.GetBytes(createLongKey(password)).Take(32).ToArray();
                ICryptoTransform encryptor = AES.CreateEncryptor(AES.Key, AES.IV);
                byte[] encrypted;

                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream ctStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(ctStream))
                        {
                            sw.Write(data);
                        }
                        // Read only after the StreamWriter is disposed, which also disposes the
                        // CryptoStream and writes the final padded block; reading earlier would
                        // miss that block.
                        encrypted = mStream.ToArray();
                    }
                }
                return Convert.ToBase64String(encrypted);

            }

        }

        /// <summary>
        /// Reverses encrypt with the same key, IV, mode and padding. Malformed Base64 throws
        /// FormatException.
        /// </summary>
        private string decode(string data,string password)
        {
            using (RijndaelManaged AES = new RijndaelManaged())
            {
                AES.BlockSize = 128;
                AES.KeySize = 256;
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                AES.IV = Encoding.UTF8.GetBytes(AES_IV);
                AES.Key = Encoding.UTF8.GetBytes(createLongKey(password)).Take(32).ToArray();
                ICryptoTransform decryptor = AES.CreateDecryptor(AES.Key, AES.IV);
                string plain = string.Empty;
                using (MemoryStream mStream = new MemoryStream(Convert.FromBase64String(data)))
                {
                    using (CryptoStream ctStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(ctStream))
                        {
                            plain = sr.ReadToEnd();
                        }
                    }
                }
                return plain;
            }
        }

        /// <summary>
        /// Appends a fixed 32-character suffix and keeps the first 32 characters, so Substring
        /// never throws, even for an empty password. Example: a 5-character password keeps 27
        /// suffix characters, and passwords sharing their first 32 characters give the same key.
        /// </summary>
        private string createLongKey(string password)
        {
            return (password + "9Fok5I4RL5FTrCVYjt15MV3ZkPLfWuWS").Substring(0, 32);
        }

        /// <summary>
        /// Deep copy through JSON; tag, check1 and check2 come back at their defaults.
        /// </summary>
        public CommonData clone()
        {
            CommonData newCommonData = new CommonData();
            string aboutJSON = JsonUtility.Serialize(about);
            string suppliersJSON = JsonUtility.Serialize(suppliers);
            newCommonData.about = JsonUtility.Deserialize<ABOUT>(aboutJSON);
            newCommonData.suppliers = JsonUtility.Deserialize<List<SUPPLIERS>>(suppliersJSON);
            return newCommonData;
        }

        /// <summary>
        /// Compares the JSON text of both fields. It ignores non-data members, treats the same
        /// suppliers in a different order as unequal, and throws on a null argument.
        /// </summary>
        public bool equals(CommonData commonData)
        {
            if (JsonUtility.Serialize(about) != JsonUtility.Serialize(commonData.about))
            {
                return false;
            }
            if (JsonUtility.Serialize(suppliers) != JsonUtility.Serialize(commonData.suppliers))
            {
                return false;
            }
            return true;
        }
    }
}
