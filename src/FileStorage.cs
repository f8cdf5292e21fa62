using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Keeps objects in files under Application.persistentDataPath, written by XmlSerializer. It stores
/// the public read/write properties and runs the public constructor on load, so the state that the
/// stored classes keep outside their properties starts fresh: StoreData's dictionaries (rebuilt by
/// OnAfterDeserialize), Notifications' lists by type, loading flags, a quest's current-run values.
/// </summary>
public static class FileStorage
{
	public static bool Exists(string fileName)
	{
		return File.Exists(GetPath(fileName));
	}

	/// <summary>
	/// A missing file is no error.
	/// </summary>
	public static void Delete(string fileName)
	{
		File.Delete(GetPath(fileName));
	}

	/// <summary>
	/// Gives the default (null) when the file is absent or cannot be read.
	/// </summary>
	public static T LoadObjectFromFile<T>(string fileName)
	{
		string path = GetPath(fileName);

		if (!File.Exists(path))
		{
			return default(T);
		}

		try
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Reading " + fileName + " failed: " + e.Message);
			return default(T);
		}
	}

	public static void SaveObjectToFile<T>(string fileName, T data)
	{
		using (FileStream stream = File.Create(GetPath(fileName)))
		{
			new XmlSerializer(typeof(T)).Serialize(stream, data);
		}
	}

	private static string GetPath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}
}
