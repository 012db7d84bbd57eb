/*
 * Keeps a catalogue of named geometries as static, frozen PredefinedGeometry instances. Each holds
 * only a string identifier, a fixed 16 by 16 size and five optional rendering options: pen, fill,
 * background, stretch and foreground colour. The constructor is private, so every instance is
 * either one of the static entries or a copy made by IGeometry.Clone. Static entries start frozen
 * with every option at its default. To customise one, a caller clones it through IGeometry, sets
 * options on the unfrozen copy through IModifiableRenderingOptions, and can then call Freeze.
 * Every option write passes through one guard that throws once the frozen flag is set, and nothing
 * in the class clears that flag.
 */
namespace MiroNor.UI.Common.Drawing
{
    using System.IO;
    using MiroNor.Common;
    using Exception = System.Exception;
    using Array = System.Array;
    using Pen= System.Drawing.Pen;
    using Color = System.Drawing.Color;
    using Brush = System.Drawing.Brush;
    using PublicAPIAttribute = MiroNor.Common.Annotations.PublicAPIAttribute;

    /// <summary>
    /// The class is sealed and implements every geometry, freezing and rendering-option member
    /// explicitly. A variable typed as PredefinedGeometry therefore shows only GeometryId and the
    /// static entries; size, options, Clone and Freeze need a cast to the matching interface.
    /// Equals and GetHashCode are not overridden, so instances compare by reference. An entry and
    /// its clone are unequal even though their GeometryId strings match, and only the static
    /// property itself returns the same object each time.
    /// </summary>
    [PublicAPI]
    public sealed class PredefinedGeometry : INamedGeometry, IGeometryWithModifiableRenderingOptions
    {
        /// <summary>
        /// The only per-instance datum besides the options. It is assigned once in the constructor
        /// and never changes, because the property has no setter. Clone passes it on unchanged, so
        /// every copy of an entry reports that entry's identifier. The constructor accepts any
        /// string, including null or empty, without a check.
        /// </summary>
        public string GeometryId { get; }

        /// <summary>
        /// A one-way flag. The constructor sets it from its argument and Freeze sets it to true,
        /// but no member here sets it back to false. A frozen instance can only be "changed" by
        /// cloning it into a new, unfrozen object. Every option setter reads this flag through
        /// setValues before it writes.
        /// </summary>
        private bool _isFrozen;
        /// <summary>
        /// These five option fields hold the default of Maybe&lt;T&gt; until a setter runs. Static
        /// entries never get past the frozen guard, so their fields keep that default for the life
        /// of the program, and anything that reads their options sees it.
        /// </summary>
        private Maybe<Pen> _pen;
        private Maybe<Color> _foregroundColor;
        private Maybe<Brush> _fill;
        private Maybe<Stretch> _stretch;
        private Maybe<Brush> _background;

        /// <summary>
        /// Private, so outside code cannot add entries or create unfrozen instances directly. The
        /// only callers are the static property initializers and Clone. The initializers pass just
        /// the identifier and so get the default isFrozen of true; Clone passes false. The
        /// identifier is stored as given with no null or empty check, and no option field is
        /// touched here.
        /// </summary>
        private PredefinedGeometry(string geometryId, bool isFrozen = true)
        {
            GeometryId = geometryId;
            _isFrozen = isFrozen;
        }

        /// <summary>
        /// Shared guard behind all five option setters. Taking the field by ref lets one generic
        /// method write whichever backing field the caller names, so the frozen check lives in one
        /// place. There is no equality short-cut: on a frozen instance, even assigning the value
        /// the field already holds throws. The thrown type is the base System.Exception (through
        /// the alias at the top), so a catch block for InvalidOperationException or another derived
        /// type will not catch it; only catch (Exception) or a bare catch does.
        /// </summary>
        private void setValues<T>(ref T field, T value)
        {
            // The check comes before the write, so a rejected call leaves the field exactly as it
            // was and a frozen instance never ends up half changed.
            if (_isFrozen)
            {
                // The message text is the only detail this exception carries. It names neither the
                // geometry nor the option, so a handler cannot tell from it which setter failed or
                // on which entry.
                throw new Exception("Cannot modify a frozen geometry");
            }

            // Writes through the reference, so the caller's backing field itself is updated; a
            // by-value parameter would only have changed a local copy and left the option unset.
            field = value;
        }

        /// <summary>
        /// Builds a new instance with the same identifier and passes isFrozen as false; the object
        /// initializer then copies all five option fields across. The initializer assigns the
        /// private fields directly after the constructor has run, so the copy starts with the
        /// source's options and is open to changes. The source's frozen state is not carried over.
        /// Cloning a frozen entry such as Alarm gives an unfrozen copy, while the entry itself
        /// stays frozen and unchanged. Likewise, cloning a frozen copy whose Fill was set yields
        /// another unfrozen copy with that same Fill.
        /// </summary>
        IGeometry IGeometry.Clone() => new PredefinedGeometry(GeometryId, false)
        {
            _pen = _pen,
            _foregroundColor = _foregroundColor,
            _fill = _fill,
            _stretch = _stretch,
            _background = _background
        };

        /// <summary>
        /// Width and Height are constants, not fields. Every instance reports 16 for both, whatever
        /// its identifier, its Stretch option or whether it is a clone. Maybe&lt;double&gt; wraps
        /// the literal on each read.
        /// </summary>
        Maybe<double> IGeometry.Width => 16d;
        Maybe<double> IGeometry.Height => 16d;

        /// <summary>
        /// Has no guard, so calling it on an instance that is already frozen, such as any static
        /// entry, just sets true again. After it runs, each IModifiableRenderingOptions setter on
        /// this object throws, while the getters and Clone keep working.
        /// </summary>
        void IFreezable.Freeze() => _isFrozen = true;

        /// <summary>
        /// True for every static entry from construction onward; false for a fresh clone until
        /// Freeze is called on it.
        /// </summary>
        bool IFreezable.IsFrozen => _isFrozen;

        /// <summary>
        /// Reported as true for every instance, because freezing only sets a boolean and cannot
        /// fail or be refused here.
        /// </summary>
        bool IFreezable.CanFreeze => true;

        /// <summary>
        /// The read-only option getters return the backing fields directly. The
        /// IModifiableRenderingOptions getters below return the same fields, so both views of one
        /// object always agree.
        /// </summary>
        Maybe<Pen> IRenderingOptions.Pen => _pen;

        Maybe<Brush> IRenderingOptions.Fill => _fill;

        Maybe<Brush> IRenderingOptions.Background => _background;

        /// <summary>
        /// Returns the stored stretch value only; no fallback is substituted here, so a consumer
        /// that needs a default stretch must supply it itself.
        /// </summary>
        Maybe<Stretch> IRenderingOptions.Stretch => _stretch;

        Maybe<Color> IRenderingOptions.ForegroundColor => _foregroundColor;

        /// <summary>
        /// The getter matches the read-only view. The setter passes the backing field by ref to
        /// setValues, which throws on a frozen instance. As an explicit implementation, it is
        /// reachable only through an IModifiableRenderingOptions-typed reference, for example the
        /// result of Clone cast to that interface.
        /// </summary>
        Maybe<Pen> IModifiableRenderingOptions.Pen { get => _pen; set => setValues(ref _pen, value); }

        /// <summary>
        /// Same guarded pattern as Pen. The value is stored as given, and nothing here relates it
        /// to Background or ForegroundColor.
        /// </summary>
        Maybe<Brush> IModifiableRenderingOptions.Fill { get => _fill; set => setValues(ref _fill, value); }

        /// <summary>
        /// Stored independently of Fill; setting one never changes the other in this class.
        /// </summary>
        Maybe<Brush> IModifiableRenderingOptions.Background { get => _background; set => setValues(ref _background, value); }

        /// <summary>
        /// Only stored. The Width and Height members above return 16 without reading this field, so
        /// setting a Stretch does not change the size this object reports.
        /// </summary>
        Maybe<Stretch> IModifiableRenderingOptions.Stretch { get => _stretch; set => setValues(ref _stretch, value); }

        /// <summary>
        /// Stored separately from Pen, so setting a foreground colour neither creates nor alters a
        /// Pen on this instance.
        /// </summary>
        Maybe<Color> IModifiableRenderingOptions.ForegroundColor { get => _foregroundColor; set => setValues(ref _foregroundColor, value); }

        /// <summary>
        /// Each static entry is a get-only auto-property with an initializer. The instance is built
        /// once when the type is initialised, every read returns that same object, and no code can
        /// reassign it. It uses the single-argument constructor, so it is frozen from the start
        /// with all options at their defaults.
        /// </summary>
        public static PredefinedGeometry AlarmFill { get; } = new PredefinedGeometry("alarm-fill");

        /// <summary>
        /// Differs from AlarmFill only in its identifier string. Nothing in the class links an
        /// entry to its "-fill" counterpart; that pairing exists only in the identifier text.
        /// </summary>
        public static PredefinedGeometry Alarm { get; } = new PredefinedGeometry("alarm");

        /// <summary>
        /// The identifier is usually the property name split into lower-case, hyphen-joined words:
        /// AlignBottom gives "align-bottom". Some entries below break that rule, so the string
        /// literal, not the property name, is what GeometryId returns.
        /// </summary>
        public static PredefinedGeometry AlignBottom { get; } = new PredefinedGeometry("align-bottom");

        public static PredefinedGeometry AlignCenter { get; } = new PredefinedGeometry("align-center");

        public static PredefinedGeometry AlignEnd { get; } = new PredefinedGeometry("align-end");

        public static PredefinedGeometry AlignMiddle { get; } = new PredefinedGeometry("align-middle");

        public static PredefinedGeometry AlignStart { get; } = new PredefinedGeometry("align-start");

        public static PredefinedGeometry AlignTop { get; } = new PredefinedGeometry("align-top");

        /// <summary>
        /// A single-word identifier, "alt", maps to a single-word property. There is no "alt-fill"
        /// entry, so not every identifier here has a filled partner.
        /// </summary>
        public static PredefinedGeometry Alt { get; } = new PredefinedGeometry("alt");

        /// <summary>
        /// Declaration order has no effect on behaviour. The initializers run in textual order
        /// during type initialisation, but each only calls the constructor with a literal and none
        /// reads another entry, so moving or inserting lines changes no result.
        /// </summary>
        public static PredefinedGeometry AppIndicator { get; } = new PredefinedGeometry("app-indicator");

        public static PredefinedGeometry App { get; } = new PredefinedGeometry("app");

        public static PredefinedGeometry ArchiveFill { get; } = new PredefinedGeometry("archive-fill");

        public static PredefinedGeometry Archive { get; } = new PredefinedGeometry("archive");

        /// <summary>
        /// An identifier with digits. "arrow-90deg-down" becomes Arrow90DegDown: the property
        /// capitalises the lower-case run after the digits, while the identifier keeps "90deg"
        /// intact. Splitting the property name on capitals would give "arrow90-deg-down", not this
        /// identifier.
        /// </summary>
        public static PredefinedGeometry Arrow90DegDown { get; } = new PredefinedGeometry("arrow-90deg-down");

        public static PredefinedGeometry Arrow90DegLeft { get; } = new PredefinedGeometry("arrow-90deg-left");

        public static PredefinedGeometry Arrow90DegRight { get; } = new PredefinedGeometry("arrow-90deg-right");

        public static PredefinedGeometry Arrow90DegUp { get; } = new PredefinedGeometry("arrow-90deg-up");

        public static PredefinedGeometry ArrowBarDown { get; } = new PredefinedGeometry("arrow-bar-down");

        public static PredefinedGeometry ArrowBarLeft { get; } = new PredefinedGeometry("arrow-bar-left");

        public static PredefinedGeometry ArrowBarRight { get; } = new PredefinedGeometry("arrow-bar-right");

        public static PredefinedGeometry ArrowBarUp { get; } = new PredefinedGeometry("arrow-bar-up");

        /// <summary>
        /// Reference checks work on these entries. Reading ArrowClockwise twice yields the same
        /// object, so ReferenceEquals is true. A clone of it is a separate object that shares only
        /// the "arrow-clockwise" identifier, and it compares unequal under the default Equals.
        /// </summary>
        public static PredefinedGeometry ArrowClockwise { get; } = new PredefinedGeometry("arrow-clockwise");

        public static PredefinedGeometry ArrowCounterclockwise { get; } = new PredefinedGeometry("arrow-counterclockwise");

        public static PredefinedGeometry ArrowDownCircleFill { get; } = new PredefinedGeometry("arrow-down-circle-fill");

        public static PredefinedGeometry ArrowDownCircle { get; } = new PredefinedGeometry("arrow-down-circle");

        public static PredefinedGeometry ArrowDownLeftCircleFill { get; } = new PredefinedGeometry("arrow-down-left-circle-fill");

        public static PredefinedGeometry ArrowDownLeftCircle { get; } = new PredefinedGeometry("arrow-down-left-circle");

        public static PredefinedGeometry ArrowDownLeftSquareFill { get; } = new PredefinedGeometry("arrow-down-left-square-fill");

        public static PredefinedGeometry ArrowDownLeftSquare { get; } = new PredefinedGeometry("arrow-down-left-square");

        /// <summary>
        /// Multi-direction identifiers such as "arrow-down-left" are plain strings to this class.
        /// It neither splits them nor checks that the direction words make sense, so GeometryId
        /// returns the literal exactly as written.
        /// </summary>
        public static PredefinedGeometry ArrowDownLeft { get; } = new PredefinedGeometry("arrow-down-left");

        public static PredefinedGeometry ArrowDownRightCircleFill { get; } = new PredefinedGeometry("arrow-down-right-circle-fill");

        public static PredefinedGeometry ArrowDownRightCircle { get; } = new PredefinedGeometry("arrow-down-right-circle");

        public static PredefinedGeometry ArrowDownRightSquareFill { get; } = new PredefinedGeometry("arrow-down-right-square-fill");

        public static PredefinedGeometry ArrowDownRightSquare { get; } = new PredefinedGeometry("arrow-down-right-square");

        public static PredefinedGeometry ArrowDownRight { get; } = new PredefinedGeometry("arrow-down-right");

        public static PredefinedGeometry ArrowDownShort { get; } = new PredefinedGeometry("arrow-down-short");

        public static PredefinedGeometry ArrowDownSquareFill { get; } = new PredefinedGeometry("arrow-down-square-fill");

        public static PredefinedGeometry ArrowDownSquare { get; } = new PredefinedGeometry("arrow-down-square");

        public static PredefinedGeometry ArrowDownUp { get; } = new PredefinedGeometry("arrow-down-up");

        public static PredefinedGeometry ArrowDown { get; } = new PredefinedGeometry("arrow-down");

        public static PredefinedGeometry ArrowLeftCircleFill { get; } = new PredefinedGeometry("arrow-left-circle-fill");

        public static PredefinedGeometry ArrowLeftCircle { get; } = new PredefinedGeometry("arrow-left-circle");

        /// <summary>
        /// ArrowLeftRight can be passed wherever an IGeometry is expected without a wrapper,
        /// because the class implements that interface. The receiver gets the shared frozen object,
        /// so it cannot change options on it for other users of the same entry.
        /// </summary>
        public static PredefinedGeometry ArrowLeftRight { get; } = new PredefinedGeometry("arrow-left-right");

        public static PredefinedGeometry ArrowLeftShort { get; } = new PredefinedGeometry("arrow-left-short");

        public static PredefinedGeometry ArrowLeftSquareFill { get; } = new PredefinedGeometry("arrow-left-square-fill");

        public static PredefinedGeometry ArrowLeftSquare { get; } = new PredefinedGeometry("arrow-left-square");

        public static PredefinedGeometry ArrowLeft { get; } = new PredefinedGeometry("arrow-left");

        public static PredefinedGeometry ArrowRepeat { get; } = new PredefinedGeometry("arrow-repeat");

        public static PredefinedGeometry ArrowReturnLeft { get; } = new PredefinedGeometry("arrow-return-left");

        public static PredefinedGeometry ArrowReturnRight { get; } = new PredefinedGeometry("arrow-return-right");

        public static PredefinedGeometry ArrowRightCircleFill { get; } = new PredefinedGeometry("arrow-right-circle-fill");

        public static PredefinedGeometry ArrowRightCircle { get; } = new PredefinedGeometry("arrow-right-circle");

        public static PredefinedGeometry ArrowRightShort { get; } = new PredefinedGeometry("arrow-right-short");

        public static PredefinedGeometry ArrowRightSquareFill { get; } = new PredefinedGeometry("arrow-right-square-fill");

        public static PredefinedGeometry ArrowRightSquare { get; } = new PredefinedGeometry("arrow-right-square");

        /// <summary>
        /// To get a customised arrow-right: cast ArrowRight to IGeometry, call Clone, cast the
        /// result to IModifiableRenderingOptions and set options. The copy still reports
        /// "arrow-right" and 16 by 16, while ArrowRight stays frozen with default options.
        /// </summary>
        public static PredefinedGeometry ArrowRight { get; } = new PredefinedGeometry("arrow-right");

        public static PredefinedGeometry ArrowUpCircleFill { get; } = new PredefinedGeometry("arrow-up-circle-fill");

        public static PredefinedGeometry ArrowUpCircle { get; } = new PredefinedGeometry("arrow-up-circle");

        public static PredefinedGeometry ArrowUpLeftCircleFill { get; } = new PredefinedGeometry("arrow-up-left-circle-fill");

        public static PredefinedGeometry ArrowUpLeftCircle { get; } = new PredefinedGeometry("arrow-up-left-circle");

        public static PredefinedGeometry ArrowUpLeftSquareFill { get; } = new PredefinedGeometry("arrow-up-left-square-fill");

        public static PredefinedGeometry ArrowUpLeftSquare { get; } = new PredefinedGeometry("arrow-up-left-square");

        /// <summary>
        /// Each entry is shared by all code that reads it through a static property. Freezing keeps
        /// one caller's option changes from reaching every other reader of ArrowUpLeft; changes are
        /// possible only on the separate copy that Clone returns.
        /// </summary>
        public static PredefinedGeometry ArrowUpLeft { get; } = new PredefinedGeometry("arrow-up-left");

