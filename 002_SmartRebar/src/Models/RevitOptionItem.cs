/*
 * Wraps Revit element choices for UI binding. RevitOptionItem pairs an ElementId with a display
 * name. DiameterBarMappingRow ties one bar diameter to a bindable list of bar-type options and to
 * one selection that raises change notifications. ResetOptions swaps that list while trying to
 * keep the current choice.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SmartRebar.Models
{
    public sealed class RevitOptionItem
    {
        public ElementId Id { get; set; } = ElementId.InvalidElementId;
        public string DisplayName { get; set; }

        public override string ToString()
        {
            // A null name yields an empty string, so the item shows as a blank entry in a list.
            return DisplayName ?? string.Empty;
        }
    }

    public sealed class DiameterBarMappingRow : INotifyPropertyChanged
    {
        private RevitOptionItem _selectedBarType;

        public int DiameterMm { get; }
        public string DiameterLabel => "Ø" + DiameterMm;

        public ObservableCollection<RevitOptionItem> AvailableBarTypes { get; } = new ObservableCollection<RevitOptionItem>();

        public RevitOptionItem SelectedBarType
        {
            get
            {
                return _selectedBarType;
            }

            set
            {
                // The check compares instances only, so a new item with the same Id still replaces
                // the selection and raises the event.
                if (ReferenceEquals(_selectedBarType, value))
                    return;

                _selectedBarType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedBarType)));
            }
        }

        public DiameterBarMappingRow(int diameterMm)
        {
            DiameterMm = diameterMm;
        }

        /// <summary>
        /// Records the selected Id, refills the list, clears the selection and then restores it
        /// from the first new item whose ElementId matches. With no match, or when nothing was
        /// selected, the selection stays null. A null options sequence leaves the list empty.
        /// </summary>
        public void ResetOptions(IEnumerable<RevitOptionItem> options)
        {
            ElementId previous = SelectedBarType?.Id ?? ElementId.InvalidElementId;

            AvailableBarTypes.Clear();

            if (options != null)
            {
                foreach (RevitOptionItem item in options)
                    AvailableBarTypes.Add(item);
            }

            // Clearing the selection first raises PropertyChanged even when the same Id is
            // restored a moment later.
            SelectedBarType = null;

            if (previous != ElementId.InvalidElementId)
            {
                foreach (RevitOptionItem item in AvailableBarTypes)
                {
                    if (item.Id == previous)
                    {
                        SelectedBarType = item;
                        break;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
