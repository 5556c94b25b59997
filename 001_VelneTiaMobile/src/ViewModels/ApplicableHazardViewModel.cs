/*
 * Holds the bindable state of one applicable hazard row: whether it is chosen, its control
 * questions, and the title and flags the page shows for them. Each setter goes through
 * SetProperty, so the bound view is told only when a value actually changes.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;

namespace VelneTia.Mobile.ViewModels
{
    public class ApplicableHazardViewModel : BindableBase
    {
        string _name;
        List<DocumentQuestionSelectedViewModel> _documentQuestions;
        bool _selected;
        bool _hasControls;
        bool _showHazardsVisible;
        string _hazardsTitle;

        /// <summary>
        /// Stays null until loading finds a saved main answer row; Save then uses a fresh Guid for
        /// this row.
        /// </summary>
        public Guid? DocumentAnswerId { get; set; }
        public string Key { get; set; }

        public string Name 
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public List<DocumentQuestionSelectedViewModel> DocumentQuestions 
        {
            get => _documentQuestions;
            set => SetProperty(ref _documentQuestions, value);
        }

        public bool Selected 
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public bool HasControls
        {
            get => _hasControls;
            set => SetProperty(ref _hasControls, value);
        }

        public bool ShowHazardsVisible 
        {
            get => _showHazardsVisible;
            set => SetProperty(ref _showHazardsVisible, value);
        }

        public string HazardsTitle 
        {
            get => _hazardsTitle;
            set => SetProperty(ref _hazardsTitle, value);
        }
    }
}
