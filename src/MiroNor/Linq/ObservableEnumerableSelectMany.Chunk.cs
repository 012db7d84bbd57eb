/*
 * Builds a chunk over one result sequence, handing that sequence to the base cast to
 * INotifyCollectionChanged, which is null when it raises no changes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
    internal sealed partial class ObservableEnumerableSelectMany<TSource, TResult>
    {
        private sealed partial class Chunk
        {
            public Chunk(ObservableEnumerableSelectMany<TSource, TResult> @this, IEnumerable<TResult> result)
                : base(result as INotifyCollectionChanged)
            {
                _this = @this;
                _result = result;
            }
        }
    }
}
