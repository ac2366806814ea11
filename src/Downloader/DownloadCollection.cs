/*
 * Tracks a group of Downloader objects and reports on them through Completed and Percentage, each
 * raising PropertyChanged under its own name. Add subscribes the collection to each downloader's
 * PropertyChanged before storing it. The handler writes a log line for changes to Complete or
 * Percentage. WaitForCompletion lets a caller await the group by polling Completed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MachineManager.Helpers;

namespace MachineManager.Downloader
{
    public class DownloadCollection : INotifyPropertyChanged
    {
        /// <summary>
        /// Downloads are kept in the order Add received them, and no code here removes or clears
        /// them.
        /// </summary>
        private List<MachineManager.Downloader.Downloader> downloads = new List<MachineManager.Downloader.Downloader>() { };

        private bool _completed;

        public bool Completed
        {
            get => _completed;
            private set
            {
                // Returning early on an equal value means PropertyChanged fires only on a real
                // change, and the private setter leaves that change to this class.
                if (_completed == value) return;
                _completed = value;
                OnPropertyChanged();
            }
        }

        private int _percentage;

        public int Percentage
        {
            get => _percentage;
            private set
            {
                // Same equality guard as Completed, so repeating a percentage raises no
                // notification.
                if (_percentage == value) return;
                _percentage = value;
                OnPropertyChanged();
            }   
        }

        public void Add(Downloader downloader)
        {
            // Each downloader's event now holds a reference to this collection, and no code here
            // unsubscribes it.
            downloader.PropertyChanged += Downloader_PropertyChanged;
            downloads.Add(downloader);
        }

        public async Task WaitForCompletion()
        {
            // Polls every 50 ms without blocking the caller's thread, and returns only once
            // Completed reads true.
            while (!Completed)
            {
                await Task.Delay(50);
            }
        }

        private void Downloader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;

            // These names are what Downloader.Set passes through CallerMemberName, so they match
            // the properties Complete and Percentage exactly; changes to State, Path, Name and the
            // rest fall through and are ignored.
            switch (prop)
            {
                case "Complete":
                    Log.WL("Complete!");
                    break;
                case "Percentage":
                    Log.WL("Percentage!");
                    break;
            }
        }

        private void Update()
        {
            bool completed = false;
            List<int> percentages = new List<int>();
            foreach (var download in downloads)
            {
                completed = completed && download.Complete;
                percentages.Add(download.Percentage);
            }

            Percentage = Convert.ToInt32(percentages.Average());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Called from a property setter, the CallerMemberName default supplies "Completed" or
            // "Percentage" as the name.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
