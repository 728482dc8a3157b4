/*
 * Stand-in for kernel32's private-profile (INI file) API, which Mono does not have on Linux.
 * Built with gcc as libkernel32.so beside the SolvoFen assembly, where Mono finds "kernel32".
 * Only the two calls VNIniMgr makes, with the Windows rules: section and key names ignore case,
 * values are trimmed, a missing key gives the default, a NULL value deletes the key and a NULL
 * key deletes the section.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096
#define MAX_LINE 4096

typedef struct {
    char *lines[MAX_LINES];
    int count;
} IniFile;

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *end = '\0';
    return s;
}

static void load(IniFile *ini, const char *path)
{
    char buffer[MAX_LINE];
    FILE *f = fopen(path, "r");
    ini->count = 0;
    if (f == NULL) return;
    while (ini->count < MAX_LINES && fgets(buffer, sizeof buffer, f) != NULL) {
        buffer[strcspn(buffer, "\r\n")] = '\0';
        ini->lines[ini->count++] = strdup(buffer);
    }
    fclose(f);
}

static int save(IniFile *ini, const char *path)
{
    int i;
    FILE *f = fopen(path, "w");
    if (f == NULL) return 0;
    for (i = 0; i < ini->count; i++) fprintf(f, "%s\r\n", ini->lines[i]);
    fclose(f);
    return 1;
}

static void release(IniFile *ini)
{
    int i;
    for (i = 0; i < ini->count; i++) free(ini->lines[i]);
    ini->count = 0;
}

/* The section name of a "[name]" line (in name), or 0 when the line is not a section header. */
static int section_of(const char *line, char *name)
{
    char copy[MAX_LINE];
    char *s, *close;
    strncpy(copy, line, MAX_LINE - 1);
    copy[MAX_LINE - 1] = '\0';
    s = trim(copy);
    if (*s != '[' || (close = strchr(s, ']')) == NULL) return 0;
    *close = '\0';
    strcpy(name, trim(s + 1));
    return 1;
}

/* The key of a "key=value" line (in key) and where its value starts, or NULL. */
static const char *key_of(const char *line, char *key)
{
    char copy[MAX_LINE];
    const char *equals = strchr(line, '=');
    size_t length;
    if (equals == NULL) return NULL;
    length = (size_t)(equals - line);
    memcpy(copy, line, length);
    copy[length] = '\0';
    strcpy(key, trim(copy));
    return equals + 1;
}

/* Index of the section header line, or -1; *end is where the section's lines stop. */
static int find_section(IniFile *ini, const char *section, int *end)
{
    char name[MAX_LINE];
    int i, start = -1;
    for (i = 0; i < ini->count; i++) {
        if (section_of(ini->lines[i], name)) {
            if (start >= 0) break;
            if (strcasecmp(name, section) == 0) start = i;
        }
    }
    *end = i;
    return start;
}

static int find_key(IniFile *ini, int start, int end, const char *key)
{
    char name[MAX_LINE];
    int i;
    for (i = start + 1; i < end; i++) {
        if (key_of(ini->lines[i], name) != NULL && strcasecmp(name, key) == 0) return i;
    }
    return -1;
}

static void remove_lines(IniFile *ini, int from, int to)
{
    int i;
    for (i = from; i < to; i++) free(ini->lines[i]);
    memmove(&ini->lines[from], &ini->lines[to], (size_t)(ini->count - to) * sizeof(char *));
    ini->count -= to - from;
}

static void insert_line(IniFile *ini, int at, char *line)
{
    if (ini->count >= MAX_LINES) { free(line); return; }
    memmove(&ini->lines[at + 1], &ini->lines[at], (size_t)(ini->count - at) * sizeof(char *));
    ini->lines[at] = line;
    ini->count++;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *result, int size, const char *path)
{
    IniFile ini;
    char value[MAX_LINE];
    int start, end, line;
    size_t length;

    if (result == NULL || size <= 0) return 0;
    strncpy(value, def != NULL ? def : "", MAX_LINE - 1);
    value[MAX_LINE - 1] = '\0';
    strcpy(value, trim(value));

    load(&ini, path);
    if (section != NULL && key != NULL) {
        start = find_section(&ini, section, &end);
        if (start >= 0 && (line = find_key(&ini, start, end, key)) >= 0) {
            char name[MAX_LINE], copy[MAX_LINE];
            strcpy(copy, key_of(ini.lines[line], name));
            strcpy(value, trim(copy));
            /* One enclosing pair of matching quotes is dropped after trimming. */
            length = strlen(value);
            if (length >= 2 && (value[0] == '"' || value[0] == '\'') && value[length - 1] == value[0]) {
                memmove(value, value + 1, length - 2);
                value[length - 2] = '\0';
            }
        }
    }
    release(&ini);

    length = strlen(value);
    if (length > (size_t)size - 1) length = (size_t)size - 1;
    memcpy(result, value, length);
    result[length] = '\0';
    return (int)length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    IniFile ini;
    char *line;
    int start, end, found, ok;

    if (section == NULL) return 0;
    load(&ini, path);
    start = find_section(&ini, section, &end);
    if (key == NULL) {
        if (start >= 0) remove_lines(&ini, start, end);
    } else if (value == NULL) {
        if (start >= 0 && (found = find_key(&ini, start, end, key)) >= 0) remove_lines(&ini, found, found + 1);
    } else {
        line = malloc(strlen(key) + strlen(value) + 2);
        sprintf(line, "%s=%s", key, value);
        if (start < 0) {
            char *header = malloc(strlen(section) + 3);
            sprintf(header, "[%s]", section);
            insert_line(&ini, ini.count, header);
            insert_line(&ini, ini.count, line);
        } else if ((found = find_key(&ini, start, end, key)) >= 0) {
            free(ini.lines[found]);
            ini.lines[found] = line;
        } else {
            /* After the section's last non-blank line. */
            while (end > start + 1 && ini.lines[end - 1][strspn(ini.lines[end - 1], " \t")] == '\0') end--;
            insert_line(&ini, end, line);
        }
    }
    ok = save(&ini, path);
    release(&ini);
    return ok;
}
