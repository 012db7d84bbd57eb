/*
 * Holds a path-data string with optional width and height, plus rendering options (pen, fill,
 * background, stretch, fill rule, foreground colour). Callers can change the options only through
 * the explicit IModifiableRenderingOptions and IModifiablePathRenderingOptions members. Once
 * IFreezable.Freeze runs, each of those setters throws. Clone builds a new instance with the same
 * data and option values.
 */
using System;
using System.Drawing;
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
  public sealed class PathGeometry : IPathGeometry, IModifiablePathRenderingOptions
  {
    /// <summary>
    /// Only Freeze sets this and nothing clears it, so freezing is one-way for this instance; every
    /// modifiable setter below checks it.
    /// </summary>
    private bool _isFrozen;

    public string PathData { get; }

    public PathGeometry(string pathData, double? width = null, double? height = null)
    {
      this.PathData = pathData;
      // A null argument becomes Maybe.Nothing; Clone turns Nothing back into null, so a width of
      // 24 copies as 24 and no width stays none.
      this.Width = width.HasValue ? Maybe.New(width.Value) : Maybe.Nothing;
      this.Height = height.HasValue ? Maybe.New(height.Value) : Maybe.Nothing;
    }

    public IGeometry Clone()
    {
      // _isFrozen is not carried over, so the copy starts unfrozen even when this instance is
      // frozen, and its options can be set again.
      var result = new PathGeometry(
        PathData,
        Width.HasValue ? Width.Value : (double?)null,
        Height.HasValue ? Height.Value : (double?)null
      )
      {
        ForegroundColor = ForegroundColor,
        Fill = Fill,
        FillRule = FillRule,
        Background = Background,
        Stretch = Stretch,
        Pen = Pen
      };
      return result;
    }

    public Maybe<double> Width { get; }

    public Maybe<double> Height { get; }
    
    /// <summary>
    /// The setters are private, so outside code changes these values only through the interface
    /// properties below.
    /// </summary>
    public Maybe<Pen> Pen { get; private set; }
    public Maybe<Brush> Fill { get; private set; }
    public Maybe<Brush> Background { get; private set; }
    public Maybe<Stretch> Stretch { get; private set; }
    public Maybe<UI.Common.Drawing.FillRule> FillRule { get; private set; }
    public Maybe<System.Drawing.Color> ForegroundColor { get; private set; }

    // IFreezable

    bool IFreezable.CanFreeze => true;

    bool IFreezable.IsFrozen => _isFrozen;

    void IFreezable.Freeze()
    {
      _isFrozen = true;
    }

    Maybe<Brush> IModifiableRenderingOptions.Fill
    {
      get { return Fill; }
      set
      {
        // The check comes before the assignment, so a rejected write leaves the previous value
        // unchanged.
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        Fill = value;
      }
    }

    Maybe<UI.Common.Drawing.FillRule> IModifiablePathRenderingOptions.FillRule
    {
      get { return FillRule; }
      set
      {
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        FillRule = value;
      }
    }

    Maybe<Brush> IModifiableRenderingOptions.Background
    {
      get { return Background; }
      set
      {
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        Background = value;
      }
    }

    Maybe<Stretch> IModifiableRenderingOptions.Stretch
    {
      get { return Stretch; }
      set
      {
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        Stretch = value;
      }
    }

    Maybe<Pen> IModifiableRenderingOptions.Pen
    {
      get { return Pen; }
      set
      {
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        Pen = value;
      }
    }

    Maybe<System.Drawing.Color> IModifiableRenderingOptions.ForegroundColor
    {
      get { return ForegroundColor; }
      set
      {
        if (_isFrozen)
        {
          throw new Exception("Cannot modify a frozen instance!");
        }

        ForegroundColor = value;
      }
    }
  }
}
