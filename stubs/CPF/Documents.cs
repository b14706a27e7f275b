// Stand-in for CPF's text document (CPF is a UI framework served by no registry): a text box's
// content as blocks, characters and embedded elements.
using CPF.Controls;
using CPF.Drawing;

namespace CPF.Documents
{
    public interface IDocumentElement
    {
    }

    public class ContentElement : CpfObject
    {
    }

    public class Block : ContentElement, IDocumentElement
    {
        public Block() { }

        public Block(string text, int styleId)
        {
            foreach (char c in text ?? "") Children.Add(new DocumentChar(c));
        }

        public Collection<IDocumentElement> Children { get; } = new Collection<IDocumentElement>();
        public TextAlignment TextAlignment { get { return GetValue<TextAlignment>(); } set { SetValue(value); } }
        public FloatField Width { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        public FloatField MaxWidth { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        public bool WordWarp { get { return GetValue<bool>(); } set { SetValue(value); } }
        public Thickness Margin { get { return GetValue<Thickness>(); } set { SetValue(value); } }
        public float Top { get { return GetValue<float>(); } set { SetValue(value); } }

        public void Add(params IDocumentElement[] elements)
        {
            foreach (IDocumentElement e in elements) Children.Add(e);
        }
    }

    public class Document : Block
    {
    }

    public class DocumentChar : IDocumentElement
    {
        public DocumentChar(char c)
        {
            Char = c;
        }

        public char Char { get; private set; }
        public float Top { get; set; }
    }

    public class InlineUIContainer : IDocumentElement
    {
        public UIElement UIElement { get; set; }
    }
}
