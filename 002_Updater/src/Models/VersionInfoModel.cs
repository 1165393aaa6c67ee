/*
 * Release catalog: a base download Url plus version entries, each naming its files.
 */
namespace Updater.Models;

public class VersionInfoModel
{
    public string Url { get; set; }
    public VersionInfoItemsModel[] Items { get; set; }
}

public class VersionInfoItemsModel
{
    public string Version { get; set; }

    public string[] Files { get; set; }
}
