/*
 * P/Invoke bindings to the native SQLite C API in sqlite3.dll, all using the cdecl calling
 * convention. A caller opens a connection handle with sqlite3_open and may set a key with
 * sqlite3_key. It then either runs SQL with sqlite3_exec, or compiles it with sqlite3_prepare_v2,
 * steps through rows, reads columns and releases the statement with sqlite3_finalize. Finally it
 * closes the handle. File names and SQL text are passed as IntPtr, so callers marshal the strings
 * themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Database
{
    public static class SQLiteNativeMethods
    {
        private const string _dll = "sqlite3.dll";

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_open(IntPtr db, out IntPtr handle);

        // Return The Int32
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_key(IntPtr handle, string key, int nKey);

        /// <summary>
        /// When errmsg comes back non-zero, SQLite allocated it, and it must be released with
        /// sqlite3_free below.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_exec(IntPtr handle, IntPtr sql, IntPtr callback, IntPtr arg, out IntPtr errmsg);

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite3_free(IntPtr ptr);

        /// <summary>
        /// A negative nByte makes SQLite read the SQL up to its terminating NUL. tail receives a
        /// pointer just past the first compiled statement.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_prepare_v2(IntPtr handle, IntPtr sql, int nByte, out IntPtr stmt, out IntPtr tail);

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_count(IntPtr stmt);

        /// <summary>
        /// Returns SQLITE_ROW (100) while a row is available and SQLITE_DONE (101) after the last
        /// one; other codes are errors.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_step(IntPtr stmt);

        // Return The IntPtr
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqlite3_column_text(IntPtr stmt, int col);

        // Return The IntPtr
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqlite3_column_name(IntPtr stmt, int col);

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_int(IntPtr stmt, int col);

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_bytes(IntPtr stmt, int col);

        // Return The Int32
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_finalize(IntPtr stmt);
                
        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long sqlite3_last_insert_rowid(IntPtr handle);

        [DllImport(_dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_close(IntPtr handle);
    }
}
