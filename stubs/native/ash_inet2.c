/* Plain stand-in of the maker's internet SDK (ash_inet2.dll), a web service that can't be had: no network,
 * no channels, messages or analytics; its registration always answers unpaid and refuses. Its web targets
 * open in the system's browser. */
#define _DEFAULT_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#ifdef _WIN32
#include <windows.h>
#include <shellapi.h>
#define mkdir(sPath, nMode) mkdir(sPath)
#else
#include <spawn.h>
extern char **environ;
#endif

#define AINET_FALSE 0
#define AINET_TRUE 1
#define AINET_API_VERSION 2

/* AinetResult of the managed wrapper */
enum { AR_OK = 0, AR_CLOSEAPP, AR_NOTHINGTODO, AR_ERROR, AR_ABORTED, AR_INVALIDCONFIGURATION };

/* AinetMenuType and AinetMenuID of the managed wrapper */
enum { MT_SETTINGS = 0, MT_MYACCOUNT, MT_HELP, MT_COUNT };
enum
{
    MI_SEPARATOR = 0, MI_SETTINGSSERVICECHANNEL, MI_INETBUY, MI_INETTELLAFRIEND, MI_INETMYACCOUNT, MI_TODAYSOFFERS,
    MI_NEWSLETTER, MI_HOMEPAGE, MI_PRODUCTS, MI_SUPPORT, MI_ONLINEUPGRADES, MI_ONLINEUPDATES, MI_INETREGISTER,
    MI_FACEBOOKLIKE, MI_FACEBOOKSHARE, MI_TRANSLATE, MI_INETBUYSTAGE, MI_SENDPROBLEMREPORT, MI_SETTINGANALYTICS,
    MI_LIKE, MI_BUYNOW, MI_MOREDOWNLOADS, MI_MARKETPLACE, MI_BUYTHREESTEPS, MI_BUYSECONDLICENSE, MI_COUNT
};

/* AinetSharewarType.SW_10Plus20: a shareware edition, never the full one */
#define SHAREWARE_TYPE 0

#include "utf16.h"

static const char *m_aMenuTexts[MI_COUNT] =
{
    "", "Service channel settings", "Buy", "Tell a friend", "My account", "Today's offers",
    "Newsletter", "Homepage", "Products", "Support", "Online upgrades", "Online updates", "Register",
    "Like", "Share", "Help translate", "Upgrade", "Send problem report", "Usage statistics",
    "Recommend", "Buy now", "More downloads", "Marketplace", "Buy in three steps", "Buy a second licence"
};

static const int m_aMenuSettings[] = { MI_SETTINGSSERVICECHANNEL, MI_SETTINGANALYTICS, MI_SEPARATOR, MI_TRANSLATE };
static const int m_aMenuMyAccount[] = { MI_INETMYACCOUNT, MI_TODAYSOFFERS, MI_NEWSLETTER, MI_SEPARATOR, MI_PRODUCTS };
static const int m_aMenuHelp[] = { MI_SUPPORT, MI_SENDPROBLEMREPORT, MI_ONLINEUPDATES, MI_SEPARATOR, MI_INETREGISTER };

static const int *m_aMenus[MT_COUNT] = { m_aMenuSettings, m_aMenuMyAccount, m_aMenuHelp };
static const int m_aMenuCounts[MT_COUNT] =
{
    sizeof(m_aMenuSettings) / sizeof(int), sizeof(m_aMenuMyAccount) / sizeof(int), sizeof(m_aMenuHelp) / sizeof(int)
};

typedef struct
{
    char *sUri;
    int nWidth;
    int nHeight;
    void *pCallback;
    void *pUser;
} ContentWindow;

static int m_nOptions = 0;
static char *m_sBaseFolder = NULL;
static char *m_sProductID = NULL;
static char *m_sProductVersion = NULL;
static char *m_sProductName = NULL;
static char *m_sProductLang = NULL;
static char *m_aRegistryKeys[4] = { NULL, NULL, NULL, NULL };
static char **m_aReportFiles = NULL;
static int m_nReportFiles = 0;

/* strings */

static void keepString(char **psField, const wchar16 *ws)
{
    free(*psField);
    *psField = toUtf8(ws);
}

