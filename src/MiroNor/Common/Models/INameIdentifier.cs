/*
 * Declares a mutable id and name pair that can be compared with others of its kind.
 */
using System;

namespace MiroNor.Common.Models
{
    public interface INameIdentifier<TIdentifier> : IEquatable<INameIdentifier<TIdentifier>>
    {
        TIdentifier Id { get; set; }
        string Name { get; set; }
    }
}
