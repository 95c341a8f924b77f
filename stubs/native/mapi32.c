/* Plain stand-in for MAPI32.DLL, the Simple MAPI of the mail program (a host program, not rebuilt
 * here). MAPISendMail hands nothing to a mail program: it writes what it is given (flags, subject,
 * text, each recipient with its class and address, each attachment path) as one file into the
 * folder named by MAPI_OUTBOX (the current folder when unset) and returns SUCCESS_SUCCESS, or
 * MAPI_E_ATTACHMENT_NOT_FOUND when an attachment does not exist. Windows paths are read with
 * '\' as the separator. Strings arrive as UTF-8; the structures are those of Simple MAPI, whose
 * ULONGs are 32 bits. Reached through a dllmap in the program's App.config. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_ATTACHMENT_NOT_FOUND 11

typedef struct
{
    uint32_t ulReserved;
    uint32_t ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    uint32_t ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct
{
    uint32_t ulReserved;
    uint32_t flFlags;
    uint32_t nPosition;
    char *lpszPathName;
    char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    uint32_t ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

static int sent;

static const char *text(const char *s)
{
    return s != NULL ? s : "";
}

static void unix_path(const char *in, char *out, size_t size)
{
    size_t i;
    for (i = 0; in != NULL && in[i] != '\0' && i + 1 < size; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = '\0';
}

uint32_t MAPIInitialize(void *init)
{
    (void)init;
    return SUCCESS_SUCCESS;
}

void MAPIUninitialize(void)
{
}

uint32_t MAPILogon(void *hwnd, const char *profile, const char *password, uint32_t flags, uint32_t reserved, uintptr_t *session)
{
    (void)hwnd; (void)profile; (void)password; (void)flags; (void)reserved;
    if (session != NULL)
        *session = 1;
    return SUCCESS_SUCCESS;
}

uint32_t MAPISendMail(uintptr_t session, void *hwnd, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    char path[4096], name[4096];
    const char *outbox = getenv("MAPI_OUTBOX");
    uint32_t i;
    FILE *out;

    (void)session; (void)hwnd; (void)reserved;
    for (i = 0; i < message->nFileCount; i++)
    {
        unix_path(message->lpFiles[i].lpszPathName, path, sizeof path);
        if (access(path, F_OK) != 0)
            return MAPI_E_ATTACHMENT_NOT_FOUND;
    }
    snprintf(name, sizeof name, "%s/mapi-%d-%d.txt", outbox != NULL && *outbox ? outbox : ".", (int)getpid(), ++sent);
    if ((out = fopen(name, "w")) == NULL)
        return 2; /* MAPI_E_FAILURE */
    fprintf(out, "Flags: %u\nSubject: %s\nText: %s\n", flags, text(message->lpszSubject), text(message->lpszNoteText));
    for (i = 0; i < message->nRecipCount; i++)
        fprintf(out, "Recipient: %u %s\n", message->lpRecips[i].ulRecipClass, text(message->lpRecips[i].lpszAddress));
    for (i = 0; i < message->nFileCount; i++)
    {
        unix_path(message->lpFiles[i].lpszPathName, path, sizeof path);
        fprintf(out, "Attachment: %s\n", path);
    }
    fclose(out);
    return SUCCESS_SUCCESS;
}
