using System;
using System.IO;
using System.Management;

namespace General
{
	/// <summary>
	/// All members are static fields, not const, so they are set when the type is first used. That
	/// first use also calls Environment and RegisterWindowMessage. Static initializers run in
	/// textual order, so a field must be declared above any field that reads it.
	/// </summary>
	public class Constants
	{
		#region [Windows Title]
		/// <summary>
		/// __EXE_FILENAMES__, __FOLDER_NAME_APPLICATION__ and __REG_HELP_DESK__ read these title and
		/// name fields. Keep these declarations above them so their values are already set.
		/// </summary>
		public static String __PROJECT_NAME_OF_HELP_DESK__ = "HELP DESK";
		public static String __WINDOW_TITLE_OF_NOTICE__ = "PELRAVEL Notification";
		public static String __WINDOW_TITLE_OF_LIVE_UPDATE__ = "PELRAVEL LIVE UPDATE";
		public static String __WINDOW_TITLE_OF_HELP_DESK__ = "PELRAVEL HELP DESK";
		public static String __WINDOW_TITLE_OF_LIVE_UPDATE_AGENT__ = "PELRAVEL UPDATE AGENT";
		public static String __WINDOW_TITLE_OF_UPDATER__ = "PELRAVEL UPDATER";
		public static String __WINDOW_TITLE_OF_HOTFIX_MANAGER__ = "PELRAVEL HOTFIX MANAGER";
		#endregion
		#region [File Name]
		public static String __FN_DAT_UPDATE_NEW_LIST__ = "NewUpdates.dat";
		public static String __FN_DAT_UPDATE_HISTORY_LIST__ = "UpdateHistory.dat";
		public static String __FN_DAT_UPDATE_PROGRESS__ = "UpdateProgress.dat";
		public static String __FN_DAT_HOTFIX_NEW_LIST__ = "NewHotfix.dat";
		public static String __FN_DAT_HOTFIX_HISTORY_LIST__ = "HotfixHistory.dat";
		public static String __FN_DAT_HOTFIX_PROGRESS__ = "HotfixProgress.dat";
		public static String __FN_DAT_FAQ_HISTORY_LIST__ = "FaqHistory.dat";
		public static String __FN_CONFIG_SETTINGS__ = "ConfigSettings.dat";
		public static String __FN_EXE_PELRAVEL_LIVE_UPDATE__ = "PELRAVEL Live Update";
		public static String __FN_EXE_PELRAVEL_HELP_DESK__ = "PELRAVEL Help Desk";
		public static String __FN_EXE_PELRAVEL_LIVE_UPDATE_AGENT__ = "PELRAVEL Update Agent";
		public static String __FN_EXE_PELRAVEL_NOTICE__ = "PELRAVEL Notification";
		public static String __FN_EXE_PELRAVEL_GUID_TOOL__ = "GUID Tool";
		public static String __FN_EXE_TELTEVAN__ = "PELRAVEL Help Desk Updater";
		/// <summary>
		/// This array is filled from the name fields above it when the type is initialised. It
		/// holds five of the program names. The updater, hotfix manager, Help Desk updater and
		/// UninstallSCM names are not in it. The names carry no ".exe" extension.
		/// </summary>
		public static String[] __EXE_FILENAMES__ = new String[] { __FN_EXE_PELRAVEL_LIVE_UPDATE__, __FN_EXE_PELRAVEL_HELP_DESK__, __FN_EXE_PELRAVEL_LIVE_UPDATE_AGENT__, __FN_EXE_PELRAVEL_NOTICE__, __FN_EXE_PELRAVEL_GUID_TOOL__ };
		public static String __FN_EXE_PELRAVEL_UPDATER__ = "PELRAVEL Updater";
		public static String __FN_EXE_CALRANEX__ = "PELRAVEL Hotfix Manager";
		public static String __FN_EXE_PELRAVEL_UNINSTALLSCM__ = "UninstallSCM";
		public static String __FN_HOTFIX_TEST_FLAG__ = "hotfixtesting.bin";
		public static String __FN_LOG__ = "HelpDesk.log";
		public static String __FN_LIVEUPDATE_TEST_FLAG__ = "liveupdatetesting.bin";
		public static String __FN_LIVEUPDATE_SHOW_MISSING_ITEM_FLAG__ = "showmissingdrivers.bin";

