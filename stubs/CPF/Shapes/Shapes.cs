// Stand-in for CPF's shapes (CPF is a renderer served by no registry): their values only.
using CPF.Drawing;

namespace CPF.Shapes
{
    public abstract class Shape : UIElement
    {
        public ViewFill StrokeFill { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public Stroke StrokeStyle { get { return GetValue<Stroke>(); } set { SetValue(value); } }
        public ViewFill Fill { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
    }

    public class Ellipse : Shape
    {
    }
}
