/*
 * Fluent setters for any IDialog. Each one writes to the dialog and returns the same instance
 * typed as T. Because of that, chains keep the concrete dialog type and can still call the
 * extension methods of its other interfaces.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Validation;
using MiroNor.UI.Common.Window;

namespace MiroNor.UI.Common.Dialog
{
    public static class DialogExtensions
    {
        public static T WithHeader<T>( this T @this, string header )
            where T : IDialog
        {
            @this.Header = header;
            return @this;
        }

        public static T WithConfiguration<T>( this T @this, System.Drawing.Point? topLeft = null, System.Drawing.Size? desiredSize = null, WindowStartupLocation? startupLocation = null, WindowState? startupState = null, bool? isModal = null )
            where T : IDialog
        {
            // Only supplied values overwrite Configuration, and nulls keep what is already there.
            // Configuration itself must be non-null when any value is given.
            if( topLeft.HasValue )
                @this.Configuration.TopLeft = topLeft.Value;
            
            if( desiredSize.HasValue )
                @this.Configuration.DesiredSize = desiredSize.Value;
            
            if( startupLocation.HasValue )
                @this.Configuration.StartupLocation = startupLocation.Value;
            
            if( startupState.HasValue )
                @this.Configuration.StartupState = startupState.Value;
            
            if( isModal.HasValue )
                @this.Configuration.IsModal = isModal.Value;

            return @this;
        }


        public static T WithActionOnLoaded<T>( this T @this, Action action )
            where T : IDialog
        {
            // Adds a handler. Repeated calls add more handlers rather than replacing earlier ones.
            @this.Loaded += action;
            return @this;
        }

        public static T WithActionOnClosed<T>( this T @this, Action<DialogResult> action )
            where T : IDialog
        {
            // Follows the same accumulating rule. The handler receives a DialogResult argument.
            @this.Closed += action;
            return @this;
        }
    }
}
