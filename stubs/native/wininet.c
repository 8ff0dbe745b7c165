/*
 * Stand-in for wininet.dll, the Windows Internet library, with the FTP functions the program
 * calls (PrireLor/FTP.cs, FtpServices.cs, MarshalError.cs), doing the work with libcurl.
 * Built into libwininet.so beside SollaVan.exe, where Mono finds it for DllImport("wininet.dll").
 * Strings come as UTF-8 (Mono's Ansi marshalling, which CharSet.Auto also means here). On failure
 * a function returns 0 or false and leaves WinINet's error code in errno, which Mono hands on to
 * Marshal.GetLastWin32Error for SetLastError imports.
 *
 * A connection handle holds one libcurl easy handle, which keeps the FTP control connection open
 * between requests, and the current remote folder as an absolute path: each request names its
 * folder or file by that path, so libcurl goes there with one CWD. A find handle holds the names
 * that matched its mask, read with one NLST; as in WinINet, a connection has one find at a time,
 * until that find's handle is closed.
 */
#define _GNU_SOURCE /* FNM_CASEFOLD */
#include <ctype.h>
#include <curl/curl.h>
#include <errno.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_FILES 18
#define ERROR_GEN_FAILURE 31
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INTERNET_TIMEOUT 12002
#define ERROR_INTERNET_EXTENDED_ERROR 12003
#define ERROR_INTERNET_INCORRECT_PASSWORD 12014
#define ERROR_INTERNET_CANNOT_CONNECT 12029
#define ERROR_INTERNET_CONNECTION_RESET 12031
#define ERROR_FTP_TRANSFER_IN_PROGRESS 12110

#define INTERNET_DEFAULT_FTP_PORT 21
#define INTERNET_FLAG_PASSIVE 0x08000000
#define FTP_TRANSFER_TYPE_ASCII 0x00000001
#define CONNECT_TIMEOUT 60 /* seconds, WinINet's default */

/* Ftp.WIN32_FIND_DATA (Windows CE layout) as Mono marshals it: cFileName is 4096 UTF-8 bytes. */
typedef struct
{
    uint32_t dwFileAttributes;
    uint32_t ftTimes[6];
    uint32_t nFileSizeHigh;
    uint32_t nFileSizeLow;
    uint32_t dwOID;
    char cFileName[4096];
} WIN32_FIND_DATA;

enum kind { SESSION, CONNECTION, FIND };

typedef struct handle
{
    enum kind kind;
    uintptr_t id;
    struct handle *parent;
    struct handle *next;
    CURL *curl;   /* CONNECTION */
    char *server; /* CONNECTION: "ftp://host:port" */
    char *cwd;    /* CONNECTION: current remote folder, absolute */
    char *names;  /* FIND: the matching names, each ending in NUL */
    size_t size;  /* FIND: bytes in names */
    size_t pos;   /* FIND: offset of the next name */
} handle;

typedef struct
{
    char *data;
    size_t size;
} buffer;

/* Open handles; a handle's value is its id, never reused, so a stale one is refused. */
static handle *handles;
static uintptr_t lastId;

/* The server's last reply, for InternetGetLastResponseInfo; replyOpen is the code of a
   multi-line reply still coming in. */
static char reply[4096];
static int replyOpen;

static int fail(int code)
{
    errno = code;
    return 0;
}

static void *failHandle(int code)
{
    errno = code;
    return NULL;
}

static handle *add(enum kind kind, handle *parent)
{
    handle *h = calloc(1, sizeof(handle));

    h->kind = kind;
    h->id = ++lastId;
    h->parent = parent;
    h->next = handles;
    handles = h;
    return h;
}

static handle *lookup(void *value, enum kind kind)
{
    handle *h;

    for (h = handles; h != NULL; h = h->next)
    {
        if (h->id == (uintptr_t)value && h->kind == kind)
            return h;
    }
    return NULL;
}

/* Closes a handle with its children, as WinINet does: a connection's finds, a session's
   connections. */
