/*
 * A selectable delay option for a list: a display name, a fixed delay and a selection flag, with
 * change notifications for the name and flag so bound views update.
 */
using MvvmCross.ViewModels;

namespace quadaRa.Core.ViewModels
{
    public class TimeViewItem : MvxNotifyPropertyChanged
    {
        private bool _isSelected = false;
        private string _name;

        /// <summary>
        /// The setter raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Set only in the constructor and never changed afterwards.
        /// </summary>
        public readonly int Time;

        public string Name
        {
            get => _name;
            set
            {
                
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public TimeViewItem(string name, int time, bool selected = false)
        {
            IsSelected = selected;
            Name = name;
            Time = time;
        }
        /// <summary>
        /// Equal only when selection, name and delay all match. GetHashCode uses just Time, which
        /// stays consistent because equal items share it: two 60-second items differing only in
        /// IsSelected are unequal, yet both hash to 60.
        /// </summary>
        public override bool Equals(object obj)
        {
            var x = false;
            if(obj is TimeViewItem other)
                return IsSelected == other.IsSelected && Name.Equals(other.Name)
                       && Time.Equals(other.Time);
            return x;
        }

        public override int GetHashCode()
        {
            return Time;
        }
    }
}
