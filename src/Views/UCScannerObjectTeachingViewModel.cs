/*
 * Backs the scanner object-teaching recipe screen. It tracks whether the equipment is in manual
 * mode, reacts to system events about settings, recipe entries and recipe activation, and
 * implements the recipe-view callbacks. Selecting a recipe through OnChanged snapshots its
 * welding-line data. PreSaved gates a save on permission level and manual status. OnSaved then
 * writes the recipe, diffs three scanner parameter sets against the snapshot for change history,
 * and refreshes the snapshot. RecipeHelper's static SelectedRecipe tuple is the state these paths
 * share.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.Framework.Core;
using Aurora.View;
using Aurora.View.DataControl;
using Aurora.View.RecipeCollection;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using DB.Recipe;
using WeldingCommon.Devices;
using WeldingCommon.Utils;
using WeldingCommon.Utils.Diff;

namespace WeldingCommon.Views
{
    public class UCScannerObjectTeachingViewModel : NotifyPropertyChangedBase, IRecipeViewModel
    {
        private readonly IAuroraEnvironment _Aurora;
        private readonly IRecipeManager _RecipeManager;
        private readonly IModelManager _ModelManager;
        private readonly Logger Log = new Logger(nameof(UCScannerObjectTeachingViewModel));

        private PLCController _PLC;
        private ScannerCanvasUserCtrl _ScannerCanvasUserCtrl;
        /// <summary>
        /// Snapshot of the selected recipe, taken on selection and again after each save; OnSaved
        /// diffs against it to find which scanner parameters changed.
        /// </summary>
        private RecipeWeldingLines _RecipeBeforeChanged;



        public bool IsManualStatus { get => _IsManualStatus; set => SetProperty(ref _IsManualStatus, value); }
        /// <summary>
        /// Starts true, so saving is allowed until an equipment status event reports a state other
        /// than Manual.
        /// </summary>
        private bool _IsManualStatus = true;

        public UCScannerObjectTeachingControlBoxViewModel ScannerObjectTeachingControlBoxViewModel { get; }

        public UCScannerObjectTeachingViewModel(IAuroraEnvironment aurora)
        {
            _Aurora = aurora;
            _RecipeManager = aurora.RecipeManager;
            _ModelManager = aurora.ModelManager;
            // The as-cast yields null if the device registered under this key is not a
            // PLCController.
            _PLC = aurora.DeviceManager["PLC"] as PLCController;
            
            ScannerObjectTeachingControlBoxViewModel = new UCScannerObjectTeachingControlBoxViewModel(_Aurora);
            
            // These three handlers run on the dispatcher, where they show dialogs and reload
            // pages; the status handler below has no ObserveOnDispatcher and runs on the
            // publishing thread.
            _Aurora.EventObservable.AsObservable("AURORA_SYS_SETTING_CHANGED").ObserveOnDispatcher().Subscribe(OnSettingReloaded);
            _Aurora.EventObservable.AsObservable("AURORA_SYS_RECIPE_ENTRY_CHANGED").ObserveOnDispatcher().Subscribe(OnRecipeEntryChanged);
            _Aurora.EventObservable.AsObservable("AURORA_SYS_RECIPE_ACTIVATED").ObserveOnDispatcher().Subscribe(OnActivatedRecipe);
            _Aurora.EventObservable.AsObservable("EventEquipmentStatusChange").Subscribe(x => OnChangedEquipmentStatus());

            RecipeHelper.OnActiveReloaded();
            CommonHelper.UpdateAutoRunPage();
        }

        #region Event

        /// <summary>
        /// Recomputes manual status from the global equipment status; the null return is discarded
        /// by the subscribing lambda.
        /// </summary>
        private object OnChangedEquipmentStatus()
        {
            IsManualStatus = Status.EquipmentStatus == eEqpStatus.Manual;
            
            return null;
        }

        private void OnSettingReloaded(object obj)
        {
            // A message that is not an EventMessage with a string parameter skips both filters and
            // always reloads the main page.
            if (obj is EventMessage param && param.Param is string eventMessageParam)
            {
                // Only changes to SystemParameterTELVINIX trigger a main-page reload here.
                if (eventMessageParam != "SystemParameterTELVINIX")
                {
                    Log.I("Target is not SystemParameterTELVINIX Update Skip" , nameof(OnSettingReloaded));
                    return;
                }

                // 해당 화면은 Load시 X = LHS, Prismatic 에서만 오도록 되어있음
                // 여기서 ReloadSetting 호출시 오동작 하는 가능성이 있기 대문에
                if (param.From == "SeqAutoRunLHS_New" || param.From == "SeqAutoRunPrismaticScanner_New"
                    || param.From == "UCMainAutoRunViewModel")
                {
                    Log.I("SystemParameter Update Skip >> From(" + param.From + ")" , nameof(OnSettingReloaded));
                    return;
                }
            }
            // Reached for payloads without a string parameter, or for a SystemParameterTELVINIX
            // change from any source other than the three listed.
            CommonHelper.GetMainPage().ReloadSetting();
        }
        private void OnRecipeEntryChanged(object obj)
        {
            Log.I("SYS_RECIPE_ENTRY_CHANGED, OnRecipeEntryChanged", nameof(OnRecipeEntryChanged));
            // Only EventMessage payloads carrying a RecipeEntryChangedParam are handled; the code
            // treats -1 in an id field as "not set".
            if (obj == null || obj is not EventMessage) return;
            
            EventMessage msg = obj as EventMessage;
            
            if (msg.Param is not RecipeEntryChangedParam param) return;
            
            
            // An added recipe becomes the selection and is saved with false as the second
            // argument, unlike the true used after activation and explicit saves; an id missing
            // from the recipe list does nothing.
            if (param.AddedId != -1)
            {
                var rInfo = _RecipeManager.Recipes().FirstOrDefault(x => x.Id == param.AddedId);
                if (rInfo == null) return;
            
                RecipeHelper.SelectedRecipe = (rInfo.Id, rInfo.Name);
                RecipeHelper.SaveRecipe(rInfo.Name, false);
                return;
            }
            
            // Remove, and copy or rename with both ids set, pass silently; any other combination,
            // such as a copy with only CopiedToId set, falls through to the error dialog listing
            // every id.
            if (param.RemovedId != -1) return;
            if (param.CopiedToId != -1 && param.CopiedFromId != -1) return;
            if (param.RenameNewId != -1 && param.RenameOldId != -1) return;
            
            var msgErr = string.Format("Error : OnRecipeEntryChanged\n" +
                                    $"[Add] [{param.AddedId}]\n" +
                                    $"[Remove] [{param.RemovedId}]\n" +
                                    $"[Copy] [{param.CopiedFromId}] [{param.CopiedToId}]\n" +
                                    $"[Rename] [{param.RenameOldId}] [{param.RenameNewId}]");
            MessageUtil.CreateAndShowMessageDialog("Error", msgErr); 
        }

        public void OnActivatedRecipe(object obj)
        {
            Log.D("SYS_RECIPE_ACTIVATED OnActivatedRecipe", nameof(OnActivatedRecipe));
            // Only the argument's type is checked; the message content is not read.
            if (obj == null || obj is not EventMessage) return;

            // Only the first model in the list is activated; an empty list or a blank name shows
            // an error and skips activation, saving and publishing.
            string model = _ModelManager.Models().FirstOrDefault();
            
            if (model == null || model.Trim() == "")
            {
                var msgErr = $"Error : Model, 현재 Recipe에 Model list가 없습니다.";
                MessageUtil.CreateAndShowMessageDialog("Error", msgErr);
            }
            else
            {
                _ModelManager.ActivateModel(model, "USER_via_UI");
                Log.I("Activate Model Name : " + model, nameof(OnActivatedRecipe));
                
                var recipeInfo = _RecipeManager.ActivatedRecipe();
                // The activated recipe is saved and its info published only after the model is
                // activated.
                RecipeHelper.SaveRecipe(recipeInfo.Name, true);
                _Aurora.EventPublisher.Publish(new EventMessage(nameof(OnActivatedRecipe), "EventChangeRecipeInfo", recipeInfo));
                Log.V("CommonEventIds.EVENT_CHANGE_RECIPE_INFO from [OnActivatedRecipe]", nameof(OnActivatedRecipe));
            }
        }
        #endregion ##### Event #####


        #region [IRecipeViewModel impl]

        /// <summary>
        /// Unlike Reloaded, this takes a fresh snapshot, setting the baseline that the next OnSaved
        /// diff compares against.
        /// </summary>
        public void OnChanged((int id, string name) recipe)
        {
            RecipeHelper.SelectedRecipe = (recipe.id, recipe.name);
            RecipeHelper.ReloadRecipe(recipe.name);
            _RecipeBeforeChanged = RecipeHelper.getRecipeInfo(recipe.name);
        }
        /// <summary>
        /// Keeps the existing snapshot, so a later save still diffs against the state from the last
        /// selection or save.
        /// </summary>
        public void Reloaded((int id, string name) recipe)
        {
            RecipeHelper.SelectedRecipe = (recipe.id, recipe.name);
            RecipeHelper.ReloadRecipe(recipe.name);
        }

        public void OnModelSelectChanged(string modelName)
        {
        }

        /// <summary>
        /// Returning false blocks the save; any level above Engineer in eAuthLevel's ordering is
        /// rejected, as is a non-manual equipment state.
        /// </summary>
        public bool PreSaved(int id, string recipeName)
        {
            // Any exception while checking permission or status is logged and blocks the save.
            try
            {
                if (ApplicationExt.PermissionLevel > eAuthLevel.Engineer)
                {
                    MessageUtil.ShowErrorToast("Engineer 권한으로 로그인 하시기 바랍니다.", Log);
                    return false;
                }

                if (IsManualStatus == false) 
                {
                    MessageUtil.ShowErrorToast("Auto 상태에서 레시피 변경 불가", Log);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.E($"PreSaved failed: {ex}", nameof(PreSaved));
                return false;
            }

            return true;
        }

        public void OnSaved(int id, string recipeName)
        {
            // Works from RecipeHelper.SelectedRecipe, not from the id and name arguments; a blank
            // selected name ends the method before saving.
            if (string.IsNullOrWhiteSpace(RecipeHelper.SelectedRecipe.Item2)) return;
            RecipeHelper.SaveRecipe(RecipeHelper.SelectedRecipe.Item2, true);


            RecipeWeldingLines recipeAfterChange = RecipeHelper.getRecipeInfo(RecipeHelper.SelectedRecipe.Item2);

            // Compares scanner parameter sets 0 to 2 on the six listed fields. For example, if
            // only set index 1 changed MarkDelay, one diff is appended under the key
            // "<recipe>-ScanParam2".
            for (int i = 0; i < 3; i++)
            {
                ObservableCollection<PropertyDiff> changedItem = new ObservableCollection<PropertyDiff>();
                CompareHelper.Fill(_RecipeBeforeChanged.ReadOnlyScanParams[i], recipeAfterChange.ReadOnlyScanParams[i],
                changedItem,
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.MarkDelay), x => x.MarkDelay),
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.JumpDelay), x => x.JumpDelay),
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.LaserOnDelay), x => x.LaserOnDelay),
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.LaserOffDelay), x => x.LaserOffDelay),
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.LaserFrequency), x => x.LaserFrequency),
                new CompareHelper.FieldSpec<ScannerParam>(nameof(ScannerParam.NumberOfCount), x => x.NumberOfCount)
                );
                if (changedItem.Count > 0)
                {
                    Log.FuncI($"ScanParameter{i + 1} Recipe Changed", nameof(OnSaved));
                    _Aurora.RecipeManager.RchHandler().AppendChangedItem(RecipeHelper.SelectedRecipe.Item2 + $"-ScanParam{i + 1}", changedItem);
                    foreach (var diff in changedItem)
                        Log.V($"{diff}", nameof(OnSaved));
                }
            }
            // Refreshing the snapshot makes the next save report only changes made after this one.
            _RecipeBeforeChanged = recipeAfterChange;
            var recipeInfo = _RecipeManager.ActivatedRecipe();


            // The auto-run page is refreshed and the info published only when the selected
            // recipe's id equals the activated recipe's id.
            if (RecipeHelper.SelectedRecipe.Item1 == recipeInfo.Id)
            {
                CommonHelper.UpdateAutoRunPage();
                _Aurora.EventPublisher.Publish(new EventMessage(nameof(OnSaved), "EventChangeRecipeInfo", recipeInfo));
                Log.V("CommonEventIds.EVENT_CHANGE_RECIPE_INFO from [OnSaved] RecipeName [" + RecipeHelper.SelectedRecipe.Item2 + "]", nameof(OnSaved));
            }

            Log.I("Saved Recipe : [" + RecipeHelper.SelectedRecipe.Item2 + "]", nameof(OnSaved));
        }
        #endregion [IRecipeViewModel impl]
    }
}