static void closeHandle(handle *h)
{
    handle **p = &handles;

    while (*p != NULL)
    {
        if ((*p)->parent == h)
        {
            closeHandle(*p);
            p = &handles;
        }
        else
            p = &(*p)->next;
    }
    for (p = &handles; *p != h; p = &(*p)->next)
        ;
    *p = h->next;
    if (h->curl != NULL)
        curl_easy_cleanup(h->curl);
    free(h->server);
    free(h->cwd);
    free(h->names);
    free(h);
}

/* WinINet's code for a failed libcurl request. */
static int requestError(CURLcode rc)
{
    switch (rc)
    {
    case CURLE_COULDNT_RESOLVE_HOST:
    case CURLE_COULDNT_CONNECT:
        return ERROR_INTERNET_CANNOT_CONNECT;
    case CURLE_LOGIN_DENIED:
        return ERROR_INTERNET_INCORRECT_PASSWORD;
    case CURLE_OPERATION_TIMEDOUT:
        return ERROR_INTERNET_TIMEOUT;
    case CURLE_SEND_ERROR:
    case CURLE_RECV_ERROR:
    case CURLE_GOT_NOTHING:
    case CURLE_PARTIAL_FILE:
        return ERROR_INTERNET_CONNECTION_RESET;
    default:
        return ERROR_INTERNET_EXTENDED_ERROR; /* the server refused: its reply tells why */
    }
}

/* The Win32 code for a local file that cannot be opened; missing is the code for ENOENT. */
static int fileError(int e, int missing)
{
    switch (e)
    {
    case ENOENT:
        return missing;
    case ENOTDIR:
        return ERROR_PATH_NOT_FOUND;
    case EACCES:
    case EPERM:
    case EROFS:
        return ERROR_ACCESS_DENIED;
    case EEXIST:
        return ERROR_FILE_EXISTS;
    default:
        return ERROR_GEN_FAILURE;
    }
}

/* libcurl hands each line from the server here; lines that are not part of a reply (its own
   header lines) are left out. */
static size_t onReply(char *line, size_t size, size_t count, void *data)
{
    size_t n = size * count, used;
    int code = 0;

    if (n >= 4 && isdigit((unsigned char)line[0]) && isdigit((unsigned char)line[1])
        && isdigit((unsigned char)line[2]))
        code = (line[0] - '0') * 100 + (line[1] - '0') * 10 + (line[2] - '0');
    if (!replyOpen)
    {
        if (code == 0)
            return n;
        reply[0] = '\0';
        if (line[3] == '-')
            replyOpen = code;
    }
    else if (code == replyOpen && line[3] == ' ')
        replyOpen = 0;
    used = strlen(reply);
    if (used + n < sizeof(reply))
    {
        memcpy(reply + used, line, n);
        reply[used + n] = '\0';
    }
    return n;
}

static size_t collect(char *data, size_t size, size_t count, void *out)
{
    buffer *b = out;
    size_t n = size * count;

    b->data = realloc(b->data, b->size + n + 1);
    memcpy(b->data + b->size, data, n);
    b->size += n;
    b->data[b->size] = '\0';
    return n;
}

/* name taken relative to folder, as the server resolves it: an absolute path without "." or "..". */
static char *join(const char *folder, const char *name)
{
    char *path = malloc(strlen(folder) + strlen(name) + 3);
    char *all = malloc(strlen(folder) + strlen(name) + 2);
    char *part, *save;
    size_t used = 0;

    sprintf(all, "%s/%s", name[0] == '/' ? "" : folder, name);
    for (part = strtok_r(all, "/", &save); part != NULL; part = strtok_r(NULL, "/", &save))
    {
        if (strcmp(part, ".") == 0)
            continue;
        if (strcmp(part, "..") == 0)
        {
            while (used > 0 && path[--used] != '/')
                ;
            continue;
        }
        used += sprintf(path + used, "/%s", part);
    }
    if (used == 0)
        path[used++] = '/';
    path[used] = '\0';
    free(all);
    return path;
}

/* One request on the connection to the folder or file at path (absolute; NULL: the login
   folder). Options set for it by the caller are reset after it. */
