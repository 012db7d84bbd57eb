/*
 * Pairs an item with its wrapper; subscribing to the wrapper's ValueChanged lets the wrapper's
 * delegate keep this helper reachable.
 */
namespace MiroNor.Linq
{
	public sealed partial class Track<T, TWrapper>
	{
		private sealed partial class WrapperHelper
		{
			public WrapperHelper(Track<T, TWrapper> @this, T item, TWrapper wrapper)
			{
				_this = @this;
				_item = item;
				_wrapper = wrapper;
				_wrapper.ValueChanged += OnValueChanged;
			}
		}
	}
}
