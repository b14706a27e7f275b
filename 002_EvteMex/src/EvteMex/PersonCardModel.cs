using CPF.Drawing;

namespace EvteMex
{
    /// <summary>
    /// A user's card sent in a chat: whose card it is, its name and head image, and who sent it.
    /// </summary>
    internal class PersonCardModel
    {
        public string CardID { get; set; }

        public string NickName { get; set; }

        public string UserID { get; set; }

        public Image CardImage { get; set; }
    }
}
