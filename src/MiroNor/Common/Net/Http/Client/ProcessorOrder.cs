/*
 * Ranks for processor ordering, from First (-1) up to Last (int.MaxValue), with room between
 * values.
 */
namespace MiroNor.Common.Net.Http.Client
{
    public enum ProcessorOrder
    {
        First = -1,
        Start = 100,
        Normal = int.MaxValue / 2,
        End = int.MaxValue - 100,
        Last = int.MaxValue
    }
}
