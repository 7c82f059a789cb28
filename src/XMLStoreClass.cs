/*
 * Saves and loads objects as XML through XmlSerializer, using files under
 * Application.persistentDataPath and XML text assets under Resources/xml. Files are written either
 * as plain XML or in a scrambled form. CodeString produces that form by interleaving each byte
 * with a random one and Base64-encoding the result, and DecodeString reverses it by keeping every
 * even-indexed byte. The save methods delete the file when given null and throw on failure, while
 * the load methods return null for a missing file or any read or parse error. LoadAndSave tries
 * the saved file, then the resource, then the passed default, and Clone copies an object by an
 * in-memory XML round trip.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class XMLStoreClass
{
	public XMLStoreClass getClone()
	{
		return Clone<XMLStoreClass>(this);
	}

	/// <summary>
	/// Only what XmlSerializer writes survives the copy, which is public fields and properties. A
	/// type without the Serializable flag only logs a warning, and the copy is still tried.
	/// </summary>
	public static T Clone<T>(T source)
	{
		if (!typeof(T).IsSerializable)
		{
			PUBLIC.OutDebugWarning("Clone error: " + source);
		}
		// Uses the runtime type of source, so a derived object keeps its own members. A null
		// source throws here.
		XmlSerializer xmlSerializer = new XmlSerializer(source.GetType());
		using (System.IO.Stream stream = new MemoryStream())
		{
			using (TextWriter textWriter = new StreamWriter(stream, Encoding.UTF8))
			{
				xmlSerializer.Serialize(textWriter, source);
				// Rewinds the memory stream so deserialization reads what was just written.
				stream.Seek(0L, SeekOrigin.Begin);
				T result = (T)xmlSerializer.Deserialize(stream);
				textWriter.Close();
				stream.Close();
				return result;
			}
		}
	}

	public static string GetBase64(string toEncode)
	{
		// ASCII encoding turns any character outside 0-127 into '?', so this pair round-trips only
		// ASCII text.
		return Convert.ToBase64String(Encoding.ASCII.GetBytes(toEncode));
	}

	public static string Base64ToString(string toDecode)
	{
		byte[] bytes = Convert.FromBase64String(toDecode);
		return Encoding.ASCII.GetString(bytes);
	}

	/// <summary>
	/// Example: "AB" gives bytes 65 and 66, and the output holds 65, r1, 66, r2 before Base64,
	/// where r1 and r2 are random in 0-127. The same input therefore gives different text on each
	/// save. The Base64 round trip at the start just yields the ASCII bytes of str.
	/// </summary>
	private static string CodeString(string str)
	{
		byte[] array = Convert.FromBase64String(GetBase64(str));
		byte[] array2 = new byte[array.Length * 2];
		for (int i = 0; i < array.Length; i++)
		{
			array2[i * 2] = array[i];
			array2[i * 2 + 1] = (byte)UnityEngine.Random.Range(0, 128);
		}
		return Convert.ToBase64String(array2);
	}

	public static string DecodeString(string str)
	{
		byte[] array = Convert.FromBase64String(str);
		// Keeps bytes 0, 2, 4 and so on: for the example above, 4 bytes give back 65 and 66, which
		// is "AB". An odd length drops its last byte.
		byte[] array2 = new byte[array.Length / 2];
		for (int i = 0; i < array2.Length; i++)
		{
			array2[i] = array[i * 2];
		}
		return Base64ToString(Convert.ToBase64String(array2));
	}

	public static string getPath()
	{
		return Application.persistentDataPath + "/";
	}

	public static void SaveToEncrypted(object obj, string fileName)
	{
		fileName = getPath() + fileName;
		if (obj != null)
		{
			PUBLIC.OutDebug("+++ saving: " + fileName + " " + obj.GetType());
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
				StringBuilder stringBuilder = new StringBuilder();
				System.IO.StringWriter stringWriter = new System.IO.StringWriter(stringBuilder);
				xmlSerializer.Serialize(stringWriter, obj);
				stringWriter.Close();
				// FileMode.Create truncates an existing file, so a save replaces its old contents.
				using (System.IO.StreamWriter streamWriter = new StreamWriter(System.IO.File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8))
				{
					string text = CodeString(((object)stringBuilder).ToString());
					streamWriter.Write(text);
					streamWriter.Close();
					return;
				}
			}
			catch (Exception inner)
			{
				// Any serialize or write error is rethrown with the file name, unlike the loaders,
				// which log and return null.
				throw new Exception("Could Not Serialize object to " + fileName, inner);
			}
		}
		// A null object removes the saved file; File.Delete does nothing when the file is already
		// missing.
		System.IO.File.Delete(fileName);
	}

	public static void SaveToXml(object obj, string fileName)
	{
		fileName = getPath() + fileName;
		if (obj != null)
		{
			PUBLIC.OutDebug("+++ saving: " + fileName + " " + obj.GetType());
			try
			{
				using (System.IO.FileStream stream = System.IO.File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
					StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8);
					xmlSerializer.Serialize(streamWriter, obj);
					streamWriter.Close();
					return;
				}
			}
			catch (Exception inner)
			{
				throw new Exception("Could Not Serialize object to " + fileName, inner);
			}
		}
		System.IO.File.Delete(fileName);
	}

	public static object LoadFromEncrypted(Type type, string fileName)
	{
		object result = null;
		fileName = getPath() + fileName;
		PUBLIC.OutDebug("+++++++ start loading encrypted: " + fileName);
		if (!System.IO.File.Exists(fileName))
		{
			return null;
		}
		try
		{
			XmlSerializer xmlSerializer = new XmlSerializer(type);
			string value = null;
			using (StreamReader streamReader = new StreamReader(System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.UTF8))
			{
				value = streamReader.ReadToEnd();
				streamReader.Close();
			}
			// The file holds CodeString output, so it is unscrambled before parsing.
			string text = DecodeString(value);
			using (TextReader textReader = new StringReader(text))
			{
				result = xmlSerializer.Deserialize(textReader);
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed, and callers see only a null result.
			PUBLIC.OutDebug("!!!! Could Not Serialize object from " + fileName + ", exception: " + ex);
		}
		PUBLIC.OutDebug("+++++++ finish loading: " + fileName);
		return result;
	}

	public static object LoadFromXml(Type type, string fileName)
	{
		object result = null;
		fileName = getPath() + fileName;
		PUBLIC.OutDebug("+++++++ start loading: " + fileName);
		if (!System.IO.File.Exists(fileName))
		{
			return null;
		}
		try
		{
			XmlSerializer xmlSerializer = new XmlSerializer(type);
			using (System.IO.FileStream stream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				result = xmlSerializer.Deserialize(stream);
				stream.Close();
			}
		}
		catch (Exception ex)
		{
			PUBLIC.OutDebug("!!!! Could Not Serialize object from " + fileName + ", exception: " + ex);
		}
		PUBLIC.OutDebug("+++++++ finish loading: " + fileName);
		return result;
	}

	protected static object LoadFromResources(Type type, string fileName)
	{
		object result = null;
		// Drops everything from the first dot on, because Resources.Load takes names without
		// extensions: "settings.xml" becomes "settings" and "a.b.xml" becomes "a".
		string[] nameParts = fileName.Split('.');
		if (nameParts != null && nameParts.Length > 1)
		{
			fileName = nameParts[0];
		}
		PUBLIC.OutDebug("+-+-+-+-+-+-+ start loading from resources: " + fileName);
		TextAsset textAsset = Resources.Load("xml/" + fileName) as TextAsset;
		if (textAsset != null)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// Parses the text once with external resolution off. Malformed XML throws here, and
			// this method does not catch it.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(textAsset.text);
			XmlSerializer xmlSerializer = new XmlSerializer(type);
			System.IO.Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(textAsset.text));
			result = xmlSerializer.Deserialize(stream);
			stream.Close();
		}
		PUBLIC.OutDebug("+-+-+-+-+-+-+ loading complete: " + fileName);
		return result;
	}

	/// <summary>
	/// Nothing is saved here. It returns the persistent file if that loads, else the resource of
	/// the same name, else data itself. data must not be null, because its type picks the
	/// serializer.
	/// </summary>
	protected static object LoadAndSave(object data, string fileName)
	{
		Type type = data.GetType();
		object obj = LoadFromXml(type, fileName);
		if (obj == null)
		{
			obj = LoadFromResources(type, fileName);
			if (obj == null)
			{
				obj = data;
			}
		}
		return obj;
	}

	/// <summary>
	/// The same ".xml" for every instance.
	/// </summary>
	protected string getSuffix()
	{
		return ".xml";
	}
}
