using System;


namespace MiroNor.Common.Parameters {
    internal class ValueTypeInfoInt32 : ValueTypeInfoBase {
        public ValueTypeInfoInt32(ValueTypes type) : base(type) {}

        public override Type StorageType => typeof(Int32);

        public override object Default => 0;


        /// <summary>
        /// Throws FormatException with the rejected input in the message; use TryParse when bad
        /// input is expected.
        /// </summary>
        public override object Parse(string value) {
            if(!this.TryParse(value, out object result))
                throw new FormatException("Value could not be parsed to a Int32: " + value);

            return result;
        }


        #region TryParse override

        public override bool TryParse(string value, out object result) {
            if(Int32.TryParse(value, out Int32 intValue)) {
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
            // to an Int32
            try {
                // Convert.ToInt32 maps null to 0 and rounds fractions to the nearest even number,
                // so 2.5 gives "2". Out-of-range values throw OverflowException and non-numeric
                // strings throw FormatException; both are caught below.
                int numericValue = Convert.ToInt32(value);
                return numericValue.ToString();
            }
            catch(SystemException) {
                // If not we check if the passed value is a string and if so
                // we check if this string can be converted to an Int32
                if(value is string stringValue) {
                    // A string that parses as Int32 is returned exactly as passed in, not
                    // reformatted.
                    if(Int32.TryParse(stringValue, out int intValue))
                        return (string)value;

                    // Default is a boxed 0, so this path always yields "0".
                    int numericValue = Convert.ToInt32(this.Default);
                    return numericValue.ToString();
                }

                // If it is neither an Int32 nor a string we return the default value
                int _numericValue = Convert.ToInt32(this.Default);
                return _numericValue.ToString();
            }
        }
    }
}