        public static PredefinedGeometry ArrowUpRightCircleFill { get; } = new PredefinedGeometry("arrow-up-right-circle-fill");

        public static PredefinedGeometry ArrowUpRightCircle { get; } = new PredefinedGeometry("arrow-up-right-circle");

        public static PredefinedGeometry ArrowUpRightSquareFill { get; } = new PredefinedGeometry("arrow-up-right-square-fill");

        public static PredefinedGeometry ArrowUpRightSquare { get; } = new PredefinedGeometry("arrow-up-right-square");

        public static PredefinedGeometry ArrowUpRight { get; } = new PredefinedGeometry("arrow-up-right");

        public static PredefinedGeometry ArrowUpShort { get; } = new PredefinedGeometry("arrow-up-short");

        public static PredefinedGeometry ArrowUpSquareFill { get; } = new PredefinedGeometry("arrow-up-square-fill");

        public static PredefinedGeometry ArrowUpSquare { get; } = new PredefinedGeometry("arrow-up-square");

        public static PredefinedGeometry ArrowUp { get; } = new PredefinedGeometry("arrow-up");

        /// <summary>
        /// Plural and singular first words ("arrows-" here, "arrow-" above) give distinct
        /// identifiers. Only an exact string equals this entry's GeometryId, so
        /// "arrow-angle-contract" would not match it.
        /// </summary>
        public static PredefinedGeometry ArrowsAngleContract { get; } = new PredefinedGeometry("arrows-angle-contract");

        public static PredefinedGeometry ArrowsAngleExpand { get; } = new PredefinedGeometry("arrows-angle-expand");

        public static PredefinedGeometry ArrowsCollapse { get; } = new PredefinedGeometry("arrows-collapse");

        public static PredefinedGeometry ArrowsExpand { get; } = new PredefinedGeometry("arrows-expand");

        public static PredefinedGeometry ArrowsFullscreen { get; } = new PredefinedGeometry("arrows-fullscreen");

        /// <summary>
        /// Even when first reads of ArrowsMove or any other entry happen at the same time, each
        /// property still yields one object. The runtime runs the type's static initialisation
        /// once, and afterwards the get-only properties only hand out the stored references.
        /// </summary>
        public static PredefinedGeometry ArrowsMove { get; } = new PredefinedGeometry("arrows-move");

        public static PredefinedGeometry AspectRatioFill { get; } = new PredefinedGeometry("aspect-ratio-fill");

        public static PredefinedGeometry AspectRatio { get; } = new PredefinedGeometry("aspect-ratio");

        /// <summary>
        /// Like every entry, Asterisk reports IsFrozen true and CanFreeze true from the start.
        /// Calling Freeze on it again only sets the same flag once more and changes nothing
        /// observable.
        /// </summary>
        public static PredefinedGeometry Asterisk { get; } = new PredefinedGeometry("asterisk");

        /// <summary>
        /// A two-letter property whose shown code is just the entry with identifier "at". It
        /// behaves like every other entry: frozen, 16 by 16, options at their defaults.
        /// </summary>
        public static PredefinedGeometry At { get; } = new PredefinedGeometry("at");

        public static PredefinedGeometry AwardFill { get; } = new PredefinedGeometry("award-fill");

        public static PredefinedGeometry Award { get; } = new PredefinedGeometry("award");

        public static PredefinedGeometry Back { get; } = new PredefinedGeometry("back");

        public static PredefinedGeometry BackspaceFill { get; } = new PredefinedGeometry("backspace-fill");

        public static PredefinedGeometry BackspaceReverseFill { get; } = new PredefinedGeometry("backspace-reverse-fill");

        public static PredefinedGeometry BackspaceReverse { get; } = new PredefinedGeometry("backspace-reverse");

        public static PredefinedGeometry Backspace { get; } = new PredefinedGeometry("backspace");

        /// <summary>
        /// Digits mixed with letters again: "badge-4k-fill" becomes Badge4KFill, so the property
        /// capitalises the k that the identifier keeps lower case. Any mapping from property names
        /// back to identifiers has to lower-case every letter and still needs to know where the
        /// hyphens go.
        /// </summary>
        public static PredefinedGeometry Badge4KFill { get; } = new PredefinedGeometry("badge-4k-fill");

        public static PredefinedGeometry Badge4K { get; } = new PredefinedGeometry("badge-4k");

        public static PredefinedGeometry Badge8KFill { get; } = new PredefinedGeometry("badge-8k-fill");

        public static PredefinedGeometry Badge8K { get; } = new PredefinedGeometry("badge-8k");

        public static PredefinedGeometry BadgeAdFill { get; } = new PredefinedGeometry("badge-ad-fill");

        public static PredefinedGeometry BadgeAd { get; } = new PredefinedGeometry("badge-ad");

        public static PredefinedGeometry BadgeCcFill { get; } = new PredefinedGeometry("badge-cc-fill");

        public static PredefinedGeometry BadgeCc { get; } = new PredefinedGeometry("badge-cc");

        public static PredefinedGeometry BadgeHdFill { get; } = new PredefinedGeometry("badge-hd-fill");

        public static PredefinedGeometry BadgeHd { get; } = new PredefinedGeometry("badge-hd");

        public static PredefinedGeometry BadgeTmFill { get; } = new PredefinedGeometry("badge-tm-fill");

        public static PredefinedGeometry BadgeTm { get; } = new PredefinedGeometry("badge-tm");

        public static PredefinedGeometry BadgeVoFill { get; } = new PredefinedGeometry("badge-vo-fill");

        public static PredefinedGeometry BadgeVo { get; } = new PredefinedGeometry("badge-vo");

        public static PredefinedGeometry BagCheckFill { get; } = new PredefinedGeometry("bag-check-fill");

        public static PredefinedGeometry BagCheck { get; } = new PredefinedGeometry("bag-check");

        public static PredefinedGeometry BagDashFill { get; } = new PredefinedGeometry("bag-dash-fill");

        public static PredefinedGeometry BagDash { get; } = new PredefinedGeometry("bag-dash");

        public static PredefinedGeometry BagFill { get; } = new PredefinedGeometry("bag-fill");

        public static PredefinedGeometry BagPlusFill { get; } = new PredefinedGeometry("bag-plus-fill");

        public static PredefinedGeometry BagPlus { get; } = new PredefinedGeometry("bag-plus");

        public static PredefinedGeometry BagXFill { get; } = new PredefinedGeometry("bag-x-fill");

        public static PredefinedGeometry BagX { get; } = new PredefinedGeometry("bag-x");

        /// <summary>
        /// The bare entry comes after its variants (BagCheck, BagFill, BagX and the rest). Base
        /// names are not listed first, and because no initializer depends on another, the position
        /// has no effect.
        /// </summary>
        public static PredefinedGeometry Bag { get; } = new PredefinedGeometry("bag");

        public static PredefinedGeometry BarChartFill { get; } = new PredefinedGeometry("bar-chart-fill");

        public static PredefinedGeometry BarChartLineFill { get; } = new PredefinedGeometry("bar-chart-line-fill");

        public static PredefinedGeometry BarChartLine { get; } = new PredefinedGeometry("bar-chart-line");

        public static PredefinedGeometry BarChartSteps { get; } = new PredefinedGeometry("bar-chart-steps");

        /// <summary>
        /// The bar-chart family mixes endings, such as "bar-chart-line-fill" and "bar-chart-steps".
        /// Only lines written here become entries, so "bar-chart-steps-fill", for instance, has no
        /// instance.
        /// </summary>
        public static PredefinedGeometry BarChart { get; } = new PredefinedGeometry("bar-chart");

        public static PredefinedGeometry BasketFill { get; } = new PredefinedGeometry("basket-fill");

        public static PredefinedGeometry Basket { get; } = new PredefinedGeometry("basket");

        /// <summary>
        /// Here the digit is attached to the word: "basket2-fill". Diagram2Fill further down has
        /// the same property-name shape, but its identifier is "diagram-2-fill". A hyphen before a
        /// digit therefore cannot be inferred from the property name, and the literal is
        /// authoritative.
        /// </summary>
        public static PredefinedGeometry Basket2Fill { get; } = new PredefinedGeometry("basket2-fill");

        public static PredefinedGeometry Basket2 { get; } = new PredefinedGeometry("basket2");

        public static PredefinedGeometry Basket3Fill { get; } = new PredefinedGeometry("basket3-fill");

        public static PredefinedGeometry Basket3 { get; } = new PredefinedGeometry("basket3");

        public static PredefinedGeometry BatteryCharging { get; } = new PredefinedGeometry("battery-charging");

        public static PredefinedGeometry BatteryFull { get; } = new PredefinedGeometry("battery-full");

        public static PredefinedGeometry BatteryHalf { get; } = new PredefinedGeometry("battery-half");

        /// <summary>
        /// Battery, BatteryHalf, BatteryFull and BatteryCharging are four separate objects. The
        /// class stores no level or state, so the only difference between them is the identifier
        /// string each returns.
        /// </summary>
        public static PredefinedGeometry Battery { get; } = new PredefinedGeometry("battery");

        public static PredefinedGeometry BellFill { get; } = new PredefinedGeometry("bell-fill");

        public static PredefinedGeometry Bell { get; } = new PredefinedGeometry("bell");

        public static PredefinedGeometry Bezier { get; } = new PredefinedGeometry("bezier");

        /// <summary>
        /// "bezier2" is a separate identifier from "bezier", not a variant flag. The class stores
        /// it as an opaque string and makes no link between the two objects.
        /// </summary>
        public static PredefinedGeometry Bezier2 { get; } = new PredefinedGeometry("bezier2");

        public static PredefinedGeometry Bicycle { get; } = new PredefinedGeometry("bicycle");

        public static PredefinedGeometry BinocularsFill { get; } = new PredefinedGeometry("binoculars-fill");

        public static PredefinedGeometry Binoculars { get; } = new PredefinedGeometry("binoculars");

        public static PredefinedGeometry BlockquoteLeft { get; } = new PredefinedGeometry("blockquote-left");

        public static PredefinedGeometry BlockquoteRight { get; } = new PredefinedGeometry("blockquote-right");

        public static PredefinedGeometry BookFill { get; } = new PredefinedGeometry("book-fill");

        public static PredefinedGeometry BookHalf { get; } = new PredefinedGeometry("book-half");

        public static PredefinedGeometry Book { get; } = new PredefinedGeometry("book");

        public static PredefinedGeometry BookmarkCheckFill { get; } = new PredefinedGeometry("bookmark-check-fill");

        public static PredefinedGeometry BookmarkCheck { get; } = new PredefinedGeometry("bookmark-check");

        public static PredefinedGeometry BookmarkDashFill { get; } = new PredefinedGeometry("bookmark-dash-fill");

        public static PredefinedGeometry BookmarkDash { get; } = new PredefinedGeometry("bookmark-dash");

        public static PredefinedGeometry BookmarkFill { get; } = new PredefinedGeometry("bookmark-fill");

        public static PredefinedGeometry BookmarkHeartFill { get; } = new PredefinedGeometry("bookmark-heart-fill");

        public static PredefinedGeometry BookmarkHeart { get; } = new PredefinedGeometry("bookmark-heart");

        public static PredefinedGeometry BookmarkPlusFill { get; } = new PredefinedGeometry("bookmark-plus-fill");

        public static PredefinedGeometry BookmarkPlus { get; } = new PredefinedGeometry("bookmark-plus");

        public static PredefinedGeometry BookmarkStarFill { get; } = new PredefinedGeometry("bookmark-star-fill");

        public static PredefinedGeometry BookmarkStar { get; } = new PredefinedGeometry("bookmark-star");

        public static PredefinedGeometry BookmarkXFill { get; } = new PredefinedGeometry("bookmark-x-fill");

        public static PredefinedGeometry BookmarkX { get; } = new PredefinedGeometry("bookmark-x");

        public static PredefinedGeometry Bookmark { get; } = new PredefinedGeometry("bookmark");

        public static PredefinedGeometry BookmarksFill { get; } = new PredefinedGeometry("bookmarks-fill");

        /// <summary>
        /// Singular "bookmark" and plural "bookmarks" are distinct identifiers held by distinct
        /// objects. The class has no lookup from an identifier string to an entry, so a caller
        /// picks between them by property.
        /// </summary>
        public static PredefinedGeometry Bookmarks { get; } = new PredefinedGeometry("bookmarks");

        public static PredefinedGeometry Bookshelf { get; } = new PredefinedGeometry("bookshelf");

        public static PredefinedGeometry BootstrapFill { get; } = new PredefinedGeometry("bootstrap-fill");

        public static PredefinedGeometry BootstrapReboot { get; } = new PredefinedGeometry("bootstrap-reboot");

        public static PredefinedGeometry Bootstrap { get; } = new PredefinedGeometry("bootstrap");

        public static PredefinedGeometry BorderStyle { get; } = new PredefinedGeometry("border-style");

        public static PredefinedGeometry BorderWidth { get; } = new PredefinedGeometry("border-width");

        public static PredefinedGeometry BoundingBoxCircles { get; } = new PredefinedGeometry("bounding-box-circles");

        /// <summary>
        /// BoundingBox's rendering options, read through IRenderingOptions, are the defaults, as
        /// for every static entry. Options are writable only before Freeze, and these entries are
        /// frozen from construction.
        /// </summary>
        public static PredefinedGeometry BoundingBox { get; } = new PredefinedGeometry("bounding-box");

        public static PredefinedGeometry BoxArrowDownLeft { get; } = new PredefinedGeometry("box-arrow-down-left");

        public static PredefinedGeometry BoxArrowDownRight { get; } = new PredefinedGeometry("box-arrow-down-right");

        public static PredefinedGeometry BoxArrowDown { get; } = new PredefinedGeometry("box-arrow-down");

        public static PredefinedGeometry BoxArrowInDownLeft { get; } = new PredefinedGeometry("box-arrow-in-down-left");

        public static PredefinedGeometry BoxArrowInDownRight { get; } = new PredefinedGeometry("box-arrow-in-down-right");

        public static PredefinedGeometry BoxArrowInDown { get; } = new PredefinedGeometry("box-arrow-in-down");

        public static PredefinedGeometry BoxArrowInLeft { get; } = new PredefinedGeometry("box-arrow-in-left");

        public static PredefinedGeometry BoxArrowInRight { get; } = new PredefinedGeometry("box-arrow-in-right");

        public static PredefinedGeometry BoxArrowInUpLeft { get; } = new PredefinedGeometry("box-arrow-in-up-left");

        public static PredefinedGeometry BoxArrowInUpRight { get; } = new PredefinedGeometry("box-arrow-in-up-right");

        public static PredefinedGeometry BoxArrowInUp { get; } = new PredefinedGeometry("box-arrow-in-up");

        public static PredefinedGeometry BoxArrowLeft { get; } = new PredefinedGeometry("box-arrow-left");

        public static PredefinedGeometry BoxArrowRight { get; } = new PredefinedGeometry("box-arrow-right");

        public static PredefinedGeometry BoxArrowUpLeft { get; } = new PredefinedGeometry("box-arrow-up-left");

        public static PredefinedGeometry BoxArrowUpRight { get; } = new PredefinedGeometry("box-arrow-up-right");

        public static PredefinedGeometry BoxArrowUp { get; } = new PredefinedGeometry("box-arrow-up");

        public static PredefinedGeometry BoxSeam { get; } = new PredefinedGeometry("box-seam");

        public static PredefinedGeometry Box { get; } = new PredefinedGeometry("box");

        public static PredefinedGeometry Braces { get; } = new PredefinedGeometry("braces");

        public static PredefinedGeometry Bricks { get; } = new PredefinedGeometry("bricks");

        public static PredefinedGeometry BriefcaseFill { get; } = new PredefinedGeometry("briefcase-fill");

        public static PredefinedGeometry Briefcase { get; } = new PredefinedGeometry("briefcase");

        public static PredefinedGeometry BrightnessAltHighFill { get; } = new PredefinedGeometry("brightness-alt-high-fill");

        public static PredefinedGeometry BrightnessAltHigh { get; } = new PredefinedGeometry("brightness-alt-high");

        public static PredefinedGeometry BrightnessAltLowFill { get; } = new PredefinedGeometry("brightness-alt-low-fill");

        public static PredefinedGeometry BrightnessAltLow { get; } = new PredefinedGeometry("brightness-alt-low");

        public static PredefinedGeometry BrightnessHighFill { get; } = new PredefinedGeometry("brightness-high-fill");

        public static PredefinedGeometry BrightnessHigh { get; } = new PredefinedGeometry("brightness-high");

        public static PredefinedGeometry BrightnessLowFill { get; } = new PredefinedGeometry("brightness-low-fill");

        public static PredefinedGeometry BrightnessLow { get; } = new PredefinedGeometry("brightness-low");

        public static PredefinedGeometry BroadcastPin { get; } = new PredefinedGeometry("broadcast-pin");

        public static PredefinedGeometry Broadcast { get; } = new PredefinedGeometry("broadcast");

        public static PredefinedGeometry BrushFill { get; } = new PredefinedGeometry("brush-fill");

        /// <summary>
        /// This property has the same name as the Brush alias for System.Drawing.Brush at the top.
        /// Type positions such as Maybe&lt;Brush&gt; in the fields and interface members still
        /// resolve to the drawing type, because type-name lookup skips properties. Inside this
        /// class, however, an expression that uses Brush as a value gets this static entry, not
        /// anything from System.Drawing.
        /// </summary>
        public static PredefinedGeometry Brush { get; } = new PredefinedGeometry("brush");

        public static PredefinedGeometry BucketFill { get; } = new PredefinedGeometry("bucket-fill");

        public static PredefinedGeometry Bucket { get; } = new PredefinedGeometry("bucket");

        public static PredefinedGeometry BugFill { get; } = new PredefinedGeometry("bug-fill");

        public static PredefinedGeometry Bug { get; } = new PredefinedGeometry("bug");

        public static PredefinedGeometry Building { get; } = new PredefinedGeometry("building");

        /// <summary>
        /// Reading IGeometry.Width on Bullseye gives a Maybe&lt;double&gt; holding 16 each time.
        /// The value comes from the expression body on every read rather than from storage, so
        /// nothing per instance can change it.
        /// </summary>
        public static PredefinedGeometry Bullseye { get; } = new PredefinedGeometry("bullseye");

