/* Replacement of the maker's native translation engine (ash_lang2.dll), which can't be had: it reads
 * plain UTF-8 language files "<folder>/<appID>.<language id>.lang" of "key=value" lines. */
#define _DEFAULT_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ASH_LANG2_FAILED -1
#define ASH_LANG2_OK 0
#define ASH_LANG2_INVALID_LANGUAGEID 20

#include "utf16.h"

typedef struct
{
    char *sLanguageID;
    char *sAppID;
    char *sAuthor;
    char *sComment;
    char *sNativeName;
    char *sNativeSubName;
    int nEntries;
    char **aKeys;
    char **aValues;
} LangFile;

typedef struct
{
    char *sFolder;
    char *sAppID;
} LangFolder;

static LangFolder *m_aFolders = NULL;
static int m_nFolders = 0;
static LangFile **m_aFiles = NULL;
static int m_nFiles = 0;
static char m_sCurrentLanguage[64] = "";

/* strings */

static char *dupString(const char *s)
{
    char *sCopy = malloc(strlen(s) + 1);
    strcpy(sCopy, s);
    return sCopy;
}

/* A "file:" URI to its native path: "file://" stripped, and the slash before a drive letter ("/C:/"), %xx
 * decoded; a plain path stays as it is. */
static char *uriToPath(const char *sUri)
{
    const char *p = sUri;
    if (strncmp(p, "file://", 7) == 0)
        p += 7;
    else if (strncmp(p, "file:", 5) == 0)
        p += 5;
    if (p != sUri && p[0] == '/' && isalpha((unsigned char)p[1]) && p[2] == ':')
        p++;
    char *sPath = malloc(strlen(p) + 1);
    char *q = sPath;
    for (; *p; p++)
    {
        if (*p == '%' && isxdigit((unsigned char)p[1]) && isxdigit((unsigned char)p[2]))
        {
            char sHex[3] = { p[1], p[2], 0 };
            *q++ = (char)strtol(sHex, NULL, 16);
            p += 2;
        }
        else
            *q++ = *p;
    }
    *q = 0;
    return sPath;
}

/* A native path to its "file:" URI, with every byte outside the plain set as %xx; a drive letter gets
 * the slash before it ("file:///C:/"). */
static char *pathToUri(const char *sPath)
{
    char *sUri = malloc(strlen(sPath) * 3 + 9);
    char *q = sUri + sprintf(sUri, sPath[0] != '/' ? "file:///" : "file://");
    for (const unsigned char *p = (const unsigned char *)sPath; *p; p++)
    {
        if (isalnum(*p) || strchr("/-._~:", *p) != NULL)
            *q++ = (char)*p;
        else
            q += sprintf(q, "%%%02X", *p);
    }
    *q = 0;
    return sUri;
}

/* Two or three letters, then any dash-separated parts of one to eight letters or digits, as the system's
 * languages give them ("de-de", "sr-latn-rs"). */
static int isValidLanguageID(const char *s)
{
    size_t nLanguage = 0;
    while (isalpha((unsigned char)s[nLanguage]))
        nLanguage++;
    if (nLanguage < 2 || nLanguage > 3)
        return 0;
    for (const char *p = s + nLanguage; *p; )
    {
        if (*p++ != '-')
            return 0;
        size_t nPart = 0;
        while (isalnum((unsigned char)p[nPart]))
            nPart++;
        if (nPart < 1 || nPart > 8)
            return 0;
        p += nPart;
    }
    return 1;
}


/* language files */

static void freeLangFile(LangFile *pFile)
{
    if (pFile == NULL)
        return;
    for (int i = 0; i < pFile->nEntries; i++)
    {
        free(pFile->aKeys[i]);
        free(pFile->aValues[i]);
    }
    free(pFile->aKeys);
    free(pFile->aValues);
    free(pFile->sLanguageID);
    free(pFile->sAppID);
    free(pFile->sAuthor);
    free(pFile->sComment);
    free(pFile->sNativeName);
    free(pFile->sNativeSubName);
    free(pFile);
}

static void setField(char **psField, const char *sValue)
{
    free(*psField);
    *psField = dupString(sValue);
}

