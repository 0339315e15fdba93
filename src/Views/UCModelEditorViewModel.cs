/*
 * Tracks which equipment-specific model the editor shows and which of two sub-editors is active.
 * The constructor loads the activated model at once, then merges two system event streams, moves
 * them onto the dispatcher thread, and reloads the model by its current name on each event.
 * OnModelChanged works out the name, falling back to the activated model, stores it, and replaces
 * the bound model object only when the model manager returns an EquipmentSpecificModel. The rename
 * and pre-save hooks return true, and the save and reload hooks have empty bodies.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Reactive.Linq;
using System.Windows;
using WeldingCommon.Models;

namespace WeldingCommon.Views
{
    public class UCModelEditorViewModel : NotifyPropertyChangedBase, IModelViewModel
    {
        public IAuroraEnvironment _AuroraEnv;
        public readonly IRecipeManager _RecipeManager;
        public readonly IModelManager _ModelManager;
        public readonly Aurora.Api.Logger Log = new Aurora.Api.Logger("UCModelEditorViewModel");

        #region _EditingSubMenu, IsEditing ...

        /// <summary>
        /// Single source for both sub-menu flags: each bool property is just a comparison against
        /// this string, so exactly one of them reads true, starting with EquipmentSpecific.
        /// </summary>
        private string _EditingSubMenu = "EquipmentSpecific";
        public bool IsEditingEquipmentSpecific
        {
            get => _EditingSubMenu == "EquipmentSpecific";
            // Assigning false leaves the field unchanged. Only a true assignment switches the
            // sub-menu.
            set
            {
                if (value)
                {
                    SetProperty(ref _EditingSubMenu, "EquipmentSpecific");
                }
                // The sibling flag is derived from the same field, so it is announced here as well
                // to make its bindings re-read it.
                NotifyPropertyChanged(nameof(IsEditingTeachingRun));
            }
        }

        public bool IsEditingTeachingRun
        {
            get => _EditingSubMenu == "TeachingRun";
            set
            {
                // Mirror of the equipment-specific setter: true switches the field, false changes
                // nothing.
                if (value)
                {
                    SetProperty(ref _EditingSubMenu, "TeachingRun");
                }
                NotifyPropertyChanged(nameof(IsEditingEquipmentSpecific));
            }
        }
        #endregion

        #region _EditingEquipmentSpecificModel and Name
        private EquipmentSpecificModel _EditingEquipmentSpecificModel;
        private string _EditingEquipmentSpecificModelName;
        public EquipmentSpecificModel EditingEquipmentSpecificModel
        {
            get => _EditingEquipmentSpecificModel;
            set => SetProperty(ref _EditingEquipmentSpecificModel, value);
        }
        public string EditingEquipmentSpecificModelName
        {
            get => _EditingEquipmentSpecificModelName;
            set => SetProperty(ref _EditingEquipmentSpecificModelName, value);
        }
        #endregion


        public UCModelEditorViewModel(IAuroraEnvironment aurora)
        {
            _AuroraEnv = aurora;
            _RecipeManager = _AuroraEnv.RecipeManager;
            _ModelManager = _AuroraEnv.ModelManager;
            // Called with no name, so it loads the activated model. If none is activated, the name
            // and model stay null.
            OnModelChanged();

            var otherModelChanged = _AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_ENTRY_CHAGNED");
            var currentModelChanged = _AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_ITEM_CHANGED");
            // Each event reloads by the currently stored name, not by anything carried in the
            // event. If that name is still null, OnModelChanged falls back to the activated model.
            // ObserveOnDispatcher keeps the bound property updates on the UI thread.
            otherModelChanged.Merge(currentModelChanged).ObserveOnDispatcher().Subscribe(x => OnModelChanged(EditingEquipmentSpecificModelName));
        }


        #region IModelViewModel implement

        public void OnChanged(string modelName)
        {
            OnModelChanged(modelName);
        }

        public void Reloaded(string modelName)
        {
        }

        /// <summary>
        /// A null argument resolves to the activated model name. If that is also null the method
        /// returns before touching any state.
        /// </summary>
        public void OnModelChanged(string? modelName = null)
        {
            if (modelName is null)
            {
                modelName = _RecipeManager.ActivatedModelName();
                if (modelName is null)
                    return;
            }
            // Logs only an actual switch, for example from "A" to "B". A reload of the same name
            // updates silently.
            if (modelName != EditingEquipmentSpecificModelName)
            {
                Log.D($"OnModelChanged : {EditingEquipmentSpecificModelName} -> {modelName}", "OnModelChanged");
            }

            EditingEquipmentSpecificModelName = modelName;

            // The name is already stored by this point. If the lookup yields null or a
            // non-EquipmentSpecificModel, the previously bound model stays, so switching from "A"
            // to a "B" without such an item leaves name "B" with model "A".
            if (_ModelManager?.ModelItem(EditingEquipmentSpecificModelName, "EquipmentSpecificModel") as EquipmentSpecificModel is { } model)
            {
                EditingEquipmentSpecificModel = model;
            }
        }

        /// <summary>
        /// Accepts every rename and reports an empty error message.
        /// </summary>
        public bool CanRename(string oldName, string newName, out string errMsg)
        {
            errMsg = "";
            return true;
        }

        public bool PreSaved(string modelName)
        {
            return true;
        }

        public void OnSaved(string modelName)
        {
        }
        #endregion IModelViewModel implement
    }
}