        public static PredefinedGeometry CalculatorFill { get; } = new PredefinedGeometry("calculator-fill");

        public static PredefinedGeometry Calculator { get; } = new PredefinedGeometry("calculator");

        public static PredefinedGeometry CalendarCheckFill { get; } = new PredefinedGeometry("calendar-check-fill");

        public static PredefinedGeometry CalendarCheck { get; } = new PredefinedGeometry("calendar-check");

        public static PredefinedGeometry CalendarDateFill { get; } = new PredefinedGeometry("calendar-date-fill");

        public static PredefinedGeometry CalendarDate { get; } = new PredefinedGeometry("calendar-date");

        public static PredefinedGeometry CalendarDayFill { get; } = new PredefinedGeometry("calendar-day-fill");

        public static PredefinedGeometry CalendarDay { get; } = new PredefinedGeometry("calendar-day");

        public static PredefinedGeometry CalendarEventFill { get; } = new PredefinedGeometry("calendar-event-fill");

        public static PredefinedGeometry CalendarEvent { get; } = new PredefinedGeometry("calendar-event");

        public static PredefinedGeometry CalendarFill { get; } = new PredefinedGeometry("calendar-fill");

        public static PredefinedGeometry CalendarMinusFill { get; } = new PredefinedGeometry("calendar-minus-fill");

        public static PredefinedGeometry CalendarMinus { get; } = new PredefinedGeometry("calendar-minus");

        public static PredefinedGeometry CalendarMonthFill { get; } = new PredefinedGeometry("calendar-month-fill");

        public static PredefinedGeometry CalendarMonth { get; } = new PredefinedGeometry("calendar-month");

        public static PredefinedGeometry CalendarPlusFill { get; } = new PredefinedGeometry("calendar-plus-fill");

        public static PredefinedGeometry CalendarPlus { get; } = new PredefinedGeometry("calendar-plus");

        public static PredefinedGeometry CalendarRangeFill { get; } = new PredefinedGeometry("calendar-range-fill");

        public static PredefinedGeometry CalendarRange { get; } = new PredefinedGeometry("calendar-range");

        public static PredefinedGeometry CalendarWeekFill { get; } = new PredefinedGeometry("calendar-week-fill");

        public static PredefinedGeometry CalendarWeek { get; } = new PredefinedGeometry("calendar-week");

        public static PredefinedGeometry CalendarXFill { get; } = new PredefinedGeometry("calendar-x-fill");

        public static PredefinedGeometry CalendarX { get; } = new PredefinedGeometry("calendar-x");

        /// <summary>
        /// Calendar, Calendar2, Calendar3 and Calendar4 have unrelated identifiers ("calendar",
        /// "calendar2" and so on), and each is its own frozen instance. The numbered series carry
        /// different sets of variants; for example, there is no "calendar4-fill" entry.
        /// </summary>
        public static PredefinedGeometry Calendar { get; } = new PredefinedGeometry("calendar");

        public static PredefinedGeometry Calendar2CheckFill { get; } = new PredefinedGeometry("calendar2-check-fill");

        public static PredefinedGeometry Calendar2Check { get; } = new PredefinedGeometry("calendar2-check");

        public static PredefinedGeometry Calendar2DateFill { get; } = new PredefinedGeometry("calendar2-date-fill");

        public static PredefinedGeometry Calendar2Date { get; } = new PredefinedGeometry("calendar2-date");

        public static PredefinedGeometry Calendar2DayFill { get; } = new PredefinedGeometry("calendar2-day-fill");

        public static PredefinedGeometry Calendar2Day { get; } = new PredefinedGeometry("calendar2-day");

        public static PredefinedGeometry Calendar2EventFill { get; } = new PredefinedGeometry("calendar2-event-fill");

        public static PredefinedGeometry Calendar2Event { get; } = new PredefinedGeometry("calendar2-event");

        public static PredefinedGeometry Calendar2Fill { get; } = new PredefinedGeometry("calendar2-fill");

        public static PredefinedGeometry Calendar2MinusFill { get; } = new PredefinedGeometry("calendar2-minus-fill");

        public static PredefinedGeometry Calendar2Minus { get; } = new PredefinedGeometry("calendar2-minus");

        public static PredefinedGeometry Calendar2MonthFill { get; } = new PredefinedGeometry("calendar2-month-fill");

        public static PredefinedGeometry Calendar2Month { get; } = new PredefinedGeometry("calendar2-month");

        public static PredefinedGeometry Calendar2PlusFill { get; } = new PredefinedGeometry("calendar2-plus-fill");

        public static PredefinedGeometry Calendar2Plus { get; } = new PredefinedGeometry("calendar2-plus");

        public static PredefinedGeometry Calendar2RangeFill { get; } = new PredefinedGeometry("calendar2-range-fill");

        public static PredefinedGeometry Calendar2Range { get; } = new PredefinedGeometry("calendar2-range");

        public static PredefinedGeometry Calendar2WeekFill { get; } = new PredefinedGeometry("calendar2-week-fill");

        public static PredefinedGeometry Calendar2Week { get; } = new PredefinedGeometry("calendar2-week");

        public static PredefinedGeometry Calendar2XFill { get; } = new PredefinedGeometry("calendar2-x-fill");

        public static PredefinedGeometry Calendar2X { get; } = new PredefinedGeometry("calendar2-x");

        public static PredefinedGeometry Calendar2 { get; } = new PredefinedGeometry("calendar2");

        public static PredefinedGeometry Calendar3EventFill { get; } = new PredefinedGeometry("calendar3-event-fill");

        public static PredefinedGeometry Calendar3Event { get; } = new PredefinedGeometry("calendar3-event");

        public static PredefinedGeometry Calendar3Fill { get; } = new PredefinedGeometry("calendar3-fill");

        public static PredefinedGeometry Calendar3RangeFill { get; } = new PredefinedGeometry("calendar3-range-fill");

        public static PredefinedGeometry Calendar3Range { get; } = new PredefinedGeometry("calendar3-range");

        public static PredefinedGeometry Calendar3WeekFill { get; } = new PredefinedGeometry("calendar3-week-fill");

        public static PredefinedGeometry Calendar3Week { get; } = new PredefinedGeometry("calendar3-week");

        public static PredefinedGeometry Calendar3 { get; } = new PredefinedGeometry("calendar3");

        public static PredefinedGeometry Calendar4Event { get; } = new PredefinedGeometry("calendar4-event");

        public static PredefinedGeometry Calendar4Range { get; } = new PredefinedGeometry("calendar4-range");

        public static PredefinedGeometry Calendar4Week { get; } = new PredefinedGeometry("calendar4-week");

        public static PredefinedGeometry Calendar4 { get; } = new PredefinedGeometry("calendar4");

        public static PredefinedGeometry CameraFill { get; } = new PredefinedGeometry("camera-fill");

        public static PredefinedGeometry CameraReelsFill { get; } = new PredefinedGeometry("camera-reels-fill");

        public static PredefinedGeometry CameraReels { get; } = new PredefinedGeometry("camera-reels");

        public static PredefinedGeometry CameraVideoFill { get; } = new PredefinedGeometry("camera-video-fill");

        public static PredefinedGeometry CameraVideoOffFill { get; } = new PredefinedGeometry("camera-video-off-fill");

        public static PredefinedGeometry CameraVideoOff { get; } = new PredefinedGeometry("camera-video-off");

        public static PredefinedGeometry CameraVideo { get; } = new PredefinedGeometry("camera-video");

        /// <summary>
        /// Camera and Camera2 are separate objects with no link between them. Camera2's identifier,
        /// "camera2", has no hyphen before the digit.
        /// </summary>
        public static PredefinedGeometry Camera { get; } = new PredefinedGeometry("camera");

        public static PredefinedGeometry Camera2 { get; } = new PredefinedGeometry("camera2");

        public static PredefinedGeometry CapslockFill { get; } = new PredefinedGeometry("capslock-fill");

        public static PredefinedGeometry Capslock { get; } = new PredefinedGeometry("capslock");

        public static PredefinedGeometry CardChecklist { get; } = new PredefinedGeometry("card-checklist");

        public static PredefinedGeometry CardHeading { get; } = new PredefinedGeometry("card-heading");

        public static PredefinedGeometry CardImage { get; } = new PredefinedGeometry("card-image");

        public static PredefinedGeometry CardList { get; } = new PredefinedGeometry("card-list");

        public static PredefinedGeometry CardText { get; } = new PredefinedGeometry("card-text");

        public static PredefinedGeometry CaretDownFill { get; } = new PredefinedGeometry("caret-down-fill");

        public static PredefinedGeometry CaretDownSquareFill { get; } = new PredefinedGeometry("caret-down-square-fill");

        public static PredefinedGeometry CaretDownSquare { get; } = new PredefinedGeometry("caret-down-square");

        public static PredefinedGeometry CaretDown { get; } = new PredefinedGeometry("caret-down");

        public static PredefinedGeometry CaretLeftFill { get; } = new PredefinedGeometry("caret-left-fill");

        public static PredefinedGeometry CaretLeftSquareFill { get; } = new PredefinedGeometry("caret-left-square-fill");

        public static PredefinedGeometry CaretLeftSquare { get; } = new PredefinedGeometry("caret-left-square");

        public static PredefinedGeometry CaretLeft { get; } = new PredefinedGeometry("caret-left");

        public static PredefinedGeometry CaretRightFill { get; } = new PredefinedGeometry("caret-right-fill");

        public static PredefinedGeometry CaretRightSquareFill { get; } = new PredefinedGeometry("caret-right-square-fill");

        public static PredefinedGeometry CaretRightSquare { get; } = new PredefinedGeometry("caret-right-square");

        public static PredefinedGeometry CaretRight { get; } = new PredefinedGeometry("caret-right");

        public static PredefinedGeometry CaretUpFill { get; } = new PredefinedGeometry("caret-up-fill");

        public static PredefinedGeometry CaretUpSquareFill { get; } = new PredefinedGeometry("caret-up-square-fill");

        public static PredefinedGeometry CaretUpSquare { get; } = new PredefinedGeometry("caret-up-square");

        /// <summary>
        /// Each of the four caret directions has "-fill", "-square" and "-square-fill" forms here.
        /// Each form is its own literal and object, and nothing derives one from another at run
        /// time.
        /// </summary>
        public static PredefinedGeometry CaretUp { get; } = new PredefinedGeometry("caret-up");

        public static PredefinedGeometry CartCheckFill { get; } = new PredefinedGeometry("cart-check-fill");

        public static PredefinedGeometry CartCheck { get; } = new PredefinedGeometry("cart-check");

        public static PredefinedGeometry CartDashFill { get; } = new PredefinedGeometry("cart-dash-fill");

        public static PredefinedGeometry CartDash { get; } = new PredefinedGeometry("cart-dash");

        public static PredefinedGeometry CartFill { get; } = new PredefinedGeometry("cart-fill");

        public static PredefinedGeometry CartPlusFill { get; } = new PredefinedGeometry("cart-plus-fill");

        public static PredefinedGeometry CartPlus { get; } = new PredefinedGeometry("cart-plus");

        public static PredefinedGeometry CartXFill { get; } = new PredefinedGeometry("cart-x-fill");

        public static PredefinedGeometry CartX { get; } = new PredefinedGeometry("cart-x");

        /// <summary>
        /// Cart2, Cart3 and Cart4 below exist only as bare identifiers; none of them has a "-fill"
        /// or other variant in this list.
        /// </summary>
        public static PredefinedGeometry Cart { get; } = new PredefinedGeometry("cart");

        public static PredefinedGeometry Cart2 { get; } = new PredefinedGeometry("cart2");

        public static PredefinedGeometry Cart3 { get; } = new PredefinedGeometry("cart3");

        public static PredefinedGeometry Cart4 { get; } = new PredefinedGeometry("cart4");

        public static PredefinedGeometry CashStack { get; } = new PredefinedGeometry("cash-stack");

        public static PredefinedGeometry Cash { get; } = new PredefinedGeometry("cash");

        public static PredefinedGeometry Cast { get; } = new PredefinedGeometry("cast");

        public static PredefinedGeometry ChatDotsFill { get; } = new PredefinedGeometry("chat-dots-fill");

        public static PredefinedGeometry ChatDots { get; } = new PredefinedGeometry("chat-dots");

        public static PredefinedGeometry ChatFill { get; } = new PredefinedGeometry("chat-fill");

        public static PredefinedGeometry ChatLeftDotsFill { get; } = new PredefinedGeometry("chat-left-dots-fill");

        public static PredefinedGeometry ChatLeftDots { get; } = new PredefinedGeometry("chat-left-dots");

        public static PredefinedGeometry ChatLeftFill { get; } = new PredefinedGeometry("chat-left-fill");

        public static PredefinedGeometry ChatLeftQuoteFill { get; } = new PredefinedGeometry("chat-left-quote-fill");

        public static PredefinedGeometry ChatLeftQuote { get; } = new PredefinedGeometry("chat-left-quote");

        public static PredefinedGeometry ChatLeftTextFill { get; } = new PredefinedGeometry("chat-left-text-fill");

        public static PredefinedGeometry ChatLeftText { get; } = new PredefinedGeometry("chat-left-text");

        public static PredefinedGeometry ChatLeft { get; } = new PredefinedGeometry("chat-left");

        public static PredefinedGeometry ChatQuoteFill { get; } = new PredefinedGeometry("chat-quote-fill");

        public static PredefinedGeometry ChatQuote { get; } = new PredefinedGeometry("chat-quote");

        public static PredefinedGeometry ChatRightDotsFill { get; } = new PredefinedGeometry("chat-right-dots-fill");

        public static PredefinedGeometry ChatRightDots { get; } = new PredefinedGeometry("chat-right-dots");

        public static PredefinedGeometry ChatRightFill { get; } = new PredefinedGeometry("chat-right-fill");

        public static PredefinedGeometry ChatRightQuoteFill { get; } = new PredefinedGeometry("chat-right-quote-fill");

        public static PredefinedGeometry ChatRightQuote { get; } = new PredefinedGeometry("chat-right-quote");

        public static PredefinedGeometry ChatRightTextFill { get; } = new PredefinedGeometry("chat-right-text-fill");

        public static PredefinedGeometry ChatRightText { get; } = new PredefinedGeometry("chat-right-text");

        public static PredefinedGeometry ChatRight { get; } = new PredefinedGeometry("chat-right");

        public static PredefinedGeometry ChatSquareDotsFill { get; } = new PredefinedGeometry("chat-square-dots-fill");

        public static PredefinedGeometry ChatSquareDots { get; } = new PredefinedGeometry("chat-square-dots");

        public static PredefinedGeometry ChatSquareFill { get; } = new PredefinedGeometry("chat-square-fill");

        public static PredefinedGeometry ChatSquareQuoteFill { get; } = new PredefinedGeometry("chat-square-quote-fill");

        public static PredefinedGeometry ChatSquareQuote { get; } = new PredefinedGeometry("chat-square-quote");

        public static PredefinedGeometry ChatSquareTextFill { get; } = new PredefinedGeometry("chat-square-text-fill");

        public static PredefinedGeometry ChatSquareText { get; } = new PredefinedGeometry("chat-square-text");

        public static PredefinedGeometry ChatSquare { get; } = new PredefinedGeometry("chat-square");

        public static PredefinedGeometry ChatTextFill { get; } = new PredefinedGeometry("chat-text-fill");

        public static PredefinedGeometry ChatText { get; } = new PredefinedGeometry("chat-text");

        /// <summary>
        /// Chat is the bare form, listed after its many variants. Reading Chat and then ChatFill
        /// returns two different objects. A clone of Chat still reports "chat", never a variant,
        /// because Clone copies GeometryId verbatim.
        /// </summary>
        public static PredefinedGeometry Chat { get; } = new PredefinedGeometry("chat");

        public static PredefinedGeometry CheckAll { get; } = new PredefinedGeometry("check-all");

        public static PredefinedGeometry CheckCircleFill { get; } = new PredefinedGeometry("check-circle-fill");

        public static PredefinedGeometry CheckCircle { get; } = new PredefinedGeometry("check-circle");

        public static PredefinedGeometry CheckSquareFill { get; } = new PredefinedGeometry("check-square-fill");

        public static PredefinedGeometry CheckSquare { get; } = new PredefinedGeometry("check-square");

        public static PredefinedGeometry Check { get; } = new PredefinedGeometry("check");

        public static PredefinedGeometry Check2All { get; } = new PredefinedGeometry("check2-all");

        public static PredefinedGeometry Check2Circle { get; } = new PredefinedGeometry("check2-circle");

        public static PredefinedGeometry Check2Square { get; } = new PredefinedGeometry("check2-square");

        /// <summary>
        /// Check2 and a clone of it return the same GeometryId, "check2", but IFreezable.IsFrozen
        /// is true on the entry and false on the clone. Apart from reference identity, the frozen
        /// state and any options set on the clone are the only differences between them.
        /// </summary>
        public static PredefinedGeometry Check2 { get; } = new PredefinedGeometry("check2");

        public static PredefinedGeometry ChevronBarContract { get; } = new PredefinedGeometry("chevron-bar-contract");

        public static PredefinedGeometry ChevronBarDown { get; } = new PredefinedGeometry("chevron-bar-down");

        public static PredefinedGeometry ChevronBarExpand { get; } = new PredefinedGeometry("chevron-bar-expand");

        public static PredefinedGeometry ChevronBarLeft { get; } = new PredefinedGeometry("chevron-bar-left");

        public static PredefinedGeometry ChevronBarRight { get; } = new PredefinedGeometry("chevron-bar-right");

        public static PredefinedGeometry ChevronBarUp { get; } = new PredefinedGeometry("chevron-bar-up");

        public static PredefinedGeometry ChevronCompactDown { get; } = new PredefinedGeometry("chevron-compact-down");

        public static PredefinedGeometry ChevronCompactLeft { get; } = new PredefinedGeometry("chevron-compact-left");

        public static PredefinedGeometry ChevronCompactRight { get; } = new PredefinedGeometry("chevron-compact-right");

