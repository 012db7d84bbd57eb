/*
 * Combines settings objects property by property through reflection, using an IMergePolicy to pick
 * each value, and copies them the same way. Only properties with both a getter and a setter take
 * part. The observable overload returns a wrapper that merges the two sources' current values and
 * re-merges whenever either source reports a change, raising its own ValueChanged with the old and
 * new merged objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public static class MergeExtensions
    {
        /// <summary>
        /// Holds the merged result in Value and merges again from the sources' current values on
        /// every change rather than keeping copies of the inputs.
        /// </summary>
        private sealed class MergedApplicationSettings<TAppSettings> : IObservableValue<TAppSettings>, IObservableValue, System.ComponentModel.INotifyPropertyChanged where TAppSettings : class, IAppSettings, new()
        {
            private readonly IObservableValue<TAppSettings> _leftHandValue;
            private readonly IObservableValue<TAppSettings> _rightHandValue;
            private readonly IMergePolicy _mergePolicy;

            public MergedApplicationSettings(IObservableValue<TAppSettings> leftHandValue, IObservableValue<TAppSettings> rightHandValue, IMergePolicy mergePolicy = default)
            {
                _leftHandValue = leftHandValue;
                _rightHandValue = rightHandValue;
                _mergePolicy = mergePolicy;

                // Merged once up front so Value is populated before any change event arrives.
                var newValue = _leftHandValue.Value.Merge(_rightHandValue.Value, _mergePolicy);
                Value = newValue;

                // A change on either side triggers a full re-merge of both current values.
                _leftHandValue.ValueChanged += RaiseValueChanged;
                _rightHandValue.ValueChanged += RaiseValueChanged;
            }


            private void RaiseValueChanged(object sender, ValueChangedEventArgs e)
            {
                // The previous merged object is captured first so the event can report it
                // alongside the new one.
                var oldValue = Value;
                var newValue = _leftHandValue.Value.Merge(_rightHandValue.Value, _mergePolicy);
                Value = newValue;
                ValueChanged?.Raise(this, new ValueChangedEventArgs(oldValue, newValue));
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            object IObservableValue.Value => Value;

            public TAppSettings Value { get; private set; }

            public event EventHandler<ValueChangedEventArgs> ValueChanged;
        }

        public static IObservableValue<TAppSettings> Merge<TAppSettings>([NotNull] this IObservableValue<TAppSettings> @this, [NotNull] IObservableValue<TAppSettings> toMerge, [CanBeNull] IMergePolicy mergePolicy = default) where TAppSettings : class, IAppSettings, new()
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));

            if (toMerge == null)
                throw new ArgumentNullException(nameof(toMerge));

            return new MergedApplicationSettings<TAppSettings>(@this, toMerge, mergePolicy);
        }

        /// <summary>
        /// Produces a new instance rather than changing either input; a null receiver yields a
        /// clone of toMerge.
        /// </summary>
        public static TAppSettings Merge<TAppSettings>([CanBeNull] this TAppSettings @this, [NotNull] TAppSettings toMerge, [CanBeNull] IMergePolicy mergePolicy = default) where TAppSettings : class, IAppSettings, new()
        {
            if (toMerge == null)
                throw new ArgumentNullException(nameof(toMerge));

            if (@this == null)
                return toMerge.Clone();

            mergePolicy = mergePolicy ?? MergePolicy.Default;

            TAppSettings result = new TAppSettings();
            IEnumerable<System.Reflection.PropertyInfo> properties = typeof(TAppSettings).GetRuntimeProperties();
            foreach (System.Reflection.PropertyInfo item in properties)
            {
                if (!item.CanRead || !item.CanWrite)
                    continue;

                var leftHandValue = item.GetValue(toMerge);
                var valueTuple = item.GetValue(@this);
                // The receiver's value is passed as the left-hand argument and toMerge's as the
                // right-hand one; with InMemorySettingsStore as the policy, a disabled
                // ActionPreference on the receiver survives.
                var mergedValue = mergePolicy.GetMergedValue(item, valueTuple, leftHandValue);

                item.SetValue(result, mergedValue);
            }

            return result;
        }

        /// <summary>
        /// Starts from a clone of the receiver and touches only properties whose names appear as
        /// keys; other keys are ignored, and unmatched properties keep the receiver's values.
        /// </summary>
        public static TAppSettings Merge<TAppSettings>([NotNull] this TAppSettings @this, [NotNull] IDictionary<string, object> toMerge, [CanBeNull] IMergePolicy mergePolicy = default) where TAppSettings : class, IAppSettings, new()
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));

            if (toMerge == null)
                throw new ArgumentNullException(nameof(toMerge));

            mergePolicy = mergePolicy ?? MergePolicy.Default;

            TAppSettings result = @this.Clone();
            IEnumerable<System.Reflection.PropertyInfo> properties = typeof(TAppSettings).GetRuntimeProperties();
            foreach (System.Reflection.PropertyInfo item in properties)
            {
                if (!item.CanRead || !item.CanWrite || !toMerge.TryGetValue(item.Name, out object value))
                    continue;

                var valueTuple = item.GetValue(@this);
                // The receiver's current value is the left-hand argument and the dictionary entry
                // the right-hand one.
                var mergedValue = mergePolicy.GetMergedValue(item, valueTuple, value);

                item.SetValue(result, mergedValue);
            }

            return result;
        }

        /// <summary>
        /// Creates an instance of the runtime type, not TAppSettings, so derived settings clone as
        /// themselves and need a public parameterless constructor; values are copied by assignment,
        /// so reference-typed values end up shared between the original and the clone.
        /// </summary>
        public static TAppSettings Clone<TAppSettings>([NotNull] this TAppSettings @this) where TAppSettings : IAppSettings
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));

            var settingsType = @this.GetType();
            TAppSettings result = (TAppSettings)Activator.CreateInstance(settingsType);
            IEnumerable<System.Reflection.PropertyInfo> properties = settingsType.GetRuntimeProperties();
            foreach (System.Reflection.PropertyInfo item in properties)
            {
                if (!item.CanRead || !item.CanWrite)
                    continue;

                var valueTuple = item.GetValue(@this);
                item.SetValue(result, valueTuple);
            }

            return result;
        }
    }
}
