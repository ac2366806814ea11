/*
 * Holds a package as an integer id and a name, raising PropertyChanged with the property's name
 * only when a setter stores a value different from the current one.
 */
namespace MachineManager.Models.Base
{
    using System;
    using System.ComponentModel;

    public class Packages : INotifyPropertyChanged
    {
        private int _id;
        private string _name;

        /// <summary>
        /// The attribute reaches the event's compiler-generated field, so handlers are excluded
        /// from formatter-based serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy guards against the handler list turning null between the check and
            // the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        public int id
        {
            get
            {
                return this._id;
            }
            set
            {
                if (this._id != value)
                {
                    this._id = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
                }
            }
        }

        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Ordinal comparison treats "Core" and "core" as different names, so that change
                // raises an event, while null over null does not.
                if (!string.Equals(this._name, value, StringComparison.Ordinal))
                {
                    this._name = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
                }
            }
        }
    }
}