/* Appends "&name=value" with the value %-encoded; an empty value is left out. */
static void appendParam(char *sUrl, const char *sName, const char *sValue)
{
    if (sValue == NULL || sValue[0] == 0)
        return;
    char *q = sUrl + strlen(sUrl);
    q += sprintf(q, "%c%s=", strchr(sUrl, '?') != NULL ? '&' : '?', sName);
    for (const unsigned char *p = (const unsigned char *)sValue; *p; p++)
    {
        if (isalnum(*p) || strchr("-._~", *p) != NULL)
            *q++ = (char)*p;
        else
            q += sprintf(q, "%%%02X", *p);
    }
    *q = 0;
}

/* "<base address><target>?product=..&version=..&edition=..&lang=..&<additional>", the base address taken
 * from ASH_INET_BASE_URL; a narrow string freed by ainet_FreeString. */
static char *makeUrl(const char *sTarget, const char *sProductID, const char *sVersion, const char *sEdition,
    const char *sLang, const char *sAdditional)
{
    const char *sBase = getenv("ASH_INET_BASE_URL");
    if (sBase == NULL || sBase[0] == 0)
        sBase = "http://localhost/";
    while (*sAdditional == '?' || *sAdditional == '&')
        sAdditional++;

    size_t nSize = strlen(sBase) + strlen(sTarget) + strlen(sAdditional) + 64;
    const char *aValues[] = { sProductID, sVersion, sEdition, sLang };
    for (int i = 0; i < 4; i++)
        nSize += aValues[i] != NULL ? strlen(aValues[i]) * 3 : 0;

    char *sUrl = malloc(nSize);
    sprintf(sUrl, "%s%s%s", sBase, sBase[strlen(sBase) - 1] == '/' ? "" : "/", sTarget);
    appendParam(sUrl, "product", sProductID);
    appendParam(sUrl, "version", sVersion);
    appendParam(sUrl, "edition", sEdition);
    appendParam(sUrl, "lang", sLang);
    if (sAdditional[0] != 0)
        sprintf(sUrl + strlen(sUrl), "%c%s", strchr(sUrl, '?') != NULL ? '&' : '?', sAdditional);
    return sUrl;
}

static char *makeUrlFromTarget(const wchar16 *wsTarget, const wchar16 *wsAdditional)
{
    char *sTarget = toUtf8(wsTarget);
    char *sAdditional = toUtf8(wsAdditional);
    char *sUrl = makeUrl(sTarget, m_sProductID, m_sProductVersion, NULL, m_sProductLang, sAdditional);
    free(sAdditional);
    free(sTarget);
    return sUrl;
}

static int makeFolders(char *sPath)
{
    for (char *p = sPath + 1; *p; p++)
    {
        if (*p == '/')
        {
            *p = 0;
            mkdir(sPath, 0755);
            *p = '/';
        }
    }
    return mkdir(sPath, 0755) == 0 || errno == EEXIST;
}

/* set-up */

int ainet_Init(int nVersion)
{
    return nVersion == AINET_API_VERSION ? AR_OK : AR_INVALIDCONFIGURATION;
}

void ainet_SetOption(int nOption, int bActivate)
{
    m_nOptions = bActivate ? (m_nOptions | nOption) : (m_nOptions & ~nOption);
}

void ainet_SetBaseFolder(const wchar16 *wsBaseFolder) { keepString(&m_sBaseFolder, wsBaseFolder); }
void ainet_SetProductID(const wchar16 *wsProduct) { keepString(&m_sProductID, wsProduct); }
void ainet_SetProductVersion(const wchar16 *wsVersion) { keepString(&m_sProductVersion, wsVersion); }
void ainet_SetProductName(const wchar16 *wsName) { keepString(&m_sProductName, wsName); }
void ainet_SetProductLang(const wchar16 *wsLang) { keepString(&m_sProductLang, wsLang); }
void ainet_SetRegistryKey(uintptr_t hBaseKey, const wchar16 *wsKey) { (void)hBaseKey; keepString(&m_aRegistryKeys[0], wsKey); }
void ainet_SetUserRegistryKey(uintptr_t hBaseKey, const wchar16 *wsKey) { (void)hBaseKey; keepString(&m_aRegistryKeys[1], wsKey); }
void ainet_SetRegisterRegistryKey(uintptr_t hBaseKey, const wchar16 *wsKey) { (void)hBaseKey; keepString(&m_aRegistryKeys[2], wsKey); }
void ainet_SetSystemRegistryKey(uintptr_t hBaseKey, const wchar16 *wsKey) { (void)hBaseKey; keepString(&m_aRegistryKeys[3], wsKey); }

