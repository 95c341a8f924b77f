/* Stand-in for the two INI readers of kernel32 that the programs call (GetPrivateProfileInt in
 * BiPrintEmail and PrintHTML, GetPrivateProfileStringA in the print monitor service). Mono maps
 * kernel32.dll to itself, so a program reaches this library through a dllmap in its App.config.
 * Strings arrive as UTF-8. Section and key names match without regard to case; a missing file,
 * section or key gives the default, as on Windows. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies the value of section/key into value (size bytes) and returns 1, or returns 0. */
static int find_value(const char *section, const char *key, const char *file, char *value, size_t size)
{
    char line[4096];
    int in_section = 0;
    FILE *f;

    if (section == NULL || key == NULL || file == NULL || (f = fopen(file, "r")) == NULL)
        return 0;
    while (fgets(line, sizeof line, f) != NULL)
    {
        char *text = trim(line);
        char *eq;

        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL)
            {
                *close = '\0';
                in_section = strcasecmp(trim(text + 1), section) == 0;
            }
            continue;
        }
        if (!in_section || *text == ';' || (eq = strchr(text, '=')) == NULL)
            continue;
        *eq = '\0';
        if (strcasecmp(trim(text), key) == 0)
        {
            char *found = trim(eq + 1);
            size_t len = strlen(found);
            /* Like Windows, a value in matching quotes is returned without them. */
            if (len >= 2 && (found[0] == '"' || found[0] == '\'') && found[len - 1] == found[0])
            {
                found[len - 1] = '\0';
                found++;
            }
            snprintf(value, size, "%s", found);
            fclose(f);
            return 1;
        }
    }
    fclose(f);
    return 0;
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    char value[4096];
    if (!find_value(section, key, file, value, sizeof value))
        return (unsigned int)def;
    return (unsigned int)strtol(value, NULL, 10);
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                             char *buffer, int size, const char *file)
{
    char value[4096];
    if (buffer == NULL || size <= 0)
        return 0;
    if (!find_value(section, key, file, value, sizeof value))
        snprintf(value, sizeof value, "%s", def != NULL ? def : "");
    snprintf(buffer, (size_t)size, "%s", value);
    return (int)strlen(buffer);
}
