using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace evritra.themes.generic.ViewModels
{
    public enum ButtonSatus { DEFAULT, NORMAL, DANGEROUS }

    /// <summary>What a themed button binds to: its content, colours, state and click command.</summary>
    public class ButtonViewModel : ViewModelBase
    {
        private object content;
        private bool isEnabled = true;
        private ButtonSatus buttonSatus;
        private Brush foreground;
        private Brush background;
        private Visibility visibility = Visibility.Visible;

        public object Tag { get; set; }
        public ICommand ClickCommand { get; set; }
        public double FontSize { get; set; } = 12;
        public Brush MouseOverBackground { get; set; }
        public Brush DisabledBackground { get; set; }
        public Brush MouseOverForeground { get; set; }

        public object Content
        {
            get { return content; }
            set { content = value; OnPropertyChanged("Content"); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public ButtonSatus ButtonSatus
        {
            get { return buttonSatus; }
            set { buttonSatus = value; OnPropertyChanged("ButtonSatus"); }
        }

        public Brush Foreground
        {
            get { return foreground; }
            set { foreground = value; OnPropertyChanged("Foreground"); }
        }

        public Brush Background
        {
            get { return background; }
            set { background = value; OnPropertyChanged("Background"); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; OnPropertyChanged("Visibility"); }
        }
    }

    /// <summary>A download button in two halves (download and its state).</summary>
    public class DownloadButtonViewModel : ButtonViewModel
    {
        private bool isDownloading;

        public Brush TopBackgroundBrush { get; set; }
        public Brush TopMouseOverBackgroundBrush { get; set; }
        public Brush TopDisabledBackgroundBrush { get; set; }
        public Brush BottomBackgroundBrush { get; set; }
        public Brush BottomMouseOverBackgroundBrush { get; set; }
        public Brush BottomDisabledBackgroundBrush { get; set; }

        public bool IsDownloading
        {
            get { return isDownloading; }
            set { isDownloading = value; OnPropertyChanged("IsDownloading"); }
        }
    }

    public class KeyValueItemViewModel : ViewModelBase
    {
        public string ItemKey { get; set; }
        public string ItemValue { get; set; }
    }
}

namespace evritra.themes.generic
{
    /// <summary>The theme's shared images and brushes, looked up by key; null for a key it lacks.</summary>
    public class ComponentResources
    {
        public static ComponentResources SingleInstance { get; } = new ComponentResources();

        public object GetResource(string key)
        {
            return Application.Current?.TryFindResource(key);
        }
    }
}

namespace evritra.themes.generic.DataAccess
{
    /// <summary>A cache whose entries are dropped a while after they were added.</summary>
    public class TimedCache
    {
        private readonly Dictionary<string, Tuple<DateTime, object>> entries = new Dictionary<string, Tuple<DateTime, object>>();

        public TimeSpan Lifetime { get; set; } = TimeSpan.FromMinutes(30);

        public void Add(string key, object value)
        {
            lock (entries) entries[key] = Tuple.Create(DateTime.Now + Lifetime, value);
        }

        public bool ContainsKey(string key) => this[key] != null;

        public object this[string key]
        {
            get
            {
                lock (entries)
                {
                    if (!entries.TryGetValue(key, out var entry)) return null;
                    if (entry.Item1 > DateTime.Now) return entry.Item2;
                    entries.Remove(key);
                    return null;
                }
            }
        }
    }
}
