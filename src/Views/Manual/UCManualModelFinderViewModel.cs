/*
 * Drives a manual pattern-finding screen: a file tree of images under the sequence's vision
 * folder, a display showing a loaded or grabbed image, and two search paths, one using the
 * recipe's first main pattern and one using a cloned test pattern whose search ROI the user
 * places. Selecting an image in the tree publishes a "LoadImageRequest" event, and the
 * subscription set up in the constructor loads that file into a MIL buffer, shows it and keeps its
 * id in displayMilId for the file-based Find commands. VisibleChanged(true) has to run before any
 * find or grab command, because it sets up the pattern agent, display, camera agent and grab
 * buffer. FileSystemItem reads the whole directory tree from disk as soon as it is constructed.
 */
using System;
using VisionCommon;
using System.Windows.Input;
using MilPattern;
using System.Collections.Generic;
using MilCommon;
using Matrox.MatroxImagingLibrary;
using Aurora;
using WeldingCommon.Settings;
using Aurora.View;
using System.Windows.Threading;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel; 
using WeldingCommon.Utils;
using System.Linq;

namespace WeldingCommon.Views.Manual
{
    public class UCManualModelFinderViewModel : NotifyPropertyChangedBase
    {
        readonly Aurora.Api.Logger Log = new Aurora.Api.Logger("ManualModelFinder");
        /// <summary>
        /// MIL buffer now on the display, or M_NULL when none; it is freed when replaced and when
        /// the view is hidden.
        /// </summary>
        MIL_ID displayMilId = MIL.M_NULL;

        private readonly IAuroraEnvironment _auroraEnv;
        /// <summary>
        /// Ticks every 100 ms while the view is visible; it is started and stopped by
        /// VisibleChanged.
        /// </summary>
        private readonly DispatcherTimer _MonitorTimer;

        private PatternResult _patternResult;
        private PatternAgentBase _patternAgent;
        private List<PatternInfo> mainPatterns = new List<PatternInfo>();
        private ProcPatternInfo _procPatternInfo;
        private PatternInfo _procPattern;
        private PatternInfo _patternInfo;
        /// <summary>
        /// Clone of the first main pattern, searched with TestParam so that ROI trials go through
        /// their own PatternInfo.
        /// </summary>
        private PatternInfo _testPatternInfo;
        private ICameraDisplay _cameraDisplay;
        private CameraAgentBase _cameraAgent;
        private ImageManager _imageManager;
        private CamConfig _camConfig;
        /// <summary>
        /// Grab buffer cloned from the camera agent on show; GrabSync takes it by ref, and whatever
        /// reference comes back is stored for the next grab.
        /// </summary>
        private object _grabImage;
        private SequenceSetting _sequenceSetting;
        private ModelFinderRunParam _currentParam;
        private ModelFinderRunParam _testParam;
        /// <summary>
        /// Top-left corner of the test search ROI in image coordinates; the find commands turn it
        /// into the ROI centre.
        /// </summary>
        private ImagePoint _testLeftTopPoint = new ImagePoint();

        #region member variable
        private object _selectedItem;
        #endregion member variable

        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_LoadPreviousPage { get; }
        public ICommand CMD_LoadNextImage { get; }

        public ICommand CMD_FindPattern { get; }
        public ICommand CMD_FindTestPattern { get; }

        public ICommand CMD_GrabFind { get; }
        public ICommand CMD_GrabFindTest { get; }

        #endregion Commands

        #region Properties
        public ObservableCollection<FileSystemItem> FileSystemItems { get; set; } 

        public ModelFinderRunParam CurrentParam
        {
            get
            {
                return _currentParam;
            }
            set
            {
                SetProperty(ref _currentParam, value);
            }
        }

        public ModelFinderRunParam TestParam
        {
            get
            {
                return _testParam;
            }
            set
            {
                SetProperty(ref _testParam, value);
            }
        }

        public ImagePoint TestLeftTopPoint
        {
            get
            {
                return _testLeftTopPoint;
            }
            set
            {
                SetProperty(ref _testLeftTopPoint, value);
            }
        }

