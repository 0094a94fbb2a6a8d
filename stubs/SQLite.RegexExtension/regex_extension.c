/* Stand-in for the SQLite regex extension (SQLite.RegexExtensionLib.so) that the BIM search
 * index reader loads with the entry point sqlite3_regex_init: it adds REGEXP (pattern, text)
 * with POSIX extended regular expressions. */
#include <regex.h>
#include <stdlib.h>
#include <sqlite3ext.h>
SQLITE_EXTENSION_INIT1

static void regexp_function(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    const char *pattern = (const char *)sqlite3_value_text(argv[0]);
    const char *text = (const char *)sqlite3_value_text(argv[1]);
    regex_t *compiled;
    (void)argc;

    if (pattern == NULL || text == NULL)
    {
        sqlite3_result_null(context);
        return;
    }

    compiled = (regex_t *)sqlite3_get_auxdata(context, 0);
    if (compiled == NULL)
    {
        compiled = (regex_t *)malloc(sizeof(regex_t));
        if (compiled == NULL)
        {
            sqlite3_result_error_nomem(context);
            return;
        }
        if (regcomp(compiled, pattern, REG_EXTENDED | REG_NOSUB) != 0)
        {
            free(compiled);
            sqlite3_result_error(context, "invalid regular expression", -1);
            return;
        }
        sqlite3_set_auxdata(context, 0, compiled, (void (*)(void *))regfree);
        compiled = (regex_t *)sqlite3_get_auxdata(context, 0);
        if (compiled == NULL)
        {
            sqlite3_result_error_nomem(context);
            return;
        }
    }

    sqlite3_result_int(context, regexec(compiled, text, 0, NULL, 0) == 0);
}

#ifdef _WIN32
__declspec(dllexport)
#endif
int sqlite3_regex_init(sqlite3 *db, char **error, const sqlite3_api_routines *api)
{
    (void)error;
    SQLITE_EXTENSION_INIT2(api);
    return sqlite3_create_function(db, "regexp", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL,
                                   regexp_function, NULL, NULL);
}
