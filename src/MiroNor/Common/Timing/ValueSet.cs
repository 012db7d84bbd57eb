/*
 * Mutable pair of public integer fields with no behaviour.
 */
namespace MiroNor.Common.Timing
{
    public class ValueSet
    {
        public int theValue;
        public int pos = 0;
        public ValueSet() { }
    }
}
