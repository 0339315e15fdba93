namespace WeldingCommon.Sequences;

using Aurora;
using Aurora.Api;

/// <summary>
/// Holds one shared instance per calibration sequence in static fields, so every manager and every
/// static getter hands out builders from the same objects.
/// </summary>
public abstract class CommonSequenceManager
{
    public static SeqMarkGrid _SeqMarkGrid;
    public static SeqScannerCalibration _SeqScannerCalibration;
    public static SeqUploadWeldingList _SeqUploadWeldingList;

    /// <summary>
    /// Creates each sequence object only on first call; later calls reuse it and register a fresh
    /// builder under the class name.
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
    }

    /// <summary>
    /// The static getters read the shared fields without creating them, so they assume Register has
    /// already run at least once.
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