        public static PredefinedGeometry ChevronCompactUp { get; } = new PredefinedGeometry("chevron-compact-up");

        public static PredefinedGeometry ChevronContract { get; } = new PredefinedGeometry("chevron-contract");

        public static PredefinedGeometry ChevronDoubleDown { get; } = new PredefinedGeometry("chevron-double-down");

        public static PredefinedGeometry ChevronDoubleLeft { get; } = new PredefinedGeometry("chevron-double-left");

        public static PredefinedGeometry ChevronDoubleRight { get; } = new PredefinedGeometry("chevron-double-right");

        public static PredefinedGeometry ChevronDoubleUp { get; } = new PredefinedGeometry("chevron-double-up");

        public static PredefinedGeometry ChevronDown { get; } = new PredefinedGeometry("chevron-down");

        public static PredefinedGeometry ChevronExpand { get; } = new PredefinedGeometry("chevron-expand");

        public static PredefinedGeometry ChevronLeft { get; } = new PredefinedGeometry("chevron-left");

        public static PredefinedGeometry ChevronRight { get; } = new PredefinedGeometry("chevron-right");

        public static PredefinedGeometry ChevronUp { get; } = new PredefinedGeometry("chevron-up");

        public static PredefinedGeometry CircleFill { get; } = new PredefinedGeometry("circle-fill");

        public static PredefinedGeometry CircleHalf { get; } = new PredefinedGeometry("circle-half");

        public static PredefinedGeometry CircleSquare { get; } = new PredefinedGeometry("circle-square");

        /// <summary>
        /// A consumer reading IGeometry.Width and Height of Circle gets 16 and 16. It gets the same
        /// from CircleHalf or any clone, because the values are literals and are not derived from
        /// the identifier.
        /// </summary>
        public static PredefinedGeometry Circle { get; } = new PredefinedGeometry("circle");

        public static PredefinedGeometry ClipboardCheck { get; } = new PredefinedGeometry("clipboard-check");

        public static PredefinedGeometry ClipboardData { get; } = new PredefinedGeometry("clipboard-data");

        public static PredefinedGeometry ClipboardMinus { get; } = new PredefinedGeometry("clipboard-minus");

        public static PredefinedGeometry ClipboardPlus { get; } = new PredefinedGeometry("clipboard-plus");

        public static PredefinedGeometry ClipboardX { get; } = new PredefinedGeometry("clipboard-x");

        public static PredefinedGeometry Clipboard { get; } = new PredefinedGeometry("clipboard");

        public static PredefinedGeometry ClockFill { get; } = new PredefinedGeometry("clock-fill");

        public static PredefinedGeometry ClockHistory { get; } = new PredefinedGeometry("clock-history");

        /// <summary>
        /// Clock, ClockFill and ClockHistory are independent frozen entries. Cloning ClockFill and
        /// setting the copy's Fill produces a copy still named "clock-fill"; setting an option
        /// never changes which identifier the copy carries.
        /// </summary>
        public static PredefinedGeometry Clock { get; } = new PredefinedGeometry("clock");

        public static PredefinedGeometry CloudArrowDownFill { get; } = new PredefinedGeometry("cloud-arrow-down-fill");

        public static PredefinedGeometry CloudArrowDown { get; } = new PredefinedGeometry("cloud-arrow-down");

        public static PredefinedGeometry CloudArrowUpFill { get; } = new PredefinedGeometry("cloud-arrow-up-fill");

        public static PredefinedGeometry CloudArrowUp { get; } = new PredefinedGeometry("cloud-arrow-up");

        public static PredefinedGeometry CloudCheckFill { get; } = new PredefinedGeometry("cloud-check-fill");

        public static PredefinedGeometry CloudCheck { get; } = new PredefinedGeometry("cloud-check");

        public static PredefinedGeometry CloudDownloadFill { get; } = new PredefinedGeometry("cloud-download-fill");

        public static PredefinedGeometry CloudDownload { get; } = new PredefinedGeometry("cloud-download");

        public static PredefinedGeometry CloudFill { get; } = new PredefinedGeometry("cloud-fill");

        public static PredefinedGeometry CloudMinusFill { get; } = new PredefinedGeometry("cloud-minus-fill");

        public static PredefinedGeometry CloudMinus { get; } = new PredefinedGeometry("cloud-minus");

        public static PredefinedGeometry CloudPlusFill { get; } = new PredefinedGeometry("cloud-plus-fill");

        public static PredefinedGeometry CloudPlus { get; } = new PredefinedGeometry("cloud-plus");

        public static PredefinedGeometry CloudSlashFill { get; } = new PredefinedGeometry("cloud-slash-fill");

        public static PredefinedGeometry CloudSlash { get; } = new PredefinedGeometry("cloud-slash");

        public static PredefinedGeometry CloudUploadFill { get; } = new PredefinedGeometry("cloud-upload-fill");

        public static PredefinedGeometry CloudUpload { get; } = new PredefinedGeometry("cloud-upload");

        public static PredefinedGeometry Cloud { get; } = new PredefinedGeometry("cloud");

        public static PredefinedGeometry CodeSlash { get; } = new PredefinedGeometry("code-slash");

        public static PredefinedGeometry CodeSquare { get; } = new PredefinedGeometry("code-square");

        public static PredefinedGeometry Code { get; } = new PredefinedGeometry("code");

        public static PredefinedGeometry CollectionFill { get; } = new PredefinedGeometry("collection-fill");

        public static PredefinedGeometry CollectionPlayFill { get; } = new PredefinedGeometry("collection-play-fill");

        public static PredefinedGeometry CollectionPlay { get; } = new PredefinedGeometry("collection-play");

        public static PredefinedGeometry Collection { get; } = new PredefinedGeometry("collection");

        public static PredefinedGeometry ColumnsGap { get; } = new PredefinedGeometry("columns-gap");

        public static PredefinedGeometry Columns { get; } = new PredefinedGeometry("columns");

        public static PredefinedGeometry Command { get; } = new PredefinedGeometry("command");

        public static PredefinedGeometry CompassFill { get; } = new PredefinedGeometry("compass-fill");

        public static PredefinedGeometry Compass { get; } = new PredefinedGeometry("compass");

        public static PredefinedGeometry ConeStriped { get; } = new PredefinedGeometry("cone-striped");

        public static PredefinedGeometry Cone { get; } = new PredefinedGeometry("cone");

        public static PredefinedGeometry Controller { get; } = new PredefinedGeometry("controller");

        public static PredefinedGeometry CpuFill { get; } = new PredefinedGeometry("cpu-fill");

        public static PredefinedGeometry Cpu { get; } = new PredefinedGeometry("cpu");

        /// <summary>
        /// "credit-card-2-back-fill" puts the 2 in its own hyphen segment, unlike "calendar2-..."
        /// above. Both property names read the same way, which is why the identifier literal has to
        /// be copied exactly when a new line is modelled on this one.
        /// </summary>
        public static PredefinedGeometry CreditCard2BackFill { get; } = new PredefinedGeometry("credit-card-2-back-fill");

        public static PredefinedGeometry CreditCard2Back { get; } = new PredefinedGeometry("credit-card-2-back");

        public static PredefinedGeometry CreditCard2FrontFill { get; } = new PredefinedGeometry("credit-card-2-front-fill");

        public static PredefinedGeometry CreditCard2Front { get; } = new PredefinedGeometry("credit-card-2-front");

        public static PredefinedGeometry CreditCardFill { get; } = new PredefinedGeometry("credit-card-fill");

        public static PredefinedGeometry CreditCard { get; } = new PredefinedGeometry("credit-card");

        public static PredefinedGeometry Crop { get; } = new PredefinedGeometry("crop");

        public static PredefinedGeometry CupFill { get; } = new PredefinedGeometry("cup-fill");

        public static PredefinedGeometry CupStraw { get; } = new PredefinedGeometry("cup-straw");

        public static PredefinedGeometry Cup { get; } = new PredefinedGeometry("cup");

        public static PredefinedGeometry CursorFill { get; } = new PredefinedGeometry("cursor-fill");

        public static PredefinedGeometry CursorText { get; } = new PredefinedGeometry("cursor-text");

        public static PredefinedGeometry Cursor { get; } = new PredefinedGeometry("cursor");

        public static PredefinedGeometry DashCircleFill { get; } = new PredefinedGeometry("dash-circle-fill");

        public static PredefinedGeometry DashCircle { get; } = new PredefinedGeometry("dash-circle");

        public static PredefinedGeometry DashSquareFill { get; } = new PredefinedGeometry("dash-square-fill");

        public static PredefinedGeometry DashSquare { get; } = new PredefinedGeometry("dash-square");

        public static PredefinedGeometry Dash { get; } = new PredefinedGeometry("dash");

        public static PredefinedGeometry Diagram2Fill { get; } = new PredefinedGeometry("diagram-2-fill");

        public static PredefinedGeometry Diagram2 { get; } = new PredefinedGeometry("diagram-2");

        public static PredefinedGeometry Diagram3Fill { get; } = new PredefinedGeometry("diagram-3-fill");

        public static PredefinedGeometry Diagram3 { get; } = new PredefinedGeometry("diagram-3");

        public static PredefinedGeometry DiamondFill { get; } = new PredefinedGeometry("diamond-fill");

        public static PredefinedGeometry DiamondHalf { get; } = new PredefinedGeometry("diamond-half");

        /// <summary>
        /// Diamond, DiamondHalf and DiamondFill differ only in identifier. A "-half" ending has no
        /// effect on Width, Height or options, which are the same for every entry.
        /// </summary>
        public static PredefinedGeometry Diamond { get; } = new PredefinedGeometry("diamond");

        /// <summary>
        /// The six dice entries each use "dice-N", with the digit as its own segment, from "dice-1"
        /// to "dice-6", and each has a "-fill" partner. Each is a separate frozen object built from
        /// its own literal.
        /// </summary>
        public static PredefinedGeometry Dice1Fill { get; } = new PredefinedGeometry("dice-1-fill");

        public static PredefinedGeometry Dice1 { get; } = new PredefinedGeometry("dice-1");

        public static PredefinedGeometry Dice2Fill { get; } = new PredefinedGeometry("dice-2-fill");

        public static PredefinedGeometry Dice2 { get; } = new PredefinedGeometry("dice-2");

        public static PredefinedGeometry Dice3Fill { get; } = new PredefinedGeometry("dice-3-fill");

        public static PredefinedGeometry Dice3 { get; } = new PredefinedGeometry("dice-3");

        public static PredefinedGeometry Dice4Fill { get; } = new PredefinedGeometry("dice-4-fill");

        public static PredefinedGeometry Dice4 { get; } = new PredefinedGeometry("dice-4");

        public static PredefinedGeometry Dice5Fill { get; } = new PredefinedGeometry("dice-5-fill");

        public static PredefinedGeometry Dice5 { get; } = new PredefinedGeometry("dice-5");

        public static PredefinedGeometry Dice6Fill { get; } = new PredefinedGeometry("dice-6-fill");

        public static PredefinedGeometry Dice6 { get; } = new PredefinedGeometry("dice-6");

        public static PredefinedGeometry DisplayFill { get; } = new PredefinedGeometry("display-fill");

        public static PredefinedGeometry Display { get; } = new PredefinedGeometry("display");

        public static PredefinedGeometry DistributeHorizontal { get; } = new PredefinedGeometry("distribute-horizontal");

        public static PredefinedGeometry DistributeVertical { get; } = new PredefinedGeometry("distribute-vertical");

        public static PredefinedGeometry DoorClosedFill { get; } = new PredefinedGeometry("door-closed-fill");

        public static PredefinedGeometry DoorClosed { get; } = new PredefinedGeometry("door-closed");

        public static PredefinedGeometry DoorOpenFill { get; } = new PredefinedGeometry("door-open-fill");

        public static PredefinedGeometry DoorOpen { get; } = new PredefinedGeometry("door-open");

        /// <summary>
        /// Entries without any suffix are full geometries too. The class treats every identifier
        /// the same way and gives no meaning to endings such as "-fill", "-half" or "-alt".
        /// </summary>
        public static PredefinedGeometry Dot { get; } = new PredefinedGeometry("dot");

        /// <summary>
        /// Despite the name, this entry performs no action. Its only behaviour is to report the
        /// identifier "download", the fixed 16 by 16 size and its default options.
        /// </summary>
        public static PredefinedGeometry Download { get; } = new PredefinedGeometry("download");

        public static PredefinedGeometry DropletFill { get; } = new PredefinedGeometry("droplet-fill");

        public static PredefinedGeometry DropletHalf { get; } = new PredefinedGeometry("droplet-half");

        public static PredefinedGeometry Droplet { get; } = new PredefinedGeometry("droplet");

        public static PredefinedGeometry Earbuds { get; } = new PredefinedGeometry("earbuds");

        public static PredefinedGeometry EaselFill { get; } = new PredefinedGeometry("easel-fill");

        public static PredefinedGeometry Easel { get; } = new PredefinedGeometry("easel");

        public static PredefinedGeometry EggFill { get; } = new PredefinedGeometry("egg-fill");

        public static PredefinedGeometry EggFried { get; } = new PredefinedGeometry("egg-fried");

        public static PredefinedGeometry Egg { get; } = new PredefinedGeometry("egg");

        public static PredefinedGeometry EjectFill { get; } = new PredefinedGeometry("eject-fill");

        public static PredefinedGeometry Eject { get; } = new PredefinedGeometry("eject");

        public static PredefinedGeometry EmojiAngryFill { get; } = new PredefinedGeometry("emoji-angry-fill");

        public static PredefinedGeometry EmojiAngry { get; } = new PredefinedGeometry("emoji-angry");

        public static PredefinedGeometry EmojiDizzyFill { get; } = new PredefinedGeometry("emoji-dizzy-fill");

        public static PredefinedGeometry EmojiDizzy { get; } = new PredefinedGeometry("emoji-dizzy");

        public static PredefinedGeometry EmojiExpressionlessFill { get; } = new PredefinedGeometry("emoji-expressionless-fill");

        public static PredefinedGeometry EmojiExpressionless { get; } = new PredefinedGeometry("emoji-expressionless");

        public static PredefinedGeometry EmojiFrownFill { get; } = new PredefinedGeometry("emoji-frown-fill");

        public static PredefinedGeometry EmojiFrown { get; } = new PredefinedGeometry("emoji-frown");

        public static PredefinedGeometry EmojiHeartEyesFill { get; } = new PredefinedGeometry("emoji-heart-eyes-fill");

        public static PredefinedGeometry EmojiHeartEyes { get; } = new PredefinedGeometry("emoji-heart-eyes");

        public static PredefinedGeometry EmojiLaughingFill { get; } = new PredefinedGeometry("emoji-laughing-fill");

        public static PredefinedGeometry EmojiLaughing { get; } = new PredefinedGeometry("emoji-laughing");

        public static PredefinedGeometry EmojiNeutralFill { get; } = new PredefinedGeometry("emoji-neutral-fill");

        public static PredefinedGeometry EmojiNeutral { get; } = new PredefinedGeometry("emoji-neutral");

        public static PredefinedGeometry EmojiSmileFill { get; } = new PredefinedGeometry("emoji-smile-fill");

        /// <summary>
        /// A five-word identifier, "emoji-smile-upside-down-fill", shows the usual rule at length:
        /// each hyphen segment becomes one capitalised word in the property name. Identifier length
        /// has no effect here, because the class only stores the string.
        /// </summary>
        public static PredefinedGeometry EmojiSmileUpsideDownFill { get; } = new PredefinedGeometry("emoji-smile-upside-down-fill");

        public static PredefinedGeometry EmojiSmileUpsideDown { get; } = new PredefinedGeometry("emoji-smile-upside-down");

        public static PredefinedGeometry EmojiSmile { get; } = new PredefinedGeometry("emoji-smile");

        public static PredefinedGeometry EmojiSunglassesFill { get; } = new PredefinedGeometry("emoji-sunglasses-fill");

        public static PredefinedGeometry EmojiSunglasses { get; } = new PredefinedGeometry("emoji-sunglasses");

        public static PredefinedGeometry EmojiWinkFill { get; } = new PredefinedGeometry("emoji-wink-fill");

        public static PredefinedGeometry EmojiWink { get; } = new PredefinedGeometry("emoji-wink");

        public static PredefinedGeometry EnvelopeFill { get; } = new PredefinedGeometry("envelope-fill");

        public static PredefinedGeometry EnvelopeOpenFill { get; } = new PredefinedGeometry("envelope-open-fill");

        public static PredefinedGeometry EnvelopeOpen { get; } = new PredefinedGeometry("envelope-open");

        /// <summary>
        /// Suppose a clone of Envelope is passed on and its receiver freezes it. It then behaves
        /// like a static entry: option setters throw and IsFrozen is true. Clone still yields an
        /// unfrozen copy that carries the receiver's options.
        /// </summary>
        public static PredefinedGeometry Envelope { get; } = new PredefinedGeometry("envelope");

        public static PredefinedGeometry ExclamationCircleFill { get; } = new PredefinedGeometry("exclamation-circle-fill");

        public static PredefinedGeometry ExclamationCircle { get; } = new PredefinedGeometry("exclamation-circle");

        public static PredefinedGeometry ExclamationDiamondFill { get; } = new PredefinedGeometry("exclamation-diamond-fill");

        public static PredefinedGeometry ExclamationDiamond { get; } = new PredefinedGeometry("exclamation-diamond");

        public static PredefinedGeometry ExclamationOctagonFill { get; } = new PredefinedGeometry("exclamation-octagon-fill");

        public static PredefinedGeometry ExclamationOctagon { get; } = new PredefinedGeometry("exclamation-octagon");

        public static PredefinedGeometry ExclamationSquareFill { get; } = new PredefinedGeometry("exclamation-square-fill");

        public static PredefinedGeometry ExclamationSquare { get; } = new PredefinedGeometry("exclamation-square");

        public static PredefinedGeometry ExclamationTriangleFill { get; } = new PredefinedGeometry("exclamation-triangle-fill");

        public static PredefinedGeometry ExclamationTriangle { get; } = new PredefinedGeometry("exclamation-triangle");

