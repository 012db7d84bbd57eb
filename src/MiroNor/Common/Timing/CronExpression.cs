using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A cron expression: 5 to 7 fields separated by white space
    /// ([seconds] minutes hours day-of-month month day-of-week [year]).
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class CronExpression
    {
        /// <summary>
        /// Checks only the characters allowed in a field, not their ranges or meaning.
        /// </summary>
        private static readonly Regex FieldPattern = new Regex(@"^[0-9A-Za-z*?/,\-#]+$");

        /// <summary>
        /// Creates a cron expression from its text.
        /// </summary>
        /// <exception cref="ArgumentNullException">The text is null or white space.</exception>
        /// <exception cref="FormatException">The text does not have 5 to 7 valid fields.</exception>
        public CronExpression(string cronExpression)
        {
            // White space alone is rejected with the same exception as null.
            if (string.IsNullOrWhiteSpace(cronExpression))
                throw new ArgumentNullException(nameof(cronExpression));

            // A null separator splits on any white space, and empty entries are dropped, so "0  5
            // * * *" yields 5 fields.
            var fields = cronExpression.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 5 || fields.Length > 7 || !fields.All(FieldPattern.IsMatch))
                throw new FormatException("Not a valid cron expression: " + cronExpression);

            // Normalised, so a tab-separated "0\t5 * * *" is stored as "0 5 * * *".
            CronExpressionString = string.Join(" ", fields);
        }

        /// <summary>
        /// Gets the text of the expression (fields separated by single spaces).
        /// </summary>
        [DataMember]
        public string CronExpressionString { get; private set; }

        public override string ToString()
        {
            return CronExpressionString;
        }
    }
}
