/*
 * Bindable shelf unit whose measurements feed a derived, never-negative Volume. Every setter
 * stores its value and then always raises change for Volume and the VolumeChanged event, even when
 * the value is unchanged. Listeners can therefore react to any edit without watching each
 * measurement separately.
 */
using Prism.Mvvm;
using System;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class ShelfUnit : BindableBase
    {
        private double _length;
        private double _width;
        private double _height;
        private int _numberOfShelves;
        private double _thickness;
        private double _floorToBottomShelf;
        private double _roomHeight;

        /// <summary>
        /// Raised after every measurement setter, whether or not the value actually changed.
        /// </summary>
        public event EventHandler VolumeChanged;

        public double Length
        {
            get => _length;
            set
            {
                SetProperty(ref _length, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                SetProperty(ref _width, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                SetProperty(ref _height, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public int NumberOfShelves
        {
            get => _numberOfShelves;
            set
            {
                SetProperty(ref _numberOfShelves, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public double Thickness
        {
            get => _thickness;
            set
            {
                SetProperty(ref _thickness, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public double FloorToBottomShelf
        {
            get => _floorToBottomShelf;
            set
            {
                SetProperty(ref _floorToBottomShelf, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        public double RoomHeight
        {
            get => _roomHeight;
            set
            {
                SetProperty(ref _roomHeight, value);
                RaisePropertyChanged(nameof(Volume));
                OnVolumeChanged();
            }
        }

        /// <summary>
        /// Free height is RoomHeight minus (FloorToBottomShelf + 10 + shelves × thickness). For
        /// example, width 100, length 200, room height 250, floor gap 20 and 3 shelves of 2 give
        /// 250 − 36 = 214. That yields 100 × 200 × 214 / 1000 × 0.67 = 2867.6. Results below zero
        /// become 0.
        /// </summary>
        public double Volume => LargestOfTwo((Width * Length * (RoomHeight - (FloorToBottomShelf + 10 + NumberOfShelves * Thickness)) / 1000 * 0.67), 0);

        protected virtual void OnVolumeChanged()
        {
            VolumeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns b when the values are equal, and also when a is NaN, because any comparison with
        /// NaN is false. So a NaN volume shows as 0.
        /// </summary>
        private double LargestOfTwo(double a, double b)
        {
            return a > b ? a : b;
        }
    }
}
