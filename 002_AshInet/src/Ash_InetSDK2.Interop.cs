/*
 * Exposes the native ash_inet2.dll to managed code through P/Invoke declarations and a static
 * facade over them. AshInetManager forwards each call to an extern in Ash_Inet2: it turns managed
 * bools into the AINET_TRUE/AINET_FALSE ints, turns int results back into bool, and copies native
 * string pointers into managed strings before handing them back to the library's free functions.
 * Ash_Inet2 holds the constants, the enums whose numbers must match the native side, and the
 * extern declarations. Ash_Inet2Ex declares the content-window functions and a helper that turns a
 * delegate into a callback pointer. None of these classes keeps any state of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
	/// <summary>
	/// A thin static facade with no fields. The order of Init, setup, use and Deinit is left to the
	/// caller and the native library.
	/// </summary>
	public class AshInetManager
	{
		public static void Init()
		{
			// Passes AINET_API_VERSION, which is 2, and discards the int the native call returns.
			Ash_Inet2.ainet_Init(Ash_Inet2.AINET_API_VERSION);
		}

		public static void Deinit()
		{
			Ash_Inet2.ainet_Destroy();
		}

		public static void SetBaseFolder(string folder)
		{
			Ash_Inet2.ainet_SetBaseFolder(folder);
		}

		public static void SetProductID(string id)
		{
			Ash_Inet2.ainet_SetProductID(id);
		}

		public static void SetProductVersion(string version)
		{
			Ash_Inet2.ainet_SetProductVersion(version);
		}

		public static void SetProductName(string name)
		{
			Ash_Inet2.ainet_SetProductName(name);
		}

		public static void SetProductLang(string iso)
		{
			Ash_Inet2.ainet_SetProductLang(iso);
		}

		/// <summary>
		/// hBaseKey is a registry root handle value such as Ash_Inet2.HKEY_CURRENT_USER. UIntPtr
		/// gives it pointer width in both 32-bit and 64-bit processes. The same holds for the three
		/// registry setters below.
		/// </summary>
		public static void SetRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			Ash_Inet2.ainet_SetRegistryKey(hBaseKey, sKey);
		}

		public static void SetUserRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			Ash_Inet2.ainet_SetUserRegistryKey(hBaseKey, sKey);
		}

		public static void SetRegisterRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			Ash_Inet2.ainet_SetRegisterRegistryKey(hBaseKey, sKey);
		}

		public static void SetSystemRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			Ash_Inet2.ainet_SetSystemRegistryKey(hBaseKey, sKey);
		}

		/// <summary>
		/// Each of the six strings is marshalled as a UTF-16 pointer. The int returned by the
		/// native call is dropped, so a failure is not reported here.
		/// </summary>
		public static void InitRegistrationManager(string sSecret, string sKeyVersion, string sKeyID, string sVal1, string sVal2, string sVal3)
		{
			Ash_Inet2.ainet_InitRegistrationManager(sSecret, sKeyVersion, sKeyID, sVal1, sVal2, sVal3);
		}

		public static bool StartAllChecks(IntPtr hParentWnd)
		{
			Ash_Inet2.AinetResult res = Ash_Inet2.ainet_StartAllChecks(hParentWnd);
			// Only CloseApp and RestartApplication produce false. Every other result, including
			// Error (3) or InvalidConfiguration (5), produces true, so callers cannot tell success
			// from failure through this bool.
			return res != Ash_Inet2.AinetResult.CloseApp && res != Ash_Inet2.AinetResult.RestartApplication;
		}

		/// <summary>
		/// Takes ownership of a UTF-16 buffer allocated by the library: it copies the buffer and
		/// then releases it. Each pointer must go through here exactly once, because a second pass
		/// would free it again. For IntPtr.Zero the copy is null, and the zero pointer is still
		/// handed to the free function.
		/// </summary>
		protected static string wideStringFormIntPtr(IntPtr p)
		{
			// The copy has to happen before the free below, because the buffer is no longer valid
			// once it is released.
			String s = Marshal.PtrToStringUni(p);
			Ash_Inet2.ainet_FreeWideString(p);
			return s;
		}

		/// <summary>
		/// Narrow-string counterpart of the helper above. It must be paired with ainet_FreeString
		/// rather than ainet_FreeWideString, so narrow and wide results are never mixed between the
		/// two helpers.
		/// </summary>
		protected static string ansiStringFormIntPtr(IntPtr p)
		{
			String s = Marshal.PtrToStringAnsi(p);
			Ash_Inet2.ainet_FreeString(p);
			return s;
		}

		// Channels
		public static int ChannelsGetCount()
		{
			return Ash_Inet2.ainet_ChannelsGetCount();
		}

		public static string ChannelsGetID(int index)
		{
			// The index goes to native code unchecked. Valid values come from the range reported
			// by ChannelsGetCount.
			return wideStringFormIntPtr(Ash_Inet2.ainet_ChannelsGetID(index));
		}

		public static bool ChannelsSettingsAllowed(string id)
		{
			// Any nonzero native value counts as true, not only AINET_TRUE.
			return Ash_Inet2.ainet_ChannelsSettingsAllowed(id) != Ash_Inet2.AINET_FALSE;
		}

		public static string ChannelsGetHint(string id)
		{
			return wideStringFormIntPtr(Ash_Inet2.ainet_ChannelsGetHint(id));
		}

		public static string ChannelsGetDescription(string id)
		{
			return wideStringFormIntPtr(Ash_Inet2.ainet_ChannelsGetDescription(id));
		}

		public static bool ChannelsGetEnabled(string id)
		{
			return Ash_Inet2.ainet_ChannelsGetEnabled(id) != Ash_Inet2.AINET_FALSE;
		}

		public static void ChannelsEnable(string id, bool enabled)
		{
			// Maps true to 1 and false to 0.
			Ash_Inet2.ainet_ChannelsEnable(id, enabled ? Ash_Inet2.AINET_TRUE : Ash_Inet2.AINET_FALSE);
		}

		// In App Messages
		public static int GetInAppMessageCount()
		{
			return Ash_Inet2.ainet_GetInAppMessageCount();
		}

		public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index)
		{
			// The native int is reinterpreted as the enum without validation, so a value outside
			// the declared members comes back unchanged.
			return Ash_Inet2.ainet_GetInAppMessageType(index);
		}

		public static string GetInAppMessageText(int index)
		{
			return wideStringFormIntPtr(Ash_Inet2.ainet_GetInAppMessageText(index));
		}

		public static string GetInAppMessageName(int index)
		{
			return wideStringFormIntPtr(Ash_Inet2.ainet_GetInAppMessageName(index));
		}

		public static bool OpenWebTargetInBrowser(string target)
		{
			return Ash_Inet2.ainet_OpenWebTargetInBrowser(target) != Ash_Inet2.AINET_FALSE;
		}

		public static bool OpenWebTargetInBrowser2(string target, string addioncal) 
		{
			// The second string is forwarded untouched. As with the single-argument form, any
			// nonzero result means true.
			return Ash_Inet2.ainet_OpenWebTargetInBrowser2(target, addioncal) != Ash_Inet2.AINET_FALSE;
		}

		// Analytics Manager
		public static int InitAnalyticsManager()
		{
			// Returns the native int without interpretation. The same holds for the other
			// analytics calls that return int.
			return Ash_Inet2.ainet_InitAnalyticsManager();
		}

		public static bool IsAnalyticsManagerEnabled()
		{
			return Ash_Inet2.ainet_AnalyticsManagerIsEnabled() != Ash_Inet2.AINET_FALSE;
		}

		public static void setAnalyticsManagerEnabled(bool enabled) {
			Ash_Inet2.ainet_AnalyticsManagerSetEnabled(enabled ? Ash_Inet2.AINET_TRUE : Ash_Inet2.AINET_FALSE);
		}

		public static int AnalyticsManagerStartFeature(string sID)
		{
			return Ash_Inet2.ainet_AnalyticsManagerStartFeature(sID);
		}

		public static string GetLogPath() {
			return wideStringFormIntPtr(Ash_Inet2.ainet_GetLogFolder());
		}

		public static int AnalyticsManagerEndFeature(string sID)
		{
			return Ash_Inet2.ainet_AnalyticsManagerEndFeature(sID);
		}

		public static int AnalyticsManagerAddFeature(string sID, int nDurationSeconds)
		{
			// The duration is given in whole seconds, as the parameter name says, and is passed as
			// is.
			return Ash_Inet2.ainet_AnalyticsManagerAddFeature(sID, nDurationSeconds);
		}

		public static int AnalyticsManagerAddInfo(string sID, string sValue)
		{
			return Ash_Inet2.ainet_AnalyticsManagerAddInfo(sID, sValue);
		}

		public static string GetRegistrationKey()
		{
			return wideStringFormIntPtr(Ash_Inet2.ainet_RegistrationManagerGetKey());
		}

		public static string MakeLinkTargetURL(
			string sTarget,
			string sProductID,
			string sProductVersion,
			string sProductEdition,
			string sProductLang,
			string sAdditionalParams)
		{
			// The inputs are UTF-16, but the URL comes back as a narrow string, so the ANSI helper
			// and ainet_FreeString are used here.
			return ansiStringFormIntPtr(Ash_Inet2.ainet_MakeLinkTargetURL(
			   sTarget,
			   sProductID,
			   sProductVersion,
			   sProductEdition,
			   sProductLang,
			   sAdditionalParams));
		}

		public static string MakeLinkTargetURLFromTarget(
			string sTarget,
			string sAdditionalParams)
		{
			// Repeats the ANSI helper inline: copy the narrow string first, then free it with the
			// matching narrow free function.
			IntPtr p = Ash_Inet2.ainet_MakeLinkTargetURLFromTarget(
			   sTarget,
			   sAdditionalParams);
			
			String s = Marshal.PtrToStringAnsi(p);
			Ash_Inet2.ainet_FreeString(p);
			return s;
		}

		public static string MenuItemsGetText(Ash_Inet2.AinetMenuID menuID)
		{
			// The enum is cast to int because the extern takes an int. For example, InetBuy is
			// sent as 2.
			return wideStringFormIntPtr(Ash_Inet2.ainet_GetMenuItemsTextByMenuID((int)menuID));
		}

		public static bool RegistrationManagerIsFullVersion()
		{
			return Ash_Inet2.ainet_RegistrationManagerIsFullVersion() != Ash_Inet2.AINET_FALSE;
		}

		public static Ash_Inet2.AinetSharewarType RegistrationManagerGetSharewareType()
		{
			// As with the message type, the native value is cast straight to the enum without
			// range checks.
			return Ash_Inet2.ainet_RegistrationManagerGetSharewareType();
		}
	}

	/// <summary>
	/// Holds the raw native surface: constants, enums mirroring native numbers, and the extern
	/// entry points that AshInetManager wraps.
	/// </summary>
	public static class Ash_Inet2
	{
		//Bool

		public const int AINET_FALSE = 0;
		/// <summary>
		/// The wrappers compare results against AINET_FALSE, so a native value other than 1 still
		/// reads as true.
		/// </summary>
		public const int AINET_TRUE = 1;

		// verions
		public const int AINET_API_VERSION = 2;

		// option flags
		public const int AINET_OP_USE_SETTINGS_DIALOG = 0x00000001;
		/// <summary>
		/// Each option flag is a single bit meant for ainet_SetOption.
		/// </summary>
		public const int AINET_OP_ENABLE_CRASH_HANDLER = 0x00000040;

		//Enums

		public enum AinetResult
		{
			/// <summary>
			/// The members are numbered in order from 0: CloseApp is 1, RestartApplication is 7,
			/// True is 8 and False is 9. Inserting or reordering members would change what native
			/// results decode to.
			/// </summary>
			Ok = 0,
			CloseApp,
			NothingToDo,
			Error,
			Aborted,
			InvalidConfiguration,
			NoLangPack,
			RestartApplication,
			True,
			False
		}

		public enum AinetSharewarType
		{
			/// <summary>
			/// Sequential values 0 to 7, which must match the native numbering.
			/// </summary>
			SW_10Plus20 = 0,
			SW_10PlusVNR,
			SW_10Plus30,
			SW_Free,
			SW_B2B_Full,
			SW_1Plus6,
			SW_1PlusVNR,
			SW_XPlusY
		};

		public enum AinetMenuType
		{
			Settings = 0,
			MyPelmerel,
			Help
		}

		public enum AinetMenuID
		{
			/// <summary>
			/// Numbered implicitly from 0 to 24 in declaration order, for example InetBuy = 2 and
			/// BuySecondLicense = 24. These values are passed as native IDs, so a new member must
			/// go at the end.
			/// </summary>
			Seperator = 0,
			SettingsServiceChannel,
			InetBuy,
			InetTellAFriend,
			InetMyPelmerel,
			TodaysOffers,
			Newsletter,
			PelmerelHomepage,
			PelmerelProducts,
			PelmerelSupport,
			PelmerelOnlineUpgrades,
			PelmerelOnlineUpdates,
			InetRegister,
			FacebookLike,
			FacebookShare,
			Translate,
			InetBuyStage,
			SendProblemreport,
			SettingAnalytics,
			LikePelmerel,
			BuyNow,
			MoreDownloads,
			Marketplace,
			BuyThreeSteps,
			BuySecondLicense
		}

		// ENUM InAppMessageType
		public enum InAppMessageType
		{
			/// <summary>
			/// Explicit single-bit values. 0x10 is skipped, so Crossoffer is 0x20 rather than the
			/// next power of two after Internal.
			/// </summary>
			Info = 0x00000001,
			Update = 0x00000002,
			Upgrade = 0x00000004,
			Internal = 0x00000008,
			Crossoffer = 0x00000020,
		}

		/// <summary>
		/// Every extern below binds to this library name.
		/// </summary>
		public const string DllName = "ash_inet2.dll";

		/// <summary>
		/// ExactSpelling = true makes the runtime look up only the exact export name, with no A or
		/// W suffix probing. String parameters are marked LPWStr one by one rather than through a
		/// CharSet.
		/// </summary>
		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_Init(int nVersion);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetOption(int nOption, int bActivate);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetBaseFolder([MarshalAs(UnmanagedType.LPWStr)] string sBaseFolder);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetProductID([MarshalAs(UnmanagedType.LPWStr)] string sProduct);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetProductVersion([MarshalAs(UnmanagedType.LPWStr)] string sVersion);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetProductName([MarshalAs(UnmanagedType.LPWStr)] string sName);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetProductLang([MarshalAs(UnmanagedType.LPWStr)] string sLang);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern AinetResult ainet_StartAllChecks(IntPtr hParentWnd);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetUserRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_Shutdown(IntPtr hParentWnd);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_Destroy();



		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_RegistrationManagerIsFullVersion();
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_RegistrationManagerGetTrialDaysLeft();


		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_GetMenuItemsCount(AinetMenuType menu);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern AinetMenuID ainet_GetMenuItemsID(AinetMenuType menu, int nIndex);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetMenuItemsText(AinetMenuType menu, int nIndex);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetMenuItemsTextByMenuID(int nID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetMenuItemsImage(AinetMenuType menu, int nIndex);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType menu, int nIndex);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern AinetResult ainet_ProcessMenuItem(IntPtr hParentWnd, int nID);



		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetProductDisplayVersion([MarshalAs(UnmanagedType.LPWStr)] string sVersion);


		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_MakeLinkTargetURL(
			[MarshalAs(UnmanagedType.LPWStr)] string sTarget,
			[MarshalAs(UnmanagedType.LPWStr)] string sProductID,
			[MarshalAs(UnmanagedType.LPWStr)] string sProductVersion,
			[MarshalAs(UnmanagedType.LPWStr)] string sProductEdition,
			[MarshalAs(UnmanagedType.LPWStr)] string sProductLang,
			[MarshalAs(UnmanagedType.LPWStr)] string sAdditionalParams);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_MakeLinkTargetURLFromTarget(
			[MarshalAs(UnmanagedType.LPWStr)] string sTarget,
			[MarshalAs(UnmanagedType.LPWStr)] string sAdditionalParams);


		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_FreeString(IntPtr sBuffer);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_FreeWideString(IntPtr sBuffer);


		// Channels

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ChannelsGetCount();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_ChannelsGetID(int nIndex);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_ChannelsGetDescription([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_ChannelsGetHint([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_ChannelsGetName([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_ChannelsEnable([MarshalAs(UnmanagedType.LPWStr)] string sID, int bEnable);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ChannelsGetEnabled([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ChannelsSettingsAllowed([MarshalAs(UnmanagedType.LPWStr)] string sID);


		// In App Messages

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_GetInAppMessageCount();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern InAppMessageType ainet_GetInAppMessageType(int index);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetInAppMessageText(int index);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_GetInAppMessageName(int index);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern AinetResult ainet_ProcessInAppMessage(IntPtr hParentWnd, int index);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_OpenWebTargetInBrowser([MarshalAs(UnmanagedType.LPWStr)] string sTarget);
		
		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_OpenWebTargetInBrowser2([MarshalAs(UnmanagedType.LPWStr)] string sTarget, [MarshalAs(UnmanagedType.LPWStr)] string sAddiconal);




		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_InitRegistrationManager(
			[MarshalAs(UnmanagedType.LPWStr)] string sSecret,
			[MarshalAs(UnmanagedType.LPWStr)] string sKeyVersion,
			[MarshalAs(UnmanagedType.LPWStr)] string sKeyID,
			[MarshalAs(UnmanagedType.LPWStr)] string sVal1,
			[MarshalAs(UnmanagedType.LPWStr)] string sVal2,
			[MarshalAs(UnmanagedType.LPWStr)] string sVal3);


		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetRegisterRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern void ainet_SetSystemRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);


		// Analytics Manager

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_InitAnalyticsManager();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerIsEnabled();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerSetEnabled(int bEnable);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerStartFeature([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerEndFeature([MarshalAs(UnmanagedType.LPWStr)] string sID);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerAddFeature([MarshalAs(UnmanagedType.LPWStr)] string sID, int nDurationSeconds);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_AnalyticsManagerAddInfo([MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sValue);


		// Problem report

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ProblemReportClearFiles();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ProblemReportAddTextInMemory([MarshalAs(UnmanagedType.LPWStr)] string sAttachment, [MarshalAs(UnmanagedType.LPWStr)] string sExtension);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ProblemReportAddFile([MarshalAs(UnmanagedType.LPWStr)] string sFilename);

		[DllImport(DllName, ExactSpelling = true)]
		public static extern int ainet_ProblemReportSend(IntPtr hParentWnd);

		/// <summary>
		/// Unlike most declarations here, this one omits ExactSpelling, so the runtime may also try
		/// suffixed variants of the export name.
		/// </summary>
		[DllImport(DllName)]
		public static extern int ainet_CrashReportSend(IntPtr hParentWnd);


		// registration

		[DllImport(DllName, ExactSpelling = true)]
		public static extern IntPtr ainet_RegistrationManagerGetKey();

		[DllImport(DllName, ExactSpelling = true)]
		public static extern AinetSharewarType ainet_RegistrationManagerGetSharewareType();

		/// <summary>
		/// Also omits ExactSpelling. The returned pointer is a wide string that
		/// AshInetManager.GetLogPath frees.
		/// </summary>
		[DllImport(DllName)]
		public static extern IntPtr ainet_GetLogFolder();

		/// <summary>
		/// The predefined Windows registry root handle values. These are public static fields, not
		/// readonly, so any code can reassign them.
		/// </summary>
		public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
		public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

	}

	/// <summary>
	/// Declares the content-window functions of the same native library. None of them sets
	/// ExactSpelling.
	/// </summary>
	public class Ash_Inet2Ex
	{
		public const string DllName = "ash_inet2.dll";

		/// <summary>
		/// width and height are passed by ref, so the native side can both read and update them.
		/// </summary>
		[DllImport(DllName)]
		public static extern IntPtr ainet_ex_InitializeContentWindow(IntPtr controlHwnd, [MarshalAs(UnmanagedType.LPWStr)] string contentUri, IntPtr parentHwnd, ref int width, ref int height);

		[DllImport(DllName)]
		public static extern void ainet_ex_UpdateContentWindow(IntPtr contentWindow, IntPtr hwnd, ref int width, ref int height);

		[DllImport(DllName)]
		public static extern void ainet_ex_AddContentWindowEventListener(IntPtr contentWindow, IntPtr callback, IntPtr pUser);

		[DllImport(DllName)]
		public static extern void ainet_ex_FreeContentWindow(IntPtr contentWindow);

		[DllImport(DllName)]
		public static extern IntPtr ainet_ex_GetEventType(IntPtr pEvent);

		/// <summary>
		/// The signature for callbacks registered through ainet_ex_AddContentWindowEventListener.
		/// The caller must keep the delegate instance referenced while native code may call it,
		/// because the function pointer alone does not stop the garbage collector from collecting
		/// it.
		/// </summary>
		public delegate void OnEventCallback(IntPtr pEvent, IntPtr pUser);

		/// <summary>
		/// Converts a delegate, typically an OnEventCallback, into the native callback pointer that
		/// the event listener function expects.
		/// </summary>
		public static IntPtr GetFunctionPtr(System.Delegate d)
		{
			return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(d);	
		}

	}
}