/* No service to ask: nothing to update, no message to show. */
int ainet_StartAllChecks(void *hParentWnd)
{
    (void)hParentWnd;
    return AR_NOTHINGTODO;
}

int ainet_ProblemReportClearFiles(void);

void ainet_Destroy(void)
{
    char **aFields[] = { &m_sBaseFolder, &m_sProductID, &m_sProductVersion, &m_sProductName, &m_sProductLang,
        &m_aRegistryKeys[0], &m_aRegistryKeys[1], &m_aRegistryKeys[2], &m_aRegistryKeys[3] };
    for (size_t i = 0; i < sizeof(aFields) / sizeof(aFields[0]); i++)
    {
        free(*aFields[i]);
        *aFields[i] = NULL;
    }
    ainet_ProblemReportClearFiles();
    m_nOptions = 0;
}

void ainet_Shutdown(void *hParentWnd)
{
    (void)hParentWnd;
    ainet_Destroy();
}

/* strings and links */

void ainet_FreeString(char *sBuffer) { free(sBuffer); }
void ainet_FreeWideString(wchar16 *wsBuffer) { free(wsBuffer); }

wchar16 *ainet_GetProductDisplayVersion(const wchar16 *wsVersion)
{
    char *sVersion = toUtf8(wsVersion);
    wchar16 *wsResult = toWide(sVersion);
    free(sVersion);
    return wsResult;
}

char *ainet_MakeLinkTargetURL(const wchar16 *wsTarget, const wchar16 *wsProductID, const wchar16 *wsProductVersion,
    const wchar16 *wsProductEdition, const wchar16 *wsProductLang, const wchar16 *wsAdditionalParams)
{
    char *aArgs[6] = { toUtf8(wsTarget), toUtf8(wsProductID), toUtf8(wsProductVersion), toUtf8(wsProductEdition),
        toUtf8(wsProductLang), toUtf8(wsAdditionalParams) };
    char *sUrl = makeUrl(aArgs[0], aArgs[1], aArgs[2], aArgs[3], aArgs[4], aArgs[5]);
    for (int i = 0; i < 6; i++)
        free(aArgs[i]);
    return sUrl;
}

char *ainet_MakeLinkTargetURLFromTarget(const wchar16 *wsTarget, const wchar16 *wsAdditionalParams)
{
    return makeUrlFromTarget(wsTarget, wsAdditionalParams);
}

/* Opens the target's address in the system's browser (ShellExecute on Windows, else xdg-open, not waited
 * for); true when the browser was started. */
int ainet_OpenWebTargetInBrowser2(const wchar16 *wsTarget, const wchar16 *wsAdditional)
{
    char *sUrl = makeUrlFromTarget(wsTarget, wsAdditional);
#ifdef _WIN32
    int bOpened = (INT_PTR)ShellExecuteA(NULL, "open", sUrl, NULL, NULL, SW_SHOWNORMAL) > 32;
#else
    pid_t nPid;
    char *aArgs[] = { "xdg-open", sUrl, NULL };
    int bOpened = posix_spawnp(&nPid, "xdg-open", NULL, NULL, aArgs, environ) == 0;
#endif
    free(sUrl);
    return bOpened ? AINET_TRUE : AINET_FALSE;
}

int ainet_OpenWebTargetInBrowser(const wchar16 *wsTarget)
{
    return ainet_OpenWebTargetInBrowser2(wsTarget, NULL);
}

