// Stand-in for CPF's shapes (CPF is a renderer served by no registry): their values only.
using CPF.Drawing;

namespace CPF.Shapes
{
    public class Line : Shape
    {
        public Point StartPoint { get { return GetValue<Point>(); } set { SetValue(value); } }
        public Point EndPoint { get { return GetValue<Point>(); } set { SetValue(value); } }
    }

    public class Polygon : Shape
    {
        public Collection<Point> Points { get; } = new Collection<Point>();
    }

    public class Polyline : Shape
    {
        public Collection<Point> Points { get; } = new Collection<Point>();
    }

    public class Rectangle : Shape
    {
    }

    public class Path : Shape
    {
    }
}