        public static PredefinedGeometry Exclamation { get; } = new PredefinedGeometry("exclamation");

        public static PredefinedGeometry Exclude { get; } = new PredefinedGeometry("exclude");

        public static PredefinedGeometry EyeFill { get; } = new PredefinedGeometry("eye-fill");

        public static PredefinedGeometry EyeSlashFill { get; } = new PredefinedGeometry("eye-slash-fill");

        public static PredefinedGeometry EyeSlash { get; } = new PredefinedGeometry("eye-slash");

        public static PredefinedGeometry Eye { get; } = new PredefinedGeometry("eye");

        public static PredefinedGeometry Eyeglasses { get; } = new PredefinedGeometry("eyeglasses");

        public static PredefinedGeometry FileArrowDownFill { get; } = new PredefinedGeometry("file-arrow-down-fill");

        public static PredefinedGeometry FileArrowDown { get; } = new PredefinedGeometry("file-arrow-down");

        public static PredefinedGeometry FileArrowUpFill { get; } = new PredefinedGeometry("file-arrow-up-fill");

        public static PredefinedGeometry FileArrowUp { get; } = new PredefinedGeometry("file-arrow-up");

        public static PredefinedGeometry FileBarGraphFill { get; } = new PredefinedGeometry("file-bar-graph-fill");

        public static PredefinedGeometry FileBarGraph { get; } = new PredefinedGeometry("file-bar-graph");

        public static PredefinedGeometry FileBinaryFill { get; } = new PredefinedGeometry("file-binary-fill");

        public static PredefinedGeometry FileBinary { get; } = new PredefinedGeometry("file-binary");

        public static PredefinedGeometry FileBreakFill { get; } = new PredefinedGeometry("file-break-fill");

        public static PredefinedGeometry FileBreak { get; } = new PredefinedGeometry("file-break");

        public static PredefinedGeometry FileCheckFill { get; } = new PredefinedGeometry("file-check-fill");

        public static PredefinedGeometry FileCheck { get; } = new PredefinedGeometry("file-check");

        public static PredefinedGeometry FileCodeFill { get; } = new PredefinedGeometry("file-code-fill");

        public static PredefinedGeometry FileCode { get; } = new PredefinedGeometry("file-code");

        public static PredefinedGeometry FileDiffFill { get; } = new PredefinedGeometry("file-diff-fill");

        public static PredefinedGeometry FileDiff { get; } = new PredefinedGeometry("file-diff");

        /// <summary>
        /// Entries are created during type initialisation, at or before the first access to a
        /// static member of PredefinedGeometry. Touching any one entry, this one included,
        /// therefore builds all the others as well, and that work runs once per application domain.
        /// </summary>
        public static PredefinedGeometry FileEarmarkArrowDownFill { get; } = new PredefinedGeometry("file-earmark-arrow-down-fill");

        public static PredefinedGeometry FileEarmarkArrowDown { get; } = new PredefinedGeometry("file-earmark-arrow-down");

        public static PredefinedGeometry FileEarmarkArrowUpFill { get; } = new PredefinedGeometry("file-earmark-arrow-up-fill");

        public static PredefinedGeometry FileEarmarkArrowUp { get; } = new PredefinedGeometry("file-earmark-arrow-up");

        public static PredefinedGeometry FileEarmarkBarGraphFill { get; } = new PredefinedGeometry("file-earmark-bar-graph-fill");

        public static PredefinedGeometry FileEarmarkBarGraph { get; } = new PredefinedGeometry("file-earmark-bar-graph");

        public static PredefinedGeometry FileEarmarkBinaryFill { get; } = new PredefinedGeometry("file-earmark-binary-fill");

        public static PredefinedGeometry FileEarmarkBinary { get; } = new PredefinedGeometry("file-earmark-binary");

        public static PredefinedGeometry FileEarmarkBreakFill { get; } = new PredefinedGeometry("file-earmark-break-fill");

        public static PredefinedGeometry FileEarmarkBreak { get; } = new PredefinedGeometry("file-earmark-break");

        public static PredefinedGeometry FileEarmarkCheckFill { get; } = new PredefinedGeometry("file-earmark-check-fill");

        public static PredefinedGeometry FileEarmarkCheck { get; } = new PredefinedGeometry("file-earmark-check");

        public static PredefinedGeometry FileEarmarkCodeFill { get; } = new PredefinedGeometry("file-earmark-code-fill");

        public static PredefinedGeometry FileEarmarkCode { get; } = new PredefinedGeometry("file-earmark-code");

        public static PredefinedGeometry FileEarmarkDiffFill { get; } = new PredefinedGeometry("file-earmark-diff-fill");

        public static PredefinedGeometry FileEarmarkDiff { get; } = new PredefinedGeometry("file-earmark-diff");

        public static PredefinedGeometry FileEarmarkEaselFill { get; } = new PredefinedGeometry("file-earmark-easel-fill");

        public static PredefinedGeometry FileEarmarkEasel { get; } = new PredefinedGeometry("file-earmark-easel");

        public static PredefinedGeometry FileEarmarkExcelFill { get; } = new PredefinedGeometry("file-earmark-excel-fill");

        public static PredefinedGeometry FileEarmarkExcel { get; } = new PredefinedGeometry("file-earmark-excel");

        public static PredefinedGeometry FileEarmarkFill { get; } = new PredefinedGeometry("file-earmark-fill");

        public static PredefinedGeometry FileEarmarkFontFill { get; } = new PredefinedGeometry("file-earmark-font-fill");

        public static PredefinedGeometry FileEarmarkFont { get; } = new PredefinedGeometry("file-earmark-font");

        public static PredefinedGeometry FileEarmarkImageFill { get; } = new PredefinedGeometry("file-earmark-image-fill");

        public static PredefinedGeometry FileEarmarkImage { get; } = new PredefinedGeometry("file-earmark-image");

        public static PredefinedGeometry FileEarmarkLockFill { get; } = new PredefinedGeometry("file-earmark-lock-fill");

        public static PredefinedGeometry FileEarmarkLock { get; } = new PredefinedGeometry("file-earmark-lock");

        /// <summary>
        /// "lock2" keeps its digit attached inside a longer identifier, "file-earmark-lock2-fill",
        /// while the property spells it Lock2. FileLock2Fill below has the same shape.
        /// </summary>
        public static PredefinedGeometry FileEarmarkLock2Fill { get; } = new PredefinedGeometry("file-earmark-lock2-fill");

        public static PredefinedGeometry FileEarmarkLock2 { get; } = new PredefinedGeometry("file-earmark-lock2");

        public static PredefinedGeometry FileEarmarkMedicalFill { get; } = new PredefinedGeometry("file-earmark-medical-fill");

        public static PredefinedGeometry FileEarmarkMedical { get; } = new PredefinedGeometry("file-earmark-medical");

        public static PredefinedGeometry FileEarmarkMinusFill { get; } = new PredefinedGeometry("file-earmark-minus-fill");

        public static PredefinedGeometry FileEarmarkMinus { get; } = new PredefinedGeometry("file-earmark-minus");

        public static PredefinedGeometry FileEarmarkMusicFill { get; } = new PredefinedGeometry("file-earmark-music-fill");

        public static PredefinedGeometry FileEarmarkMusic { get; } = new PredefinedGeometry("file-earmark-music");

        public static PredefinedGeometry FileEarmarkPersonFill { get; } = new PredefinedGeometry("file-earmark-person-fill");

        public static PredefinedGeometry FileEarmarkPerson { get; } = new PredefinedGeometry("file-earmark-person");

        public static PredefinedGeometry FileEarmarkPlayFill { get; } = new PredefinedGeometry("file-earmark-play-fill");

        public static PredefinedGeometry FileEarmarkPlay { get; } = new PredefinedGeometry("file-earmark-play");

        public static PredefinedGeometry FileEarmarkPlusFill { get; } = new PredefinedGeometry("file-earmark-plus-fill");

        public static PredefinedGeometry FileEarmarkPlus { get; } = new PredefinedGeometry("file-earmark-plus");

        public static PredefinedGeometry FileEarmarkPostFill { get; } = new PredefinedGeometry("file-earmark-post-fill");

        public static PredefinedGeometry FileEarmarkPost { get; } = new PredefinedGeometry("file-earmark-post");

        public static PredefinedGeometry FileEarmarkPptFill { get; } = new PredefinedGeometry("file-earmark-ppt-fill");

        public static PredefinedGeometry FileEarmarkPpt { get; } = new PredefinedGeometry("file-earmark-ppt");

        public static PredefinedGeometry FileEarmarkRichtextFill { get; } = new PredefinedGeometry("file-earmark-richtext-fill");

        /// <summary>
        /// "richtext" is a single segment, so the property is FileEarmarkRichtext with a lower-case
        /// t. Capitals in property names appear only where the identifier has a hyphen or follows
        /// digits, so here splitting the name on capitals does give back "file-earmark-richtext".
        /// </summary>
        public static PredefinedGeometry FileEarmarkRichtext { get; } = new PredefinedGeometry("file-earmark-richtext");

        public static PredefinedGeometry FileEarmarkRuledFill { get; } = new PredefinedGeometry("file-earmark-ruled-fill");

        public static PredefinedGeometry FileEarmarkRuled { get; } = new PredefinedGeometry("file-earmark-ruled");

        public static PredefinedGeometry FileEarmarkSlidesFill { get; } = new PredefinedGeometry("file-earmark-slides-fill");

        public static PredefinedGeometry FileEarmarkSlides { get; } = new PredefinedGeometry("file-earmark-slides");

        public static PredefinedGeometry FileEarmarkSpreadsheetFill { get; } = new PredefinedGeometry("file-earmark-spreadsheet-fill");

        public static PredefinedGeometry FileEarmarkSpreadsheet { get; } = new PredefinedGeometry("file-earmark-spreadsheet");

        public static PredefinedGeometry FileEarmarkTextFill { get; } = new PredefinedGeometry("file-earmark-text-fill");

        public static PredefinedGeometry FileEarmarkText { get; } = new PredefinedGeometry("file-earmark-text");

        public static PredefinedGeometry FileEarmarkWordFill { get; } = new PredefinedGeometry("file-earmark-word-fill");

        public static PredefinedGeometry FileEarmarkWord { get; } = new PredefinedGeometry("file-earmark-word");

        public static PredefinedGeometry FileEarmarkXFill { get; } = new PredefinedGeometry("file-earmark-x-fill");

        public static PredefinedGeometry FileEarmarkX { get; } = new PredefinedGeometry("file-earmark-x");

        public static PredefinedGeometry FileEarmarkZipFill { get; } = new PredefinedGeometry("file-earmark-zip-fill");

        public static PredefinedGeometry FileEarmarkZip { get; } = new PredefinedGeometry("file-earmark-zip");

        public static PredefinedGeometry FileEarmark { get; } = new PredefinedGeometry("file-earmark");

        public static PredefinedGeometry FileEaselFill { get; } = new PredefinedGeometry("file-easel-fill");

        public static PredefinedGeometry FileEasel { get; } = new PredefinedGeometry("file-easel");

        public static PredefinedGeometry FileExcelFill { get; } = new PredefinedGeometry("file-excel-fill");

        public static PredefinedGeometry FileExcel { get; } = new PredefinedGeometry("file-excel");

        public static PredefinedGeometry FileFill { get; } = new PredefinedGeometry("file-fill");

        public static PredefinedGeometry FileFontFill { get; } = new PredefinedGeometry("file-font-fill");

        public static PredefinedGeometry FileFont { get; } = new PredefinedGeometry("file-font");

        public static PredefinedGeometry FileImageFill { get; } = new PredefinedGeometry("file-image-fill");

        public static PredefinedGeometry FileImage { get; } = new PredefinedGeometry("file-image");

        public static PredefinedGeometry FileLockFill { get; } = new PredefinedGeometry("file-lock-fill");

        public static PredefinedGeometry FileLock { get; } = new PredefinedGeometry("file-lock");

        public static PredefinedGeometry FileLock2Fill { get; } = new PredefinedGeometry("file-lock2-fill");

        public static PredefinedGeometry FileLock2 { get; } = new PredefinedGeometry("file-lock2");

        public static PredefinedGeometry FileMedicalFill { get; } = new PredefinedGeometry("file-medical-fill");

        public static PredefinedGeometry FileMedical { get; } = new PredefinedGeometry("file-medical");

        public static PredefinedGeometry FileMinusFill { get; } = new PredefinedGeometry("file-minus-fill");

        public static PredefinedGeometry FileMinus { get; } = new PredefinedGeometry("file-minus");

        public static PredefinedGeometry FileMusicFill { get; } = new PredefinedGeometry("file-music-fill");

        public static PredefinedGeometry FileMusic { get; } = new PredefinedGeometry("file-music");

        public static PredefinedGeometry FilePersonFill { get; } = new PredefinedGeometry("file-person-fill");

        public static PredefinedGeometry FilePerson { get; } = new PredefinedGeometry("file-person");

        public static PredefinedGeometry FilePlayFill { get; } = new PredefinedGeometry("file-play-fill");

        public static PredefinedGeometry FilePlay { get; } = new PredefinedGeometry("file-play");

        public static PredefinedGeometry FilePlusFill { get; } = new PredefinedGeometry("file-plus-fill");

        public static PredefinedGeometry FilePlus { get; } = new PredefinedGeometry("file-plus");

        public static PredefinedGeometry FilePostFill { get; } = new PredefinedGeometry("file-post-fill");

        public static PredefinedGeometry FilePost { get; } = new PredefinedGeometry("file-post");

        public static PredefinedGeometry FilePptFill { get; } = new PredefinedGeometry("file-ppt-fill");

        public static PredefinedGeometry FilePpt { get; } = new PredefinedGeometry("file-ppt");

        public static PredefinedGeometry FileRichtextFill { get; } = new PredefinedGeometry("file-richtext-fill");

        public static PredefinedGeometry FileRichtext { get; } = new PredefinedGeometry("file-richtext");

        public static PredefinedGeometry FileRuledFill { get; } = new PredefinedGeometry("file-ruled-fill");

        public static PredefinedGeometry FileRuled { get; } = new PredefinedGeometry("file-ruled");

        public static PredefinedGeometry FileSlidesFill { get; } = new PredefinedGeometry("file-slides-fill");

        public static PredefinedGeometry FileSlides { get; } = new PredefinedGeometry("file-slides");

        public static PredefinedGeometry FileSpreadsheetFill { get; } = new PredefinedGeometry("file-spreadsheet-fill");

        public static PredefinedGeometry FileSpreadsheet { get; } = new PredefinedGeometry("file-spreadsheet");

        public static PredefinedGeometry FileTextFill { get; } = new PredefinedGeometry("file-text-fill");

        public static PredefinedGeometry FileText { get; } = new PredefinedGeometry("file-text");

        public static PredefinedGeometry FileWordFill { get; } = new PredefinedGeometry("file-word-fill");

        public static PredefinedGeometry FileWord { get; } = new PredefinedGeometry("file-word");

        public static PredefinedGeometry FileXFill { get; } = new PredefinedGeometry("file-x-fill");

        public static PredefinedGeometry FileX { get; } = new PredefinedGeometry("file-x");

        public static PredefinedGeometry FileZipFill { get; } = new PredefinedGeometry("file-zip-fill");

        public static PredefinedGeometry FileZip { get; } = new PredefinedGeometry("file-zip");

        /// <summary>
        /// Inside this class, the name File now refers to this static entry in expressions, even
        /// though System.IO, imported at the top, also defines File. Member lookup finds this
        /// property first, so code added here that calls File.Exists or similar must write
        /// System.IO.File. Outside the class the names clash only where code writes
        /// PredefinedGeometry.File.
        /// </summary>
        public static PredefinedGeometry File { get; } = new PredefinedGeometry("file");

        public static PredefinedGeometry FilesAlt { get; } = new PredefinedGeometry("files-alt");

        public static PredefinedGeometry Files { get; } = new PredefinedGeometry("files");

        public static PredefinedGeometry Film { get; } = new PredefinedGeometry("film");

        public static PredefinedGeometry FilterCircleFill { get; } = new PredefinedGeometry("filter-circle-fill");

        public static PredefinedGeometry FilterCircle { get; } = new PredefinedGeometry("filter-circle");

        public static PredefinedGeometry FilterLeft { get; } = new PredefinedGeometry("filter-left");

        public static PredefinedGeometry FilterRight { get; } = new PredefinedGeometry("filter-right");

        public static PredefinedGeometry FilterSquareFill { get; } = new PredefinedGeometry("filter-square-fill");

        public static PredefinedGeometry FilterSquare { get; } = new PredefinedGeometry("filter-square");

        public static PredefinedGeometry Filter { get; } = new PredefinedGeometry("filter");

        public static PredefinedGeometry FlagFill { get; } = new PredefinedGeometry("flag-fill");

        public static PredefinedGeometry Flag { get; } = new PredefinedGeometry("flag");

        public static PredefinedGeometry Flower1 { get; } = new PredefinedGeometry("flower1");

        public static PredefinedGeometry Flower2 { get; } = new PredefinedGeometry("flower2");

        public static PredefinedGeometry Flower3 { get; } = new PredefinedGeometry("flower3");

        public static PredefinedGeometry FolderCheck { get; } = new PredefinedGeometry("folder-check");

        public static PredefinedGeometry FolderFill { get; } = new PredefinedGeometry("folder-fill");

        public static PredefinedGeometry FolderMinus { get; } = new PredefinedGeometry("folder-minus");

        public static PredefinedGeometry FolderPlus { get; } = new PredefinedGeometry("folder-plus");

        public static PredefinedGeometry FolderSymlinkFill { get; } = new PredefinedGeometry("folder-symlink-fill");

        public static PredefinedGeometry FolderSymlink { get; } = new PredefinedGeometry("folder-symlink");

        public static PredefinedGeometry FolderX { get; } = new PredefinedGeometry("folder-x");

        /// <summary>
        /// Folder has "-fill" and "-symlink-fill" forms, but FolderCheck, FolderMinus, FolderPlus
        /// and FolderX have none. Which filled forms exist is decided solely by the lines in this
        /// list.
        /// </summary>
        public static PredefinedGeometry Folder { get; } = new PredefinedGeometry("folder");

