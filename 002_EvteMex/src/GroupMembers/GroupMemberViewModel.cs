using CPF;
using CPF.Drawing;

namespace GroupMembers
{
    /// <summary>
    /// What GroupMemberPickerWindow shows on its right: the chosen users and their count.
    /// </summary>
    internal class GroupMemberViewModel : CpfObject
    {
        public Collection<SelectedUserModel> UserSelectedModels
        {
            get { return this.GetValue<Collection<SelectedUserModel>>(); }
            set { this.SetValue(value); }
        }

        public int Count
        {
            get { return this.GetValue<int>(); }
            set { this.SetValue(value); }
        }
    }

    /// <summary>
    /// One chosen user of GroupMemberPickerWindow: the ID, the name and the head image.
    /// </summary>
    internal class SelectedUserModel : CpfObject
    {
        public SelectedUserModel(string id, string name, Image headImage)
        {
            this.ID = id;
            this.Name = name;
            this.HeadImage = headImage;
        }

        public string ID
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public string Name
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public Image HeadImage
        {
            get { return this.GetValue<Image>(); }
            set { this.SetValue(value); }
        }
    }
}
