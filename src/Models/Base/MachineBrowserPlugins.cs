/*
 * Records one link between a machine and a browser plugin as two integer keys plus the two linked
 * objects, and raises PropertyChanged whenever a stored value really changes. Each setter
 * compares, writes the field, then calls OnPropertyChanged with its own property name, so
 * listeners read the new value. Keys and objects are kept apart: setting Machine leaves machine_id
 * as it was, and setting machine_id leaves Machine as it was.
 */
namespace MachineManager.Models.Base
{
    using System;
    using System.ComponentModel;

    public class MachineBrowserPlugins : INotifyPropertyChanged
    {
        private int _id;
        private int _machineId;
        private int _browserPluginId;
        private MachineManager.Models.Machines _machine;
        private MachineManager.Models.BrowserPlugins _browserPlugin;

        /// <summary>
        /// The attribute targets the compiler-generated delegate field behind the event, so
        /// subscribers stay out of formatter-based serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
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
                // A new instance holds 0, so assigning id = 0 raises nothing, while assigning 5
                // raises one event named "id".
                if (this._id != value)
                {
                    this._id = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
                }
            }
        }

        public int machine_id
        {
            get
            {
                return this._machineId;
            }
            set
            {
                if (this._machineId != value)
                {
                    this._machineId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(machine_id)));
                }
            }
        }

        public int browser_plugin_id
        {
            get
            {
                return this._browserPluginId;
            }
            set
            {
                if (this._browserPluginId != value)
                {
                    this._browserPluginId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(browser_plugin_id)));
                }
            }
        }

        public MachineManager.Models.Machines Machine
        {
            get
            {
                return this._machine;
            }
            set
            {
                // object.Equals is true for the same instance or for two nulls, so those
                // assignments stay silent; otherwise the Machines type's own Equals decides
                // whether an event fires.
                if (!object.Equals(this._machine, value))
                {
                    this._machine = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machine)));
                }
            }
        }

        public MachineManager.Models.BrowserPlugins BrowserPlugin
        {
            get
            {
                return this._browserPlugin;
            }
            set
            {
                if (!object.Equals(this._browserPlugin, value))
                {
                    this._browserPlugin = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BrowserPlugin)));
                }
            }
        }
    }
}
