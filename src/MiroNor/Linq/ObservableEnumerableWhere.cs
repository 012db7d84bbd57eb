/*
 * Keeps a filtered copy of an observable source current by applying each source add, remove,
 * replace and move incrementally. _sourceToResultIndex holds one entry per source item, 1 if it
 * passes _predicate and 0 if not, and its Index gives the item's position in the result. Each
 * handler updates that map and the result together, and CheckInvariants compares both with
 * Source.Where.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
	internal sealed class ObservableEnumerableWhere<T> : ObservableEnumerableBase<T, T>
	{
		private readonly Func<T, bool> _predicate;

		private readonly SourceToResultIndex _sourceToResultIndex = new SourceToResultIndex();

		public ObservableEnumerableWhere(IObservableEnumerable<T> source, Func<T, bool> predicate)
			: base(source)
		{
			_predicate = predicate;
		}

		internal override void CheckInvariants(Invariant invariant)
		{
			base.CheckInvariants(invariant);

			Invariants.Check(_sourceToResultIndex, invariant);

			invariant.Invoke("_sourceToResultIndex.Count == Source.Count", _sourceToResultIndex.Count == Source.Count);

			invariant.Invoke("Values don't equal Source.Where(_predicate)", Source.Where(_predicate).SequenceEqual(this));
		}

		protected override void OnSourceAdd(int sourceIndex, T newValue)
		{
			if (!_predicate(newValue))
			{
				_sourceToResultIndex.Insert(sourceIndex, 0);
				return;
			}

			_sourceToResultIndex.Insert(sourceIndex, 1);

			// An item appended to the end of the source belongs at the end of the result, so Count
			// is used; otherwise the map, which now holds the new 1, supplies the position.
			var resultIndex = sourceIndex == Source.Count - 1
				? Count
				: _sourceToResultIndex[sourceIndex].Index;

			Insert(resultIndex, newValue);
		}

		protected override void OnSourceRemove(int sourceIndex)
		{
			// Read before Remove because the entry is gone afterwards; a Count of 1 means the item
			// is in the result at Index.
			var resultInfo = _sourceToResultIndex[sourceIndex];
			_sourceToResultIndex.Remove(sourceIndex);
			if (resultInfo.Count == 1)
			{
				RemoveAt(resultInfo.Index);
			}
		}

		protected override void OnSourceReplace(int sourceIndex, T newValue)
		{
			var resultInfo = _sourceToResultIndex[sourceIndex];
			var wasInResult = resultInfo.Count == 1;

			if (_predicate(newValue))
			{
				if (wasInResult)
				{
					Replace(resultInfo.Index, newValue);
					return;
				}

				_sourceToResultIndex.Set(sourceIndex, 1);
				Insert(resultInfo.Index, newValue);
				return;
			}

			if (wasInResult)
			{
				_sourceToResultIndex.Set(sourceIndex, 0);
				RemoveAt(resultInfo.Index);
			}
		}

		protected override void OnSourceMove(int oldSourceIndex, int newSourceIndex, T sourceValue)
		{
			var resultInfo = _sourceToResultIndex[oldSourceIndex];
			_sourceToResultIndex.Remove(oldSourceIndex);

			if (resultInfo.Count == 0)
			{
				_sourceToResultIndex.Insert(newSourceIndex, 0);
				return;
			}

			// The moved item still counts in the result, so a move to the last source position
			// maps to Count - 1; otherwise the entry now at newSourceIndex, read before the 1 is
			// reinserted, gives the target position.
			var newResultIndex = newSourceIndex == Source.Count - 1
				? Count - 1
				: _sourceToResultIndex[newSourceIndex].Index;

			_sourceToResultIndex.Insert(newSourceIndex, 1);
			Move(resultInfo.Index, newResultIndex);
		}

		protected override void Clear()
		{
			_sourceToResultIndex.Clear();
		}

		protected override void Initialize()
		{
			foreach (var sourceValue in Source)
			{
				if (_predicate(sourceValue))
				{
					_sourceToResultIndex.Add(1);
					Add(sourceValue);
				}
				else
				{
					_sourceToResultIndex.Add(0);
				}
			}
		}
	}
}
