/*
 * Loads and saves XmlSerializer data. OpenXml first tries a Resources text asset at the path, then
 * a file at the path plus ".xml", which it reads through DES decryption or, if that throws, as
 * plain XML. If everything fails, the result stays default(T). SaveXml writes only into an
 * existing directory, and OpenSaveFile tries the internal, external and persistent data folders in
 * that order. The DES provider is created on first use and shared by both transform getters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

public class XMLManager
{
	private static SymmetricAlgorithm CryptKey = null;

	private static readonly byte[] rgbKey = Encoding.ASCII.GetBytes("KEY_HERE");

	private static readonly byte[] rgbIV = Encoding.ASCII.GetBytes("IV__HERE");

	public static T OpenXml<T>(string path)
	{
		T result = default(T);
		TextAsset textAsset = Resources.Load<TextAsset>(path);
		if (textAsset != null)
		{
			StringReader stringReader = new StringReader(textAsset.text);
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				result = (T)xmlSerializer.Deserialize(stringReader);
				stringReader.Close();
			}
			finally
			{
				if (stringReader != null)
				{
					stringReader.Dispose();
				}
			}
		}
		else if (File.Exists(path + ".xml"))
		{
			try
			{
				result = XMLManager.DecryptAndDeserialize<T>(path + ".xml");
			}
			catch (Exception)
			{
				StreamReader streamReader = new StreamReader(path + ".xml");
				try
				{
					try
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
						result = (T)xmlSerializer.Deserialize(streamReader);
					}
					catch (Exception e)
					{
						// A plain parse failure is logged, and the result stays default(T).
						Debug.LogError(e.ToString());
					}
					streamReader.Close();
				}
				finally
				{
					if (streamReader != null)
					{
						streamReader.Dispose();
					}
				}
			}
		}
		Resources.UnloadAsset(textAsset);
		return result;
	}

	public static void SaveXml<T>(string path, string fileName, T data)
	{
		// Skips null data and data whose ToString is empty or whitespace.
		if (object.Equals(data, null) || string.IsNullOrEmpty(data.ToString()) || data.ToString().Trim().Length == 0)
		{
			return;
		}
		// When the directory is missing, nothing is saved and the directory is not created.
		if (Directory.Exists(path))
		{
			string filename = Path.Combine(path, fileName + ".xml");
			// The editor tools write into the project's Assets, which Resources.Load reads back as plain XML; saves stay encrypted.
			if (path.StartsWith("Assets"))
				using (StreamWriter streamWriter = new StreamWriter(filename)) new XmlSerializer(typeof(T)).Serialize(streamWriter, data);
			else
				XMLManager.EncryptAndSerialize<T>(filename, data);
		}
	}

	public static T OpenSaveFile<T>(string file)
	{
		T result = default(T);
		string path = string.Format("{0}/{1}", StorageDataPath.GetInternalDataPath(), file);
		result = XMLManager.OpenXml<T>(path);
		// A default result, such as null for a class, counts as not found and moves on to the next
		// folder.
		if (object.Equals(result, default(T)))
		{
			path = string.Format("{0}/{1}", StorageDataPath.GetExternalDataPath(), file);
			result = XMLManager.OpenXml<T>(path);
			if (object.Equals(result, default(T)))
			{
				path = string.Format("{0}/{1}", Application.persistentDataPath, file);
				result = XMLManager.OpenXml<T>(path);
			}
		}
		return result;
	}

	private static ICryptoTransform GetEncryptKey()
	{
		if (XMLManager.CryptKey == null)
		{
			XMLManager.CryptKey = new DESCryptoServiceProvider();
		}
		// Each call returns a new transform from the shared provider, using the same key and IV.
		ICryptoTransform result = XMLManager.CryptKey.CreateEncryptor(XMLManager.rgbKey, XMLManager.rgbIV);
		return result;
	}

	private static ICryptoTransform GetDecryptKey()
	{
		if (XMLManager.CryptKey == null)
		{
			XMLManager.CryptKey = new DESCryptoServiceProvider();
		}
		ICryptoTransform result = XMLManager.CryptKey.CreateDecryptor(XMLManager.rgbKey, XMLManager.rgbIV);
		return result;
	}

	private static void EncryptAndSerialize<T>(string filename, T data)
	{
		using (FileStream fileStream = File.Open(filename, FileMode.Create))
		{
			// Disposing the CryptoStream before the FileStream writes the final padded block into
			// the file.
			using (CryptoStream cryptoStream = new CryptoStream(fileStream, XMLManager.GetEncryptKey(), CryptoStreamMode.Write))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				xmlSerializer.Serialize(cryptoStream, data);
			}
		}
	}

	private static T DecryptAndDeserialize<T>(string filename)
	{
		T result;
		using (FileStream fileStream = File.Open(filename, FileMode.Open))
		{
			using (CryptoStream cryptoStream = new CryptoStream(fileStream, XMLManager.GetDecryptKey(), CryptoStreamMode.Read))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				// Reading through the CryptoStream decrypts the bytes as XmlSerializer consumes
				// them.
				result = (T)xmlSerializer.Deserialize(cryptoStream);
			}
		}
		return result;
	}
}
