/*
 * Stand-in for the two INI calls of Windows' kernel32 that Base.Core.Util.FileUtil imports
 * ([DllImport("kernel32")]), for Linux, where kernel32 can't be had: not Microsoft's code.
 * The test project's build compiles it with gcc into libkernel32.so beside its assembly.
 * It does the INI work on the file named: "[section]" lines and "key=value" lines, names
 * compared without case and trimmed of blanks, as Windows does. Strings arrive as UTF-8.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The file's text, 0-terminated, or NULL when it can't be read. */
static char *load(const char *file)
{
    FILE *f = file ? fopen(file, "rb") : NULL;
    if (!f)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

/* Trims the blanks off [*from, *to). */
static void trim(const char **from, const char **to)
{
    while (*from < *to && isspace((unsigned char)**from))
    {
        (*from)++;
    }
    while (*to > *from && isspace((unsigned char)(*to)[-1]))
    {
        (*to)--;
    }
}

/* Whether [from, to), trimmed, is name. */
static int same(const char *from, const char *to, const char *name)
{
    trim(&from, &to);
    return strlen(name) == (size_t)(to - from) && strncasecmp(from, name, to - from) == 0;
}

/* Whether key stands in section: [*line, *next) is then its line. *end is where the section's
   header line ends, or -1 when there is no such section. */
static int find(const char *text, const char *section, const char *key, size_t *line, size_t *next, long *end)
{
    int in = 0;
    *end = -1;
    for (*next = 0; text[*next];)
    {
        size_t from = *line = *next, to = from + strcspn(text + from, "\n");
        const char *start = text + from + strspn(text + from, " \t");
        const char *equals = memchr(text + from, '=', to - from);
        *next = text[to] ? to + 1 : to;
        if (*start == '[')
        {
            const char *close = memchr(start, ']', text + to - start);
            in = close && same(start + 1, close, section);
            if (in && *end < 0)
            {
                *end = *next;
            }
        }
        else if (in && equals && same(text + from, equals, key))
        {
            return 1;
        }
    }
    return 0;
}

/* Copies the key's value, else def, into buffer (at most size-1 characters and a 0): returns the count copied. */
long long GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
    char *text = load(file);
    size_t line, next;
    long end;
    const char *from = def ? def : "", *to = from + strlen(from);
    if (text && find(text, section, key, &line, &next, &end))
    {
        from = (const char *)memchr(text + line, '=', next - line) + 1;
        to = text + next;
        trim(&from, &to);
    }
    size_t count = 0;
    if (size > 0)
    {
        count = (size_t)(to - from) < (size_t)size - 1 ? (size_t)(to - from) : (size_t)size - 1;
        memcpy(buffer, from, count);
        buffer[count] = 0;
    }
    free(text);
    return count;
}

/* Sets key=value in section, adding the key, and the section when missing: nonzero, or 0 when the file can't be written. */
long long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    if (!file)
    {
        return 0;
    }
    char *text = load(file);
    text = text ? text : calloc(1, 1);
    size_t line, next, cut, skip;
    long end;
    if (find(text, section, key, &line, &next, &end))
    {
        cut = line;
        skip = next;
    }
    else
    {
        cut = skip = end >= 0 ? (size_t)end : strlen(text);
    }
    FILE *f = fopen(file, "wb");
    if (!f)
    {
        free(text);
        return 0;
    }
    fwrite(text, 1, cut, f);
    if (cut > 0 && text[cut - 1] != '\n')
    {
        fputc('\n', f);
    }
    if (end < 0)
    {
        fprintf(f, "[%s]\n", section);
    }
    fprintf(f, "%s=%s\n", key, value);
    fputs(text + skip, f);
    free(text);
    return fclose(f) == 0;
}
