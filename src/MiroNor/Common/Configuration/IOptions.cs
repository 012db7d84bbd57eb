/*
 * A name-keyed collection of typed options: lookups return a maybe, adds and updates take an
 * update factory, and single entries or all entries can be removed.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration {
  public interface IOptions {
    int Count { get; }
    IEnumerable<IOption<TValue>> GetAll<TValue>();
    IMaybe<TValue> TryGet<TValue>(string name);
    void AddOrUpdate<TValue>(IOption<TValue> option, System.Func<string, TValue> updateFactory);
    void AddRange<TValue>(IEnumerable<IOption<TValue>> options);
    void Remove(string name);
    void Clear();
  }

  public interface IOption<out TValue> {
    string Name { get; }
    TValue Value { get; }
  }
}
