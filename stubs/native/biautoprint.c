/* Plain stand-in for the print library BiAutoPrint.dll / BiAutoPrintx.dll (a renderer and printer
 * driver, not rebuilt here); built under both names. "Printing" copies the input file's bytes:
 * to the output file when one is given (into a file named after the input when the output is an
 * existing folder; appended when the mode has the merge bit 0x0008, else replaced), and with no
 * output to <printer>.prn in the folder named by BIAP_SPOOL (the current folder when unset),
 * where every job is appended as on a printer's queue. Calls out of order, a missing input and
 * an output that cannot be written fail; BIAPGetLastError and BIAPGetErrorStringW tell why.
 * The state is kept per thread, so jobs on several threads do not meet. Strings arrive as
 * UTF-16. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/stat.h>

#define BIAP_MERGE 0x0008
#define ERR_NOT_INITIALIZED 1
#define ERR_OUT_OF_ORDER 2
#define ERR_INPUT_FILE 3
#define ERR_OUTPUT_FILE 4

static __thread int initialized;
static __thread int printing;
static __thread short last_error;
static __thread uint16_t error_text[2048];

static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    while (in != NULL && *in != 0 && n + 4 < size)
    {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* Sets the last error and its text ("<message>: <file>"), kept as UTF-16; returns 0 (FALSE). */
static int fail(short code, const char *message, const char *file)
{
    char text[2048];
    const unsigned char *p;
    size_t n = 0;

    snprintf(text, sizeof text, "%s%s%s", message, file != NULL ? ": " : "", file != NULL ? file : "");
    /* The text is UTF-8 (file names included); widen it back, one code unit per BMP character. */
    for (p = (const unsigned char *)text; *p != 0 && n + 1 < sizeof error_text / sizeof error_text[0]; n++)
    {
        uint32_t c = *p++;
        if (c >= 0xE0 && p[0] && p[1])
        {
            c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        }
        else if (c >= 0xC0 && p[0])
            c = ((c & 0x1F) << 6) | (*p++ & 0x3F);
        error_text[n] = (uint16_t)c;
    }
    error_text[n] = 0;
    last_error = code;
    return 0;
}

int BIAPInitialize(void)
{
    initialized = 1;
    printing = 0;
    last_error = 0;
    return 1;
}

int BIAPUnInitialize(void)
{
    if (!initialized)
        return fail(ERR_NOT_INITIALIZED, "Print library is not initialized", NULL);
    initialized = 0;
    printing = 0;
    return 1;
}

int BIAPStartPrintingExW(const uint16_t *printer, const uint16_t *file, int mode, const uint16_t *output)
{
    char input[4096], target[4096], name[4096];
    char buffer[65536];
    struct stat st;
    const char *base;
    FILE *in, *out;
    size_t n;
    int append = (mode & BIAP_MERGE) != 0;

    if (!initialized)
        return fail(ERR_NOT_INITIALIZED, "Print library is not initialized", NULL);
    if (printing)
        return fail(ERR_OUT_OF_ORDER, "A print job is already started", NULL);
    to_utf8(file, input, sizeof input);
    to_utf8(output, target, sizeof target);
    if ((in = fopen(input, "rb")) == NULL)
        return fail(ERR_INPUT_FILE, "Cannot open input file", input);
    base = strrchr(input, '/') != NULL ? strrchr(input, '/') + 1 : input;
    if (target[0] == '\0')
    {
        const char *spool = getenv("BIAP_SPOOL");
        to_utf8(printer, name, sizeof name);
        snprintf(target, sizeof target, "%s/%s.prn", spool != NULL && *spool ? spool : ".", name);
        append = 1;
    }
    else if (stat(target, &st) == 0 && S_ISDIR(st.st_mode))
    {
        snprintf(name, sizeof name, "%s/%s", target, base);
        snprintf(target, sizeof target, "%s", name);
    }
    if ((out = fopen(target, append ? "ab" : "wb")) == NULL)
    {
        fclose(in);
        return fail(ERR_OUTPUT_FILE, "Cannot write output file", target);
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    if (fclose(out) != 0)
        return fail(ERR_OUTPUT_FILE, "Cannot write output file", target);
    printing = 1;
    last_error = 0;
    return 1;
}

int BIAPEndPrinting(void)
{
    if (!printing)
        return fail(ERR_OUT_OF_ORDER, "No print job is started", NULL);
    printing = 0;
    return 1;
}

short BIAPGetLastError(void)
{
    return last_error;
}

const uint16_t *BIAPGetErrorStringW(int code)
{
    (void)code;
    return error_text;
}