static LangFile *readLangFile(const char *sPath, const char *sAppID, const char *sLanguageID)
{
    FILE *f = fopen(sPath, "rb");
    if (f == NULL)
        return NULL;

    LangFile *pFile = calloc(1, sizeof(LangFile));
    pFile->sLanguageID = dupString(sLanguageID);
    pFile->sAppID = dupString(sAppID);
    pFile->sAuthor = dupString("");
    pFile->sComment = dupString("");
    pFile->sNativeName = dupString("");
    pFile->sNativeSubName = dupString("");

    char sLine[8192];
    int nCapacity = 0;
    int bFirst = 1;
    while (fgets(sLine, sizeof(sLine), f) != NULL)
    {
        char *s = sLine;
        if (bFirst && strncmp(s, "\xEF\xBB\xBF", 3) == 0)
            s += 3;
        bFirst = 0;
        s[strcspn(s, "\r\n")] = 0;

        char *pEqual = strchr(s, '=');
        if (pEqual == NULL)
            continue;
        *pEqual = 0;
        const char *sValue = pEqual + 1;

        if (s[0] == '#')
        {
            if (strcmp(s, "#author") == 0)
                setField(&pFile->sAuthor, sValue);
            else if (strcmp(s, "#comment") == 0)
                setField(&pFile->sComment, sValue);
            else if (strcmp(s, "#nativename") == 0)
                setField(&pFile->sNativeName, sValue);
            else if (strcmp(s, "#nativesubname") == 0)
                setField(&pFile->sNativeSubName, sValue);
            continue;
        }

        if (pFile->nEntries == nCapacity)
        {
            nCapacity = nCapacity == 0 ? 64 : nCapacity * 2;
            pFile->aKeys = realloc(pFile->aKeys, nCapacity * sizeof(char *));
            pFile->aValues = realloc(pFile->aValues, nCapacity * sizeof(char *));
        }
        pFile->aKeys[pFile->nEntries] = dupString(s);
        pFile->aValues[pFile->nEntries] = dupString(sValue);
        pFile->nEntries++;
    }
    fclose(f);
    return pFile;
}

/* Reads every "<appID>.<language id>.lang" file of one registered folder. */
static void loadFolder(const LangFolder *pFolder)
{
    DIR *pDir = opendir(pFolder->sFolder);
    if (pDir == NULL)
        return;

    size_t nAppLen = strlen(pFolder->sAppID);
    struct dirent *pEntry;
    while ((pEntry = readdir(pDir)) != NULL)
    {
        const char *sName = pEntry->d_name;
        size_t nLen = strlen(sName);
        if (nLen <= nAppLen + 6 || strncmp(sName, pFolder->sAppID, nAppLen) != 0 || sName[nAppLen] != '.'
            || strcmp(sName + nLen - 5, ".lang") != 0)
            continue;

        char sLanguageID[64];
        size_t nIDLen = nLen - nAppLen - 6;
        if (nIDLen >= sizeof(sLanguageID))
            continue;
        memcpy(sLanguageID, sName + nAppLen + 1, nIDLen);
        sLanguageID[nIDLen] = 0;
        if (!isValidLanguageID(sLanguageID))
            continue;

        char *sPath = malloc(strlen(pFolder->sFolder) + nLen + 2);
        sprintf(sPath, "%s/%s", pFolder->sFolder, sName);
        LangFile *pFile = readLangFile(sPath, pFolder->sAppID, sLanguageID);
        free(sPath);
        if (pFile == NULL)
            continue;

        m_aFiles = realloc(m_aFiles, (m_nFiles + 1) * sizeof(LangFile *));
        m_aFiles[m_nFiles++] = pFile;
    }
    closedir(pDir);
}

/* The nIndex-th file of an application, in the order they were read. */
static LangFile *findFile(const char *sAppID, int nIndex)
{
    for (int i = 0; i < m_nFiles; i++)
    {
        if (strcmp(m_aFiles[i]->sAppID, sAppID) == 0 && nIndex-- == 0)
            return m_aFiles[i];
    }
    return NULL;
}


/* API */

int ASH_LANG2_reload(void)
{
    for (int i = 0; i < m_nFiles; i++)
        freeLangFile(m_aFiles[i]);
    free(m_aFiles);
    m_aFiles = NULL;
    m_nFiles = 0;

    for (int i = 0; i < m_nFolders; i++)
        loadFolder(&m_aFolders[i]);
    return ASH_LANG2_OK;
}

int ASH_LANG2_addEx(const wchar16 *wsLangFolderUri, const wchar16 *wsAppID)
{
    char *sUri = toUtf8(wsLangFolderUri);
    char *sFolder = uriToPath(sUri);
    char *sAppID = toUtf8(wsAppID);
    free(sUri);

    struct stat info;
    if (sAppID[0] == 0 || stat(sFolder, &info) != 0 || !S_ISDIR(info.st_mode))
    {
        free(sFolder);
        free(sAppID);
        return ASH_LANG2_FAILED;
    }

    for (int i = 0; i < m_nFolders; i++)
    {
        if (strcmp(m_aFolders[i].sFolder, sFolder) == 0 && strcmp(m_aFolders[i].sAppID, sAppID) == 0)
        {
            free(sFolder);
            free(sAppID);
            return ASH_LANG2_OK;
        }
    }

    m_aFolders = realloc(m_aFolders, (m_nFolders + 1) * sizeof(LangFolder));
    m_aFolders[m_nFolders].sFolder = sFolder;
    m_aFolders[m_nFolders].sAppID = sAppID;
    loadFolder(&m_aFolders[m_nFolders]);
    m_nFolders++;
    return ASH_LANG2_OK;
}

int ASH_LANG2_setCurrentLanguage(const wchar16 *wsLanguageID)
{
    char *sLanguageID = toUtf8(wsLanguageID);
    int nResult = ASH_LANG2_INVALID_LANGUAGEID;
    if (isValidLanguageID(sLanguageID))
    {
        strcpy(m_sCurrentLanguage, sLanguageID);
        nResult = ASH_LANG2_OK;
    }
    free(sLanguageID);
    return nResult;
}

