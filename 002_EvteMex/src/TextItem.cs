/*
 * Draws one line of gray text centered horizontally in its host's width, at a vertical offset set
 * through OnMouseWheel. Height is fixed at 12, and the caption, content rectangle and tooltip text
 * are plain stored values returned by their accessors.
 */
using System;
using CPF.Drawing;
using CPF;
using System.Runtime.CompilerServices;
using TextUtilities;
using DrawableSurface;
using RenderSurfaceHost;

class TextItem : ChatControlBase
{

    #region 私有成员

    SolidColorBrush brush = new SolidColorBrush(Color.Gray);
    /// <summary>
    /// Vertical drawing offset, replaced wholesale by OnMouseWheel rather than accumulated.
    /// </summary>
    int top = 0;
    public string Text;
    ChatContentHost parent = null;
    Rect size;
    internal bool isEmphasized = false;
    string _toolTipText = String.Empty;
    public int Height
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return _Height;
        }
    }
    int _Height;
    Rect _contentRect;
    string _caption;

    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Title()
    {
        return _toolTipText;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Rect Bounds()
    {
        return _contentRect;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetContentRect(Rect value)
    {
        _contentRect = value;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Caption()
    {
        return _caption;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyCaption(string value)
    {
        _caption = value;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMouseWheel(int top)
    {
        this.top = top;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TextItem(string text, ChatContentHost parent, bool isEmphasized = false)
    {
        this.isEmphasized = isEmphasized;
        this.Text = text;
        this.parent = parent;
        // Fixed to match the 12-point font Draw uses; Height never changes afterwards.
        _Height = 12;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Draw(DrawingContext dc)
    {
        string defaultFont = "consolas";
       
        Font font = new Font(defaultFont, 12);
        // Measured on every draw, so changes to Text take effect on the next render; a null or
        // empty Text measures as zero width.
        var textSize = TextMeasurer.MeasureText(Text, font);
        size = new Rect(0, top, 500, 200);
        // Centers on the host width: a 400 wide host and 100 wide text give X = 150; text wider
        // than the host gives a negative X.
        size.X = (parent.ActualSize.Width - textSize.Width) / 2;
       
        dc.DrawString(new Point(size.X, size.Y), brush, Text, font, default);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMouseUp()
    {

    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMouseDown(Point location)
    {
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMouseMove(Point location)
    {

    }
}