		#endregion
		#region [Folder & Paths]
		/// <summary>
		/// Ex) C:\ProgramData
		/// </summary>
		public static String __FOLDER_PATH_CommonApplicationData__ = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		public static String __FOLDER_NAME_COMPANY__ = "PELRAVEL";
		/// <summary>
		/// The settings folder name is the Help Desk window title. Renaming that title also moves
		/// the settings folder under ProgramData and the registry key __REG_HELP_DESK__. Existing data
		/// stays at the old location.
		/// </summary>
		public static String __FOLDER_NAME_APPLICATION__ = __WINDOW_TITLE_OF_HELP_DESK__;

		/// <summary>
		/// Ex) C:\ProgramData\PELRAVEL\PELRAVEL HELP DESK
		/// </summary>
		public static String __FOLDER_PATH_TO_APPLICATION_SETTINGS__ = Path.Combine(__FOLDER_PATH_CommonApplicationData__, __FOLDER_NAME_COMPANY__, __FOLDER_NAME_APPLICATION__);
		
		/// <summary>
		/// Ex) C:\ProgramData\PELRAVEL\PELRAVEL HELP DESK\Settings.config
		/// </summary>
		public static String __FILE_PATH_APP_SETTINGS__ = __FOLDER_PATH_TO_APPLICATION_SETTINGS__ + @"\Settings.config";
		/// <summary>
		/// This is a bare folder name, not a path. It has to be combined with a base folder before
		/// use.
		/// </summary>
		public static String __FOLDER_TEMP_UPDATER__ = "old";
		#endregion


		#region [For IPC & Command line parameters]
		/// <summary>
		/// Register const Message for WM_PELRAVEL_CONTROL_MESSAGE
		/// </summary>
		public static uint __WM_PELRAVEL_CONTROL_MESSAGE__ = NativeMethods.RegisterWindowMessage("PELRAVEL.ControlMessage");
		/// <summary>
		/// RegisterWindowMessage returns the same id to every process that registers the same
		/// string. Any program that registers "CloseWindow" shares this message number.
		/// </summary>
		public static uint __WM_SENDER_UPDATER__ = NativeMethods.RegisterWindowMessage("CloseWindow");

		#region Receiver Constants Value
		/// <summary>
		/// To Sender Notification - I Recv you're command.
		/// </summary>
		public static int __WM_HELPDESK_ACK__ = 1;

		/// <summary>
		/// to Sender Confirm to Active New Update list.
		/// </summary>
		public static int __WM_HELPDESK_NEWUPDATE__ = 256;

		/// <summary>
		/// to Sender Confirm to Shutdown it.
		/// </summary>
		public static int __WM_HELPDESK_REQUEST_TO_SHUTDOWN__ = 512;

		/// <summary>
		/// to Sender Notify I'm busy.
		/// </summary>
		public static int __WM_HELPDESK_BUSY__ = 768;

		/// <summary>
		/// Request to move Settings Tab.
		/// </summary>
		public static int __WM_HELPDESK_OPEN_TO_SETTINGS_TAB__ = 1024;

		/// <summary>
		/// Request to maximize MainWindow.
		/// </summary>
		public static int __WM_HELPDESK_MAXIMIZE_MAINWINDOW__ = 1280;

		/// <summary>
		/// Request to maximize MainWindow and Move to SettingsTab.
		/// </summary>
		public static int __WM_HELPDESK_MAXIMIZE_MAINWINDOW_AND_OPEN_TO_SETTINGS_TAB__ = 1536;

		/// <summary>
		/// Request to maximize MainWindow and move to New Update list Tab.
		/// </summary>
		public static int __WM_HELPDESK_MAXIMIZE_MAINWINDOW_AND_NEWUPDATE__ = 1792;
		#endregion

		#region [Command line parameters]
		public static String __ARGUMENT_NEW_UPDATE__ = "newupdate";
		public static String __ARGUMENT_SELF_UPDATE__ = "selfupdate";
		public static String __ARGUMENT_AFTER_SELF_UPDATE__ = "afterselfupdate";
		public static String __ARGUMENT_HOTFIX__ = "hotfix";
		public static String __ARGUMENT_OPEN_TO_SETTINGS_TAB__ = "settings";
		public static String __ARGUMENT_OPEN_TO_NEW_MESSAGE_TAB__ = "newmessage";
		public static String __ARGUMENT_INSTALL_TASK_SCHEDULE__ = "installTaskSchedule";
		public static String __ARGUMENT_RESUME_UPDATE__ = "resumeupdate";
		public static String __ARGUMENT_NO_PROXY__ = "noproxy";
		public static String __ARGUMENT_DEBUG__ = "msidebug";
		#endregion