static CURLcode request(handle *c, const char *path, int folder, long nobody)
{
    size_t size = strlen(c->server) + 8 + (path != NULL ? 3 * strlen(path) : 0);
    char *url = malloc(size), *all, *part, *save, *escaped;
    int first = 1;
    CURLcode rc;

    /* %2F makes the path absolute; each part is escaped on its own. */
    sprintf(url, "%s/%s", c->server, path != NULL ? "%2F" : "");
    if (path != NULL)
    {
        all = strdup(path);
        for (part = strtok_r(all, "/", &save); part != NULL; part = strtok_r(NULL, "/", &save))
        {
            escaped = curl_easy_escape(c->curl, part, 0);
            if (!first)
                strcat(url, "/");
            strcat(url, escaped);
            curl_free(escaped);
            first = 0;
        }
        if (folder && !first)
            strcat(url, "/");
        free(all);
    }
    curl_easy_setopt(c->curl, CURLOPT_URL, url);
    curl_easy_setopt(c->curl, CURLOPT_NOBODY, nobody);
    rc = curl_easy_perform(c->curl);
    curl_easy_setopt(c->curl, CURLOPT_NOBODY, 0L);
    curl_easy_setopt(c->curl, CURLOPT_UPLOAD, 0L);
    curl_easy_setopt(c->curl, CURLOPT_DIRLISTONLY, 0L);
    curl_easy_setopt(c->curl, CURLOPT_TRANSFERTEXT, 0L);
    curl_easy_setopt(c->curl, CURLOPT_QUOTE, NULL);
    curl_easy_setopt(c->curl, CURLOPT_WRITEFUNCTION, NULL);
    curl_easy_setopt(c->curl, CURLOPT_WRITEDATA, stdout);
    curl_easy_setopt(c->curl, CURLOPT_READDATA, stdin);
    free(url);
    return rc;
}

static void fillFindData(handle *f, WIN32_FIND_DATA *data)
{
    const char *name = f->names + f->pos;

    memset(data, 0, sizeof(WIN32_FIND_DATA));
    strncpy(data->cFileName, name, sizeof(data->cFileName) - 1);
    f->pos += strlen(name) + 1;
}

void *InternetOpen(const char *lpszAgent, uint32_t dwAccessType, const char *lpszProxy,
    const char *lpszProxyBypass, uint32_t dwFlags)
{
    return (void *)add(SESSION, NULL)->id;
}

/* Connects and logs in; the remote folder is then the login folder. A missing server name is an
   invalid parameter. */