        public static PredefinedGeometry Folder2Open { get; } = new PredefinedGeometry("folder2-open");

        public static PredefinedGeometry Folder2 { get; } = new PredefinedGeometry("folder2");

        public static PredefinedGeometry Fonts { get; } = new PredefinedGeometry("fonts");

        public static PredefinedGeometry ForwardFill { get; } = new PredefinedGeometry("forward-fill");

        public static PredefinedGeometry Forward { get; } = new PredefinedGeometry("forward");

        public static PredefinedGeometry Front { get; } = new PredefinedGeometry("front");

        public static PredefinedGeometry FullscreenExit { get; } = new PredefinedGeometry("fullscreen-exit");

        public static PredefinedGeometry Fullscreen { get; } = new PredefinedGeometry("fullscreen");

        public static PredefinedGeometry FunnelFill { get; } = new PredefinedGeometry("funnel-fill");

        public static PredefinedGeometry Funnel { get; } = new PredefinedGeometry("funnel");

        public static PredefinedGeometry GearFill { get; } = new PredefinedGeometry("gear-fill");

        public static PredefinedGeometry GearWideConnected { get; } = new PredefinedGeometry("gear-wide-connected");

        public static PredefinedGeometry GearWide { get; } = new PredefinedGeometry("gear-wide");

        /// <summary>
        /// Setting ((IModifiableRenderingOptions)Gear).Fill reaches setValues, which sees the
        /// frozen flag and throws before writing. Setting Fill on
        /// ((IModifiableRenderingOptions)((IGeometry)Gear).Clone()) succeeds, because Clone passed
        /// isFrozen false, and Gear's own Fill stays at its default.
        /// </summary>
        public static PredefinedGeometry Gear { get; } = new PredefinedGeometry("gear");

        public static PredefinedGeometry Gem { get; } = new PredefinedGeometry("gem");

        public static PredefinedGeometry GeoAltFill { get; } = new PredefinedGeometry("geo-alt-fill");

        public static PredefinedGeometry GeoAlt { get; } = new PredefinedGeometry("geo-alt");

        public static PredefinedGeometry GeoFill { get; } = new PredefinedGeometry("geo-fill");

        public static PredefinedGeometry Geo { get; } = new PredefinedGeometry("geo");

        public static PredefinedGeometry GiftFill { get; } = new PredefinedGeometry("gift-fill");

        public static PredefinedGeometry Gift { get; } = new PredefinedGeometry("gift");

        public static PredefinedGeometry Globe { get; } = new PredefinedGeometry("globe");

        public static PredefinedGeometry Globe2 { get; } = new PredefinedGeometry("globe2");

        public static PredefinedGeometry GraphDown { get; } = new PredefinedGeometry("graph-down");

        public static PredefinedGeometry GraphUp { get; } = new PredefinedGeometry("graph-up");

        /// <summary>
        /// "grid-1x2-fill" shows why reversing a property name needs the literal. The x between the
        /// digits is lower case in the identifier but X in Grid1X2Fill, and there is no hyphen on
        /// either side of it.
        /// </summary>
        public static PredefinedGeometry Grid1X2Fill { get; } = new PredefinedGeometry("grid-1x2-fill");

        public static PredefinedGeometry Grid1X2 { get; } = new PredefinedGeometry("grid-1x2");

        public static PredefinedGeometry Grid3X2GapFill { get; } = new PredefinedGeometry("grid-3x2-gap-fill");

        public static PredefinedGeometry Grid3X2Gap { get; } = new PredefinedGeometry("grid-3x2-gap");

        public static PredefinedGeometry Grid3X2 { get; } = new PredefinedGeometry("grid-3x2");

        public static PredefinedGeometry Grid3X3GapFill { get; } = new PredefinedGeometry("grid-3x3-gap-fill");

        public static PredefinedGeometry Grid3X3Gap { get; } = new PredefinedGeometry("grid-3x3-gap");

        public static PredefinedGeometry Grid3X3 { get; } = new PredefinedGeometry("grid-3x3");

        public static PredefinedGeometry GridFill { get; } = new PredefinedGeometry("grid-fill");

        public static PredefinedGeometry Grid { get; } = new PredefinedGeometry("grid");

        public static PredefinedGeometry GripHorizontal { get; } = new PredefinedGeometry("grip-horizontal");

        public static PredefinedGeometry GripVertical { get; } = new PredefinedGeometry("grip-vertical");

        public static PredefinedGeometry Hammer { get; } = new PredefinedGeometry("hammer");

        public static PredefinedGeometry HandIndexThumb { get; } = new PredefinedGeometry("hand-index-thumb");

        public static PredefinedGeometry HandIndex { get; } = new PredefinedGeometry("hand-index");

        public static PredefinedGeometry HandThumbsDown { get; } = new PredefinedGeometry("hand-thumbs-down");

        public static PredefinedGeometry HandThumbsUp { get; } = new PredefinedGeometry("hand-thumbs-up");

        public static PredefinedGeometry HandbagFill { get; } = new PredefinedGeometry("handbag-fill");

        public static PredefinedGeometry Handbag { get; } = new PredefinedGeometry("handbag");

        public static PredefinedGeometry Hash { get; } = new PredefinedGeometry("hash");

        public static PredefinedGeometry HddFill { get; } = new PredefinedGeometry("hdd-fill");

        public static PredefinedGeometry HddNetworkFill { get; } = new PredefinedGeometry("hdd-network-fill");

        public static PredefinedGeometry HddNetwork { get; } = new PredefinedGeometry("hdd-network");

        public static PredefinedGeometry HddRackFill { get; } = new PredefinedGeometry("hdd-rack-fill");

        public static PredefinedGeometry HddRack { get; } = new PredefinedGeometry("hdd-rack");

        public static PredefinedGeometry HddStackFill { get; } = new PredefinedGeometry("hdd-stack-fill");

        public static PredefinedGeometry HddStack { get; } = new PredefinedGeometry("hdd-stack");

        public static PredefinedGeometry Hdd { get; } = new PredefinedGeometry("hdd");

        public static PredefinedGeometry Headphones { get; } = new PredefinedGeometry("headphones");

        public static PredefinedGeometry Headset { get; } = new PredefinedGeometry("headset");

        public static PredefinedGeometry HeartFill { get; } = new PredefinedGeometry("heart-fill");

        public static PredefinedGeometry HeartHalf { get; } = new PredefinedGeometry("heart-half");

        public static PredefinedGeometry Heart { get; } = new PredefinedGeometry("heart");

        public static PredefinedGeometry HeptagonFill { get; } = new PredefinedGeometry("heptagon-fill");

        public static PredefinedGeometry HeptagonHalf { get; } = new PredefinedGeometry("heptagon-half");

        public static PredefinedGeometry Heptagon { get; } = new PredefinedGeometry("heptagon");

        public static PredefinedGeometry HexagonFill { get; } = new PredefinedGeometry("hexagon-fill");

        public static PredefinedGeometry HexagonHalf { get; } = new PredefinedGeometry("hexagon-half");

        public static PredefinedGeometry Hexagon { get; } = new PredefinedGeometry("hexagon");

        public static PredefinedGeometry HourglassBottom { get; } = new PredefinedGeometry("hourglass-bottom");

        public static PredefinedGeometry HourglassSplit { get; } = new PredefinedGeometry("hourglass-split");

        public static PredefinedGeometry HourglassTop { get; } = new PredefinedGeometry("hourglass-top");

        public static PredefinedGeometry Hourglass { get; } = new PredefinedGeometry("hourglass");

        public static PredefinedGeometry HouseDoorFill { get; } = new PredefinedGeometry("house-door-fill");

        public static PredefinedGeometry HouseDoor { get; } = new PredefinedGeometry("house-door");

        public static PredefinedGeometry HouseFill { get; } = new PredefinedGeometry("house-fill");

        public static PredefinedGeometry House { get; } = new PredefinedGeometry("house");

        /// <summary>
        /// A two-letter property whose code here is just the frozen entry with identifier "hr";
        /// nothing else about it is defined in this class.
        /// </summary>
        public static PredefinedGeometry Hr { get; } = new PredefinedGeometry("hr");

        public static PredefinedGeometry ImageAlt { get; } = new PredefinedGeometry("image-alt");

        public static PredefinedGeometry ImageFill { get; } = new PredefinedGeometry("image-fill");

        public static PredefinedGeometry Image { get; } = new PredefinedGeometry("image");

        public static PredefinedGeometry Images { get; } = new PredefinedGeometry("images");

        public static PredefinedGeometry InboxFill { get; } = new PredefinedGeometry("inbox-fill");

        public static PredefinedGeometry Inbox { get; } = new PredefinedGeometry("inbox");

        public static PredefinedGeometry InboxesFill { get; } = new PredefinedGeometry("inboxes-fill");

        public static PredefinedGeometry Inboxes { get; } = new PredefinedGeometry("inboxes");

        public static PredefinedGeometry InfoCircleFill { get; } = new PredefinedGeometry("info-circle-fill");

        public static PredefinedGeometry InfoCircle { get; } = new PredefinedGeometry("info-circle");

        public static PredefinedGeometry InfoSquareFill { get; } = new PredefinedGeometry("info-square-fill");

        public static PredefinedGeometry InfoSquare { get; } = new PredefinedGeometry("info-square");

        public static PredefinedGeometry Info { get; } = new PredefinedGeometry("info");

        public static PredefinedGeometry InputCursorText { get; } = new PredefinedGeometry("input-cursor-text");

        public static PredefinedGeometry InputCursor { get; } = new PredefinedGeometry("input-cursor");

        public static PredefinedGeometry Intersect { get; } = new PredefinedGeometry("intersect");

        public static PredefinedGeometry JournalAlbum { get; } = new PredefinedGeometry("journal-album");

        public static PredefinedGeometry JournalArrowDown { get; } = new PredefinedGeometry("journal-arrow-down");

        public static PredefinedGeometry JournalArrowUp { get; } = new PredefinedGeometry("journal-arrow-up");

        public static PredefinedGeometry JournalBookmarkFill { get; } = new PredefinedGeometry("journal-bookmark-fill");

        public static PredefinedGeometry JournalBookmark { get; } = new PredefinedGeometry("journal-bookmark");

        public static PredefinedGeometry JournalCheck { get; } = new PredefinedGeometry("journal-check");

        public static PredefinedGeometry JournalCode { get; } = new PredefinedGeometry("journal-code");

        public static PredefinedGeometry JournalMedical { get; } = new PredefinedGeometry("journal-medical");

        public static PredefinedGeometry JournalMinus { get; } = new PredefinedGeometry("journal-minus");

        public static PredefinedGeometry JournalPlus { get; } = new PredefinedGeometry("journal-plus");

        public static PredefinedGeometry JournalRichtext { get; } = new PredefinedGeometry("journal-richtext");

        public static PredefinedGeometry JournalText { get; } = new PredefinedGeometry("journal-text");

        public static PredefinedGeometry JournalX { get; } = new PredefinedGeometry("journal-x");

        public static PredefinedGeometry Journal { get; } = new PredefinedGeometry("journal");

        public static PredefinedGeometry Journals { get; } = new PredefinedGeometry("journals");

        public static PredefinedGeometry Joystick { get; } = new PredefinedGeometry("joystick");

        public static PredefinedGeometry JustifyLeft { get; } = new PredefinedGeometry("justify-left");

        public static PredefinedGeometry JustifyRight { get; } = new PredefinedGeometry("justify-right");

        public static PredefinedGeometry Justify { get; } = new PredefinedGeometry("justify");

        public static PredefinedGeometry KanbanFill { get; } = new PredefinedGeometry("kanban-fill");

        public static PredefinedGeometry Kanban { get; } = new PredefinedGeometry("kanban");

        public static PredefinedGeometry KeyFill { get; } = new PredefinedGeometry("key-fill");

        public static PredefinedGeometry Key { get; } = new PredefinedGeometry("key");

        public static PredefinedGeometry KeyboardFill { get; } = new PredefinedGeometry("keyboard-fill");

        public static PredefinedGeometry Keyboard { get; } = new PredefinedGeometry("keyboard");

        public static PredefinedGeometry Ladder { get; } = new PredefinedGeometry("ladder");

        public static PredefinedGeometry LampFill { get; } = new PredefinedGeometry("lamp-fill");

        public static PredefinedGeometry Lamp { get; } = new PredefinedGeometry("lamp");

        public static PredefinedGeometry LaptopFill { get; } = new PredefinedGeometry("laptop-fill");

        public static PredefinedGeometry Laptop { get; } = new PredefinedGeometry("laptop");

        public static PredefinedGeometry LayersFill { get; } = new PredefinedGeometry("layers-fill");

        public static PredefinedGeometry LayersHalf { get; } = new PredefinedGeometry("layers-half");

        public static PredefinedGeometry Layers { get; } = new PredefinedGeometry("layers");

        /// <summary>
        /// The "-reverse" ending is part of the identifier only. The class stores no transform or
        /// flag for it, so this entry and LayoutSidebarInset differ only in their strings.
        /// </summary>
        public static PredefinedGeometry LayoutSidebarInsetReverse { get; } = new PredefinedGeometry("layout-sidebar-inset-reverse");

        public static PredefinedGeometry LayoutSidebarInset { get; } = new PredefinedGeometry("layout-sidebar-inset");

        public static PredefinedGeometry LayoutSidebarReverse { get; } = new PredefinedGeometry("layout-sidebar-reverse");

        public static PredefinedGeometry LayoutSidebar { get; } = new PredefinedGeometry("layout-sidebar");

        public static PredefinedGeometry LayoutSplit { get; } = new PredefinedGeometry("layout-split");

        public static PredefinedGeometry LayoutTextSidebarReverse { get; } = new PredefinedGeometry("layout-text-sidebar-reverse");

        public static PredefinedGeometry LayoutTextSidebar { get; } = new PredefinedGeometry("layout-text-sidebar");

        public static PredefinedGeometry LayoutTextWindowReverse { get; } = new PredefinedGeometry("layout-text-window-reverse");

        public static PredefinedGeometry LayoutTextWindow { get; } = new PredefinedGeometry("layout-text-window");

        public static PredefinedGeometry LayoutThreeColumns { get; } = new PredefinedGeometry("layout-three-columns");

        public static PredefinedGeometry LayoutWtf { get; } = new PredefinedGeometry("layout-wtf");

        public static PredefinedGeometry LifePreserver { get; } = new PredefinedGeometry("life-preserver");

        public static PredefinedGeometry LightningFill { get; } = new PredefinedGeometry("lightning-fill");

        public static PredefinedGeometry Lightning { get; } = new PredefinedGeometry("lightning");

        /// <summary>
        /// "link-45deg" keeps the degree text attached to the number, as the "arrow-90deg-..."
        /// identifiers do, and the property capitalises it as 45Deg.
        /// </summary>
        public static PredefinedGeometry Link45Deg { get; } = new PredefinedGeometry("link-45deg");

        public static PredefinedGeometry Link { get; } = new PredefinedGeometry("link");

        public static PredefinedGeometry ListCheck { get; } = new PredefinedGeometry("list-check");

        public static PredefinedGeometry ListNested { get; } = new PredefinedGeometry("list-nested");

        public static PredefinedGeometry ListOl { get; } = new PredefinedGeometry("list-ol");

        public static PredefinedGeometry ListStars { get; } = new PredefinedGeometry("list-stars");

        public static PredefinedGeometry ListTask { get; } = new PredefinedGeometry("list-task");

        public static PredefinedGeometry ListUl { get; } = new PredefinedGeometry("list-ul");

        public static PredefinedGeometry List { get; } = new PredefinedGeometry("list");

        public static PredefinedGeometry LockFill { get; } = new PredefinedGeometry("lock-fill");

        /// <summary>
        /// IsFrozen has nothing to do with an entry's name. Lock and Unlock both report true, and a
        /// clone of either reports false until Freeze is called.
        /// </summary>
        public static PredefinedGeometry Lock { get; } = new PredefinedGeometry("lock");

        public static PredefinedGeometry Mailbox { get; } = new PredefinedGeometry("mailbox");

        public static PredefinedGeometry Mailbox2 { get; } = new PredefinedGeometry("mailbox2");

        public static PredefinedGeometry MapFill { get; } = new PredefinedGeometry("map-fill");

        public static PredefinedGeometry Map { get; } = new PredefinedGeometry("map");

        public static PredefinedGeometry MarkdownFill { get; } = new PredefinedGeometry("markdown-fill");

        public static PredefinedGeometry Markdown { get; } = new PredefinedGeometry("markdown");

        public static PredefinedGeometry MenuAppFill { get; } = new PredefinedGeometry("menu-app-fill");

        public static PredefinedGeometry MenuApp { get; } = new PredefinedGeometry("menu-app");

        public static PredefinedGeometry MenuButtonFill { get; } = new PredefinedGeometry("menu-button-fill");

        public static PredefinedGeometry MenuButtonWideFill { get; } = new PredefinedGeometry("menu-button-wide-fill");

        public static PredefinedGeometry MenuButtonWide { get; } = new PredefinedGeometry("menu-button-wide");

        public static PredefinedGeometry MenuButton { get; } = new PredefinedGeometry("menu-button");

        public static PredefinedGeometry MenuDown { get; } = new PredefinedGeometry("menu-down");

        public static PredefinedGeometry MenuUp { get; } = new PredefinedGeometry("menu-up");

        public static PredefinedGeometry MicFill { get; } = new PredefinedGeometry("mic-fill");

        public static PredefinedGeometry MicMuteFill { get; } = new PredefinedGeometry("mic-mute-fill");

        public static PredefinedGeometry MicMute { get; } = new PredefinedGeometry("mic-mute");

        public static PredefinedGeometry Mic { get; } = new PredefinedGeometry("mic");

        public static PredefinedGeometry MinecartLoaded { get; } = new PredefinedGeometry("minecart-loaded");

        public static PredefinedGeometry Minecart { get; } = new PredefinedGeometry("minecart");

        public static PredefinedGeometry Moon { get; } = new PredefinedGeometry("moon");

        public static PredefinedGeometry Mouse { get; } = new PredefinedGeometry("mouse");

