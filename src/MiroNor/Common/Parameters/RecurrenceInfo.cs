/*
 * Describes a recurring schedule as a cron expression plus an optional duration and schedule Guid,
 * and converts it to and from pipe-separated text. ToString writes only the non-default parts, in
 * shapes that TryParse accepts, so values round-trip. Parse wraps TryParse and throws where it
 * would return false.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Parameters
{
	[DataContract(Namespace = "")]
	public sealed class RecurrenceInfo : IEquatable<RecurrenceInfo>
	{
		#region Constructors

		/// <summary>
		/// For internal serialization
		/// </summary>
		private RecurrenceInfo() {}

		public RecurrenceInfo(string cronExpression)
			: this(cronExpression, TimeSpan.Zero) {}

		public RecurrenceInfo(string cronExpression, TimeSpan duration)
			: this(cronExpression, duration, Guid.Empty) {}

		public RecurrenceInfo(string cronExpression, Guid schedule)
			: this(cronExpression, TimeSpan.Zero, schedule) {}
			
		/// <summary>
		/// Every public constructor ends here. Whatever CronExpression throws on bad text reaches
		/// the caller, and TryParse catches it to return false.
		/// </summary>
		public RecurrenceInfo(string cronExpression, TimeSpan duration, Guid schedule)
		{
			CronExpression = new CronExpression(cronExpression);
			Duration = duration;
			Schedule = schedule;
		}

		#endregion Constructors
		#region Public Properties - Persisted

		[DataMember]
		public CronExpression CronExpression { get; private set; }
		[DataMember]
		public TimeSpan Duration { get; private set; }
		[DataMember]
		public Guid Schedule { get; private set; }

		#endregion Public Properties - Persisted
		#region Public Methods

		/// <summary>
		/// Cron text is compared ignoring case, which matches the OrdinalIgnoreCase hash in
		/// GetHashCode, so equal instances hash alike.
		/// </summary>
		public bool Equals(RecurrenceInfo other)
		{
			return
				String.Equals(
					CronExpression.CronExpressionString, other.CronExpression.CronExpressionString,
					StringComparison.OrdinalIgnoreCase) && Duration.Equals(other.Duration) &&
				Schedule.Equals(other.Schedule);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;

			return obj is RecurrenceInfo && Equals((RecurrenceInfo)obj);
		}

		/// <summary>
		/// A zero duration with a set schedule gives "cron|guid". TryParse reads that back because
		/// the Guid text fails TimeSpan parsing.
		/// </summary>
		public override string ToString()
		{
			var asString = new StringBuilder();
			asString.Append(CronExpression.CronExpressionString);
			if (Duration != TimeSpan.Zero)
				asString.AppendFormat("|{0}", Duration);
			if (Schedule != Guid.Empty)
				asString.AppendFormat("|{0}", Schedule);
			return asString.ToString();
		}

		public override int GetHashCode()
		{
			return
				((CronExpression.CronExpressionString != null ?
					StringComparer.OrdinalIgnoreCase.GetHashCode(CronExpression.CronExpressionString) :
					0)*397 ^ Duration.GetHashCode())*397 ^ Schedule.GetHashCode();
		}

		public static RecurrenceInfo Parse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentNullException("value");
			RecurrenceInfo result;
			if (!TryParse(value, out result))
				throw new FormatException("Value could not be parsed to a Recurrence: " + value);
			return result;
		}

		/// <summary>
		/// Accepts cron, cron|duration, cron|duration|schedule and cron|schedule, and ignores any
		/// later components. Blank input, a non-Guid schedule or any exception from building the
		/// CronExpression gives false with a null result.
		/// </summary>
		public static bool TryParse(string value, out RecurrenceInfo result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace(value))
				return false;
			var components = value.Split('|');
			try
			{
				if (components.Length == 1)
				{
					result = new RecurrenceInfo(components[0]);
					return true;
				}

				TimeSpan duration = TimeSpan.Zero;
				// A blank second component counts as a valid zero duration, so "cron|" and
				// "cron||guid" both parse.
				var durationIsValid = string.IsNullOrWhiteSpace(components[1]) || TimeSpan.TryParse(components[1], out duration);
				if (components.Length == 2 && durationIsValid)
				{
					result = new RecurrenceInfo(components[0], duration);
					return true;
				}

				Guid schedule = Guid.Empty;
				// If the second component is not a TimeSpan, it is read as the schedule and any
				// third component is ignored. For example, "cron|abc" fails here.
				var scheduleString = durationIsValid ? (components.Length > 2 ? components[2] : String.Empty) : components[1];
				if (!string.IsNullOrWhiteSpace(scheduleString) && !Guid.TryParse(scheduleString, out schedule))
					return false;
				result = durationIsValid ? new RecurrenceInfo(components[0], duration, schedule) : new RecurrenceInfo(components[0], schedule);
				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion Public Methods
	}
}
