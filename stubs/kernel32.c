/*
 * Stand-in for the three Windows kernel32 functions that GetResource calls
 * through [DllImport("kernel32")]; built into libkernel32.so, which Mono loads
 * from LD_LIBRARY_PATH.  Strings arrive as UTF-8.
 *
 *   GetPrivateProfileString / WritePrivateProfileString: read and write one key
 *     of an INI file, as ReadWriteIniFile calls them.  Section and key names
 *     match without regard to case, '\' is a folder separator, lines may end
 *     in "\r\n", and a write keeps the rest of the file.
 *   GetSystemDirectory: the folder of this library, where regsvr32.exe (the
 *     stand-in beside it) lies.
 *
 * Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* The Windows path with '\' turned into '/'. */
static char *unix_path(const char *file)
{
    char *path = strdup(file), *p;
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    return path;
}

/* The whole file, or an empty text when it does not exist. */
static char *read_file(const char *file)
{
    char *path = unix_path(file), *text;
    FILE *f = fopen(path, "rb");
    long n = 0;
    free(path);
    if (f) {
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        fseek(f, 0, SEEK_SET);
    }
    text = calloc(n + 1, 1);
    if (f) {
        n = (long)fread(text, 1, n, f);
        text[n] = 0;
        fclose(f);
    }
    return text;
}

/* Narrows the range [*b, *e) to leave out the blanks around it. */
static void strip(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b))
        (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

/* The bounds of line s without its end and the blanks around it. */
static void trim(const char *s, const char **b, const char **e)
{
    *b = s;
    *e = s + strcspn(s, "\r\n");
    strip(b, e);
}

static int same_name(const char *b, const char *e, const char *name)
{
    return (size_t)(e - b) == strlen(name) && strncasecmp(b, name, e - b) == 0;
}

/* Whether the line is "[section]" (of any name when section is NULL). */
static int is_section(const char *line, const char *section)
{
    const char *b, *e;
    trim(line, &b, &e);
    if (e - b < 2 || *b != '[' || e[-1] != ']')
        return 0;
    if (!section)
        return 1;
    b++;
    e--;
    strip(&b, &e);
    return same_name(b, e, section);
}

/* The '=' of the line when it is "key=...", else NULL. */
static const char *is_key(const char *line, const char *key)
{
    const char *eq = line, *b, *e;
    while (*eq && *eq != '=' && *eq != '\r' && *eq != '\n')
        eq++;
    if (*eq != '=')
        return NULL;
    b = line;
    e = eq;
    strip(&b, &e);
    return same_name(b, e, key) ? eq : NULL;
}

static const char *next_line(const char *s)
{
    s += strcspn(s, "\n");
    return *s ? s + 1 : s;
}

/*
 * Finds the key in the text: *section_end is where the section's last
 * non-blank line ends (NULL when there is no such section), and the return
 * value the start of the key's line (NULL when the key is not there).
 */
static const char *find(const char *text, const char *section, const char *key, const char **section_end)
{
    const char *line, *found = NULL;
    int inside = 0;
    *section_end = NULL;
    if (strncmp(text, "\xEF\xBB\xBF", 3) == 0)
        text += 3;  /* the UTF-8 mark that Mono's Encoding.Default writes (ReadWriteIniFile.DeleteValue) */
    for (line = text; *line; line = next_line(line)) {
        const char *b, *e;
        if (is_section(line, NULL)) {
            if (inside)
                break;
            inside = is_section(line, section);
            if (inside)
                *section_end = next_line(line);
            continue;
        }
        if (!inside)
            continue;
        trim(line, &b, &e);
        if (b < e)
            *section_end = next_line(line);
        if (!found && is_key(line, key))
            found = line;
    }
    return found;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    char *text = read_file(file);
    const char *section_end, *line = find(text, section, key, &section_end);
    const char *b = def ? def : "", *e = b + strlen(b);
    int n;
    if (line)
        trim(is_key(line, key) + 1, &b, &e);
    n = (int)(e - b);
    if (size <= 0)
        n = 0;
    else if (n > size - 1)
        n = size - 1;
    if (size > 0) {
        memcpy(buffer, b, n);
        buffer[n] = 0;
    }
    free(text);
    return n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = read_file(file), *path;
    const char *section_end, *line = find(text, section, key, &section_end);
    const char *rest;
    FILE *f;
    path = unix_path(file);
    f = fopen(path, "wb");
    free(path);
    if (!f) {
        free(text);
        return 0;
    }
    if (line) {
        /* replace the key's line */
        fwrite(text, 1, line - text, f);
        fprintf(f, "%s=%s", key, value);
        rest = line + strcspn(line, "\r\n");
    } else if (section_end) {
        /* add the key after the section's last line */
        fwrite(text, 1, section_end - text, f);
        if (section_end > text && section_end[-1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "%s=%s\r\n", key, value);
        rest = section_end;
    } else {
        /* add the section at the end */
        size_t n = strlen(text);
        fwrite(text, 1, n, f);
        if (n > 0 && text[n - 1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
        rest = text + n;
    }
    fputs(rest, f);
    fclose(f);
    free(text);
    return 1;
}

void GetSystemDirectory(char *buffer, int count)
{
    Dl_info info;
    char *self = NULL, *slash;
    int n = 0;
    if (count <= 0)
        return;
    if (dladdr((void *)GetSystemDirectory, &info) && info.dli_fname)
        self = realpath(info.dli_fname, NULL);
    if (self && (slash = strrchr(self, '/'))) {
        n = (int)(slash - self);
        if (n > count - 1)
            n = count - 1;
        memcpy(buffer, self, n);
    }
    free(self);
    buffer[n] = 0;
}
