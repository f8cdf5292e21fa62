using System;

/// <summary>
/// What a newer version asks of this client: a main update has to be installed before playing, a
/// major or minor one is offered. None when the other version is not newer, or unknown.
/// </summary>
public enum UpdateInfo
{
	None,
	MainUpdate,
	MajorUpdate,
	MinorUpdate
}

/// <summary>
/// Client version "main.major.minor", e.g. "1.4.2". The main part is also the Photon app version,
/// so only clients that share it meet. Stored in SettingsData by FileStorage, hence the settable
/// parts and the empty constructor.
/// </summary>
[Serializable]
public class Version
{
	public Version()
	{
	}

	/// <summary>
	/// Missing parts count as 0; a part that is not a number throws.
	/// </summary>
	public Version(string version)
	{
		string[] parts = version.Split('.');

		this.MainVersion = int.Parse(parts[0]);
		this.MajorVersion = parts.Length > 1 ? int.Parse(parts[1]) : 0;
		this.MinorVersion = parts.Length > 2 ? int.Parse(parts[2]) : 0;
	}

	public int MainVersion { get; set; }

	public int MajorVersion { get; set; }

	public int MinorVersion { get; set; }

	/// <summary>
	/// Tells which part of newVersion is higher than this one, the highest part deciding. For
	/// example 1.2.3 against 1.3.0 is a major update, against 1.2.1 none.
	/// </summary>
	public UpdateInfo CompareWithNewVersion(Version newVersion)
	{
		if (newVersion == null)
		{
			return UpdateInfo.None;
		}

		if (newVersion.MainVersion != this.MainVersion)
		{
			return newVersion.MainVersion > this.MainVersion ? UpdateInfo.MainUpdate : UpdateInfo.None;
		}

		if (newVersion.MajorVersion != this.MajorVersion)
		{
			return newVersion.MajorVersion > this.MajorVersion ? UpdateInfo.MajorUpdate : UpdateInfo.None;
		}

		return newVersion.MinorVersion > this.MinorVersion ? UpdateInfo.MinorUpdate : UpdateInfo.None;
	}

	public override string ToString()
	{
		return string.Format("{0}.{1}.{2}", this.MainVersion, this.MajorVersion, this.MinorVersion);
	}
}
