/*
 * Holds one update package's server fields together with the download, unpack and install state
 * the UI shows. Every property setter goes through Set, which raises PropertyChanged only on a
 * real change so that bound views refresh. DataSet fills Category, InstalledVersion and the first
 * display flags from the server list. FileProcess reads Name, File and SizeInt to place and size
 * the download, and Crc to check it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace General
{
    /// <summary>
    /// One driver, utility or hotfix package as the update server lists it, with the state of its
    /// download and install. The property names are the JSON keys of the server and the data files.
    /// </summary>
    public class Driver : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored into Category by its name through ToString, so renaming a member changes the text
        /// that is saved and matched.
        /// </summary>
        public enum DriverCategory
        {
            Driver,
            Utility
        }

        /// <summary>
        /// With Newtonsoft.Json's default settings an enum is written as its number, so inserting
        /// or reordering members changes what stored data files mean. NotStarted, the first member,
        /// is the default of a new item.
        /// </summary>
        public enum ProcessStatus
        {
            NotStarted,
            Downloading,
            DownloadComplete,
            Unzipping,
            UnzipComplete,
            Installing,
            InstallComplete,
            Complete,
            SetupError,
            UnzipError,
            DownloadError,
            Undefined,
            Downloaded,
            Downloadfailed,
            Unzipped,
            Unziperror,
            Launcherror,
            InstallationSucceeded,
            StatusReady,
            StatusDownloading,
            StatusDownloadFinish,
            StatusDownloadError,
            StatusUnzipFinish,
            NotDownload,
            DownloadCompleted
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default compares strings by value, so setting equal text
        /// raises nothing. CallerMemberName fills in the calling property's name, so no setter
        /// passes a name of its own.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _category, _type, _name, _installedVersion, _displayVersion, _size, _file, _link, _crc, _siparam, _guid, _reboot;
        private string _installStatus, _installDate, _tempFolderPath, _pathToDownloadedFile;
        private int _sizeInt;
        private ProcessStatus _currentStatus;
        /// <summary>
        /// _isVisible starts true, so an item is visible unless told otherwise; every other flag
        /// starts false.
        /// </summary>
        private bool _isVisible = true, _isShowingDownloadButton, _isShowingProgressBar, _isShowingInstallButton, _isHiddingAllButton;
        private bool _isDownloading, _isDownloadCompleted, _isVisibleCheckBox, _serverHasNewerVersion, _isFirstItemInGroup;

        public string Category { get { return _category; } set { Set(ref _category, value); } }
        public string Type { get { return _type; } set { Set(ref _type, value); } }
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        public string InstalledVersion { get { return _installedVersion; } set { Set(ref _installedVersion, value); } }
        public string DisplayVersion { get { return _displayVersion; } set { Set(ref _displayVersion, value); } }
        /// <summary>Display text, such as "12.5 MB".</summary>
        public string Size { get { return _size; } set { Set(ref _size, value); } }
        /// <summary>Size in MB.</summary>
        public int SizeInt { get { return _sizeInt; } set { Set(ref _sizeInt, value); } }
        /// <summary>
        /// The downloaded file's name, which FileProcess places under a folder named after Name.
        /// </summary>
        public string File { get { return _file; } set { Set(ref _file, value); } }
        public string Link { get { return _link; } set { Set(ref _link, value); } }
        /// <summary>
        /// Compared, trimmed and with case ignored, against the file's CRC-32 written as 8 hex
        /// digits in FileProcess.IsCrc32Match.
        /// </summary>
        public string Crc { get { return _crc; } set { Set(ref _crc, value); } }
        public string Siparam { get { return _siparam; } set { Set(ref _siparam, value); } }
        /// <summary>
        /// When not empty, matched against uninstall subkey names before Name is matched against
        /// DisplayName.
        /// </summary>
        public string Guid { get { return _guid; } set { Set(ref _guid, value); } }
        public string reboot { get { return _reboot; } set { Set(ref _reboot, value); } }
        public string InstallStatus { get { return _installStatus; } set { Set(ref _installStatus, value); } }
        public string InstallDate { get { return _installDate; } set { Set(ref _installDate, value); } }
        public string TempFolderPath { get { return _tempFolderPath; } set { Set(ref _tempFolderPath, value); } }
        public string PathToDownloadedFile { get { return _pathToDownloadedFile; } set { Set(ref _pathToDownloadedFile, value); } }
        /// <summary>
        /// FileProcess.Unzip sets StatusUnzipFinish here after extracting.
        /// </summary>
        public ProcessStatus CurrentStatus { get { return _currentStatus; } set { Set(ref _currentStatus, value); } }
        public bool IsVisible { get { return _isVisible; } set { Set(ref _isVisible, value); } }
        public bool IsShowingDownloadButton { get { return _isShowingDownloadButton; } set { Set(ref _isShowingDownloadButton, value); } }
        public bool IsShowingProgressBar { get { return _isShowingProgressBar; } set { Set(ref _isShowingProgressBar, value); } }
        public bool IsShowingInstallButton { get { return _isShowingInstallButton; } set { Set(ref _isShowingInstallButton, value); } }
        public bool IsHiddingAllButton { get { return _isHiddingAllButton; } set { Set(ref _isHiddingAllButton, value); } }
        public bool IsDownloading { get { return _isDownloading; } set { Set(ref _isDownloading, value); } }
        public bool IsDownloadCompleted { get { return _isDownloadCompleted; } set { Set(ref _isDownloadCompleted, value); } }
        public bool IsVisibleCheckBox { get { return _isVisibleCheckBox; } set { Set(ref _isVisibleCheckBox, value); } }
        /// <summary>
        /// Set true whenever the installed text differs from DisplayVersion, including when nothing
        /// is installed.
        /// </summary>
        public bool ServerHasNewerVersion { get { return _serverHasNewerVersion; } set { Set(ref _serverHasNewerVersion, value); } }
        /// <summary>
        /// True for the first item DataSet added for each category.
        /// </summary>
        public bool IsFirstItemInGroup { get { return _isFirstItemInGroup; } set { Set(ref _isFirstItemInGroup, value); } }
    }
}
