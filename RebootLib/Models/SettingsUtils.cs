namespace RebootLib.Models
{
	using System.IO;
	using System.Xml.Serialization;

	/// <summary>
	/// Reads and writes the settings file that the configurator saves and the watcher loads.
	/// </summary>
	public static class SettingsUtils
	{
		public static T ReadFromXmlFile<T>(string filePath)
		{
			using (var reader = new StreamReader(filePath))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append)
		{
			using (var writer = new StreamWriter(filePath, append))
			{
				new XmlSerializer(typeof(T)).Serialize(writer, objectToWrite);
			}
		}
	}
}