        public static PredefinedGeometry Mouse2 { get; } = new PredefinedGeometry("mouse2");

        public static PredefinedGeometry Mouse3 { get; } = new PredefinedGeometry("mouse3");

        public static PredefinedGeometry MusicNoteBeamed { get; } = new PredefinedGeometry("music-note-beamed");

        public static PredefinedGeometry MusicNoteList { get; } = new PredefinedGeometry("music-note-list");

        public static PredefinedGeometry MusicNote { get; } = new PredefinedGeometry("music-note");

        public static PredefinedGeometry MusicPlayerFill { get; } = new PredefinedGeometry("music-player-fill");

        public static PredefinedGeometry MusicPlayer { get; } = new PredefinedGeometry("music-player");

        public static PredefinedGeometry Newspaper { get; } = new PredefinedGeometry("newspaper");

        public static PredefinedGeometry NodeMinusFill { get; } = new PredefinedGeometry("node-minus-fill");

        public static PredefinedGeometry NodeMinus { get; } = new PredefinedGeometry("node-minus");

        public static PredefinedGeometry NodePlusFill { get; } = new PredefinedGeometry("node-plus-fill");

        public static PredefinedGeometry NodePlus { get; } = new PredefinedGeometry("node-plus");

        public static PredefinedGeometry NutFill { get; } = new PredefinedGeometry("nut-fill");

        public static PredefinedGeometry Nut { get; } = new PredefinedGeometry("nut");

        public static PredefinedGeometry OctagonFill { get; } = new PredefinedGeometry("octagon-fill");

        public static PredefinedGeometry OctagonHalf { get; } = new PredefinedGeometry("octagon-half");

        public static PredefinedGeometry Octagon { get; } = new PredefinedGeometry("octagon");

        public static PredefinedGeometry Option { get; } = new PredefinedGeometry("option");

        public static PredefinedGeometry Outlet { get; } = new PredefinedGeometry("outlet");

        public static PredefinedGeometry Paperclip { get; } = new PredefinedGeometry("paperclip");

        public static PredefinedGeometry Paragraph { get; } = new PredefinedGeometry("paragraph");

        public static PredefinedGeometry PatchCheckFll { get; } = new PredefinedGeometry("patch-check-fll");

        public static PredefinedGeometry PatchCheck { get; } = new PredefinedGeometry("patch-check");

        public static PredefinedGeometry PatchExclamationFll { get; } = new PredefinedGeometry("patch-exclamation-fll");

        public static PredefinedGeometry PatchExclamation { get; } = new PredefinedGeometry("patch-exclamation");

        public static PredefinedGeometry PatchMinusFll { get; } = new PredefinedGeometry("patch-minus-fll");

        public static PredefinedGeometry PatchMinus { get; } = new PredefinedGeometry("patch-minus");

        public static PredefinedGeometry PatchPlusFll { get; } = new PredefinedGeometry("patch-plus-fll");

        public static PredefinedGeometry PatchPlus { get; } = new PredefinedGeometry("patch-plus");

        public static PredefinedGeometry PatchQuestionFll { get; } = new PredefinedGeometry("patch-question-fll");

        public static PredefinedGeometry PatchQuestion { get; } = new PredefinedGeometry("patch-question");

        public static PredefinedGeometry PauseFill { get; } = new PredefinedGeometry("pause-fill");

        public static PredefinedGeometry Pause { get; } = new PredefinedGeometry("pause");

        public static PredefinedGeometry PeaceFill { get; } = new PredefinedGeometry("peace-fill");

        public static PredefinedGeometry Peace { get; } = new PredefinedGeometry("peace");

        public static PredefinedGeometry PenFill { get; } = new PredefinedGeometry("pen-fill");

        /// <summary>
        /// Has the same name as the Pen alias for System.Drawing.Pen at the top, and as the
        /// explicit Pen members of the rendering-option interfaces. The explicit members don't
        /// clash, because they are reachable only through the interfaces. Maybe&lt;Pen&gt; in the
        /// fields and signatures still means the drawing type, since type-name lookup skips
        /// properties. Within this class, though, an expression that uses Pen as a value gets this
        /// static entry.
        /// </summary>
        public static PredefinedGeometry Pen { get; } = new PredefinedGeometry("pen");

        public static PredefinedGeometry PencilFill { get; } = new PredefinedGeometry("pencil-fill");

        public static PredefinedGeometry PencilSquare { get; } = new PredefinedGeometry("pencil-square");

        public static PredefinedGeometry Pencil { get; } = new PredefinedGeometry("pencil");

        public static PredefinedGeometry PentagonFill { get; } = new PredefinedGeometry("pentagon-fill");

        public static PredefinedGeometry PentagonHalf { get; } = new PredefinedGeometry("pentagon-half");

        public static PredefinedGeometry Pentagon { get; } = new PredefinedGeometry("pentagon");

        public static PredefinedGeometry PeopleFill { get; } = new PredefinedGeometry("people-fill");

        public static PredefinedGeometry People { get; } = new PredefinedGeometry("people");

        public static PredefinedGeometry Percent { get; } = new PredefinedGeometry("percent");

        public static PredefinedGeometry PersonBadgeFill { get; } = new PredefinedGeometry("person-badge-fill");

        public static PredefinedGeometry PersonBadge { get; } = new PredefinedGeometry("person-badge");

        public static PredefinedGeometry PersonBoundingBox { get; } = new PredefinedGeometry("person-bounding-box");

        public static PredefinedGeometry PersonCheckFill { get; } = new PredefinedGeometry("person-check-fill");

        public static PredefinedGeometry PersonCheck { get; } = new PredefinedGeometry("person-check");

        public static PredefinedGeometry PersonCircle { get; } = new PredefinedGeometry("person-circle");

        public static PredefinedGeometry PersonDashFill { get; } = new PredefinedGeometry("person-dash-fill");

        public static PredefinedGeometry PersonDash { get; } = new PredefinedGeometry("person-dash");

        public static PredefinedGeometry PersonFill { get; } = new PredefinedGeometry("person-fill");

        public static PredefinedGeometry PersonLinesFill { get; } = new PredefinedGeometry("person-lines-fill");

        public static PredefinedGeometry PersonPlusFill { get; } = new PredefinedGeometry("person-plus-fill");

        public static PredefinedGeometry PersonPlus { get; } = new PredefinedGeometry("person-plus");

        public static PredefinedGeometry PersonSquare { get; } = new PredefinedGeometry("person-square");

        public static PredefinedGeometry PersonXFill { get; } = new PredefinedGeometry("person-x-fill");

        public static PredefinedGeometry PersonX { get; } = new PredefinedGeometry("person-x");

        /// <summary>
        /// GeometryId needs no cast because it is the only public instance member:
        /// Person.GeometryId returns "person" directly. Reading Person's size or options needs a
        /// cast to IGeometry or IRenderingOptions.
        /// </summary>
        public static PredefinedGeometry Person { get; } = new PredefinedGeometry("person");

        public static PredefinedGeometry PhoneFill { get; } = new PredefinedGeometry("phone-fill");

        /// <summary>
        /// "landscape" is not an orientation setting here. Width and Height stay 16 by 16 for
        /// PhoneLandscape and PhoneLandscapeFill, exactly as for Phone.
        /// </summary>
        public static PredefinedGeometry PhoneLandscapeFill { get; } = new PredefinedGeometry("phone-landscape-fill");

        public static PredefinedGeometry PhoneLandscape { get; } = new PredefinedGeometry("phone-landscape");

        public static PredefinedGeometry PhoneVibrate { get; } = new PredefinedGeometry("phone-vibrate");

        public static PredefinedGeometry Phone { get; } = new PredefinedGeometry("phone");

        public static PredefinedGeometry PieChartFill { get; } = new PredefinedGeometry("pie-chart-fill");

        public static PredefinedGeometry PieChart { get; } = new PredefinedGeometry("pie-chart");

        public static PredefinedGeometry PipFill { get; } = new PredefinedGeometry("pip-fill");

        public static PredefinedGeometry Pip { get; } = new PredefinedGeometry("pip");

        public static PredefinedGeometry PlayFill { get; } = new PredefinedGeometry("play-fill");

        public static PredefinedGeometry Play { get; } = new PredefinedGeometry("play");

        public static PredefinedGeometry PlugFill { get; } = new PredefinedGeometry("plug-fill");

        public static PredefinedGeometry Plug { get; } = new PredefinedGeometry("plug");

        public static PredefinedGeometry PlusCircleFill { get; } = new PredefinedGeometry("plus-circle-fill");

        public static PredefinedGeometry PlusCircle { get; } = new PredefinedGeometry("plus-circle");

        public static PredefinedGeometry PlusSquareFill { get; } = new PredefinedGeometry("plus-square-fill");

        public static PredefinedGeometry PlusSquare { get; } = new PredefinedGeometry("plus-square");

        public static PredefinedGeometry Plus { get; } = new PredefinedGeometry("plus");

        public static PredefinedGeometry Power { get; } = new PredefinedGeometry("power");

        public static PredefinedGeometry PrinterFill { get; } = new PredefinedGeometry("printer-fill");

        public static PredefinedGeometry Printer { get; } = new PredefinedGeometry("printer");

        public static PredefinedGeometry PuzzleFill { get; } = new PredefinedGeometry("puzzle-fill");

        public static PredefinedGeometry Puzzle { get; } = new PredefinedGeometry("puzzle");

        public static PredefinedGeometry QuestionCircleFill { get; } = new PredefinedGeometry("question-circle-fill");

        public static PredefinedGeometry QuestionCircle { get; } = new PredefinedGeometry("question-circle");

        public static PredefinedGeometry QuestionDiamondFill { get; } = new PredefinedGeometry("question-diamond-fill");

        public static PredefinedGeometry QuestionDiamond { get; } = new PredefinedGeometry("question-diamond");

        public static PredefinedGeometry QuestionOctagonFill { get; } = new PredefinedGeometry("question-octagon-fill");

        public static PredefinedGeometry QuestionOctagon { get; } = new PredefinedGeometry("question-octagon");

        public static PredefinedGeometry QuestionSquareFill { get; } = new PredefinedGeometry("question-square-fill");

        public static PredefinedGeometry QuestionSquare { get; } = new PredefinedGeometry("question-square");

        /// <summary>
        /// Question can be given to code that takes INamedGeometry, since the class declares that
        /// interface. GeometryId is the public property a caller reads to get its "question"
        /// identifier.
        /// </summary>
        public static PredefinedGeometry Question { get; } = new PredefinedGeometry("question");

        public static PredefinedGeometry ReceiptCutoff { get; } = new PredefinedGeometry("receipt-cutoff");

        public static PredefinedGeometry Receipt { get; } = new PredefinedGeometry("receipt");

        /// <summary>
        /// Identifiers can end in a bare digit segment. "reception-0" through "reception-4" are
        /// five separate entries, related in this class only by similar text.
        /// </summary>
        public static PredefinedGeometry Reception0 { get; } = new PredefinedGeometry("reception-0");

        public static PredefinedGeometry Reception1 { get; } = new PredefinedGeometry("reception-1");

        public static PredefinedGeometry Reception2 { get; } = new PredefinedGeometry("reception-2");

        public static PredefinedGeometry Reception3 { get; } = new PredefinedGeometry("reception-3");

        public static PredefinedGeometry Reception4 { get; } = new PredefinedGeometry("reception-4");

        /// <summary>
        /// A "-fill" identifier whose bare form, "record", has no entry. The same holds for
        /// "rewind-fill", "seek-forward-fill", "step-back-fill" and "step-forward-fill" just below,
        /// so removing the suffix from these identifiers names nothing in this catalogue.
        /// </summary>
        public static PredefinedGeometry RecordFill { get; } = new PredefinedGeometry("record-fill");

        public static PredefinedGeometry ReplyAllFill { get; } = new PredefinedGeometry("reply-all-fill");

        public static PredefinedGeometry ReplyAll { get; } = new PredefinedGeometry("reply-all");

        public static PredefinedGeometry ReplyFill { get; } = new PredefinedGeometry("reply-fill");

        public static PredefinedGeometry Reply { get; } = new PredefinedGeometry("reply");

        public static PredefinedGeometry RewindFill { get; } = new PredefinedGeometry("rewind-fill");

        public static PredefinedGeometry RssFill { get; } = new PredefinedGeometry("rss-fill");

        public static PredefinedGeometry Rss { get; } = new PredefinedGeometry("rss");

        public static PredefinedGeometry Scissors { get; } = new PredefinedGeometry("scissors");

        public static PredefinedGeometry Screwdriver { get; } = new PredefinedGeometry("screwdriver");

        /// <summary>
        /// Cloning Search copies default options, because Search itself could never have had any
        /// set. The copy differs from the entry only in being a separate object that stays unfrozen
        /// until Freeze is called on it.
        /// </summary>
        public static PredefinedGeometry Search { get; } = new PredefinedGeometry("search");

        public static PredefinedGeometry SegmentedNav { get; } = new PredefinedGeometry("segmented-nav");

        /// <summary>
        /// These three entries sit between the "segmented-nav" and "server" identifiers.
        /// Initializer order changes nothing, so their position affects only reading, not which
        /// objects exist or their state.
        /// </summary>
        public static PredefinedGeometry SeekForwardFill { get; } = new PredefinedGeometry("seek-forward-fill");

        public static PredefinedGeometry StepBackFill { get; } = new PredefinedGeometry("step-back-fill");

        public static PredefinedGeometry StepForwardFill { get; } = new PredefinedGeometry("step-forward-fill");

        public static PredefinedGeometry Server { get; } = new PredefinedGeometry("server");

        public static PredefinedGeometry ShareFill { get; } = new PredefinedGeometry("share-fill");

        public static PredefinedGeometry Share { get; } = new PredefinedGeometry("share");

        public static PredefinedGeometry ShieldCheck { get; } = new PredefinedGeometry("shield-check");

        public static PredefinedGeometry ShieldExclamation { get; } = new PredefinedGeometry("shield-exclamation");

        /// <summary>
        /// In this family the word "fill" sits in the middle ("shield-fill-check") instead of at
        /// the end. Code that detects filled forms by a "-fill" ending would not classify this
        /// identifier that way, and the class itself gives "fill" no meaning.
        /// </summary>
        public static PredefinedGeometry ShieldFillCheck { get; } = new PredefinedGeometry("shield-fill-check");

        public static PredefinedGeometry ShieldFillExclamation { get; } = new PredefinedGeometry("shield-fill-exclamation");

        public static PredefinedGeometry ShieldFillMinus { get; } = new PredefinedGeometry("shield-fill-minus");

        public static PredefinedGeometry ShieldFillPlus { get; } = new PredefinedGeometry("shield-fill-plus");

        public static PredefinedGeometry ShieldFillX { get; } = new PredefinedGeometry("shield-fill-x");

        public static PredefinedGeometry ShieldFill { get; } = new PredefinedGeometry("shield-fill");

        public static PredefinedGeometry ShieldLockFill { get; } = new PredefinedGeometry("shield-lock-fill");

        public static PredefinedGeometry ShieldLock { get; } = new PredefinedGeometry("shield-lock");

        public static PredefinedGeometry ShieldMinus { get; } = new PredefinedGeometry("shield-minus");

        public static PredefinedGeometry ShieldPlus { get; } = new PredefinedGeometry("shield-plus");

        public static PredefinedGeometry ShieldShaded { get; } = new PredefinedGeometry("shield-shaded");

        public static PredefinedGeometry ShieldSlashFill { get; } = new PredefinedGeometry("shield-slash-fill");

        public static PredefinedGeometry ShieldSlash { get; } = new PredefinedGeometry("shield-slash");

        public static PredefinedGeometry ShieldX { get; } = new PredefinedGeometry("shield-x");

        public static PredefinedGeometry Shield { get; } = new PredefinedGeometry("shield");

        public static PredefinedGeometry ShiftFill { get; } = new PredefinedGeometry("shift-fill");

        public static PredefinedGeometry Shift { get; } = new PredefinedGeometry("shift");

        public static PredefinedGeometry ShopWindow { get; } = new PredefinedGeometry("shop-window");

        public static PredefinedGeometry Shop { get; } = new PredefinedGeometry("shop");

        public static PredefinedGeometry Shuffle { get; } = new PredefinedGeometry("shuffle");

        public static PredefinedGeometry Signpost2Fill { get; } = new PredefinedGeometry("signpost-2-fill");

        public static PredefinedGeometry Signpost2 { get; } = new PredefinedGeometry("signpost-2");

        public static PredefinedGeometry SignpostFill { get; } = new PredefinedGeometry("signpost-fill");

        public static PredefinedGeometry SignpostSplitFill { get; } = new PredefinedGeometry("signpost-split-fill");

        public static PredefinedGeometry SignpostSplit { get; } = new PredefinedGeometry("signpost-split");

        public static PredefinedGeometry Signpost { get; } = new PredefinedGeometry("signpost");

        public static PredefinedGeometry SimFill { get; } = new PredefinedGeometry("sim-fill");

        public static PredefinedGeometry Sim { get; } = new PredefinedGeometry("sim");

        public static PredefinedGeometry SkipBackwardFill { get; } = new PredefinedGeometry("skip-backward-fill");

        public static PredefinedGeometry SkipBackward { get; } = new PredefinedGeometry("skip-backward");

        public static PredefinedGeometry SkipEndFill { get; } = new PredefinedGeometry("skip-end-fill");

        public static PredefinedGeometry SkipEnd { get; } = new PredefinedGeometry("skip-end");

        public static PredefinedGeometry SkipForwardFill { get; } = new PredefinedGeometry("skip-forward-fill");

        public static PredefinedGeometry SkipForward { get; } = new PredefinedGeometry("skip-forward");

        public static PredefinedGeometry SkipStartFill { get; } = new PredefinedGeometry("skip-start-fill");

        public static PredefinedGeometry SkipStart { get; } = new PredefinedGeometry("skip-start");

        public static PredefinedGeometry SlashCircleFill { get; } = new PredefinedGeometry("slash-circle-fill");

        public static PredefinedGeometry SlashCircle { get; } = new PredefinedGeometry("slash-circle");

