/*
 * Handles Guid-valued parameters by parsing text into a boxed Guid, with Guid.Empty as the default
 * and as the fallback when formatting a value that is not a Guid.
 */
using System;


namespace MiroNor.Common.Parameters {
    internal class ValueTypeInfoGuid : ValueTypeInfoBase {
        public ValueTypeInfoGuid(ValueTypes type) : base(type) {}

        public override Type StorageType => typeof(Guid);

        public override object Default => Guid.Empty;


        /// <summary>
        /// Calls TryParse and turns a false result into a FormatException, so callers get either a
        /// boxed Guid or an exception.
        /// </summary>
        public override object Parse(string value) {
            if(!this.TryParse(value, out object result))
                throw new FormatException("Value could not be parsed to a Guid: " + value);

            return result;
        }


        #region TryParse override

        public override bool TryParse(string value, out object result) {
            if(System.Guid.TryParse(value, out Guid guid)) {
                result = guid;
                return true;
            }

            result = null;
            return false;
        }

        #endregion TryParse override


        [Obsolete("Only here for backwards compatibility, where possible remove usage")]
        public override string ToString(object value) {
            if(value is Guid guid)
                return guid.ToString("D");

            // Any non-Guid input, including null, formats as the empty Guid in the hyphenated "D"
            // form.
            Guid _guid = Guid.Empty;
            return _guid.ToString("D");
        }
    }
}
