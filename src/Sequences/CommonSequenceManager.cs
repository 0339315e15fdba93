/*
 * Creates one shared instance of each sequence class on first use and registers a fresh builder
 * from it under a lookup name through the register delegate. The instances sit in static fields,
 * so every manager object and every later Register call reuses the same sequence objects and the
 * state they hold. The static getters build from those same instances, so Register must run before
 * any getter is called, or the field is still null and the call throws.
 */
namespace WeldingCommon.Sequences;

using Aurora;
using Aurora.Api;

/// <summary>
/// Abstract and virtual, so a derived manager can override Register, and can call this base version
/// to keep these common sequences, around its own registrations.
/// </summary>
public abstract class CommonSequenceManager
{
    /// <summary>
    /// Static, so these instances are shared process-wide and not per manager object.
    /// </summary>
    public static SeqMarkGrid _SeqMarkGrid;
    public static SeqScannerCalibration _SeqScannerCalibration;
    public static SeqUploadWeldingList _SeqUploadWeldingList;
    public static SeqTeachingRun _SeqTeachingRun;
    public static SeqScoutNormal _SeqScoutNormal;
    public static SeqScoutFlyingVision _SeqScoutFlyingVision;
    public static SeqReceiveCellInfo _SeqReceiveCellInfo;
    public static SeqReportCellResult _SeqReportCellResult;
    public static Main.SeqCheckWeldingComplete _SeqCheckWeldingComplete;

    /// <summary>
    /// Each block creates its instance only when the field is null, then always registers a new
    /// builder, so a repeated call registers the sequences again on the same instances.
    /// </summary>
    public virtual void Register(IAuroraEnvironment aurora, SequenceRegister register)
    {
        if (_SeqMarkGrid == null)
        {
            _SeqMarkGrid = new SeqMarkGrid();
        }
        register.Invoke(nameof(SeqMarkGrid), _SeqMarkGrid.Builder(), null);

        if (_SeqScannerCalibration == null)
        {
            _SeqScannerCalibration = new SeqScannerCalibration();
        }
        register.Invoke(nameof(SeqScannerCalibration), _SeqScannerCalibration.Builder(), null);

        if (_SeqUploadWeldingList == null)
        {
            _SeqUploadWeldingList = new SeqUploadWeldingList();
        }
        register.Invoke(nameof(SeqUploadWeldingList), _SeqUploadWeldingList.Builder(), null);

        // The teaching run embeds the upload builder, so it is registered after the upload. The
        // screens and AlarmManager look all of these up by the class name.
        if (_SeqTeachingRun == null)
        {
            _SeqTeachingRun = new SeqTeachingRun();
        }
        register.Invoke(nameof(SeqTeachingRun), _SeqTeachingRun.Builder(), null);

        if (_SeqScoutNormal == null)
        {
            _SeqScoutNormal = new SeqScoutNormal();
        }
        register.Invoke(nameof(SeqScoutNormal), _SeqScoutNormal.Builder(), null);

        if (_SeqScoutFlyingVision == null)
        {
            _SeqScoutFlyingVision = new SeqScoutFlyingVision();
        }
        register.Invoke(nameof(SeqScoutFlyingVision), _SeqScoutFlyingVision.Builder(), null);

        if (_SeqReceiveCellInfo == null)
        {
            _SeqReceiveCellInfo = new SeqReceiveCellInfo();
        }
        register.Invoke(nameof(SeqReceiveCellInfo), _SeqReceiveCellInfo.Builder(), null);

        if (_SeqReportCellResult == null)
        {
            _SeqReportCellResult = new SeqReportCellResult();
        }
        register.Invoke(nameof(SeqReportCellResult), _SeqReportCellResult.Builder(), null);

        if (_SeqCheckWeldingComplete == null)
        {
            _SeqCheckWeldingComplete = new Main.SeqCheckWeldingComplete();
        }
        // Unlike the others, this one is registered under a constant from CommonSequenceIds rather
        // than its class name, so lookups must use that constant.
        register.Invoke(CommonSequenceIds.SeqCheckWeldingComplete, _SeqCheckWeldingComplete.Builder(), null);
    }

    /// <summary>
    /// Each call returns a new builder wired to the shared instance, so two builders from the same
    /// getter share one set of step state.
    /// </summary>
    public static SequenceBuilder GetSeqBuilder_SeqMarkGrid()
    {
        return _SeqMarkGrid.Builder();
    }

    public static SequenceBuilder GetSeqBuilder_SeqScannerCalibration()
    {
        return _SeqScannerCalibration.Builder();
    }

    public static SequenceBuilder GetSeqBuilder_SeqUploadWeldingList()
    {
        return _SeqUploadWeldingList.Builder();
    }
}