        /// <summary>
        /// Shared with the code-behind tree handler and ChangeSelectedItem; it holds a
        /// FileSystemItem or null.
        /// </summary>
        public object SelectedItem
        {
            get 
            { 
                return _selectedItem; 
            }
            set 
            { 
                SetProperty(ref _selectedItem, value); 
            }
        }
        #endregion Properties


        public UCManualModelFinderViewModel(IAuroraEnvironment aurora)
        {
            _auroraEnv = aurora;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_LoadPreviousPage = new DelegateCommand(LoadPreviousPage);
            CMD_LoadNextImage = new DelegateCommand(LoadNextPage);

            CMD_FindPattern = new DelegateCommand(FindPattern);
            CMD_FindTestPattern = new DelegateCommand(FindTestPattern);

            CMD_GrabFind = new DelegateCommand(GrabFind);
            CMD_GrabFindTest = new DelegateCommand(GrabFindTest);

            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);

            _imageManager = new ImageManager();
            // Cam0's board type and slot are used whenever a file is loaded into a MIL buffer.
            _camConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig("Cam0") as CamConfig;
            FileSystemItems = new ObservableCollection<FileSystemItem>(); 

            _auroraEnv
                .EventObservable
                .AsObservable("LoadImageRequest")
                .Subscribe(x =>
                {
                    string path;
                    // Only string parameters are handled; any other payload is ignored.
                    if (x.Param != null && (path = x.Param as string) != null)
                    {
                        // Release previously displayed buffer to avoid leaks
                        if (displayMilId != MIL.M_NULL)
                        {
                            MIL.MbufFree(displayMilId);
                        }
                        // Depends on _cameraDisplay having been set by VisibleChanged(true) before
                        // the first request arrives.
                        MIL_ID img = (MIL_ID)_imageManager.LoadImage(path, _camConfig.CamConnConfig.BoardType, _camConfig.CamConnConfig.BoardSlotPos);
                        _cameraDisplay.SetImage(img);
                        _cameraDisplay.ClearMeasureGraphics(eGraphicToClear.All);
                        // Stored only after display, so the next load or hide frees this buffer.
                        displayMilId = img;
                    }
                });
        }

        private void VisibleChanged(object obj)
        {
            // The command parameter must be a bool; any other value makes the cast throw.
            bool value = (bool)obj;

            if (value == true)
            {
                _sequenceSetting = _auroraEnv.SettingEntry["Sequence"] as SequenceSetting;
                // The tree is cleared on hide, so each show rebuilds it from disk under a single
                // root.
                LoadRootItems(_sequenceSetting.VisionFolderName);
                _imageManager = new ImageManager();

                FovInfo info = VisionRecipeManager.GetFovInfos().FirstOrDefault();
                _patternAgent = FovPatternAgentManager.GetAgent(info.ToSubSysInfo());
                // The first FOV and its first main pattern are used, so at least one of each must
                // exist or this throws.
                List<PatternInfo> patterns = _patternAgent.GetMainPatterns(info);

                _patternInfo = patterns[0];
                IPatternFinder pattern = _patternAgent.GetPattern(_patternInfo);
                CurrentParam = (pattern.GetRunParam()) as ModelFinderRunParam;

                _testPatternInfo = patterns[0].Clone() as PatternInfo;
                IPatternFinder testPattern = _patternAgent.GetPattern(_testPatternInfo); 
                // TestParam comes from the clone's finder, and FindTestPattern later writes it
                // back there.
                TestParam = (_patternAgent.GetPattern(_testPatternInfo).GetRunParam()) as ModelFinderRunParam;

                _cameraDisplay = CameraDisplayManager.GetDisplay(info, eDisplayType.FOV);
                _cameraAgent = CameraAgentManager.GetCameraAgent(info);
                _grabImage = _cameraAgent.CloneImageBuffer();
                _MonitorTimer.Start();
            }
            else
            {
                FileSystemItems?.Clear();

                // Resetting to M_NULL after freeing stops the next load or hide from freeing the
                // same buffer twice.
                if (displayMilId != MIL.M_NULL)
                {
                    MIL.MbufFree(displayMilId);
                    displayMilId = MIL.M_NULL;
                }

                _MonitorTimer.Stop();
            }
        }
        