wchar16 *ASH_LANG2_getCurrentLanguage(void)
{
    return toWide(m_sCurrentLanguage);
}

int ASH_LANG2_getLanguageCount(const wchar16 *wsAppID)
{
    char *sAppID = toUtf8(wsAppID);
    int nCount = 0;
    while (findFile(sAppID, nCount) != NULL)
        nCount++;
    free(sAppID);
    return nCount;
}

wchar16 *ASH_LANG2_getLanguage(const wchar16 *wsAppID, int nIndex)
{
    char *sAppID = toUtf8(wsAppID);
    LangFile *pFile = findFile(sAppID, nIndex);
    free(sAppID);
    return toWide(pFile != NULL ? pFile->sLanguageID : "");
}

/* A copy of the file's header, owned by the caller and freed by ASH_LANG2_freeAshLangFile. */
void *ASH_LANG2_getLanguageFile(const wchar16 *wsAppID, int nIndex)
{
    char *sAppID = toUtf8(wsAppID);
    LangFile *pFile = findFile(sAppID, nIndex);
    free(sAppID);
    if (pFile == NULL)
        return NULL;

    LangFile *pCopy = calloc(1, sizeof(LangFile));
    pCopy->sLanguageID = dupString(pFile->sLanguageID);
    pCopy->sAppID = dupString(pFile->sAppID);
    pCopy->sAuthor = dupString(pFile->sAuthor);
    pCopy->sComment = dupString(pFile->sComment);
    pCopy->sNativeName = dupString(pFile->sNativeName);
    pCopy->sNativeSubName = dupString(pFile->sNativeSubName);
    return pCopy;
}

void ASH_LANG2_freeAshLangFile(void *pInstance)
{
    freeLangFile(pInstance);
}

wchar16 *ASH_LANG2_FILE_getLanguageID(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sLanguageID : "");
}

wchar16 *ASH_LANG2_FILE_getAppID(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sAppID : "");
}

wchar16 *ASH_LANG2_FILE_getAuthor(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sAuthor : "");
}

wchar16 *ASH_LANG2_FILE_getComment(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sComment : "");
}

wchar16 *ASH_LANG2_FILE_getNativeName(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sNativeName : "");
}

wchar16 *ASH_LANG2_FILE_getNativeSubName(void *pInstance)
{
    return toWide(pInstance != NULL ? ((LangFile *)pInstance)->sNativeSubName : "");
}

/* The current language's text for sID from any registered application, else the default. */
wchar16 *ASH_LANG2_getLocalString(const wchar16 *wsID, const wchar16 *wsDefault)
{
    char *sID = toUtf8(wsID);
    const char *sFound = NULL;
    for (int i = 0; i < m_nFiles && sFound == NULL; i++)
    {
        if (strcasecmp(m_aFiles[i]->sLanguageID, m_sCurrentLanguage) != 0)
            continue;
        for (int j = 0; j < m_aFiles[i]->nEntries; j++)
        {
            if (strcmp(m_aFiles[i]->aKeys[j], sID) == 0)
            {
                sFound = m_aFiles[i]->aValues[j];
                break;
            }
        }
    }
    free(sID);
    if (sFound != NULL)
        return toWide(sFound);

    char *sDefault = toUtf8(wsDefault);
    wchar16 *wsResult = toWide(sDefault);
    free(sDefault);
    return wsResult;
}

/* The URI of "<folder>/<prefix><current language><appendix>.<extension>" where that file exists, else "". */
wchar16 *ASH_LANG2_findLocalizedFile(const wchar16 *wsFolderUri, const wchar16 *wsPrefix, const wchar16 *wsAppendix, const wchar16 *wsExtension)
{
    char *sUri = toUtf8(wsFolderUri);
    char *sFolder = uriToPath(sUri);
    char *sPrefix = toUtf8(wsPrefix);
    char *sAppendix = toUtf8(wsAppendix);
    char *sExtension = toUtf8(wsExtension);

    size_t nFolderLen = strlen(sFolder);
    while (nFolderLen > 1 && sFolder[nFolderLen - 1] == '/')
        sFolder[--nFolderLen] = 0;

    char *sPath = malloc(nFolderLen + strlen(sPrefix) + strlen(m_sCurrentLanguage) + strlen(sAppendix) + strlen(sExtension) + 3);
    sprintf(sPath, "%s/%s%s%s.%s", sFolder, sPrefix, m_sCurrentLanguage, sAppendix, sExtension);

    struct stat info;
    char *sResult = NULL;
    if (m_sCurrentLanguage[0] != 0 && stat(sPath, &info) == 0 && S_ISREG(info.st_mode))
        sResult = pathToUri(sPath);
    wchar16 *wsResult = toWide(sResult != NULL ? sResult : "");

    free(sResult);
    free(sPath);
    free(sExtension);
    free(sAppendix);
    free(sPrefix);
    free(sFolder);
    free(sUri);
    return wsResult;
}

void ASH_LANG2_freeWideString(wchar16 *wsString)
{
    free(wsString);
}

