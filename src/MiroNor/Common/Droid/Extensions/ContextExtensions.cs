using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Util;
using Java.Lang;
using JavaClass = Java.Lang.Class;
using Debug = System.Diagnostics.Debug;
using Android.App;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Droid.Extensions
{
    /// <summary>
    /// Represents a collections of helper methods related to <see cref="Context"/>.
    /// </summary>
    public static class ContextExtensions
    {
        /// <summary>
        /// Enables a component.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <param name="componentType">The component type.</param>
        /// <exception cref="ArgumentNullException">Thrown when any condition is met.
        /// 1. <paramref name="context"/> is <see langword="null" />.
        /// 2. <paramref name="componentType"/> is <see langword="null" />.
        /// </exception>
        public static void EnableComponent(this Context context, System.Type componentType)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (componentType == null)
            {
                throw new System.ArgumentNullException(nameof(componentType));
            }

            // JavaClass.FromType maps the managed type to its Java peer. The resulting component
            // name must match a component the package declares.
            var componentName = new ComponentName(context, JavaClass.FromType(componentType));
            // DontKillApp keeps the app process alive after the state change; without it the
            // system may kill the app. The setting persists until changed again.
            context.PackageManager.SetComponentEnabledSetting(componentName, ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);
        }

        /// <summary>
        /// Disables a component.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <param name="componentType">The component type.</param>
        /// <exception cref="ArgumentNullException">Thrown when any condition is met.
        /// 1. <paramref name="context"/> is <see langword="null" />.
        /// 2. <paramref name="componentType"/> is <see langword="null" />.
        /// </exception>
        public static void DisableComponent(this Context context, System.Type componentType)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (componentType == null)
            {
                throw new System.ArgumentNullException(nameof(componentType));
            }

            var componentName = new ComponentName(context, JavaClass.FromType(componentType));
            // The disabled state persists across restarts, so EnableComponent must be called to
            // bring the component back.
            context.PackageManager.SetComponentEnabledSetting(componentName, ComponentEnabledState.Disabled, ComponentEnableOption.DontKillApp);
        }

        /// <summary>
        /// Gets the accent color.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <returns>The <see cref="Color"/>.</returns>
        public static Color GetAccentColor(this Context context)
        {
            var value = new TypedValue();
            // resolveRefs true follows a reference to its final colour, so Data holds the packed
            // ARGB value. The bool result of the lookup is ignored.
            context.Theme.ResolveAttribute(Resource.Attribute.colorAccent, value, true);
            return new Color(value.Data);
        }

        /// <summary>
        /// Gets the color associated with a color resource identifier.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <param name="colorResId">The color resource.</param>
        /// <returns>The <see cref="Color"/>.</returns>
        public static Color GetColorOf(this Context context, int colorResId)
        {
            return new Color(AndroidX.Core.Content.ContextCompat.GetColor(context, colorResId));
        }

        /// <summary>
        /// Clears the back stack of the <paramref name="context"/> and navigates to a given activity type.
        /// </summary>
        /// <param name="context">The <see cref="Context" />.</param>
        /// <param name="activityType">The <see cref="Type" /> of activity to navigate to.</param>
        public static void ClearBackStackAndNavigateTo([NotNull] this Context context, [NotNull] System.Type activityType)
        {
            // Only an exact type match skips navigation; a subclass of activityType still restarts
            // the task.
            if (context.GetType() == activityType)
            {
                return;
            }

            var intent = new Intent(context, activityType);
            // NewTask is required when context is not an Activity. Combined with ClearTask, it
            // removes every activity in the existing task, so the target becomes the only one.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            // After starting, only an AppCompatActivity context is finished; other contexts are
            // left as they are.
            context.StartActivity(intent);
            (context as AndroidX.AppCompat.App.AppCompatActivity)?.Finish();
        }
    }
}
