/*
 * Holds a client command's parameters in an ordered List of SQLiteClientParameter and fulfils the
 * DbParameterCollection members on top of it. Lookups by name scan from the front and stop at the
 * first exact, case-sensitive match; lookups by object compare references. Nothing stops two
 * entries from sharing a name, so only the first of them can be reached by name. Raw values given
 * to Add or Insert become new unnamed parameters, and CopyTo and SyncRoot throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;

namespace Zaltevel.Data.SQLiteClient {
    internal class SQLiteClientParameterCollection : System.Data.Common.DbParameterCollection {
        /// <summary>
        /// Positions here are the indexes that Add returns and that the index overloads read,
        /// replace and remove.
        /// </summary>
        private System.Collections.Generic.List<SQLiteClientParameter> _params =
            new List<SQLiteClientParameter>();

        /// <summary>
        /// A raw value is wrapped in a new unnamed parameter. The return value is the new
        /// parameter's zero-based index.
        /// </summary>
        public override int Add(object value) {
            if (value is SQLiteClientParameter) {
                _params.Add((SQLiteClientParameter)value);
            }
            else {
                SQLiteClientParameter p = new SQLiteClientParameter();
                p.Value = value;
                _params.Add(p);
            }

            return _params.Count - 1;
        }

        /// <summary>
        /// Every element passes through Add separately, so a mixed array of raw values and
        /// parameters works.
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
            foreach(SQLiteClientParameter t in _params) {
                if(t.ParameterName == value) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Because value is typed object, == compares references, so a different parameter with the
        /// same name and value is not contained.
        /// </summary>
        public override bool Contains(object value) {
            foreach (SQLiteClientParameter t in _params) {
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
        /// Returns null when no parameter has that name.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) {
            foreach (SQLiteClientParameter p in _params) {
                if (p.ParameterName == parameterName) {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// The List throws ArgumentOutOfRangeException for an index below 0 or at or above Count.
        /// </summary>
        protected override DbParameter GetParameter(int index) {
            return _params[index];
        }

        public override int IndexOf(string parameterName) {
            for (int x = 0; x < _params.Count; x++) {
                SQLiteClientParameter p = _params[x];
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
                SQLiteClientParameter p = _params[x];
                if (p == value) {
                    return x;
                }
            }
            
            return -1;
        }

        /// <summary>
        /// Valid indexes run from 0 to Count inclusive, where Count appends at the end; entries at
        /// and after index shift up by one.
        /// </summary>
        public override void Insert(int index, object value) {
            if(value is SQLiteClientParameter) {
                _params.Insert(index, (SQLiteClientParameter)value);
            }
            else {
                SQLiteClientParameter p = new SQLiteClientParameter();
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
        /// No locking happens anywhere in the class.
        /// </summary>
        public override bool IsSynchronized {
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes only the given parameter instance, found by reference;
        /// returning at once avoids enumerating the changed list.
        /// </summary>
        public override void Remove(object value) {
            foreach (SQLiteClientParameter p in _params) {
                if(p == value) {
                    _params.Remove(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes only the first parameter with that name; an unknown name is ignored.
        /// </summary>
        public override void RemoveAt(string parameterName) {
            foreach (SQLiteClientParameter p in _params) {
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
        /// Puts value into the slot of the first entry with that name, so its index does not
        /// change; an unknown name leaves the list untouched. A DbParameter that is not a
        /// SQLiteClientParameter throws InvalidCastException at the cast.
        /// </summary>
        protected override void SetParameter(string parameterName, DbParameter value) {
            SQLiteClientParameter p = (SQLiteClientParameter)value;

            for (int x = 0; x < _params.Count; x++) {
                SQLiteClientParameter t = _params[x];
                if (t.ParameterName == parameterName) {
                    _params[x] = p;
                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites by position. The index must already exist, so this never grows the list.
        /// </summary>
        protected override void SetParameter(int index, DbParameter value) {
            _params[index] = (SQLiteClientParameter)value;
        }

        public override object SyncRoot {
            get { throw new System.NotSupportedException(); }
        }
    }
}
