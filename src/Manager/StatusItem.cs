/*
 * Holds one row of the status list as bindable strings plus a state, and raises PropertyChanged
 * only when a setter actually changes a value. HasDescription, StatusIconResourceName and
 * StatusIconColor are computed from Description and State, so those two setters also announce the
 * computed names and bound views refresh them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace MachineManager.Manager {
	public class StatusItem : INotifyPropertyChanged {
		private String _name;
		private String _value;
		private String _recommendedValue;
		private String _description;
		private StatusItemStates _state;
		
		public String Name {
			get { return _name; }
			set {
				// The ordinal comparison skips the event when the same text is set again, and null
				// compared with null counts as equal.
				if(String.Equals(_name, value, StringComparison.Ordinal)) return;
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		public String Value {
			get { return _value; }
			set {
				if(String.Equals(_value, value, StringComparison.Ordinal)) return;
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		public String RecommendedValue {
			get { return _recommendedValue; }
			set {
				if(String.Equals(_recommendedValue, value, StringComparison.Ordinal)) return;
				_recommendedValue = value;
				OnPropertyChanged("RecommendedValue");
			}
		}

		public String Description {
			get { return _description; }
			set {
				if(String.Equals(_description, value, StringComparison.Ordinal)) return;
				_description = value;
				// HasDescription has no setter, so its change has to be announced here.
				OnPropertyChanged("HasDescription");
				OnPropertyChanged("Description");
			}
		}

		public bool HasDescription {
			get {
				// Both null and empty count as having no description.
				return Description != null && Description.Length > 0;
			}
		}

		public StatusItemStates State {
			get { return _state; }
			set {
				if(_state == value) return;
				_state = value;
				// The icon name and colour are derived from State, so they are announced together
				// with it.
				OnPropertyChanged("StatusIconResourceName");
				OnPropertyChanged("StatusIconColor");
				OnPropertyChanged("State");
			}
		}

		public String StatusIconResourceName {
			get {
				// Pending and any unlisted value share the progress icon.
				switch(State) {
					case StatusItemStates.Insufficient:
						return "appbar_close";
					case StatusItemStates.BareMinimum:
						return "appbar_warning";
					case StatusItemStates.Passed:
						return "appbar_check";
					case StatusItemStates.Pending:
					default:
						return "appbar_progress";
				}
			}
		}

		/// <summary>
		/// A new brush is built on every read. Insufficient gives pure red and Passed opaque white,
		/// while Pending and any other value give white at alpha 155 of 255.
		/// </summary>
		public Brush StatusIconColor {
			get {
				switch (State) {
					case StatusItemStates.Insufficient:
						return new SolidColorBrush(Color.FromRgb(255, 0, 0));
					case StatusItemStates.BareMinimum:
						return new SolidColorBrush(Color.FromRgb(255, 191, 0));
					case StatusItemStates.Passed:
						return new SolidColorBrush(Color.FromRgb(255, 255, 255));
					case StatusItemStates.Pending:
					default:
						return new SolidColorBrush(Color.FromArgb(155,255, 255, 255));
				}
			}
		}

		// Events
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
			PropertyChanged?.Invoke(this, eventArgs);
		}

		private void OnPropertyChanged(String propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