        public static PredefinedGeometry SlashSquareFill { get; } = new PredefinedGeometry("slash-square-fill");

        public static PredefinedGeometry SlashSquare { get; } = new PredefinedGeometry("slash-square");

        public static PredefinedGeometry Slash { get; } = new PredefinedGeometry("slash");

        public static PredefinedGeometry Sliders { get; } = new PredefinedGeometry("sliders");

        public static PredefinedGeometry Smartwatch { get; } = new PredefinedGeometry("smartwatch");

        public static PredefinedGeometry SortAlphaDownAlt { get; } = new PredefinedGeometry("sort-alpha-down-alt");

        public static PredefinedGeometry SortAlphaDown { get; } = new PredefinedGeometry("sort-alpha-down");

        public static PredefinedGeometry SortAlphaUpAlt { get; } = new PredefinedGeometry("sort-alpha-up-alt");

        public static PredefinedGeometry SortAlphaUp { get; } = new PredefinedGeometry("sort-alpha-up");

        public static PredefinedGeometry SortDownAlt { get; } = new PredefinedGeometry("sort-down-alt");

        public static PredefinedGeometry SortDown { get; } = new PredefinedGeometry("sort-down");

        public static PredefinedGeometry SortNumericDownAlt { get; } = new PredefinedGeometry("sort-numeric-down-alt");

        public static PredefinedGeometry SortNumericDown { get; } = new PredefinedGeometry("sort-numeric-down");

        public static PredefinedGeometry SortNumericUpAlt { get; } = new PredefinedGeometry("sort-numeric-up-alt");

        public static PredefinedGeometry SortNumericUp { get; } = new PredefinedGeometry("sort-numeric-up");

        public static PredefinedGeometry SortUpAlt { get; } = new PredefinedGeometry("sort-up-alt");

        /// <summary>
        /// "sort-up-alt" and "sort-down-alt" end in "-alt" rather than "-fill". To this class the
        /// suffix is just more characters in the identifier and has no effect on behaviour.
        /// </summary>
        public static PredefinedGeometry SortUp { get; } = new PredefinedGeometry("sort-up");

        public static PredefinedGeometry Soundwave { get; } = new PredefinedGeometry("soundwave");

        public static PredefinedGeometry SpeakerFill { get; } = new PredefinedGeometry("speaker-fill");

        public static PredefinedGeometry Speaker { get; } = new PredefinedGeometry("speaker");

        public static PredefinedGeometry Spellcheck { get; } = new PredefinedGeometry("spellcheck");

        public static PredefinedGeometry SquareFill { get; } = new PredefinedGeometry("square-fill");

        public static PredefinedGeometry SquareHalf { get; } = new PredefinedGeometry("square-half");

        /// <summary>
        /// SquareFill, SquareHalf and Square share the word "square" with many "-square" variants
        /// elsewhere, such as "check-square" and "x-square". The class keeps no index of such
        /// families; each line is independent.
        /// </summary>
        public static PredefinedGeometry Square { get; } = new PredefinedGeometry("square");

        public static PredefinedGeometry StarFill { get; } = new PredefinedGeometry("star-fill");

        public static PredefinedGeometry StarHalf { get; } = new PredefinedGeometry("star-half");

        public static PredefinedGeometry Star { get; } = new PredefinedGeometry("star");

        public static PredefinedGeometry StickiesFill { get; } = new PredefinedGeometry("stickies-fill");

        public static PredefinedGeometry Stickies { get; } = new PredefinedGeometry("stickies");

        public static PredefinedGeometry StickyFill { get; } = new PredefinedGeometry("sticky-fill");

        public static PredefinedGeometry Sticky { get; } = new PredefinedGeometry("sticky");

        public static PredefinedGeometry StopFill { get; } = new PredefinedGeometry("stop-fill");

        public static PredefinedGeometry Stop { get; } = new PredefinedGeometry("stop");

        public static PredefinedGeometry StoplightsFill { get; } = new PredefinedGeometry("stoplights-fill");

        public static PredefinedGeometry Stoplights { get; } = new PredefinedGeometry("stoplights");

        public static PredefinedGeometry StopwatchFill { get; } = new PredefinedGeometry("stopwatch-fill");

        public static PredefinedGeometry Stopwatch { get; } = new PredefinedGeometry("stopwatch");

        public static PredefinedGeometry Subtract { get; } = new PredefinedGeometry("subtract");

        public static PredefinedGeometry SuitClubFill { get; } = new PredefinedGeometry("suit-club-fill");

        public static PredefinedGeometry SuitClub { get; } = new PredefinedGeometry("suit-club");

        public static PredefinedGeometry SuitDiamondFill { get; } = new PredefinedGeometry("suit-diamond-fill");

        public static PredefinedGeometry SuitDiamond { get; } = new PredefinedGeometry("suit-diamond");

        public static PredefinedGeometry SuitHeartFill { get; } = new PredefinedGeometry("suit-heart-fill");

        public static PredefinedGeometry SuitHeart { get; } = new PredefinedGeometry("suit-heart");

        public static PredefinedGeometry SuitSpadeFill { get; } = new PredefinedGeometry("suit-spade-fill");

        public static PredefinedGeometry SuitSpade { get; } = new PredefinedGeometry("suit-spade");

        public static PredefinedGeometry Sun { get; } = new PredefinedGeometry("sun");

        public static PredefinedGeometry Sunglasses { get; } = new PredefinedGeometry("sunglasses");

        public static PredefinedGeometry Table { get; } = new PredefinedGeometry("table");

        public static PredefinedGeometry TabletFill { get; } = new PredefinedGeometry("tablet-fill");

        public static PredefinedGeometry TabletLandscapeFill { get; } = new PredefinedGeometry("tablet-landscape-fill");

        public static PredefinedGeometry TabletLandscape { get; } = new PredefinedGeometry("tablet-landscape");

        public static PredefinedGeometry Tablet { get; } = new PredefinedGeometry("tablet");

        public static PredefinedGeometry TagFill { get; } = new PredefinedGeometry("tag-fill");

        public static PredefinedGeometry Tag { get; } = new PredefinedGeometry("tag");

        public static PredefinedGeometry TagsFill { get; } = new PredefinedGeometry("tags-fill");

        public static PredefinedGeometry Tags { get; } = new PredefinedGeometry("tags");

        public static PredefinedGeometry TelephoneFill { get; } = new PredefinedGeometry("telephone-fill");

        public static PredefinedGeometry TelephoneForwardFill { get; } = new PredefinedGeometry("telephone-forward-fill");

        public static PredefinedGeometry TelephoneForward { get; } = new PredefinedGeometry("telephone-forward");

        public static PredefinedGeometry TelephoneInboundFill { get; } = new PredefinedGeometry("telephone-inbound-fill");

        public static PredefinedGeometry TelephoneInbound { get; } = new PredefinedGeometry("telephone-inbound");

        public static PredefinedGeometry TelephoneMinusFill { get; } = new PredefinedGeometry("telephone-minus-fill");

        public static PredefinedGeometry TelephoneMinus { get; } = new PredefinedGeometry("telephone-minus");

        public static PredefinedGeometry TelephoneOutboundFill { get; } = new PredefinedGeometry("telephone-outbound-fill");

        public static PredefinedGeometry TelephoneOutbound { get; } = new PredefinedGeometry("telephone-outbound");

        public static PredefinedGeometry TelephonePlusFill { get; } = new PredefinedGeometry("telephone-plus-fill");

        public static PredefinedGeometry TelephonePlus { get; } = new PredefinedGeometry("telephone-plus");

        public static PredefinedGeometry TelephoneXFill { get; } = new PredefinedGeometry("telephone-x-fill");

        public static PredefinedGeometry TelephoneX { get; } = new PredefinedGeometry("telephone-x");

        public static PredefinedGeometry Telephone { get; } = new PredefinedGeometry("telephone");

        public static PredefinedGeometry TerminalFill { get; } = new PredefinedGeometry("terminal-fill");

        public static PredefinedGeometry Terminal { get; } = new PredefinedGeometry("terminal");

        public static PredefinedGeometry TextCenter { get; } = new PredefinedGeometry("text-center");

        public static PredefinedGeometry TextIndentLeft { get; } = new PredefinedGeometry("text-indent-left");

        public static PredefinedGeometry TextIndentRight { get; } = new PredefinedGeometry("text-indent-right");

        public static PredefinedGeometry TextLeft { get; } = new PredefinedGeometry("text-left");

        public static PredefinedGeometry TextParagraph { get; } = new PredefinedGeometry("text-paragraph");

        public static PredefinedGeometry TextRight { get; } = new PredefinedGeometry("text-right");

        public static PredefinedGeometry TextareaResize { get; } = new PredefinedGeometry("textarea-resize");

        public static PredefinedGeometry TextareaT { get; } = new PredefinedGeometry("textarea-t");

        public static PredefinedGeometry Textarea { get; } = new PredefinedGeometry("textarea");

        public static PredefinedGeometry ThermometerHalf { get; } = new PredefinedGeometry("thermometer-half");

        public static PredefinedGeometry Thermometer { get; } = new PredefinedGeometry("thermometer");

        public static PredefinedGeometry ThreeDotsVertical { get; } = new PredefinedGeometry("three-dots-vertical");

        public static PredefinedGeometry ThreeDots { get; } = new PredefinedGeometry("three-dots");

        public static PredefinedGeometry ToggleOff { get; } = new PredefinedGeometry("toggle-off");

        /// <summary>
        /// ToggleOn and ToggleOff have no state of their own. Nothing in the class switches between
        /// them or records "on"; they are two fixed identifiers on two frozen objects.
        /// </summary>
        public static PredefinedGeometry ToggleOn { get; } = new PredefinedGeometry("toggle-on");

        public static PredefinedGeometry Toggle2Off { get; } = new PredefinedGeometry("toggle2-off");

        public static PredefinedGeometry Toggle2On { get; } = new PredefinedGeometry("toggle2-on");

        public static PredefinedGeometry Toggles { get; } = new PredefinedGeometry("toggles");

        public static PredefinedGeometry Toggles2 { get; } = new PredefinedGeometry("toggles2");

        public static PredefinedGeometry Tools { get; } = new PredefinedGeometry("tools");

        public static PredefinedGeometry TrashFill { get; } = new PredefinedGeometry("trash-fill");

        /// <summary>
        /// Cloning a clone works the same way. Clone Trash, set Pen on the copy, then clone that
        /// copy: the second copy is unfrozen, has the "trash" identifier and carries the Pen value
        /// from the first copy, while Trash itself keeps its defaults.
        /// </summary>
        public static PredefinedGeometry Trash { get; } = new PredefinedGeometry("trash");

        public static PredefinedGeometry Trash2Fill { get; } = new PredefinedGeometry("trash2-fill");

        public static PredefinedGeometry Trash2 { get; } = new PredefinedGeometry("trash2");

        public static PredefinedGeometry TreeFill { get; } = new PredefinedGeometry("tree-fill");

        public static PredefinedGeometry Tree { get; } = new PredefinedGeometry("tree");

        public static PredefinedGeometry TriangleFill { get; } = new PredefinedGeometry("triangle-fill");

        public static PredefinedGeometry TriangleHalf { get; } = new PredefinedGeometry("triangle-half");

        public static PredefinedGeometry Triangle { get; } = new PredefinedGeometry("triangle");

        public static PredefinedGeometry TrophyFill { get; } = new PredefinedGeometry("trophy-fill");

        public static PredefinedGeometry Trophy { get; } = new PredefinedGeometry("trophy");

        public static PredefinedGeometry TruckFlatbed { get; } = new PredefinedGeometry("truck-flatbed");

        public static PredefinedGeometry Truck { get; } = new PredefinedGeometry("truck");

        public static PredefinedGeometry TvFill { get; } = new PredefinedGeometry("tv-fill");

        public static PredefinedGeometry Tv { get; } = new PredefinedGeometry("tv");

        public static PredefinedGeometry TypeBold { get; } = new PredefinedGeometry("type-bold");

        /// <summary>
        /// "type-h1" to "type-h3" keep the letter and digit together in one segment; the properties
        /// TypeH1 to TypeH3 capitalise only the h.
        /// </summary>
        public static PredefinedGeometry TypeH1 { get; } = new PredefinedGeometry("type-h1");

        public static PredefinedGeometry TypeH2 { get; } = new PredefinedGeometry("type-h2");

        public static PredefinedGeometry TypeH3 { get; } = new PredefinedGeometry("type-h3");

        public static PredefinedGeometry TypeItalic { get; } = new PredefinedGeometry("type-italic");

        public static PredefinedGeometry TypeStrikethrough { get; } = new PredefinedGeometry("type-strikethrough");

        public static PredefinedGeometry TypeUnderline { get; } = new PredefinedGeometry("type-underline");

        public static PredefinedGeometry Type { get; } = new PredefinedGeometry("type");

        public static PredefinedGeometry UiChecksGrid { get; } = new PredefinedGeometry("ui-checks-grid");

        public static PredefinedGeometry UiChecks { get; } = new PredefinedGeometry("ui-checks");

        public static PredefinedGeometry UiRadiosGrid { get; } = new PredefinedGeometry("ui-radios-grid");

        public static PredefinedGeometry UiRadios { get; } = new PredefinedGeometry("ui-radios");

        /// <summary>
        /// Union, Intersect, Subtract and Exclude combine no geometry here. Each is a frozen entry
        /// whose behaviour is limited to returning its identifier, its size and its options.
        /// </summary>
        public static PredefinedGeometry Union { get; } = new PredefinedGeometry("union");

        public static PredefinedGeometry UnlockFill { get; } = new PredefinedGeometry("unlock-fill");

        public static PredefinedGeometry Unlock { get; } = new PredefinedGeometry("unlock");

        public static PredefinedGeometry UpcScan { get; } = new PredefinedGeometry("upc-scan");

        public static PredefinedGeometry Upc { get; } = new PredefinedGeometry("upc");

        public static PredefinedGeometry Upload { get; } = new PredefinedGeometry("upload");

        public static PredefinedGeometry VectorPen { get; } = new PredefinedGeometry("vector-pen");

        public static PredefinedGeometry ViewList { get; } = new PredefinedGeometry("view-list");

        public static PredefinedGeometry ViewStacked { get; } = new PredefinedGeometry("view-stacked");

        public static PredefinedGeometry Voicemail { get; } = new PredefinedGeometry("voicemail");

        public static PredefinedGeometry VolumeDownFill { get; } = new PredefinedGeometry("volume-down-fill");

        public static PredefinedGeometry VolumeDown { get; } = new PredefinedGeometry("volume-down");

        public static PredefinedGeometry VolumeMuteFill { get; } = new PredefinedGeometry("volume-mute-fill");

        public static PredefinedGeometry VolumeMute { get; } = new PredefinedGeometry("volume-mute");

        public static PredefinedGeometry VolumeOffFill { get; } = new PredefinedGeometry("volume-off-fill");

        public static PredefinedGeometry VolumeOff { get; } = new PredefinedGeometry("volume-off");

        public static PredefinedGeometry VolumeUpFill { get; } = new PredefinedGeometry("volume-up-fill");

        public static PredefinedGeometry VolumeUp { get; } = new PredefinedGeometry("volume-up");

        /// <summary>
        /// Another two-letter property; its shown code is only the frozen entry with identifier
        /// "vr".
        /// </summary>
        public static PredefinedGeometry Vr { get; } = new PredefinedGeometry("vr");

        public static PredefinedGeometry WalletFill { get; } = new PredefinedGeometry("wallet-fill");

        public static PredefinedGeometry Wallet { get; } = new PredefinedGeometry("wallet");

        public static PredefinedGeometry Wallet2 { get; } = new PredefinedGeometry("wallet2");

        public static PredefinedGeometry Watch { get; } = new PredefinedGeometry("watch");

        public static PredefinedGeometry Wifi1 { get; } = new PredefinedGeometry("wifi-1");

        public static PredefinedGeometry Wifi2 { get; } = new PredefinedGeometry("wifi-2");

        public static PredefinedGeometry WifiOff { get; } = new PredefinedGeometry("wifi-off");

        public static PredefinedGeometry Wifi { get; } = new PredefinedGeometry("wifi");

        public static PredefinedGeometry Window { get; } = new PredefinedGeometry("window");

        public static PredefinedGeometry Wrench { get; } = new PredefinedGeometry("wrench");

        public static PredefinedGeometry XCircleFill { get; } = new PredefinedGeometry("x-circle-fill");

        public static PredefinedGeometry XCircle { get; } = new PredefinedGeometry("x-circle");

        public static PredefinedGeometry XDiamondFill { get; } = new PredefinedGeometry("x-diamond-fill");

        public static PredefinedGeometry XDiamond { get; } = new PredefinedGeometry("x-diamond");

        public static PredefinedGeometry XOctagonFill { get; } = new PredefinedGeometry("x-octagon-fill");

        public static PredefinedGeometry XOctagon { get; } = new PredefinedGeometry("x-octagon");

        public static PredefinedGeometry XSquareFill { get; } = new PredefinedGeometry("x-square-fill");

        public static PredefinedGeometry XSquare { get; } = new PredefinedGeometry("x-square");

        /// <summary>
        /// A single-letter property whose code is the frozen entry with identifier "x". The
        /// XCircle, XDiamond, XOctagon and XSquare entries above it use "x-" identifiers and are
        /// separate instances.
        /// </summary>
        public static PredefinedGeometry X { get; } = new PredefinedGeometry("x");

        /// <summary>
        /// ZoomIn and ZoomOut scale nothing. Their reported size is the same fixed 16 by 16, and
        /// Stretch stays at its default unless it is set on a clone.
        /// </summary>
        public static PredefinedGeometry ZoomIn { get; } = new PredefinedGeometry("zoom-in");

        /// <summary>
        /// The final entry. Static initializers run in textual order before any of these properties
        /// can be read, so every entry from AlarmFill down to here already exists when the first
        /// one is used. A new entry is one more line of this form. Nothing checks that its
        /// identifier literal differs from existing ones, so a duplicated string would create two
        /// distinct objects with equal GeometryId.
        /// </summary>
        public static PredefinedGeometry ZoomOut { get; } = new PredefinedGeometry("zoom-out");
    }
}
