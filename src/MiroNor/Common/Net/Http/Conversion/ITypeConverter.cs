/*
 * Converts between strings and typed values for URI template parameters. ConvertBack returns an
 * array of strings, and DefaultRequestBuilder uses only its first element.
 */
using System;

namespace MiroNor.Common.Net.Http.Conversion
{
    public interface ITypeConverter
    {
        bool SupportsType(Type destinationType);

        object Convert(string value, Type destinationType);

        object Convert(string[] values, Type destinationType);

        string[] ConvertBack(object value);
    }
}
