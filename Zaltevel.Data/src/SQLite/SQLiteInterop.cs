/*
 * Declares P/Invoke entry points into the native sqlite3 library and adds managed helpers around
 * them. Two wrappers marshal what the raw calls hand back. The prepare_v2 overload copies the SQL
 * into unmanaged memory and reads the unparsed tail out of it. The get_table overload flattens
 * SQLite's pointer array into a string array and frees it. The remaining helpers map between
 * DbType and SQLITE_TYPE, pick a column type, read SQLite-allocated memory and free it, and turn
 * result codes into enum names.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Zaltevel.Data.SQLite {
    internal class SQLiteInterop {
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_open(string db, ref IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_close(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr sqlite3_errmsg(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_errcode(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_exec(IntPtr ptr, string sql, IntPtr callback, 
            IntPtr param, IntPtr res);
        /// <summary>
        /// Kept protected because it returns an unmanaged array of char pointers; callers use the
        /// public overload further down, which copies the array and frees it.
        /// </summary>
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        protected static extern int sqlite3_get_table(IntPtr ptr, string sql, 
            ref IntPtr results, ref int rows, ref int cols, ref string errmsg);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        protected static extern void sqlite3_free_table(IntPtr results);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern long sqlite3_last_insert_rowid(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_changes(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr sqlite3_libversion();
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_prepare(IntPtr db, string zSql,
            int nBytes, out IntPtr ppStmt, out string pzTail);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_prepare_v2(IntPtr db, IntPtr sql,
            int nBytes, ref IntPtr ppStmt, ref IntPtr pzTail);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern void sqlite3_interrupt(IntPtr db);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_column_count(IntPtr pStmt);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_column_type(IntPtr statement, int iCol);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_step(IntPtr statement);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr sqlite3_column_name(IntPtr statement, int N);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern void sqlite3_free(IntPtr ptr);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_column_int(IntPtr statement, int iCol);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr sqlite3_column_text(IntPtr statement, int iCol);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_finalize(IntPtr statement);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr sqlite3_column_decltype(IntPtr statement, int i);
        /// <summary>
        /// The last argument fills SQLite's destructor slot, where -1 is SQLITE_TRANSIENT. That
        /// makes SQLite copy the marshalled string, which matters because that temporary buffer is
        /// gone once the call returns.
        /// </summary>
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_blob(IntPtr statement, int index, string str,
            int length, int alwaysNeg1);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_double(IntPtr statement, int index, double d);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_int(IntPtr statement, int index, int i);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_null(IntPtr statement, int index);
        [DllImport("sqlite3.dll", CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_text(IntPtr statement, int index,
           string str, int len, int alwaysNeg1);

        /// <summary>
        /// Copies zSql into a null-terminated ANSI buffer, so the native call and the returned tail
        /// pointer refer to the same memory. pzTail gets whatever follows the first statement: for
        /// "SELECT 1; SELECT 2" it is " SELECT 2", otherwise an empty string.
        /// </summary>
        public static int sqlite3_prepare_v2(IntPtr db, string zSql, int nBytes,
            out IntPtr ppStmt, out string pzTail) {
            ppStmt = IntPtr.Zero;
            IntPtr ptrPzTail = IntPtr.Zero;
            IntPtr ptrSQL = Marshal.StringToHGlobalAnsi(zSql);
            int ret = sqlite3_prepare_v2(db, ptrSQL, nBytes, ref ppStmt, ref ptrPzTail);

            // The tail points into ptrSQL, so it has to be copied out here, before FreeHGlobal
            // releases that buffer.
            if (ptrPzTail != IntPtr.Zero) {
                pzTail = Marshal.PtrToStringAnsi(ptrPzTail);
                System.Diagnostics.Trace.WriteLine(pzTail);
            }
            else {
                pzTail = "";
            }

            Marshal.FreeHGlobal(ptrSQL);
            
            return ret;
        }

        /// <summary>
        /// Decimal maps to FLOAT, and Int32 or Int64 to INTEGER. Every other DbType, such as
        /// Double, Boolean or DateTime, falls through to TEXT.
        /// </summary>
        public static SQLITE_TYPE DBTypeToSQLiteType(System.Data.DbType type) {
            switch (type) {
                case DbType.Decimal: return SQLITE_TYPE.SQLITE_FLOAT;
                case DbType.Int32:
                case DbType.Int64: return SQLITE_TYPE.SQLITE_INTEGER;
                default: return SQLITE_TYPE.SQLITE_TEXT;
            }
        }

        /// <summary>
        /// INTEGER maps to Int32, so a value bound from Int64 reads back typed Int32. TEXT, BLOB,
        /// NULL and unknown codes all become String.
        /// </summary>
        public static DbType SQLiteTypeToDBType(SQLITE_TYPE type) {
            switch (type) {
                case SQLITE_TYPE.SQLITE_TEXT: return DbType.String;
                case SQLITE_TYPE.SQLITE_BLOB: return DbType.String;
                case SQLITE_TYPE.SQLITE_FLOAT: return DbType.Decimal;
                case SQLITE_TYPE.SQLITE_INTEGER: return DbType.Int32;
                case SQLITE_TYPE.SQLITE_NULL: return DbType.String;
                default: return DbType.String;
            }
        }

        /// <summary>
        /// Uses the storage type of the value in the current row of a stepped statement. Only when
        /// that value is NULL does it fall back to the column's declared type, so an empty cell
        /// still gets a type.
        /// </summary>
        public static SQLITE_TYPE LookupColumnType(IntPtr statement, int col) {
            SQLITE_TYPE retVal = (SQLITE_TYPE)sqlite3_column_type(statement, col);

            if (retVal == SQLITE_TYPE.SQLITE_NULL) {
                string decl = Marshal.PtrToStringAnsi(sqlite3_column_decltype(statement, col));
                System.Diagnostics.Trace.WriteLine("Type determined to be " + decl);

                // A column with no declared type, such as an expression, gives a null pointer and
                // so a null string; it is treated as TEXT.
                if(decl == null) {
                    return SQLITE_TYPE.SQLITE_TEXT;
                }

                // Matching uses upper-cased substrings in this order, so "unsigned integer" is
                // INTEGER. "INT", "BIGINT", "DOUBLE" and "REAL" contain none of the keywords and
                // become TEXT.
                decl = decl.ToUpper();
                if (decl.Contains("INTEGER")) {
                    retVal = SQLITE_TYPE.SQLITE_INTEGER;
                }
                else if (decl.Contains("FLOAT")) {
                    retVal = SQLITE_TYPE.SQLITE_FLOAT;
                }
                else if (decl.Contains("BLOB")) {
                    retVal = SQLITE_TYPE.SQLITE_BLOB;
                }
                else {
                    retVal = SQLITE_TYPE.SQLITE_TEXT;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads exactly len ANSI characters, then frees with sqlite3_free. So ptr must come from
        /// SQLite's allocator and is dead after this call, as in both overloads below.
        /// </summary>
        public static string GetSafeSQLiteString(IntPtr ptr, int len) {         
            string str = Marshal.PtrToStringAnsi(ptr, len);
            sqlite3_free(ptr);   
            return str;     
        }     
                
        public static string GetSafeSQLiteString(IntPtr ptr) {    
            string str = Marshal.PtrToStringAnsi(ptr);
            sqlite3_free(ptr);
            return str;
        }      

        public static int GetSafeSQLiteInt(IntPtr ptr) {
            int i = Marshal.ReadInt32(ptr);
            sqlite3_free(ptr);
            return i;
        }         

        /// <summary>
        /// SQLite returns (rows + 1) * cols pointers, and the first cols of them are column names.
        /// For example, rows = 2 and cols = 3 give 9 strings: names at 0 to 2 and row values from 3
        /// on. NULL cells come back as null entries.
        /// </summary>
        public static int sqlite3_get_table(IntPtr DBptr, string sql, ref string[] results, 
            ref int rows, ref int cols, ref string errmsg) {
            IntPtr results_ptr = IntPtr.Zero;

            int ret = sqlite3_get_table(DBptr, sql, ref results_ptr, ref rows, ref cols, ref errmsg);

            // Only on success is the array walked and freed; on an error code, results is left
            // untouched.
            if (ret == 0) {
                ArrayList temp = new ArrayList();

                int num = (rows + 1) * cols;
                IntPtr next_ptr = results_ptr;
                for (int i = 0; i < num; i++) {
                    IntPtr next_str_ptr = Marshal.ReadIntPtr(next_ptr);
                    string s = Marshal.PtrToStringAnsi(next_str_ptr);
                    // Advances by the platform pointer size, so the walk works in both 32-bit and
                    // 64-bit processes.
                    next_ptr = new IntPtr(next_ptr.ToInt64() + IntPtr.Size);
                    temp.Add(s);
                }

                results = (string[])temp.ToArray(typeof(string));
                // Freed only after every string has been copied into managed memory, because the
                // strings live inside this table.
                sqlite3_free_table(results_ptr);
            }

            return ret;
        }

        /// <summary>
        /// Casts the raw code to SQLITE_ERROR. Enum ToString gives the member name, or the plain
        /// number when no member matches.
        /// </summary>
        public static string GetError(int err) {
            return GetError((SQLITE_ERROR)err);
        }

        public static string GetError(SQLITE_ERROR err) {
            return err.ToString();
        }
    }
}
