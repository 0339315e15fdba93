/*
 * Shows recipe change history between StartDate and EndDate, both starting as today. The list is
 * fetched from the recipe manager's history handler when the view becomes visible and again on
 * Search, and each fetch replaces Histories as a whole.
 */
using Aurora;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using WeldingCommon.Recipes;
using WeldingCommon.Utils;

namespace WeldingCommon.Views.Recipes.History
{
    public class UCRecipeChangeHistoryViewModel : NotifyPropertyChangedBase
    {
        private readonly IRecipeManager _recipeManager;
        /// <summary>
        /// DateTime.Today is midnight of the current day; both bounds are passed to the handler as
        /// they are.
        /// </summary>
        private DateTime _StartDate = DateTime.Today;
        private DateTime _EndDate = DateTime.Today;
        private ObservableCollection<RecipeHistory> _Histories;

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Search { get; }

        public DateTime StartDate
        {
            get => _StartDate;
            set => SetProperty(ref _StartDate, value);
        }
        public DateTime EndDate
        {
            get => _EndDate;
            set => SetProperty(ref _EndDate, value);
        }

        public ObservableCollection<RecipeHistory> Histories
        {
            get => _Histories;
            set => SetProperty(ref _Histories, value);
        }

        public UCRecipeChangeHistoryViewModel(IAuroraEnvironment aurora)
        {
            _recipeManager = aurora.RecipeManager;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_Search = new DelegateCommand(Search);
        }

        private void VisibleChanged(object obj)
        {
            bool value = (bool)obj;
            // Only becoming visible triggers a fetch; hiding keeps the last list.
            if (value == true)
            {
                Histories = _recipeManager.RchHandler().FromStartToEndHistory(StartDate, EndDate);
            }
        }

        private void Search(object commandParameter)
        {
            // Re-reads with whatever dates are bound now and replaces the collection instead of
            // editing it.
            Histories = _recipeManager.RchHandler().FromStartToEndHistory(StartDate, EndDate);
        }
    }
}
