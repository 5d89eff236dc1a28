/// <summary>
/// Load and Save pair shared by the settings, channel and data-file interfaces.
/// </summary>
internal interface IDataLoadable
{
	void Load();

	void Save();
}
