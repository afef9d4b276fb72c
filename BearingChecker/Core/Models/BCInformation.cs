using MvvmCross.Core.ViewModels;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// One row of the main screen: a quantity with its unit and its value on each axis.
    /// </summary>
    public class BCInformation : MvxNotifyPropertyChanged
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private double _x;
        public double X
        {
            get { return _x; }
            set { SetProperty(ref _x, value); }
        }

        private double _y;
        public double Y
        {
            get { return _y; }
            set { SetProperty(ref _y, value); }
        }

        private double _z;
        public double Z
        {
            get { return _z; }
            set { SetProperty(ref _z, value); }
        }
    }
}
