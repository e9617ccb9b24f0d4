/* Stand-in for SQLite.Interop.dll, the native half of System.Data.SQLite 1.0.115.5,
   which ships no build for this machine. It holds the *_interop entry points that the
   managed library calls, over the system's libsqlite3; System.Data.SQLite.dll.config
   maps every hashed entry name to these or to the plain sqlite3_* functions. */
#include <sqlite3.h>
#include <string.h>

static const char *text(const char *p, int *len)
{
    *len = p ? (int)strlen(p) : 0;
    return p;
}

/* last_rows_affected(): rows changed by the last statement (the EF6 provider's INSERTs read it). */
static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

/* TruncateTime(x): the date part of x at midnight, in the stored form yyyy-MM-dd HH:mm:ss. */
static void truncate_time(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const char *x = (const char *)sqlite3_value_text(argv[0]);
    char day[20];
    if (!x || strlen(x) < 10) {
        sqlite3_result_null(ctx);
        return;
    }
    memcpy(day, x, 10);
    strcpy(day + 10, " 00:00:00");
    sqlite3_result_text(ctx, day, -1, SQLITE_TRANSIENT);
}

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(filename, db, flags, vfs);
    if (rc == SQLITE_OK) {
        sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
        sqlite3_create_function(*db, "TruncateTime", 1, SQLITE_UTF8, 0, truncate_time, 0, 0);
    }
    return rc;
}

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nbytes, sqlite3_stmt **stmt, const char **tail, int *tailLength)
{
    int rc = sqlite3_prepare_v2(db, sql, nbytes, stmt, tail);
    *tailLength = *tail ? (int)strlen(*tail) : 0;
    return rc;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len)
{
    return text(sqlite3_errmsg(db), len);
}

const char *sqlite3_column_name_interop(sqlite3_stmt *stmt, int i, int *len)
{
    return text(sqlite3_column_name(stmt, i), len);
}

const char *sqlite3_column_decltype_interop(sqlite3_stmt *stmt, int i, int *len)
{
    return text(sqlite3_column_decltype(stmt, i), len);
}

const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *stmt, int i, int *len)
{
    return text(sqlite3_bind_parameter_name(stmt, i), len);
}

const char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const char *p = (const char *)sqlite3_column_text(stmt, i);
    *len = sqlite3_column_bytes(stmt, i);
    return p;
}
