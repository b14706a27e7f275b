// Stand-in for CPF's animation (CPF is a renderer served by no registry): nothing is animated.
namespace CPF.Animation
{
    public enum AnimateMode
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }
}