        private void OnMonitoring(object sender, EventArgs e)
        {
           
        }

        private void LoadRootItems(string path)
        {
            FileSystemItems.Add(new FileSystemItem(path));
        }

        private void LoadPreviousPage(object obj)
        {
            int dir = -1;
            // The search always starts at the single root, so a tree must already be loaded; -1
            // steps to the previous sibling.
            ChangeSelectedItem(FileSystemItems[0], dir);
        }

        private void LoadNextPage(object obj)
        {
            int dir = +1;
            ChangeSelectedItem(FileSystemItems[0], dir);
        }

        private void FindPattern(object obj)
        {
            _cameraDisplay.ClearMeasureGraphics(eGraphicToClear.All);
            // Searches the last image loaded from a file, not a grabbed one; results are drawn
            // only when Found.
            _patternResult = _patternAgent.Find(_patternInfo, displayMilId, _cameraDisplay);
            if (_patternResult.Status == eFoundStatus.Found) _patternAgent.Draw(_patternInfo, _patternResult, _cameraDisplay);
        }

        private void FindTestPattern(object obj)
        {
            _cameraDisplay.ClearMeasureGraphics(eGraphicToClear.All);

            double x = TestLeftTopPoint.X;
            double y = TestLeftTopPoint.Y;
            double width = TestParam.GetFindRoi().Width;
            double height = TestParam.GetFindRoi().Height;
            Angle angle = TestParam.GetFindRoi().Angle;
            // The left-top point is shifted by half the size to give the ROI centre, keeping size
            // and angle; for example, top-left (100, 50) with a 200×80 ROI gives centre (200, 90).
            TestParam.SetFindROI(new ROI(x + width / 2, y + height / 2, width, height, angle));
            // The edited parameters are pushed into the finder before Find, so the search uses the
            // new ROI.
            _patternAgent.GetPattern(_testPatternInfo).SetRunParam(TestParam);
            IPatternFinder pattern = _patternAgent.GetPattern(_testPatternInfo);
            _patternResult = _patternAgent.Find(_testPatternInfo, displayMilId, _cameraDisplay);
            if (_patternResult.Status == eFoundStatus.Found) _patternAgent.Draw(_testPatternInfo, _patternResult, _cameraDisplay);
        }

        private void GrabFind(object obj)
        {
            _cameraDisplay.ClearMeasureGraphics(eGraphicToClear.All);
            object p = _grabImage;
            // Grabs into the reused buffer and shows it; the search then runs on this grabbed
            // buffer rather than on displayMilId.
            _cameraAgent.GrabSync(_cameraDisplay, ref p);
            _grabImage = p;
            _patternResult = _patternAgent.Find(_patternInfo, p, _cameraDisplay);
            if (_patternResult.Status == eFoundStatus.Found) _patternAgent.Draw(_patternInfo, _patternResult, _cameraDisplay);
        }

        private void GrabFindTest(object obj)
        {
            _cameraDisplay.ClearMeasureGraphics(eGraphicToClear.All);

            double x = TestLeftTopPoint.X;
            double y = TestLeftTopPoint.Y;
            double width = TestParam.GetFindRoi().Width;
            double height = TestParam.GetFindRoi().Height;
            Angle angle = TestParam.GetFindRoi().Angle;
            // Same centre conversion as FindTestPattern, applied before grabbing so that the
            // grabbed frame is searched with the new ROI.
            TestParam.SetFindROI(new ROI(x + width / 2, y + height / 2, width, height, angle));
            _patternAgent.GetPattern(_testPatternInfo).SetRunParam(TestParam);
            object p = _grabImage;
            _cameraAgent.GrabSync(_cameraDisplay, ref p);
            _grabImage = p;
            _patternResult = _patternAgent.Find(_testPatternInfo, p, _cameraDisplay);
            if (_patternResult.Status == eFoundStatus.Found) _patternAgent.Draw(_testPatternInfo, _patternResult, _cameraDisplay);
        }



