/*
 * Keeps a command's parameters in a List, in insertion order, and implements the
 * DbParameterCollection contract over it. Entries are found either by name, through a linear scan
 * that stops at the first exact case-sensitive match, or by the instance itself, through reference
 * comparison. Duplicate names are not rejected, so a later entry with a repeated name is reachable
 * only by index. Raw values passed to Add or Insert are wrapped in new SQLiteParameter objects,
 * and CopyTo and SyncRoot throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;

namespace Zaltevel.Data.SQLite {
    internal class SQLiteParameterCollection : System.Data.Common.DbParameterCollection {
        /// <summary>
        /// A parameter's position in this list is the index that Add returns and that the int-based
        /// accessors use.
        /// </summary>
        private System.Collections.Generic.List<SQLiteParameter> _params =
            new List<SQLiteParameter>();

        /// <summary>
        /// A raw value is wrapped in a new unnamed parameter. The return value is the new
        /// parameter's zero-based index.
        /// </summary>
        public override int Add(object value) {
            if (value is SQLiteParameter) {
                _params.Add((SQLiteParameter)value);
            }
            else {
                SQLiteParameter p = new SQLiteParameter();
                p.Value = value;
                _params.Add(p);
            }

            return _params.Count - 1;
        }

        /// <summary>
        /// Each element goes through Add, so raw values are wrapped one by one and parameters are
        /// stored as they are.
        /// </summary>
        public override void AddRange(Array values) {
            foreach (object val in values) {
                this.Add(val);
            }
        }

        public override void Clear() {
            _params.Clear();
        }

        /// <summary>
        /// True when a parameter has that name.
        /// </summary>
        public override bool Contains(string value) {
            foreach(SQLiteParameter t in _params) {
                if(t.ParameterName == value) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Since value is typed object, == compares references, so an equal but distinct parameter
        /// is not found.
        /// </summary>
        public override bool Contains(object value) {
            foreach (SQLiteParameter t in _params) {
                if (t == value) {
                    return true;
                }
            }
            return false;
        }

        public override void CopyTo(Array array, int index) {
            throw new System.NotSupportedException();
        }

        public override int Count {
            get {
                return _params.Count;
            }
        }

        public override IEnumerator GetEnumerator() {
            return _params.GetEnumerator();
        }

        /// <summary>
        /// Returns null when no name matches.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) {
            foreach (SQLiteParameter p in _params) {
                if (p.ParameterName == parameterName) {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// An index outside 0 to Count - 1 makes the List throw ArgumentOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(int index) {
            return _params[index];
        }

        public override int IndexOf(string parameterName) {
            for (int x = 0; x < _params.Count; x++) {
                SQLiteParameter p = _params[x];
                if (p.ParameterName == parameterName) {
                    return x;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches only the same parameter instance, by reference; -1 when it is not here.
        /// </summary>
        public override int IndexOf(object value) {
            for (int x = 0; x < _params.Count; x++) {
                SQLiteParameter p = _params[x];
                if (p == value) {
                    return x;
                }
            }
            
            return -1;
        }

        /// <summary>
        /// index may run from 0 to Count. A raw value is wrapped as in Add, and entries from index
        /// on move up one place.
        /// </summary>
        public override void Insert(int index, object value) {
            if(value is SQLiteParameter) {
                _params.Insert(index, (SQLiteParameter)value);
            }
            else {
                SQLiteParameter p = new SQLiteParameter();
                p.Value = value;
                _params.Insert(index, p);
            }
        }

        public override bool IsFixedSize {
            get {
                return false;
            }
        }

        public override bool IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// The collection takes no locks.
        /// </summary>
        public override bool IsSynchronized {
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes the given parameter instance, found by reference;
        /// returning right after removal keeps the loop from continuing over the changed list.
        /// </summary>
        public override void Remove(object value) {
            foreach (SQLiteParameter p in _params) {
                if(p == value) {
                    _params.Remove(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes only the first parameter with that name, and does nothing when none matches.
        /// </summary>
        public override void RemoveAt(string parameterName) {
            foreach (SQLiteParameter p in _params) {
                if(p.ParameterName == parameterName) {
                    _params.Remove(p);
                    return;
                }
            }
        }

        public override void RemoveAt(int index) {
            _params.RemoveAt(index);
        }

        /// <summary>
        /// Replaces the first entry with that name in place, keeping its position; when no name
        /// matches, the collection is unchanged. Passing a DbParameter of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        protected override void SetParameter(string parameterName, DbParameter value) {
            SQLiteParameter p = (SQLiteParameter)value;

            for (int x = 0; x < _params.Count; x++) {
                SQLiteParameter t = _params[x];
                if (t.ParameterName == parameterName) {
                    _params[x] = p;
                    return;
                }
            }
        }

        protected override void SetParameter(int index, DbParameter value) {
            _params[index] = (SQLiteParameter)value;
        }

        public override object SyncRoot {
            get { throw new NotSupportedException(); }
        }
    }
}