void *InternetConnect(void *hInternet, const char *lpszServerName, int32_t nServerPort,
    const char *lpszUserName, const char *lpszPassword, int32_t dwService, int32_t dwFlags,
    int32_t dwContext)
{
    handle *s = lookup(hInternet, SESSION), *c;
    char *entry = NULL;
    CURLcode rc;

    if (s == NULL)
        return failHandle(ERROR_INVALID_HANDLE);
    if (lpszServerName == NULL || *lpszServerName == '\0')
        return failHandle(ERROR_INVALID_PARAMETER);
    c = add(CONNECTION, s);
    c->curl = curl_easy_init();
    c->server = malloc(strlen(lpszServerName) + 20);
    sprintf(c->server, "ftp://%s:%d", lpszServerName,
        nServerPort != 0 ? nServerPort : INTERNET_DEFAULT_FTP_PORT);
    curl_easy_setopt(c->curl, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(c->curl, CURLOPT_CONNECTTIMEOUT, (long)CONNECT_TIMEOUT);
    curl_easy_setopt(c->curl, CURLOPT_FTP_FILEMETHOD, (long)CURLFTPMETHOD_SINGLECWD);
    curl_easy_setopt(c->curl, CURLOPT_HEADERFUNCTION, onReply);
    if (lpszUserName != NULL)
    {
        curl_easy_setopt(c->curl, CURLOPT_USERNAME, lpszUserName);
        curl_easy_setopt(c->curl, CURLOPT_PASSWORD, lpszPassword != NULL ? lpszPassword : "");
    }
    if (!(dwFlags & INTERNET_FLAG_PASSIVE))
        curl_easy_setopt(c->curl, CURLOPT_FTPPORT, "-");

    rc = request(c, NULL, 1, 1);
    if (rc != CURLE_OK)
    {
        closeHandle(c);
        return failHandle(requestError(rc));
    }
    curl_easy_getinfo(c->curl, CURLINFO_FTP_ENTRY_PATH, &entry);
    c->cwd = strdup(entry != NULL ? entry : "/");
    return (void *)c->id;
}

int32_t FtpGetCurrentDirectory(void *hConnect, char *lpszCurrentDirectory,
    int32_t *lpdwCurrentDirectory)
{
    handle *c = lookup(hConnect, CONNECTION);
    size_t n;

    if (c == NULL)
        return fail(ERROR_INVALID_HANDLE);
    n = strlen(c->cwd);
    if (n + 1 > (size_t)*lpdwCurrentDirectory)
    {
        *lpdwCurrentDirectory = (int32_t)(n + 1);
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }
    memcpy(lpszCurrentDirectory, c->cwd, n + 1);
    *lpdwCurrentDirectory = (int32_t)n;
    return 1;
}

/* The server is asked to go there (CWD); only then does it become the current folder. */
int32_t FtpSetCurrentDirectory(void *hConnect, const char *lpszDirectory)
{
    handle *c = lookup(hConnect, CONNECTION);
    char *path;
    CURLcode rc;

    if (c == NULL)
        return fail(ERROR_INVALID_HANDLE);
    path = join(c->cwd, lpszDirectory);
    rc = request(c, path, 1, 1);
    if (rc != CURLE_OK)
    {
        free(path);
        return fail(requestError(rc));
    }
    free(c->cwd);
    c->cwd = path;
    return 1;
}

/* The names in the current folder that match the mask (case aside, as masks go on Windows),
   the first into lpFindFileData. Refused while the connection's last find is still open. */
void *FtpFindFirstFile(void *hConnect, const char *lpszSearchFile, WIN32_FIND_DATA *lpFindFileData,
    uint32_t dwFlags, uint32_t dwContext)
{
    handle *c = lookup(hConnect, CONNECTION), *f;
    buffer list = { NULL, 0 };
    char *name, *save;
    CURLcode rc;
    size_t n;

    if (c == NULL)
        return failHandle(ERROR_INVALID_HANDLE);
    for (f = handles; f != NULL; f = f->next)
    {
        if (f->kind == FIND && f->parent == c)
            return failHandle(ERROR_FTP_TRANSFER_IN_PROGRESS);
    }
    curl_easy_setopt(c->curl, CURLOPT_DIRLISTONLY, 1L);
    curl_easy_setopt(c->curl, CURLOPT_WRITEFUNCTION, collect);
    curl_easy_setopt(c->curl, CURLOPT_WRITEDATA, &list);
    rc = request(c, c->cwd, 1, 0);
    if (rc != CURLE_OK)
    {
        free(list.data);
        return failHandle(requestError(rc));
    }
    f = add(FIND, c);
    for (name = list.data != NULL ? strtok_r(list.data, "\r\n", &save) : NULL; name != NULL;
        name = strtok_r(NULL, "\r\n", &save))
    {
        if (fnmatch(lpszSearchFile, name, FNM_CASEFOLD) != 0)
            continue;
        n = strlen(name) + 1;
        f->names = realloc(f->names, f->size + n);
        memcpy(f->names + f->size, name, n);
        f->size += n;
    }
    free(list.data);
    if (f->size == 0)
    {
        closeHandle(f);
        return failHandle(ERROR_NO_MORE_FILES);
    }
    fillFindData(f, lpFindFileData);
    return (void *)f->id;
}

int32_t InternetFindNextFile(void *hFind, WIN32_FIND_DATA *lpvFindData)
{
    handle *f = lookup(hFind, FIND);

    if (f == NULL)
        return fail(ERROR_INVALID_HANDLE);
    if (f->pos >= f->size)
        return fail(ERROR_NO_MORE_FILES);
    fillFindData(f, lpvFindData);
    return 1;
}

int32_t FtpGetFile(void *hConnect, const char *lpszRemoteFile, const char *lpszNewFile,
    int32_t fFailIfExists, uint32_t dwFlagsAndAttributes, uint32_t dwFlags, uint32_t dwContext)
{
    handle *c = lookup(hConnect, CONNECTION);
    char *path;
    FILE *local;
    CURLcode rc;

    if (c == NULL)
        return fail(ERROR_INVALID_HANDLE);
    local = fopen(lpszNewFile, fFailIfExists ? "wbx" : "wb");
    if (local == NULL)
        return fail(fileError(errno, ERROR_PATH_NOT_FOUND));
    curl_easy_setopt(c->curl, CURLOPT_WRITEDATA, local);
    curl_easy_setopt(c->curl, CURLOPT_TRANSFERTEXT, (long)((dwFlags & 3) == FTP_TRANSFER_TYPE_ASCII));
    path = join(c->cwd, lpszRemoteFile);
    rc = request(c, path, 0, 0);
    free(path);
    if (fclose(local) != 0 && rc == CURLE_OK)
        return fail(fileError(errno, ERROR_PATH_NOT_FOUND));
    if (rc != CURLE_OK)
        return fail(requestError(rc));
    return 1;
}

int32_t FtpPutFile(void *hConnect, const char *lpszLocalFile, const char *lpszNewRemoteFile,
    uint32_t dwFlags, uint32_t dwContext)
{
    handle *c = lookup(hConnect, CONNECTION);
    char *path;
    FILE *local;
    CURLcode rc;

    if (c == NULL)
        return fail(ERROR_INVALID_HANDLE);
    local = fopen(lpszLocalFile, "rb");
    if (local == NULL)
        return fail(fileError(errno, ERROR_FILE_NOT_FOUND));
    curl_easy_setopt(c->curl, CURLOPT_UPLOAD, 1L);
    curl_easy_setopt(c->curl, CURLOPT_READDATA, local);
    curl_easy_setopt(c->curl, CURLOPT_TRANSFERTEXT, (long)((dwFlags & 3) == FTP_TRANSFER_TYPE_ASCII));
    path = join(c->cwd, lpszNewRemoteFile);
    rc = request(c, path, 0, 0);
    free(path);
    fclose(local);
    if (rc != CURLE_OK)
        return fail(requestError(rc));
    return 1;
}

/* DELE with the file's absolute path, sent once libcurl is logged in. */
int32_t FtpDeleteFile(void *hConnect, const char *lpszFileName)
{
    handle *c = lookup(hConnect, CONNECTION);
    struct curl_slist *commands;
    char *path, *command;
    CURLcode rc;

    if (c == NULL)
        return fail(ERROR_INVALID_HANDLE);
    path = join(c->cwd, lpszFileName);
    command = malloc(strlen(path) + 6);
    sprintf(command, "DELE %s", path);
    commands = curl_slist_append(NULL, command);
    curl_easy_setopt(c->curl, CURLOPT_QUOTE, commands);
    rc = request(c, c->cwd, 1, 1);
    curl_slist_free_all(commands);
    free(command);
    free(path);
    if (rc != CURLE_OK)
        return fail(requestError(rc));
    return 1;
}

int32_t InternetCloseHandle(void *hInternet)
{
    handle *h;

    for (h = handles; h != NULL; h = h->next)
    {
        if (h->id == (uintptr_t)hInternet)
        {
            closeHandle(h);
            return 1;
        }
    }
    return fail(ERROR_INVALID_HANDLE);
}

/* The server's last reply, with its line ends. */
int32_t InternetGetLastResponseInfo(uint32_t *lpdwError, char *lpszBuffer,
    uint32_t *lpdwBufferLength)
{
    size_t n = strlen(reply);

    *lpdwError = 0;
    if (n + 1 > *lpdwBufferLength)
    {
        *lpdwBufferLength = (uint32_t)(n + 1);
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }
    memcpy(lpszBuffer, reply, n + 1);
    *lpdwBufferLength = (uint32_t)n;
    return 1;
}
