/*
 * Lets a user edit a laser's stored power profiles and compare them with recorded measurements for
 * the device passed to the constructor. Every read goes through _Laser.LoadPowerProfile(). The
 * combo box index picks a profile, the list box index picks one of its parameters, and that
 * parameter's first PowerProfileParam is shown in the property grid. Saving copies that object
 * back into a newly loaded tree, writes it out as indented JSON and redraws the charts. A CSV
 * record is split into above-threshold groups; one group can be previewed with UpdateChartRecord,
 * and once uploaded it is overlaid on the profile chart, scaled to the profile's total time.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraLaser;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using Logger = Aurora.Api.Logger;

namespace WeldingCommon.Views
{
    internal class UCPowerProfileViewModel : NotifyPropertyChangedBase
    {
        #region Logger

        /// <summary>
        /// Each catch block in this class logs the exception message through this logger, together
        /// with the name of the failing method.
        /// </summary>
        private readonly Logger Log = new Logger(nameof(UCPowerProfileViewModel));

        #endregion Logger

        #region Properties

        /// <summary>
        /// Holds the labels "Profile 1" to "Profile N", rebuilt as a new collection each time so
        /// the binding sees a replaced list.
        /// </summary>
        private ObservableCollection<string> _ProfileList;

        public ObservableCollection<string> ProfileList
        {
            get { return _ProfileList; }
            set => SetProperty(ref _ProfileList, value);
        }

        /// <summary>
        /// Selects the entry in root.PowerProfilesLists for every chart, save, copy and delete
        /// path, so it must stay below the loaded profile count.
        /// </summary>
        private int _ProfileListSelectedIndex;

        public int ProfileListSelectedIndex
        {
            get { return _ProfileListSelectedIndex; }
            set => SetProperty(ref _ProfileListSelectedIndex, value);
        }

        private string _ProfileListSelectedItem;

        public string ProfileListSelectedItem
        {
            get { return _ProfileListSelectedItem; }
            set => SetProperty(ref _ProfileListSelectedItem, value);
        }

        private ObservableCollection<string> _ListboxProfileList;

        public ObservableCollection<string> ListboxProfileList
        {
            get { return _ListboxProfileList; }
            set => SetProperty(ref _ListboxProfileList, value);
        }

        /// <summary>
        /// Position in the current profile's PowerProfiles; save and the one-argument
        /// UpdateChartPowerProfile write the edited parameter back at this position.
        /// </summary>
        private int _ListboxProfileListSelectedIndex;

        public int ListboxProfileListSelectedIndex
        {
            get { return _ListboxProfileListSelectedIndex; }
            set => SetProperty(ref _ListboxProfileListSelectedIndex, value);
        }

        private string _ListboxProfileListSelectedItem;

        public string ListboxProfileListSelectedItem
        {
            get { return _ListboxProfileListSelectedItem; }
            set => SetProperty(ref _ListboxProfileListSelectedItem, value);
        }

        /// <summary>
        /// Spacing between record samples, compared against the summed profile Time values, so
        /// sample i sits at time i * RecordPeriod.
        /// </summary>
        private double _RecordPeriod;

        public double RecordPeriod
        {
            get { return _RecordPeriod; }
            set => SetProperty(ref _RecordPeriod, value);
        }

        /// <summary>
        /// When a CSV is loaded, values strictly above this start or extend a group and values
        /// strictly below it close an open group.
        /// </summary>
        private double _Threshold;

        public double Threshold
        {
            get { return _Threshold; }
            set => SetProperty(ref _Threshold, value);
        }

        /// <summary>
        /// Reference level for record scaling: chart code divides samples by twice this value.
        /// </summary>
        private double _StabilizedValue;

        public double StabilizedValue
        {
            get { return _StabilizedValue; }
            set => SetProperty(ref _StabilizedValue, value);
        }

        /// <summary>
        /// Holds one two-point LineSeries per profile parameter, with x expressed as a share (0 to
        /// 1) of the total profile time.
        /// </summary>
        private SeriesCollection _ChartPowerProfile;

        public SeriesCollection ChartPowerProfile
        {
            get { return _ChartPowerProfile; }
            set => SetProperty(ref _ChartPowerProfile, value);
        }

        /// <summary>
        /// Filled either by the overlay in UpdateChartPowerProfile() or by the UpdateChartRecord
        /// preview; each of them replaces the whole collection.
        /// </summary>
        private SeriesCollection _ChartRecord;

        public SeriesCollection ChartRecord
        {
            get { return _ChartRecord; }
            set => SetProperty(ref _ChartRecord, value);
        }

        /// <summary>
        /// Labels "Group 0", "Group 1" and so on, in the same order as _GroupList, so its selected
        /// index also indexes _GroupList.
        /// </summary>
        private ObservableCollection<string> _RegionIDList;

        public ObservableCollection<string> RegionIDList
        {
            get { return _RegionIDList; }
            set => SetProperty(ref _RegionIDList, value);
        }

        private int _RegionIDListSelectedIndex;

        public int RegionIDListSelectedIndex
        {
            get { return _RegionIDListSelectedIndex; }
            set => SetProperty(ref _RegionIDListSelectedIndex, value);
        }

        private string _RegionIDListSelectedItem;

        public string RegionIDListSelectedItem
        {
            get { return _RegionIDListSelectedItem; }
            set => SetProperty(ref _RegionIDListSelectedItem, value);
        }

        /// <summary>
        /// Runs of above-threshold values from the last CSV that parsed; it is reassigned rather
        /// than cleared, so a list already uploaded keeps its contents.
        /// </summary>
        private List<List<double>> _GroupList = new List<List<double>>();

        /// <summary>
        /// The group overlaid on the profile chart; it is the same list object as the chosen
        /// _GroupList entry. While it is empty, no record segments are drawn.
        /// </summary>
        private List<double> _UploadedRecord = new List<double>();

        #endregion Properties

        #region Command

        public ICommand CMD_SaveProfiles { get; }
        public ICommand CMD_LoadProfiles { get; }
        public ICommand CMD_AddProfiles { get; }
        public ICommand CMD_CopyProfiles { get; }
        public ICommand CMD_DeleteProfiles { get; }
        public ICommand CMD_LoadRecordProfiles { get; }
        public ICommand CMD_UploadRecord { get; }
        public ICommand CMD_AddParameter { get; }
        public ICommand CMD_CopyParameter { get; }
        public ICommand CMD_DeleteParameter { get; }

        #endregion Command

        #region Constructor

        /// <summary>
        /// _Laser is null when deviceId resolves to something that is not a Laser, and every
        /// profile method dereferences it. With the defaults below, a profile whose Time values sum
        /// to 2 overlays at most 100 record samples.
        /// </summary>
        public UCPowerProfileViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            _DeviceManger = aurora.DeviceManager;
            _Laser = _DeviceManger[deviceId] as Laser;
            CMD_SaveProfiles = new DelegateCommand(PerformCmdSaveProfiles);
            CMD_LoadProfiles = new DelegateCommand(PerformCmdLoadProfiles);
            CMD_AddProfiles = new DelegateCommand(PerformCmdAddProfiles);
            CMD_CopyProfiles = new DelegateCommand(PerformCmdCopyProfiles);
            CMD_DeleteProfiles = new DelegateCommand(PerformCmdDeleteProfiles);
            CMD_LoadRecordProfiles = new DelegateCommand(PerformCmdLoadRecordProfiles);
            CMD_UploadRecord = new DelegateCommand(PerformCmdUploadRecord);
            CMD_AddParameter = new DelegateCommand(PerformCmdAddParameter);
            CMD_CopyParameter = new DelegateCommand(PerformCmdCopyParameter);
            CMD_DeleteParameter = new DelegateCommand(PerformCmdDeleteParameter);
            RecordPeriod = 0.02;
            Threshold = 0.05;
            StabilizedValue = 0.1;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Rebuilds both charts from a new load. The first pass sums the Time of each parameter's
        /// first PowerProfileParam. The second pass turns each parameter into a segment that runs
        /// from the running share before it to the share after it and goes from StartPowerPercent
        /// to EndPowerPercent. Example: Times 1 and 3 give a sum of 4, so the segments span x
        /// 0–0.25 and 0.25–1.0. If every Time is 0, the divisions give NaN positions.
        /// </summary>
        public void UpdateChartPowerProfile()
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            ChartPowerProfile = new SeriesCollection();
            double sum_time = 0.0;

            // 파워프로파일 그래프 그리기
            for (int i = 0; i < root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles.Count; i++)
            {
                sum_time = sum_time + root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].Time;
            }
            double before = 0.0;
            double after = 0.0;
            for (int i = 0; i < root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles.Count; ++i)
            {
                before = after;
                after = after + root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].Time / sum_time;
                double firstValue = root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].StartPowerPercent;
                double secondValue = root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].EndPowerPercent;
                var values = new ChartValues<ObservablePoint>
                {
                    new ObservablePoint(before, firstValue),
                    new ObservablePoint(after, secondValue)
                };
                ChartPowerProfile.Add(new LineSeries
                {
                    Title = string.Format("Line {0}", ChartPowerProfile.Count + 1),
                    Values = values
                });
            }
            // The overlay runs only on the uploaded group and needs at least two samples, because
            // each segment reads sample i+1.
            ChartRecord = new SeriesCollection();

            // 업로드된 레코드 데이터 그래프 그리기
            {
                before = 0.0;
                after = 0.0;
                for (int i = 0; i < _UploadedRecord.Count - 1; ++i)
                {
                    // Stops at the first sample whose time i * RecordPeriod reaches the profile
                    // length. Example: sum_time 2 and period 0.02 allow i from 0 to 99.
                    if (i * RecordPeriod < sum_time)
                    {
                        before = after;
                        // Each segment spans from the previous sample's time to this one, but
                        // takes its y values from samples i and i+1, so the first segment (i = 0)
                        // has zero width.
                        after = i * RecordPeriod;
                        // Scales the value by 2 × StabilizedValue: 0.15 with StabilizedValue 0.1
                        // plots at 0.75.
                        double recordFirstValue = _UploadedRecord[i] / StabilizedValue / 2.0;
                        double recordSecondValue = _UploadedRecord[i + 1] / StabilizedValue / 2.0;
                        var recordValues = new ChartValues<ObservablePoint>
                        {
                            new ObservablePoint(before / sum_time, recordFirstValue),
                            new ObservablePoint(after / sum_time, recordSecondValue)
                        };
                        ChartRecord.Add(new LineSeries
                        {
                            Title = string.Format("Line {0}", _UploadedRecord.Count + 1),
                            Values = recordValues
                        });
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works like the parameterless overload without the record overlay, but first commits the
        /// property-grid object. It copies PowerProfileParamSelectedObject into the loaded tree at
        /// the current profile and parameter indexes and writes the whole tree to
        /// PowerProfileTest.json in the working directory. The argument is not read, and
        /// ChartRecord is left unchanged.
        /// </summary>
        public void UpdateChartPowerProfile(object newSelectedObject)
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[ListboxProfileListSelectedIndex].PowerProfileParams[0].Copy(PowerProfileParamSelectedObject);
            string convertedJson = JsonConvert.SerializeObject(root, Formatting.Indented);
            File.WriteAllText("PowerProfileTest.json", convertedJson);

            ChartPowerProfile = new SeriesCollection();
            double sum_time = 0.0;

            // 파워프로파일 그래프 그리기
            for (int i = 0; i < root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles.Count; i++)
            {
                sum_time = sum_time + root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].Time;
            }
            double before = 0;
            double after = 0;
            for (int i = 0; i < root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles.Count; ++i)
            {
                before = after;
                after = after + root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].Time / sum_time;
                double firstValue = root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].StartPowerPercent;
                double secondValue = root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0].EndPowerPercent;
                var values = new ChartValues<ObservablePoint>
                {
                    new ObservablePoint(before, firstValue),
                    new ObservablePoint(after, secondValue)
                };
                ChartPowerProfile.Add(new LineSeries
                {
                    Title = string.Format("Line {0}", ChartPowerProfile.Count + 1),
                    Values = values
                });
            }
        }

        /// <summary>
        /// Rebuilds the combo items for every loaded profile and selects the last one. With no
        /// profiles, ProfileList[-1] throws and the error is logged. The load call sits outside the
        /// try, so its failures reach the caller.
        /// </summary>
        public void UpdateComboBoxPowerProfile()
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            try
            {
                ProfileList = new ObservableCollection<string>();
                for (int i = 1; i <= root.PowerProfilesLists.Count; ++i)
                {
                    ProfileList.Add(string.Format("Profile {0}", i));
                }
                ProfileListSelectedItem = ProfileList[root.PowerProfilesLists.Count - 1];
            }
            catch (Exception ex)
            {
                Log.E(string.Format(ex.Message), "UpdateComboBoxPowerProfile");
            }
        }

        /// <summary>
        /// Rebuilds "Parameter 1" to "Parameter M" for the given profile, selects the last one,
        /// then refreshes the property grid and the profile chart. Those two calls read
        /// ProfileListSelectedIndex rather than the argument, so callers pass that same index. The
        /// property grid uses ListboxProfileListSelectedIndex as it stands after the selected item
        /// is assigned.
        /// </summary>
        public void UpdateListboxPowerProfile(int comboboxSelectedIndex)
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            try
            {
                ListboxProfileList = new ObservableCollection<string>();
                for (int i = 1; i <= root.PowerProfilesLists[comboboxSelectedIndex].PowerProfiles.Count; i++)
                {
                    ListboxProfileList.Add(string.Format("Parameter {0}", i));
                }
                ListboxProfileListSelectedItem = ListboxProfileList[root.PowerProfilesLists[comboboxSelectedIndex].PowerProfiles.Count - 1];

                UpdatePropertyGridPowerProfile(ListboxProfileListSelectedIndex);
                UpdateChartPowerProfile();
            }
            catch (Exception ex)
            {
                Log.E(string.Format(ex.Message), "UpdateListboxPowerProfile");
            }
        }

        /// <summary>
        /// Points the property grid at the first PowerProfileParam of the given parameter in the
        /// current profile. An out-of-range index is logged and the previous object stays in place.
        /// </summary>
        public void UpdatePropertyGridPowerProfile(int listboxSelectedIndex)
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            try
            {
                PowerProfileParamSelectedObject = root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[listboxSelectedIndex].PowerProfileParams[0];
            }
            catch (Exception ex)
            {
                Log.E(string.Format(ex.Message), "UpdatePropertyGridPowerProfile");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Unlike the one-argument UpdateChartPowerProfile, this ends by redrawing both charts, so
        /// an uploaded record stays overlaid after saving.
        /// </summary>
        private void PerformCmdSaveProfiles(object obj)
        {
            TopRootObject root = _Laser.LoadPowerProfile();
            root.PowerProfilesLists[ProfileListSelectedIndex].PowerProfiles[ListboxProfileListSelectedIndex].PowerProfileParams[0].Copy(PowerProfileParamSelectedObject);
            string convertedJson = JsonConvert.SerializeObject(root, Formatting.Indented);
            File.WriteAllText("PowerProfileTest.json", convertedJson);
            UpdateChartPowerProfile();
        }
 
        /// <summary>
        /// Selects the first profile after the refresh selected the last one. An empty profile list
        /// throws here, outside any try.
        /// </summary>
        private void PerformCmdLoadProfiles(object obj)
        {
            UpdateComboBoxPowerProfile();
            ProfileListSelectedItem = ProfileList[0];
        }

        /// <summary>
        /// The laser adds the profile, then the rebuilt combo box selects the last entry.
        /// </summary>
        private void PerformCmdAddProfiles(object obj)
        {
            _Laser.AddPowerProfile();
            UpdateComboBoxPowerProfile();
        }

        /// <summary>
        /// Copies the profile at the combo's current index, then rebuilds the combo box.
        /// </summary>
        private void PerformCmdCopyProfiles(object obj)
        {
            _Laser.CopyPowerProfile(ProfileListSelectedIndex);
            UpdateComboBoxPowerProfile();
        }

        /// <summary>
        /// Deletes the profile at the combo's current index; the rebuild then selects the last
        /// remaining entry.
        /// </summary>
        private void PerformCmdDeleteProfiles(object obj)
        {
            _Laser.DeleteProfiles(ProfileListSelectedIndex);
            UpdateComboBoxPowerProfile();
        }

        private void PerformCmdLoadRecordProfiles(object obj)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
                openFile.DefaultExt = "csv";
                openFile.Filter = "csv 파일 (*.csv)|*.csv";
                openFile.Title = "csv 파일 열기";
                if (openFile.ShowDialog() == true)
                {
                    StreamReader sr = new StreamReader(openFile.FileName);
                    sr = new StreamReader(openFile.FileName);
                    List<double> valueList = new List<double>();
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        double linevalue = Convert.ToDouble(line);
                        valueList.Add(linevalue);
                    }

                    List<double> currentGroup = new List<double>();
                    // Groups and labels are replaced only after every line has parsed, so a bad
                    // line leaves the previous groups in place.
                    _GroupList = new List<List<double>>();
                    bool isFlowing = false;
                    RegionIDList = new ObservableCollection<string>();
                    int groupCounter = 0;
                    for (int i = 0; i < valueList.Count; ++i)
                    {
                        double number = valueList[i];
                        if (number > Threshold)
                        {
                            if (isFlowing == false)
                            {
                                isFlowing = true;
                                currentGroup = new List<double>();
                            }
                            currentGroup.Add(number);
                        }
                        else if (number < Threshold && isFlowing == true)
                        {
                            isFlowing = false;
                            _GroupList.Add(currentGroup);
                            RegionIDList.Add(string.Format("Group {0}", groupCounter));
                            ++groupCounter;
                        }
                    }
                    // If no group was closed, the list is empty and this index throws; the catch
                    // below logs it.
                    RegionIDListSelectedItem = RegionIDList[0];
                }
            }
            catch (Exception ex)
            {
                Log.E((ex.Message), "PerformCmdLoadRecordProfiles");
            }
        }

        /// <summary>
        /// Previews a group across the chart width: segment i spans i/Count to (i+1)/Count, so the
        /// last point lands at (Count-1)/Count. The y value is flipped about the reference level as
        /// (2S − v) / 2S; for example, S 0.1 and v 0.15 give 0.25. A one-value group draws nothing,
        /// and a bad id is logged.
        /// </summary>
        public void UpdateChartRecord(int id)
        {
            try
            {
                ChartRecord = new SeriesCollection();
                List<double> showRecord = _GroupList[id];
                double before = 0.0;
                double after = 0.0;
                for (int i = 0; i < showRecord.Count - 1; ++i)
                {
                    before = after;
                    after = (i + 1) / (double)showRecord.Count;
                    double recordFirstValue = (StabilizedValue * 2 - showRecord[i]) / StabilizedValue / 2.0;
                    double recordSecondValue = (StabilizedValue * 2 - showRecord[i + 1]) / StabilizedValue / 2.0;
                    var recordValues = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(before, recordFirstValue),
                        new ObservablePoint(after, recordSecondValue)
                    };
                    ChartRecord.Add(new LineSeries
                    {
                        Title = string.Format("Line {0}", ChartRecord.Count + 1),
                        Values = recordValues
                    });
                }
            }
            catch (Exception ex)
            {
                Log.E((ex.Message), "UpdateChartRecord");
            }
        }

        /// <summary>
        /// Only chooses the overlay used by the next UpdateChartPowerProfile call; nothing is
        /// redrawn here. An index of -1 or one past the last group throws, since there is no try.
        /// </summary>
        private void PerformCmdUploadRecord(object obj)
        {
            _UploadedRecord = _GroupList[RegionIDListSelectedIndex];
        }

        /// <summary>
        /// The add, copy and delete parameter commands all just rebuild the current profile's
        /// parameter list and the profile chart from stored data.
        /// </summary>
        private void PerformCmdAddParameter(object obj)
        {
            UpdateListboxPowerProfile(ProfileListSelectedIndex);
        }

        private void PerformCmdCopyParameter(object obj)
        {
            UpdateListboxPowerProfile(ProfileListSelectedIndex);
        }

        private void PerformCmdDeleteParameter(object obj)
        {
            UpdateListboxPowerProfile(ProfileListSelectedIndex);
        }

        #endregion Private Methods

        #region Property

        /// <summary>
        /// Bound to the property grid; edits stay in this object until save or the one-argument
        /// UpdateChartPowerProfile copies them into a newly loaded tree.
        /// </summary>
        private PowerProfileParam _PowerProfileParamSelectedObject;

        public PowerProfileParam PowerProfileParamSelectedObject
        {
            get { return _PowerProfileParamSelectedObject; }
            set => SetProperty(ref _PowerProfileParamSelectedObject, value);
        }

        private readonly IDeviceManager _DeviceManger;
        private Laser _Laser;

        #endregion Property
    }
}