        /// <summary>
        /// Depth-first search that returns true once the subtree under parent holds SelectedItem;
        /// the direct parent of the selected file moves the selection to its sibling at index +
        /// dir. For example, with children [a.jpg, b.jpg, c.jpg], b selected and dir +1, index 1
        /// becomes 2 and c.jpg is selected; from c.jpg the new index 3 is out of range, so nothing
        /// changes but true still ends the search.
        /// </summary>
        private bool ChangeSelectedItem(FileSystemItem parent, int dir)
        {
            if (SelectedItem == null)
            {
                return false;
            }

            // A file is only ever "found" here, because a file has no children and can return true
            // only by matching.
            if (parent == SelectedItem)
            {
                return true;
            }

            // Empty folders and non-matching files end this branch.
            if (parent.Children.Count == 0)
            {
                return false;
            }

            foreach (var item in parent.Children)
            {
                if (ChangeSelectedItem(item, dir) && !item.IsFolder)
                {
                    int index = parent.Children.IndexOf(item);
                    int newIndex = index + dir;
                    if (newIndex >= 0 && newIndex < parent.Children.Count)
                    {
                        // Folders come before files among the children, so stepping back from the
                        // first file can select a folder; its IsSelected setter publishes nothing
                        // because a folder path has no image extension.
                        SelectedItem = parent.Children[newIndex];
                        // The new item's IsSelected setter publishes the load request that puts
                        // the image on the display.
                        parent.Children[newIndex].IsSelected = true;
                        item.IsSelected = false;
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A node in the image tree; its constructor reads the whole subtree under a folder path at
    /// once.
    /// </summary>
    public class FileSystemItem : NotifyPropertyChangedBase
    {
        public FileSystemItem(string path)
        {
            FullPath = Path.GetFullPath(path);
            Name = Path.GetFileName(path);
            IsFolder = Directory.Exists(path);
            Children?.Clear();
            Children = new ObservableCollection<FileSystemItem>();

            if (IsFolder)
            {
                // Recurses through every subfolder, so the full tree is built at construction
                // time.
                LoadChildren(path);
            }
        }

        private void LoadChildren(string path)
        {
            // Any exception, such as a denied folder, ends the listing for this folder and keeps
            // the entries added so far.
            try
            {
                // 모든 하위 폴더 추가
                foreach (var dir in Directory.GetDirectories(path))
                {
                    Children.Add(new FileSystemItem(dir));
                }

                // 모든 파일 추가
                foreach (var file in Directory.GetFiles(path))
                {
                    Children.Add(new FileSystemItem(file));
                }
            }
            catch
            {
            }
        }

        public string FullPath { get; set; }

        public string Name { get; set; }

        public bool IsFolder { get; set; }

        public ObservableCollection<FileSystemItem> Children { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                SetProperty(ref _isSelected, value);
                // LoadImage runs on every assignment of true, including when the item was already
                // selected, so reselecting reloads the image.
                if (value == true) LoadImage(FullPath);
            }
        }

        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        private void LoadImage(string path)
        {
            // Only these eight exact spellings pass; any other extension, including mixed case
            // such as .Jpg, returns without publishing.
            string extension = Path.GetExtension(path);
            if (extension != ".jpg" && extension != ".JPG" &&
                extension != ".jpeg" && extension != ".JPEG" &&
                extension != ".bmp" && extension != ".BMP" &&
                extension != ".png" && extension != ".PNG")
                return;

            // The path is sent as the event parameter, which the view model's LoadImageRequest
            // subscription loads.
            Application.Current.AuroraEnv().EventPublisher.Publish(new Aurora.Api.EventMessage("UCModelFinderViewModel", "LoadImageRequest", path));
        }
    }
}
