/*
 * View model for the date-range picker: nullable selected and available bounds, non-null display
 * dates, and a fixed list of named presets. Presets carry an Apply command and an IsSelected flag,
 * both set from outside by IntervalMediator. In the designer it shows a sample three-year range
 * with the 3Y preset selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    public class IntervalViewModel : ViewModel
    {
        public IntervalViewModel()
        {
            // These names are sent to the model as they stand and matched against its
            // IntervalPreset.
            Presets = new ObservableCollection<PresetItem>
            {
                new PresetItem() { Name = "All" },
                new PresetItem() { Name = "3Y" },
                new PresetItem() { Name = "1Y" },
                new PresetItem() { Name = "6M" },
                new PresetItem() { Name = "1M" },
                new PresetItem() { Name = "1W" },
                new PresetItem() { Name = "1D" },
            };

            if (InDesignMode)
            {
                SelectedBegin = DateTime.Now.AddYears(-3);
                SelectedEnd = DateTime.Now;
                // Index 1 is the 3Y preset, matching the sample range above.
                Presets[1].IsSelected = true;
            }
        }

        /// <summary>
        /// Bounds of the data the model reports as available; null when the model has none.
        /// </summary>
        public DateTime? AvailableBegin
        {
            get => GetProperty<DateTime?>();
            set => SetProperty(value);
        }

        public DateTime? AvailableEnd
        {
            get => GetProperty<DateTime?>();
            set => SetProperty(value);
        }

        /// <summary>
        /// The chosen range, with SelectedEnd as an inclusive last day; null means no bound is
        /// chosen.
        /// </summary>
        public DateTime? SelectedBegin
        {
            get => GetProperty<DateTime?>();
            set => SetProperty(value);
        }

        public DateTime? SelectedEnd
        {
            get => GetProperty<DateTime?>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Never null, so the picker always has a date to show.
        /// </summary>
        public DateTime DisplayBegin
        {
            get => GetProperty<DateTime>();
            set => SetProperty(value);
        }

        public DateTime DisplayEnd
        {
            get => GetProperty<DateTime>();
            set => SetProperty(value);
        }

        /// <summary>
        /// The list is built once in the constructor and never replaced.
        /// </summary>
        public IReadOnlyList<PresetItem> Presets { get; }

        public class PresetItem : ObservableObject
        {
            public ICommand Apply { get; set; }

            /// <summary>
            /// Set once at creation; changes here raise no notification.
            /// </summary>
            public string Name { get; set; }

            public bool IsSelected
            {
                get => GetProperty<bool>();
                set => SetProperty(value);
            }
        }
    }
}
