// Stand-in for CPF (served by no registry): the style a designer loads; nothing reads it here.
using System;

namespace CPF.Design
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DesignerLoadStyleAttribute : Attribute
    {
        public DesignerLoadStyleAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
