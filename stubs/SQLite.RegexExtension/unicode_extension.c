/* Stand-in for the SQLite unicode extension (SQLite.UnicodeExtensionLib.so) that the BIM
 * search index reader loads: lower() and upper() that also change the case of Latin-1 and
 * Cyrillic letters, which SQLite's own functions leave as they are. */
#include <stdlib.h>
#include <sqlite3ext.h>
SQLITE_EXTENSION_INIT1

static unsigned int to_lower(unsigned int c)
{
    if (c >= 'A' && c <= 'Z') return c + 32;
    if (c >= 0xC0 && c <= 0xDE && c != 0xD7) return c + 32;
    if (c >= 0x410 && c <= 0x42F) return c + 32;
    if (c >= 0x400 && c <= 0x40F) return c + 80;
    return c;
}

static unsigned int to_upper(unsigned int c)
{
    if (c >= 'a' && c <= 'z') return c - 32;
    if (c >= 0xE0 && c <= 0xFE && c != 0xF7) return c - 32;
    if (c >= 0x430 && c <= 0x44F) return c - 32;
    if (c >= 0x450 && c <= 0x45F) return c - 80;
    return c;
}

/* Reads one UTF-8 code point; a malformed byte is taken as it is. */
static int read_utf8(const unsigned char *s, int n, unsigned int *c)
{
    if (s[0] < 0x80 || n < 2) { *c = s[0]; return 1; }
    if ((s[0] & 0xE0) == 0xC0 && (s[1] & 0xC0) == 0x80)
    {
        *c = ((s[0] & 0x1F) << 6) | (s[1] & 0x3F);
        return 2;
    }
    *c = s[0];
    return 1;
}

static int write_utf8(unsigned char *d, unsigned int c)
{
    if (c < 0x80) { d[0] = (unsigned char)c; return 1; }
    d[0] = (unsigned char)(0xC0 | (c >> 6));
    d[1] = (unsigned char)(0x80 | (c & 0x3F));
    return 2;
}

static void change_case(sqlite3_context *context, sqlite3_value *value, unsigned int (*map)(unsigned int))
{
    const unsigned char *text = sqlite3_value_text(value);
    int n = sqlite3_value_bytes(value);
    unsigned char *result;
    int i = 0, j = 0;

    if (text == NULL)
    {
        sqlite3_result_null(context);
        return;
    }

    result = (unsigned char *)sqlite3_malloc(n + 1);
    if (result == NULL)
    {
        sqlite3_result_error_nomem(context);
        return;
    }

    while (i < n)
    {
        unsigned int c;
        int read = read_utf8(text + i, n - i, &c);
        if (read == 1 && c >= 0x80)
            result[j++] = text[i];
        else
            j += write_utf8(result + j, map(c));
        i += read;
    }

    sqlite3_result_text(context, (const char *)result, j, sqlite3_free);
}

static void lower_function(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    (void)argc;
    change_case(context, argv[0], to_lower);
}

static void upper_function(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    (void)argc;
    change_case(context, argv[0], to_upper);
}

#ifdef _WIN32
__declspec(dllexport)
#endif
int sqlite3_extension_init(sqlite3 *db, char **error, const sqlite3_api_routines *api)
{
    int rc;
    (void)error;
    SQLITE_EXTENSION_INIT2(api);
    rc = sqlite3_create_function(db, "lower", 1, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, lower_function, NULL, NULL);
    if (rc == SQLITE_OK)
        rc = sqlite3_create_function(db, "upper", 1, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, upper_function, NULL, NULL);
    return rc;
}