/* "<base folder>/logs", else "<temp folder>/ash_inet2/logs", created. */
wchar16 *ainet_GetLogFolder(void)
{
    const char *sBase = m_sBaseFolder;
    const char *sSub = "/logs";
    if (sBase == NULL || sBase[0] == 0)
    {
        sBase = getenv("TMPDIR");
        if (sBase == NULL || sBase[0] == 0)
            sBase = getenv("TEMP");
        if (sBase == NULL || sBase[0] == 0)
            sBase = "/tmp";
        sSub = "/ash_inet2/logs";
    }
    char *sPath = malloc(strlen(sBase) + strlen(sSub) + 1);
    sprintf(sPath, "%s%s", sBase, sSub);
    wchar16 *wsResult = toWide(makeFolders(sPath) ? sPath : "");
    free(sPath);
    return wsResult;
}

/* menus */

static int menuItemID(int nMenu, int nIndex)
{
    if (nMenu < 0 || nMenu >= MT_COUNT || nIndex < 0 || nIndex >= m_aMenuCounts[nMenu])
        return MI_SEPARATOR;
    return m_aMenus[nMenu][nIndex];
}

int ainet_GetMenuItemsCount(int nMenu)
{
    return nMenu >= 0 && nMenu < MT_COUNT ? m_aMenuCounts[nMenu] : 0;
}

int ainet_GetMenuItemsID(int nMenu, int nIndex)
{
    return menuItemID(nMenu, nIndex);
}

wchar16 *ainet_GetMenuItemsTextByMenuID(int nID)
{
    return toWide(nID >= 0 && nID < MI_COUNT ? m_aMenuTexts[nID] : "");
}

wchar16 *ainet_GetMenuItemsText(int nMenu, int nIndex)
{
    return ainet_GetMenuItemsTextByMenuID(menuItemID(nMenu, nIndex));
}

wchar16 *ainet_GetMenuItemsImage(int nMenu, int nIndex)
{
    (void)nMenu;
    (void)nIndex;
    return NULL;
}

wchar16 *ainet_GetMenuItemsImagePNG(int nMenu, int nIndex)
{
    (void)nMenu;
    (void)nIndex;
    return NULL;
}

int ainet_ProcessMenuItem(void *hParentWnd, int nID)
{
    (void)hParentWnd;
    (void)nID;
    return AR_NOTHINGTODO;
}

/* channels and in-app messages: none */

int ainet_ChannelsGetCount(void) { return 0; }
wchar16 *ainet_ChannelsGetID(int nIndex) { (void)nIndex; return toWide(""); }
wchar16 *ainet_ChannelsGetDescription(const wchar16 *wsID) { (void)wsID; return toWide(""); }
wchar16 *ainet_ChannelsGetHint(const wchar16 *wsID) { (void)wsID; return toWide(""); }
wchar16 *ainet_ChannelsGetName(const wchar16 *wsID) { (void)wsID; return toWide(""); }
void ainet_ChannelsEnable(const wchar16 *wsID, int bEnable) { (void)wsID; (void)bEnable; }
int ainet_ChannelsGetEnabled(const wchar16 *wsID) { (void)wsID; return AINET_FALSE; }
int ainet_ChannelsSettingsAllowed(const wchar16 *wsID) { (void)wsID; return AINET_FALSE; }

int ainet_GetInAppMessageCount(void) { return 0; }
int ainet_GetInAppMessageType(int nIndex) { (void)nIndex; return 0; }
wchar16 *ainet_GetInAppMessageText(int nIndex) { (void)nIndex; return toWide(""); }
wchar16 *ainet_GetInAppMessageName(int nIndex) { (void)nIndex; return toWide(""); }
int ainet_ProcessInAppMessage(void *hParentWnd, int nIndex) { (void)hParentWnd; (void)nIndex; return AR_NOTHINGTODO; }

/* registration: unpaid, no key, refuses */

int ainet_InitRegistrationManager(const wchar16 *wsSecret, const wchar16 *wsKeyVersion, const wchar16 *wsKeyID,
    const wchar16 *wsVal1, const wchar16 *wsVal2, const wchar16 *wsVal3)
{
    (void)wsSecret; (void)wsKeyVersion; (void)wsKeyID; (void)wsVal1; (void)wsVal2; (void)wsVal3;
    return AR_ERROR;
}

