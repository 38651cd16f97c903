/*
 * Stand-in for two Windows libraries, for running under Mono on Linux:
 *  - kernel32: GetPrivateProfileString (reads an INI file);
 *  - msi: MsiEnumRelatedProducts and MsiGetProductInfo, answered from a registry of installed
 *    products kept as an INI file whose path MSI_REGISTRY_FILE gives: one section per product
 *    code, holding UpgradeCode and the product's properties (VersionMajor, InstallLocation, ...).
 * Strings are UTF-16 (the callers use CharSet.Unicode); files are read as UTF-8.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_BAD_CONFIGURATION 1610
#define GUID_LENGTH 38

/* UTF-16 to a new UTF-8 string (NULL stays NULL). */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0, o = 0;
    if (!s) return NULL;
    while (s[n]) n++;
    char *r = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 0x3F); r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

/* UTF-8 to UTF-16: writes at most max units (no terminator) when out is not NULL; returns the full length. */
static size_t to_utf16(const char *s, uint16_t *out, size_t max)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (out && n + 1 < max) { out[n] = 0xD800 + ((c - 0x10000) >> 10); out[n + 1] = 0xDC00 + (c & 0x3FF); }
            n += 2;
        } else {
            if (out && n < max) out[n] = (uint16_t)c;
            n++;
        }
    }
    return n;
}

static char *trim(char *s)
{
    char *e = s + strlen(s);
    while (*s == ' ' || *s == '\t') s++;
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) e--;
    *e = 0;
    return s;
}

/* Calls cb for each key=value of an INI file until it returns nonzero; -1 when the file cannot be read. */
typedef int (*ini_cb)(void *ctx, const char *section, const char *key, const char *value);
static int ini_scan(const char *path, ini_cb cb, void *ctx)
{
    char line[4096], section[1024] = "";
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return -1;
    while (fgets(line, sizeof line, f)) {
        char *l = trim(strncmp(line, "\xEF\xBB\xBF", 3) ? line : line + 3), *eq;
        if (*l == '[' && l[strlen(l) - 1] == ']') {
            l[strlen(l) - 1] = 0;
            snprintf(section, sizeof section, "%s", trim(l + 1));
        } else if (*l != ';' && (eq = strchr(l, '=')) != NULL) {
            *eq = 0;
            if (cb(ctx, section, trim(l), trim(eq + 1))) break;
        }
    }
    fclose(f);
    return 0;
}

/* Finds one value: the section's presence and a copy of the key's value. */
struct find { const char *section, *key; int has_section; char *value; };
static int find_cb(void *ctx, const char *section, const char *key, const char *value)
{
    struct find *q = ctx;
    if (strcasecmp(section, q->section)) return 0;
    q->has_section = 1;
    if (strcasecmp(key, q->key)) return 0;
    q->value = strdup(value);
    return 1;
}

/* Copies at most size-1 units and a terminator; returns the number of units copied. */
static uint32_t copy_out(const char *value, uint16_t *buf, uint32_t size)
{
    if (!buf || size == 0) return 0;
    size_t n = to_utf16(value, buf, size - 1);
    if (n > size - 1) n = size - 1;
    if (n && buf[n - 1] >= 0xD800 && buf[n - 1] < 0xDC00) n--; /* never half a surrogate pair */
    buf[n] = 0;
    return (uint32_t)n;
}

uint32_t GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                                 uint16_t *buf, uint32_t size, const uint16_t *file)
{
    char *path = to_utf8(file), *d = to_utf8(def);
    struct find q = { to_utf8(section), to_utf8(key), 0, NULL };
    for (char *p = path; p && *p; p++) if (*p == '\\') *p = '/';
    if (q.section && q.key) ini_scan(path, find_cb, &q);
    uint32_t n = copy_out(q.value ? q.value : d ? trim(d) : "", buf, size);
    free(path); free(d); free((char *)q.section); free((char *)q.key); free(q.value);
    return n;
}

/* Finds the index-th product whose UpgradeCode matches. */
struct related { const char *code; uint32_t index; char product[1024]; };
static int related_cb(void *ctx, const char *section, const char *key, const char *value)
{
    struct related *q = ctx;
    if (strcasecmp(key, "UpgradeCode") || strcasecmp(value, q->code)) return 0;
    if (q->index-- > 0) return 0;
    snprintf(q->product, sizeof q->product, "%s", section);
    return 1;
}

uint32_t MsiEnumRelatedProducts(const uint16_t *upgradeCode, uint32_t reserved, uint32_t index, uint16_t *buf)
{
    if (!upgradeCode || reserved || !buf) return ERROR_INVALID_PARAMETER;
    struct related q = { to_utf8(upgradeCode), index, "" };
    ini_scan(getenv("MSI_REGISTRY_FILE"), related_cb, &q);
    free((char *)q.code);
    if (!*q.product) return ERROR_NO_MORE_ITEMS;
    if (to_utf16(q.product, NULL, 0) != GUID_LENGTH) return ERROR_BAD_CONFIGURATION;
    copy_out(q.product, buf, GUID_LENGTH + 1);
    return ERROR_SUCCESS;
}

uint32_t MsiGetProductInfo(const uint16_t *product, const uint16_t *property, uint16_t *buf, uint32_t *len)
{
    if (!product || !property || (buf && !len)) return ERROR_INVALID_PARAMETER;
    struct find q = { to_utf8(product), to_utf8(property), 0, NULL };
    ini_scan(getenv("MSI_REGISTRY_FILE"), find_cb, &q);
    uint32_t rc = !q.has_section ? ERROR_UNKNOWN_PRODUCT : !q.value ? ERROR_UNKNOWN_PROPERTY : ERROR_SUCCESS;
    if (rc == ERROR_SUCCESS && len) {
        uint32_t need = (uint32_t)to_utf16(q.value, NULL, 0);
        if (buf && need >= *len) rc = ERROR_MORE_DATA;
        else copy_out(q.value, buf, need + 1);
        *len = need;
    }
    free((char *)q.section); free((char *)q.key); free(q.value);
    return rc;
}
