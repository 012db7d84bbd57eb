using System;


namespace MiroNor.Common.Parameters {
    internal class ValueTypeInfoInt64 : ValueTypeInfoBase {
        public ValueTypeInfoInt64(ValueTypes type) : base(type) {}

        public override Type StorageType => typeof(Int64);

        public override object Default => 0L;


        /// <summary>
        /// Throws FormatException with the rejected input in the message; use TryParse when bad
        /// input is expected.
        /// </summary>
        public override object Parse(string value) {
            if(!this.TryParse(value, out object result))
                throw new FormatException("Value could not be parsed to a Int64: " + value);

            return result;
        }


        #region TryParse override

        public override bool TryParse(string value, out object result) {
            if(Int64.TryParse(value, out Int64 intValue)) {
                result = intValue;
                return true;
            }

            result = null;
            return false;
        }

        #endregion TryParse override


        [Obsolete("Only here for backwards compatibility, where possible remove usage")]
        public override string ToString(object value) {
            // First we check if the passed value is convertible
            // to an Int64
            try {
                // Convert.ToInt64 maps null to 0 and rounds fractions to the nearest even number.
                // Out-of-range values and non-numeric strings throw, and the catch below handles
                // them.
                long numericValue = Convert.ToInt64(value);
                return numericValue.ToString();
            }
            catch(SystemException) {
                // If not we check if the passed value is a string and if so
                // we check if this string can be converted to an Int64
                if(!(value is string stringValue)) {
                    // If it is neither an Int64 nor a string we return the default value
                    long _numericValue = Convert.ToInt64(this.Default);
                    // Non-string values that cannot convert fall back to Default, a boxed 0L, so
                    // the result is "0".
                    return _numericValue.ToString();
                }

                // A string that parses as Int64 is returned exactly as passed in, not reformatted.
                if(Int64.TryParse(stringValue, out long intValue))
                    return (string)value;

                long numericValue = Convert.ToInt64(this.Default);
                return numericValue.ToString();
            }
        }
    }
}
