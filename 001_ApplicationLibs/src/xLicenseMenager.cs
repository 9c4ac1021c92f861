using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Application.Libs
{
	public delegate void xLicenseMenagerStatusChanged(xLicenseMenager sender);

	/// <summary>
	/// licence module for application
	/// </summary>
	[Serializable]
	public class xLicenseMenager : IDisposable
	{
		const string CONFIGDATA = "cfl.data";

		public static string WEBSERVER = "http://licensing.example/net_config.xml";

		private static xLicenseMenager obj = null;

		Thread checkingLicenseThread = null;

		/// <summary>
		/// 	read current serial key from security dll
		/// </summary>
		/// <returns>{integer:number serial key}</returns>
		[System.Runtime.InteropServices.DllImport("SECURITY.DLL", EntryPoint = "utDLLGetDongleSerialNumber", ExactSpelling = true)]
		internal static extern Int32 utDLLGetDongleSerialNumber();

		xLicenseDataCollection licenseData = new xLicenseDataCollection();

		xLicenseStatus status = xLicenseStatus.Stop;

		private xLicenseMenager()
		{
			this.DebugModule = false;
		}

		public event xLicenseMenagerStatusChanged StatusChanged;

		/// <summary>
		/// singleton instance
		/// </summary>
		/// <returns></returns>
		public static xLicenseMenager Current
		{
			get
			{
				if (obj == null)
				{
					lock (typeof(xLicenseMenager))
					{
						if (obj == null)
						{
							obj = new xLicenseMenager();
						}
					}
				}

				return obj;
			}
		}

		/// <summary>
		/// true - save log data in log file on Startup application path with name checkLicenseLog.log
		/// </summary>
		public bool DebugModule { get; set; }

		/// <summary>
		/// debug stream writer
		/// </summary>
		public StreamWriter DebugStreamWriter
		{
			get;
			set;
		}


		/// <summary>
		/// active license key for clients Id
		/// </summary>
		public xLicenseDataCollection LicenseData
		{
			get
			{
				return this.licenseData;
			}

			set
			{
				this.licenseData = value;
			}
		}

		/// <summary>
		/// status of operation
		/// </summary>
		public xLicenseStatus Status
		{
			get
			{
				return this.status;
			}

			set
			{
				if (this.status != value)
				{
					this.status = value;
					this.OnStatusChanged(this);
				}
			}
		}

		/// <summary>
		/// check license for application
		/// </summary>
		public void CheckLicense(string guid, Version version)
		{
			Log("Start CheckLicense method");
			this.Status = xLicenseStatus.Checking;

			var nextCheck = LicenseData.LastCheck.AddDays(7);
			Log(string.Format("Last day when checked: {0}", nextCheck));

			if (nextCheck > DateTime.Now)
			{
				if (this.ContainsDefinition(guid))
				{
					if (this.IsValid(guid, false) == true)
					{
						Log(string.Format("Change status to Run"));
						this.Status = xLicenseStatus.Run;
						return;
					}
				}
			}

			Log(string.Format("Change Last day to now"));
			LicenseData.LastCheck = DateTime.Now;
			this.checkingLicenseThread = new Thread(this.GetSettingForApp);
			Dictionary<string, object> parameters = new Dictionary<string, object>()
				{
					{ "guid", guid },
					{ "version", version }
				};
			Log(string.Format("Begin checking thread"));
			this.checkingLicenseThread.Start(parameters);
		}

		/// <summary>
		/// deserialize from file
		/// </summary>
		public void Deserialize()
		{
			try
			{
				var cdpath = System.Windows.Forms.Application.StartupPath + "\\" + CONFIGDATA;
				FileInfo fi = new FileInfo(cdpath);

				if (fi.LastWriteTime > DateTime.Now)
				{
					File.Delete(cdpath);
				}

				if (File.Exists(cdpath))
				{
					using (StreamReader sr = new StreamReader(cdpath))
					{
						XmlReader xr = XmlReader.Create(sr);
						this.LicenseData.ReadXml(xr);
					}
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("License error: " + e.Message);
			}
		}

		/// <summary>
		/// dispose 
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Check validation for current license
		/// </summary>
		/// <returns></returns>
		public bool IsValid(string guid, bool checkStatus)
		{
			Log("Start IsValid method");
			if (checkStatus == true && this.Status != xLicenseStatus.Run)
			{
				return true;
			}

			DateTime currentDate = DateTime.Today;

			foreach (var item in licenseData)
			{
				// if have license
				if (item.Guid.Equals(guid))
				{
					// business version
					if (!item.IsTrial)
					{
						return true;
					}

					// if trial license
					if (item.TimeExpired > currentDate)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Check validation for current license
		/// </summary>
		/// <returns></returns>
		public bool IsValid(string guid)
		{
			return this.IsValid(guid, true);
		}

		/// <summary>
		/// generate log message
		/// </summary>
		/// <param name="message">message</param>
		protected void Log(string message)
		{
			if (this.DebugModule)
			{
				var filename = string.Format("{0}\\checkLicenseLog.log", System.Windows.Forms.Application.StartupPath);

				if (this.DebugStreamWriter == null)
				{
					this.DebugStreamWriter = new StreamWriter(filename);
				}

				this.DebugStreamWriter.WriteLine("{0}\t{1}", DateTime.Now, message);
			}
		}

		/// <summary>
		/// event onChange status
		/// </summary>
		/// <param name="xLicenseMenager"></param>
		protected void OnStatusChanged(xLicenseMenager xLicenseMenager)
		{
			if (this.StatusChanged != null)
			{
				this.StatusChanged(xLicenseMenager);
			}
		}

		/// <summary>
		/// add license data
		/// </summary>
		/// <param name="data">license data</param>
		private void AddLicenseData(xLicenseData data)
		{
			xLicenseData licenseToRemove = null;

			this.licenseData.ForEach(d =>
				{
					if (d.Guid.Equals(data.Guid))
					{
						licenseToRemove = d;
					}
				});

			if (licenseToRemove != null)
			{
				this.licenseData.Remove(licenseToRemove);
			}

			this.licenseData.Add(data);
		}

		/// <summary>
		/// if contains define
		/// </summary>
		/// <param name="guid">applicaion guid</param>
		/// <returns>true false</returns>
		private bool ContainsDefinition(string guid)
		{
			bool exist = false;

			this.LicenseData.ForEach(data =>
				{
					if (data.Guid.Equals(guid))
					{
						exist = true;
					}
				});

			return exist;
		}

		/// <summary>
		/// save license data and dispose members
		/// </summary>
		/// <param name="p">p</param>
		private void Dispose(bool p)
		{
			var cdpath = System.Windows.Forms.Application.StartupPath + "\\" + CONFIGDATA;
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(xLicenseDataCollection));

			using (StreamWriter sw = new StreamWriter(cdpath))
			{
				serializer.Serialize(sw, this.LicenseData);
			}

			if (this.DebugStreamWriter != null)
			{
				this.DebugStreamWriter.Dispose();
			}
		}

		/// <summary>
		/// download license settings for application
		/// </summary>
		/// <param name="arg">parameters with guid and version</param>
		private void GetSettingForApp(object arg)
		{
			Dictionary<string, object> parameters = (Dictionary<string, object>)arg;
			string guid = parameters["guid"].ToString();
			Version version = (Version)parameters["version"];

			Log(string.Format("Begin checking application {0} {1}", guid, version));

			HttpWebRequest request = null;

			WebResponse wrs = null;

			try
			{
				Log(string.Format("Check link {0}", WEBSERVER));
				request = WebRequest.Create(new Uri(WEBSERVER)) as HttpWebRequest;
				wrs = request.GetResponse();

				XmlDocument xdoc = new XmlDocument();
				xdoc.XmlResolver = null;
				xdoc.Load(wrs.GetResponseStream());
				Log(string.Format("Answare {0}", xdoc.InnerXml));

				var node = xdoc.DocumentElement;
				var serverNode = node.SelectSingleNode(string.Format("app[@id='{0}']", guid));

				if (serverNode == null)
				{
					return;
				}

				request = WebRequest.Create(new Uri(string.Format("{0}?key={1}&version={2}",
					serverNode.InnerText, xLicenseMenager.utDLLGetDongleSerialNumber(), version))) as HttpWebRequest;
				wrs = request.GetResponse();

				using (var sr = new StreamReader(wrs.GetResponseStream()))
				{
					xLicenseData licenseData = new xLicenseData();
					licenseData.UnSerialize(sr.ReadToEnd());
					this.AddLicenseData(licenseData);
				}

				Log(string.Format("Change status to run"));
				this.Status = xLicenseStatus.Run;
			}
			catch (Exception e)
			{
				Log(string.Format(e.Message));
			}
			finally
			{
				if (request != null)
				{
					request.Abort();
				}

				if (wrs != null)
				{
					wrs.Close();
				}

				Log(string.Format("Change status to run"));
				this.Status = xLicenseStatus.Run;
			}
		}
	}

	#region definitons

	/// <summary>
	/// status of license check process
	/// </summary>
	public enum xLicenseStatus
	{
		Checking = 0,
		Stop = 1,
		Run = 2
	}

	#endregion

	#region license data

	[Serializable]
	[XmlRoot(ElementName = "xLicenseDataCollection")]
	public class xLicenseDataCollection : List<xLicenseData>, IXmlSerializable
	{
		DateTime lastCheck = DateTime.Now;

		[XmlAttribute("lcheck")]
		public DateTime LastCheck
		{
			get
			{
				return this.lastCheck;
			}

			set
			{
				lastCheck = value;
			}
		}
		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			xLicenseData currentItem = null;

			while (reader.Read())
			{
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "xLicenseDataCollection":
							this.LastCheck = DateTime.Parse(reader["lcheck"]);
							break;
						case "config-item-data":
							currentItem = new xLicenseData();
							break;
						case "Guid":
							reader.Read();
							currentItem.Guid = reader.Value;
							break;
						case "IsTrial":
							reader.Read();
							var itrial = reader.Value;
							currentItem.IsTrial = bool.Parse(itrial);
							break;
						case "TimeExpired":
							reader.Read();
							var itime = reader.Value;
							currentItem.TimeExpired = DateTime.Parse(itime);
							break;
						default:
							break;
					}
				}
				else
				{
					switch (reader.Name)
					{
						case "config-item-data":

							if (currentItem != null)
							{
								this.Add(currentItem);
							}

							currentItem = null;
							break;
					}
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("lcheck", this.LastCheck.ToString());

			foreach (xLicenseData il in this)
			{
				writer.WriteStartElement("config-item-data");

				writer.WriteStartElement("Guid");
				writer.WriteString(il.Guid);
				writer.WriteEndElement();

				writer.WriteStartElement("IsTrial");
				writer.WriteString(il.IsTrial.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("TimeExpired");
				writer.WriteString(il.TimeExpired.ToString());
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

		#endregion
	}

	[Serializable]
	public class xLicenseData
	{
		string guid = string.Empty;
		bool isTrial = true;
		DateTime timeExpired = DateTime.Now;

		bool hashSerialize = true;

		#region encryption consts

		/// <summary>
		/// HASH algorithm, SHA1 or MD5
		/// </summary>
		const string HASHALGORITHM = "SHA1";

		/// <summary>
		/// do not monkey with it
		/// </summary>
		const string INITVECTOR = "@1B2c3D4e5F6g7H8";

		/// <summary>
		/// do not monkey with it
		/// </summary>
		const int KEYSIZE = 256;

		/// <summary>
		/// feel free to experiment
		/// </summary>
		const string PASSPHRASE = "PASSPHRASE_PLACEHOLDER";

		/// <summary>
		/// can be any string
		/// </summary>
		const string SALTVALUE = "SALT_PLACEHOLDER";

		/// <summary>
		/// number of iterations to do
		/// </summary>
		const int PASSWORDINTERACTION = 2;

		#endregion

		public string Guid
		{
			get
			{
				return this.guid;
			}

			set
			{
				this.guid = value;
			}
		}

		/// <summary>
		/// TRUE - hash serailization, FALSE normal xml
		/// </summary>
		public bool HashSerialize
		{
			get
			{
				return this.hashSerialize;
			}

			set
			{
				this.hashSerialize = value;
			}
		}

		public bool IsTrial
		{
			get
			{
				return this.isTrial;
			}

			set
			{
				this.isTrial = value;
			}
		}

		public DateTime TimeExpired
		{
			get
			{
				return this.timeExpired;
			}

			set
			{
				this.timeExpired = value;
			}
		}

		/// <summary>
		/// return serialized object
		/// </summary>
		/// <returns></returns>
		public string Serialize()
		{
			var str = string.Empty;

			using (MemoryStream ms = new MemoryStream())
			{
				var serializer = new System.Xml.Serialization.XmlSerializer(typeof(xLicenseData));
				serializer.Serialize(ms, this);

				ms.Position = 0;

				using (StreamReader sr = new StreamReader(ms))
				{
					str = sr.ReadToEnd();

					if (this.HashSerialize)
					{
						// encrypt data
						str = RijndaelHash.Encrypt(str, PASSPHRASE, SALTVALUE, HASHALGORITHM, PASSWORDINTERACTION, INITVECTOR, KEYSIZE);
					}
				}
			}

			return str;
		}

		/// <summary>
		/// unserialize data
		/// </summary>
		/// <param name="str">xml file</param>
		public void UnSerialize(string str)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (StreamWriter sw = new StreamWriter(ms))
				{
					var xmlstr = str;

					if (this.HashSerialize)
					{
						// decrypt data
						xmlstr = RijndaelHash.Decrypt(str, PASSPHRASE, SALTVALUE, HASHALGORITHM, PASSWORDINTERACTION, INITVECTOR, KEYSIZE);
					}

					sw.Write(xmlstr);
					sw.Flush();
					ms.Position = 0;

					var serializer = new System.Xml.Serialization.XmlSerializer(typeof(xLicenseData));
					var data = (xLicenseData)serializer.Deserialize(ms);
					this.Guid = data.Guid;
					this.IsTrial = data.IsTrial;
					this.TimeExpired = data.TimeExpired;
				}
			}
		}
	}

	public class RijndaelHash
	{
		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Convert strings defining encryption key characteristics into byte arrays.
			// Let us assume that strings only contain ASCII codes.
			// If strings include Unicode characters, use Unicode, UTF7, or UTF8
			// encoding.
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			// Convert our ciphertext into a byte array.
			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

			// First, we must create a password, from which the key will be
			// generated. This password will be generated from the specified
			// passphrase and salt value. The password will be created using
			// the specified hash algorithm. Password creation can be done in
			// several iterations.
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

			// Use the password to generate pseudo-random bytes for the encryption
			// key. Specify the size of the key in bytes (instead of bits).
			byte[] keyBytes = password.GetBytes(keySize / 8);

			// Create uninitialized Rijndael encryption object.
			RijndaelManaged symmetricKey = new RijndaelManaged();

			// It is reasonable to set encryption mode to Cipher Block Chaining
			// (CBC). Use default options for other symmetric key parameters.
			symmetricKey.Mode = CipherMode.CBC;

			// Generate decryptor from the existing key bytes and initialization
			// vector. Key size will be defined based on the number of the key
			// bytes.
			ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

			// Define memory stream which will be used to hold encrypted data.
			MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

			// Define cryptographic stream (always use Read mode for decryption).
			CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

			// Since at this point we don't know what the size of decrypted data
			// will be, allocate the buffer long enough to hold ciphertext;
			// plaintext is never longer than ciphertext.
			byte[] plainTextBytes = new byte[cipherTextBytes.Length];

			// Start decrypting.
			int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

			// Close both streams.
			memoryStream.Close();
			cryptoStream.Close();

			// Convert decrypted data into a string.
			// Let us assume that the original plaintext string was UTF8-encoded.
			string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

			// Return decrypted string.
			return plainText;
		}

		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Convert strings into byte arrays.
			// Let us assume that strings only contain ASCII codes.
			// If strings include Unicode characters, use Unicode, UTF7, or UTF8
			// encoding.
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			// Convert our plaintext into a byte array.
			// Let us assume that plaintext contains UTF8-encoded characters.
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			// First, we must create a password, from which the key will be derived.
			// This password will be generated from the specified passphrase and
			// salt value. The password will be created using the specified hash
			// algorithm. Password creation can be done in several iterations.
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

			// Use the password to generate pseudo-random bytes for the encryption
			// key. Specify the size of the key in bytes (instead of bits).
			byte[] keyBytes = password.GetBytes(keySize / 8);

			// Create uninitialized Rijndael encryption object.
			RijndaelManaged symmetricKey = new RijndaelManaged();

			// It is reasonable to set encryption mode to Cipher Block Chaining
			// (CBC). Use default options for other symmetric key parameters.
			symmetricKey.Mode = CipherMode.CBC;

			// Generate encryptor from the existing key bytes and initialization
			// vector. Key size will be defined based on the number of the key
			// bytes.
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			// Define memory stream which will be used to hold encrypted data.
			MemoryStream memoryStream = new MemoryStream();

			// Define cryptographic stream (always use Write mode for encryption).
			CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

			// Start encrypting.
			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

			// Finish encrypting.
			cryptoStream.FlushFinalBlock();

			// Convert our encrypted data from a memory stream into a byte array.
			byte[] cipherTextBytes = memoryStream.ToArray();

			// Close both streams.
			memoryStream.Close();
			cryptoStream.Close();

			// Convert encrypted data into a base64-encoded string.
			string cipherText = Convert.ToBase64String(cipherTextBytes);

			// Return encrypted string.
			return cipherText;
		}
	}

	#endregion
}
