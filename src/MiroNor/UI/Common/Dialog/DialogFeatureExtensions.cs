/*
 * Maps editor content types and alert types to predefined icon geometries. Both mappings throw
 * ArgumentOutOfRangeException for an enum value they do not list.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.Validation;

namespace MiroNor.UI.Common.Dialog
{
    public static class DialogFeatureExtensions
    {
        [CanBeNull]
        public static IGeometry GetIconForEditorContentType( this EditorContentType @this )

        {
            switch( @this )
            {
                // Unspecified gets the same plain file icon as PlainText.
                case EditorContentType.Unspecified:
                case EditorContentType.PlainText:
                    return PredefinedGeometry.File;

                case EditorContentType.Markdown:
                    return PredefinedGeometry.FileFont;

                case EditorContentType.RegEx:
                    return PredefinedGeometry.FileMedical;

                // Json and Xml share FileText. Expression, JavaScript and CSharp below share
                // FileCode.
                case EditorContentType.Json:
                case EditorContentType.Xml:
                    return PredefinedGeometry.FileText;

                case EditorContentType.Expression:
                case EditorContentType.JavaScript:
                case EditorContentType.CSharp:
                    return PredefinedGeometry.FileCode;                

                // A new EditorContentType member must be added here, or calls with it throw.
                default:
                    throw new ArgumentOutOfRangeException( nameof(@this), @this, null );
            }
        }

        [CanBeNull]
        public static IGeometry GetIconForAlertType( this AlertTypes @this, IGeometry informational = null )
        {
            switch( @this )
            {
                // Informational returns the caller's geometry, which is null unless one is given.
                // For example, GetIconForAlertType(AlertTypes.Informational) yields null.
                case AlertTypes.Informational:
                    return informational;

                case AlertTypes.Warning:
                    return PredefinedGeometry.ExclamationSquare;

                case AlertTypes.Error:
                    return PredefinedGeometry.ExclamationSquareFill;

                default:
                    throw new ArgumentOutOfRangeException( nameof(@this), @this, null );
            }
        }
    }
}