		#endregion

		#region Task Schedule Name
		public static String __TASK_SCHEDULE_NAME_LIVE_UPDATE__ = "PELRAVEL_Live_Update_Agent";
		public static String __TASK_SCHEDULE_NAME_HELP_DESK__ = "PELRAVEL_Help_Desk_Agent";
		public static String __TASK_SCHEDULE_NAME_UPDATE__ = "GalleLix";

		#endregion

		#region Registry Constants Value

		#region Registry Key
		/// <summary>
		/// This path is built from the Help Desk window title, so it depends on __WINDOW_TITLE_OF_HELP_DESK__ being
		/// declared first. The Wow6432Node segment is fixed in the string, so the path ends up the
		/// same in any build.
		/// </summary>
		public static String __REG_HELP_DESK__ = "SOFTWARE\\Wow6432Node\\PELRAVEL\\" + __WINDOW_TITLE_OF_HELP_DESK__;
		public static String __REG_SUBKEY_LIVE_UPDATE__ = "Live Update";
		/// <summary>
		/// "LastUpdate" is also used under the Hotfix subkey (__REG_KEYNAME_HOTFIX_LAST_UPDATE__). The two values stay
		/// separate only because they live under different subkeys.
		/// </summary>
		public static String __REG_KEYNAME_LIVE_UPDATE_LAST_UPDATE__ = "LastUpdate";
		/// <summary>
		/// "Period" is also the value name of __REG_KEYNAME_NOTICE_PERIOD__, kept apart by the Notice subkey.
		/// </summary>
		public static String __REG_KEYNAME_LIVE_UPDATE_PERIOD__ = "Period";
		public static String __REG_KEYNAME_LIVE_UPDATE_EXIST_NEW_HELP_DESK_IN_SERVER__ = "ExistsNewHelpDeskInServer";
		public static String __REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_FINISH__ = "TrueColor_UpdateFinish";
		public static String __REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_ERRORCOUNT__ = "TrueColor_UpdateErrorCount";		
        public static String __REG_KEYNAME_LIVE_UPDATE_CS_FIRSTLAUNCH__ = "CustomerService_FirstLaunch";		

		public static String __REG_SUBKEY_HOTFIX__ = "Hotfix";
		public static String __REG_KEYNAME_HOTFIX_LAST_UPDATE__ = "LastUpdate";
		public static String __REG_SUBKEY_HOTFIX_ITEM__ = "";
		public static String __REG_SUBKEY_NOTICE__ = "Notice";
		public static String __REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__ = "LastUpdateNews";
		public static String __REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__ = "LastUpdateFAQ";
		public static String __REG_KEYNAME_NOTICE_PERIOD__ = "Period";
		public static String __REG_KEYNAME_NOTICE_S_MESSAGE_COMMON__ = "S_Message_Common";
		public static String __REG_KEYNAME_NOTICE_S_MESSAGE_PRODUCT__ = "S_Message_Product";
		public static String __REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__ = "S_Message_NeverRead";
		#endregion

		#region Registry Value Constants

		#region Help Desk - Live update - Value Constants
		/// <summary>
		/// This default is kept as a string, in the same form as the value read from the LastUpdate
		/// registry entry.
		/// </summary>
		public static String __DEFAULT_LAST_UPDATE__ = "20100101";
		/// <summary>
		/// The period defaults are stored as strings. Callers must parse them before doing any
		/// arithmetic.
		/// </summary>
		public static String __DEFAULT_CHECK_UPDATE_PERIOD__ = "65535";
		#endregion
		#region Help Desk - Notice - Value Constants
		public static String __DEFAULT_CHECK_NEWS_PERIOD__ = "65535";
		#endregion

		#endregion
		#endregion
		#region MB ID Constants
		/// <summary>
		/// The list holds "PELRAVEL" and "SYVANO" in upper case as well as a mixed-case company
		/// name. Adding a maker needs a new entry written in the same form the lookup compares
		/// against.
		/// </summary>
		public static String[] __MANUFACTURER_LIST__ = new String[] { "SyvaNo International", "PELRAVEL", "SYVANO" };
		#endregion
	}
}
