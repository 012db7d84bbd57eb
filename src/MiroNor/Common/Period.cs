using System;
using System.Runtime.Serialization;


namespace MiroNor.Common {
    /// <summary>
    /// Represents a time interval, defined by a start and an end time.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class Period : IEquatable<Period> {
        /// <summary>
        /// The starting date and time of this period.
        /// </summary>
        [DataMember] private readonly DateTime _from;

        /// <summary>
        /// The ending date and time of this period.
        /// </summary>
        [DataMember] private readonly DateTime _to;

        /// <summary>
        /// Construct a period interval corresponding to the
        /// given start and end time.
        /// </summary>
        public Period(DateTime from, DateTime to) {
            // The bounds are not ordered, so from may be later than to. Length is then negative,
            // Abs swaps the bounds, and Includes accepts either order. Each bound keeps its own
            // DateTimeKind, and Kind reports Unspecified when the two differ. Equality uses
            // DateTime.Equals, which compares ticks only. A Utc bound and a Local bound with equal
            // ticks therefore count as equal.
            _from = from;
            _to = to;
        }

        /// <summary>
        /// Construct a period interval corresponding to the given start
        /// time and length.
        /// </summary>
        public Period(DateTime from, TimeSpan length) {
            _from = from;
            // A negative length puts the end before the start. For example, from 10:00 with a
            // length of -1h gives an end of 09:00. DateTime addition throws
            // ArgumentOutOfRangeException if the end falls outside the DateTime range.
            _to = from + length;
        }

        /// <summary>
        /// Gets the length of this Period interval.
        /// </summary>
        public TimeSpan Length => _to - _from;

        /// <summary>
        /// Gets the starting date and time of this Period interval.
        /// </summary>
        public DateTime From => _from;

        /// <summary>
        /// Gets the ending date and time of this Period interval.
        /// </summary>
        public DateTime To => _to;

        /// <summary>
        /// Gets the DateTimeKind of this Period, corresponding to the
        /// DateTimeKind's of the lower and upper bounds of this Period instance.
        /// </summary>
        public DateTimeKind Kind => From.Kind != To.Kind ? DateTimeKind.Unspecified : From.Kind;

        /// <summary>
        /// Returns this period if its starting time is lower than its ending time,
        /// or a period with starting and ending times swapped.
        /// </summary>
        public Period Abs() => _from > _to ? new Period(_to, _from) : this;

        /// <summary>
        /// Constructs a Period instance such that the starting time is before or equal
        /// to the given ending time.
        /// </summary>
        public static Period Abs(DateTime date1, DateTime date2) => date1 > date2 ? new Period(date2, date1) : new Period(date1, date2);

        /// <summary>
        /// Returns whether the given date and time falls between the starting and ending time.
        /// </summary>
        public bool Includes(DateTime date) => (_from <= date && date <= _to) || (_to <= date && date <= _from);

        /// <summary>
        /// Constructs a new period with the same length but with its bounds converted to local time.
        /// </summary>
        public Period ToLocalTime() { return _from.Kind == DateTimeKind.Local && _to.Kind == DateTimeKind.Local ? this : new Period(_from.ToLocalTime(), _to.ToLocalTime()); }

        /// <summary>
        /// Constructs a new period with the same length but with its bounds converted to universal time.
        /// </summary>
        public Period ToUniversalTime() { return _from.Kind == DateTimeKind.Utc && _to.Kind == DateTimeKind.Utc ? this : new Period(_from.ToUniversalTime(), _to.ToUniversalTime()); }

        /// <summary>
        /// Returns whether the lower and upper bounds of p1 are the same as that of p2.
        /// </summary>
        public static bool operator ==(Period p1, Period p2) { return ReferenceEquals(p1, p2) || (ReferenceEquals(p1, null) == false && p1.Equals(p2)); }

        /// <summary>
        /// Returns whether the lower and upper bounds of p1 are the different than that of p2.
        /// </summary>
        public static bool operator !=(Period p1, Period p2) { return !(p1 == p2); }

        /// <summary>
        /// Returns whether this instance and the given instance are equal.
        /// </summary>
        public bool Equals(Period other) { return ReferenceEquals(this, other) || !ReferenceEquals(other, null) && _from.Equals(other._from) && _to.Equals(other._to); }

        /// <summary>
        /// Returns whether the given object instance is equivalent to this Period instance.
        /// </summary>
        public override bool Equals(object other) { return Equals(other as Period); }

        /// <summary>
        /// Gets this period's hash code.
        /// </summary>
        public override int GetHashCode() { return (_from.GetHashCode() * 397) ^ _to.GetHashCode(); }
    }
}
