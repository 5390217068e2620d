/* Stand-in for Windows' kernel32 profile functions GetPrivateProfileString and
 * WritePrivateProfileString, which Linux lacks: a plain INI file reader and writer.
 * Sections and keys match case-insensitively, names and values go without surrounding
 * spaces, and ';' comment lines are skipped. Strings arrive as UTF-8, as Mono marshals them. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The whole file as one string, or NULL where it can't be read. */
static char *load(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    char *text = malloc(size + 1);
    text[fread(text, 1, size, file)] = '\0';
    fclose(file);
    return text;
}

/* Cuts the spaces off both ends of the span [*from, *to). */
static void trim(const char **from, const char **to)
{
    while (*from < *to && isspace((unsigned char)**from))
        (*from)++;
    while (*to > *from && isspace((unsigned char)(*to)[-1]))
        (*to)--;
}

/* Whether the span [from, to) names name, spaces and case aside. */
static int names(const char *from, const char *to, const char *name)
{
    const char *name_end = name + strlen(name);
    trim(&from, &to);
    trim(&name, &name_end);
    return to - from == name_end - name && strncasecmp(from, name, to - from) == 0;
}

/* Looks for key in section of text. Returns whether it is there: [*value, *value_end) then spans its value.
 * Otherwise *value is where the section's last line ends, or NULL where there is no section. */
static int find(const char *text, const char *section, const char *key, const char **value, const char **value_end)
{
    int in_section = 0;
    *value = NULL;
    for (const char *line = text; *line;) {
        const char *end = strchr(line, '\n');
        const char *next = end ? end + 1 : line + strlen(line);
        const char *from = line, *to = end ? end : next;
        trim(&from, &to);
        if (from < to && *from == '[') {
            const char *close = memchr(from, ']', to - from);
            in_section = close && names(from + 1, close, section);
        } else if (in_section && from < to && *from != ';') {
            const char *equals = memchr(from, '=', to - from);
            if (equals && names(from, equals, key)) {
                *value = equals + 1;
                *value_end = to;
                trim(value, value_end);
                return 1;
            }
        }
        if (in_section && from < to)
            *value = next;
        line = next;
    }
    return 0;
}

long GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    char *text = load(filePath);
    const char *value, *value_end;
    if (!text || !find(text, section, key, &value, &value_end)) {
        value = def;
        value_end = def + strlen(def);
    }
    long length = value_end - value < size - 1 ? value_end - value : size - 1;
    memcpy(retVal, value, length);
    retVal[length] = '\0';
    free(text);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
    char *text = load(filePath);
    if (!text)
        text = calloc(1, 1);
    const char *value, *value_end;
    int found = find(text, section, key, &value, &value_end), has_section = found || value;
    if (!found)
        value = value_end = has_section ? value : text + strlen(text);
    const char *section_end = section + strlen(section), *key_end = key + strlen(key), *val_end = val + strlen(val);
    trim(&section, &section_end);
    trim(&key, &key_end);
    trim(&val, &val_end);
    FILE *file = fopen(filePath, "wb");
    if (!file) {
        free(text);
        return 0;
    }
    fwrite(text, 1, value - text, file);
    if (found) {
        fprintf(file, "%.*s", (int)(val_end - val), val);
    } else {
        if (value > text && value[-1] != '\n')
            fputc('\n', file);
        if (!has_section)
            fprintf(file, "[%.*s]\n", (int)(section_end - section), section);
        fprintf(file, "%.*s=%.*s\n", (int)(key_end - key), key, (int)(val_end - val), val);
    }
    fputs(value_end, file);
    fclose(file);
    free(text);
    return 1;
}