int ainet_RegistrationManagerIsFullVersion(void) { return AINET_FALSE; }
int ainet_RegistrationManagerGetTrialDaysLeft(void) { return 0; }
wchar16 *ainet_RegistrationManagerGetKey(void) { return toWide(""); }
int ainet_RegistrationManagerGetSharewareType(void) { return SHAREWARE_TYPE; }

/* analytics: disabled */

int ainet_InitAnalyticsManager(void) { return AR_NOTHINGTODO; }
int ainet_AnalyticsManagerIsEnabled(void) { return AINET_FALSE; }
int ainet_AnalyticsManagerSetEnabled(int bEnable) { (void)bEnable; return AR_NOTHINGTODO; }
int ainet_AnalyticsManagerStartFeature(const wchar16 *wsID) { (void)wsID; return AR_NOTHINGTODO; }
int ainet_AnalyticsManagerEndFeature(const wchar16 *wsID) { (void)wsID; return AR_NOTHINGTODO; }
int ainet_AnalyticsManagerAddFeature(const wchar16 *wsID, int nDurationSeconds) { (void)wsID; (void)nDurationSeconds; return AR_NOTHINGTODO; }
int ainet_AnalyticsManagerAddInfo(const wchar16 *wsID, const wchar16 *wsValue) { (void)wsID; (void)wsValue; return AR_NOTHINGTODO; }

/* problem report: keeps its files, can't send them */

static int addReportFile(char *sFile)
{
    m_aReportFiles = realloc(m_aReportFiles, (m_nReportFiles + 1) * sizeof(char *));
    m_aReportFiles[m_nReportFiles++] = sFile;
    return AR_OK;
}

int ainet_ProblemReportClearFiles(void)
{
    for (int i = 0; i < m_nReportFiles; i++)
        free(m_aReportFiles[i]);
    free(m_aReportFiles);
    m_aReportFiles = NULL;
    m_nReportFiles = 0;
    return AR_OK;
}

int ainet_ProblemReportAddFile(const wchar16 *wsFilename)
{
    return addReportFile(toUtf8(wsFilename));
}

/* The text is kept as an attachment "<extension>:<text>". */
int ainet_ProblemReportAddTextInMemory(const wchar16 *wsAttachment, const wchar16 *wsExtension)
{
    char *sText = toUtf8(wsAttachment);
    char *sExtension = toUtf8(wsExtension);
    char *sEntry = malloc(strlen(sText) + strlen(sExtension) + 2);
    sprintf(sEntry, "%s:%s", sExtension, sText);
    free(sExtension);
    free(sText);
    return addReportFile(sEntry);
}

int ainet_ProblemReportSend(void *hParentWnd) { (void)hParentWnd; return AR_ERROR; }
int ainet_CrashReportSend(void *hParentWnd) { (void)hParentWnd; return AR_ERROR; }

/* content windows: kept with their sizes, never shown, no events */

void *ainet_ex_InitializeContentWindow(void *hControl, const wchar16 *wsContentUri, void *hParent, int *pnWidth, int *pnHeight)
{
    (void)hControl;
    (void)hParent;
    ContentWindow *pWindow = calloc(1, sizeof(ContentWindow));
    pWindow->sUri = toUtf8(wsContentUri);
    pWindow->nWidth = *pnWidth;
    pWindow->nHeight = *pnHeight;
    return pWindow;
}

void ainet_ex_UpdateContentWindow(void *pContentWindow, void *hWnd, int *pnWidth, int *pnHeight)
{
    (void)hWnd;
    ContentWindow *pWindow = pContentWindow;
    if (pWindow == NULL)
        return;
    pWindow->nWidth = *pnWidth;
    pWindow->nHeight = *pnHeight;
}

void ainet_ex_AddContentWindowEventListener(void *pContentWindow, void *pCallback, void *pUser)
{
    ContentWindow *pWindow = pContentWindow;
    if (pWindow == NULL)
        return;
    pWindow->pCallback = pCallback;
    pWindow->pUser = pUser;
}

void ainet_ex_FreeContentWindow(void *pContentWindow)
{
    ContentWindow *pWindow = pContentWindow;
    if (pWindow == NULL)
        return;
    free(pWindow->sUri);
    free(pWindow);
}

void *ainet_ex_GetEventType(void *pEvent)
{
    (void)pEvent;
    return NULL;
}
