/*
 * Plain data holders for work order sheets: a flat row of work order, clip and timber values, an
 * asset record with an optional parent, and a set of area IDs. They carry no logic; nullable
 * members can report a missing value, while non-nullable ints read 0 when never assigned.
 */
namespace MES.Framework.API.Models.WorkOrderSheet;

public class WorkOrderSheetRow
{
    // WO fields
    public int WorkOrderId { get; set; }
    /// <summary>
    /// String members have no initializer, so any text value that is not set stays null.
    /// </summary>
    public string WorkOrderNumber { get; set; }
    public int AssetId { get; set; }
    public int? ProductId { get; set; }
    public int? ClipId { get; set; }
    public string ClipPartNumber { get; set; }
    public string CustomerClipPartNumber { get; set; }
    public double? ClipGauge { get; set; }
    public string ClipWidthTolerance { get; set; }
    public string ClipHeightTolerance { get; set; }
    public string ClipMaterialGrade { get; set; }
    public int? ClipTestCheckCycle { get; set; }
    public string ClipHoleSizes { get; set; }
    public string ClipHoleDetail { get; set; }
    public string ClipPunchParts { get; set; }
    public string ClipButtonParts { get; set; }
    public int? ClipTotalHoles { get; set; }
    public int? Quantity { get; set; }
    /// <summary>
    /// Sequence is non-nullable, unlike Quantity, so an unset sequence reads 0 rather than null.
    /// </summary>
    public int Sequence { get; set; }
    public string Status { get; set; }
    public string Notes { get; set; }
    public string Ship { get; set; }
    public string PartNumber { get; set; }
    public string CustomerName { get; set; }
    public string SectionName { get; set; }
    public string GradeName { get; set; }
    public string Program { get; set; }
    public double? CutLength { get; set; }
    public double? FinishedLength { get; set; }
    public int? BundleCount { get; set; }
    public string EntryKeeper { get; set; }
    public string ExitKeeper { get; set; }
    public string BottomKeeper { get; set; }

    // Clip fields
    public double? ClipWidth { get; set; }
    public double? ClipHeight { get; set; }
    public string HolePattern { get; set; }
    public string HoleGage { get; set; }
    public string SideGage { get; set; }
    public string WebHoles { get; set; }
    public string Tolerance { get; set; }
    public int? CleaningCycle { get; set; }

    // Timber fields
    public string StickSize { get; set; }
    public string GroovedTimber { get; set; }
    public string PaintCutType { get; set; }
    public string SpecialInstructions { get; set; }
    /// <summary>
    /// BandUp is tri-state: null means no value was given, which is distinct from false.
    /// </summary>
    public bool? BandUp { get; set; }
    
    public double? TargetLength { get; set; }

    public double? TopTolerance { get; set; }
    public double? BottomTolerance { get; set; }

    public int? FinishPcB { get; set; }

    public double? MillLength { get; set; }

    public int? MillPcB { get; set; }
}

// Resolved asset info from asset name
public class AssetInfo
{
    public int AssetId { get; set; }
    /// <summary>
    /// AssetName starts as an empty string, so it is only null if null is assigned explicitly.
    /// </summary>
    public string AssetName { get; set; } = "";
    /// <summary>
    /// Null here means no parent asset ID was set.
    /// </summary>
    public int? ParentAssetId { get; set; }
}

// Cached area ID lookups
public class AreaIds
{
    /// <summary>
    /// Each area ID is a plain int, so an area that was never assigned reads as 0 rather than null.
    /// </summary>
    public int Welds { get; set; }
    public int Saws { get; set; }
    public int Wax { get; set; }
    public int Paint { get; set; }
    public int Punch { get; set; }
    public int Clips { get; set; }
}
