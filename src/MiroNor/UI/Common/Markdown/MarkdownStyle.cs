using MiroNor.Common;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Markdown
{
    /// <summary>
    /// Fonts, colours and size of rendered markdown. Whatever a style leaves unset is taken from <see cref="Default"/>.
    /// </summary>
    public class MarkdownStyle
    {
        /// <summary>
        /// Gets or sets the style used when none is given, and for what a given style leaves unset.
        /// </summary>
        [NotNull]
        public static MarkdownStyle Default { get; set; } = new MarkdownStyle();

        /// <summary>
        /// Null falls back to the RegularFont of Default.
        /// </summary>
        [CanBeNull]
        public FontFamily RegularFont { get; set; }

        [CanBeNull]
        public FontFamily BoldFont { get; set; }

        [CanBeNull]
        public FontFamily ItalicFont { get; set; }

        /// <summary>
        /// Gets or sets the text colour (a CSS colour such as "#2A2A2A").
        /// </summary>
        [CanBeNull]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the colour of links.
        /// </summary>
        [CanBeNull]
        public string AccentColor { get; set; }

        /// <summary>
        /// Gets or sets the font size with its unit (such as "14px").
        /// </summary>
        public Maybe<string> FontSize { get; set; }

        /// <summary>
        /// A font as the CSS uses it: the name to ask for, and optionally where to load it from.
        /// </summary>
        public class FontFamily
        {
            /// <summary>
            /// Gets or sets the name the text is set in.
            /// </summary>
            [CanBeNull]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets where the font comes from, if it is not installed.
            /// </summary>
            [CanBeNull]
            public FontFace FontFace { get; set; }
        }

        public class FontFace
        {
            [CanBeNull]
            public string FontFamily { get; set; }

            /// <summary>
            /// Gets or sets the CSS source of the font, such as "url('res/fonts/Main_Regular.otf')".
            /// </summary>
            [CanBeNull]
            public string Src { get; set; }
        }
    }
}
