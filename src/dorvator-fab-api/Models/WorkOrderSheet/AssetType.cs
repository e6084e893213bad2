namespace MES.Framework.API.Models.WorkOrderSheet;

/// <summary>
/// Classifies the station asset.
/// </summary>
public enum AssetType
{
    Weld,
    Saw,
    Wax,
    Paint,
    Punch,
    Clip
}
