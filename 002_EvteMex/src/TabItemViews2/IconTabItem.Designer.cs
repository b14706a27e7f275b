using CPF.Controls;

namespace TabItemViews2
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    internal class IconTabItem : TabItem
    {
        private object iconSource;
        private Picture picture;

        public object GetIconSource()
        {
            return iconSource;
        }

        public void SetIconSource(object value)
        {
            iconSource = value;
        }

        protected override void InitializeComponent()
        {
            Width = (global::CPF.FloatField)68.5;
            Height = 30;

            #region 子元素

            // BorderLeft
            Border borderLeft = new Border()
            {
                BorderFill = Resources.StringDecryptor.GetStringAt(7432),
                BorderType = BorderType.BorderThickness,
                BorderThickness = new CPF.Thickness(0,0,0,0),
                Background = Resources.StringDecryptor.GetStringAt(7432),
                MarginTop = (global::CPF.FloatField)0,
                MarginLeft = (global::CPF.FloatField)0,
                Height = (global::CPF.FloatField)30,
                Width = (global::CPF.FloatField)68.5,
                Child = new Picture() {
                    Name = Resources.StringDecryptor.GetStringAt(21572),
                    PresenterFor = this,
                    MarginLeft = 25,
                    Width = (global::CPF.FloatField)18,
                    Height = (global::CPF.FloatField)18,
                    Stretch = Stretch.Fill,
                    Source = GetIconSource(),
                }
            };

            this.Children.Add<global::CPF.Controls.Border>(borderLeft);

            // BorderRight
            Border borderRight = new Border()
            {
                BorderFill = Resources.StringDecryptor.GetStringAt(7432),
                BorderType = BorderType.BorderThickness,
                BorderThickness = new CPF.Thickness(0, 0, 0, 0),
                Background = Resources.StringDecryptor.GetStringAt(7432),
                MarginTop = (global::CPF.FloatField)(-5),
                MarginLeft = (global::CPF.FloatField)0,
                Height = (global::CPF.FloatField)5,
                Width = (global::CPF.FloatField)274
            };

            
            this.Children.Add<global::CPF.Controls.Border>(borderRight);
            #endregion

            #region 触发器

            // Trigger0
            this.Triggers.Add(new CPF.Styling.Trigger
            {
                Property = Resources.StringDecryptor.GetStringAt(39344),
                TargetRelation = CPF.Relation.Me.Children(e => e is Border),
                Setters =
                {
                    { Resources.StringDecryptor.GetStringAt(39368), Resources.StringDecryptor.GetStringAt(39392) },
                    { Resources.StringDecryptor.GetStringAt(7616), Resources.StringDecryptor.GetStringAt(39418) },
                }
            });

            // Trigger 1
            this.Triggers.Add(new CPF.Styling.Trigger
            {
                Property = Resources.StringDecryptor.GetStringAt(39344),
                TargetRelation = CPF.Relation.Me,
                Setters =
                {
                    { Resources.StringDecryptor.GetStringAt(34870), Resources.StringDecryptor.GetStringAt(39418) },
                }
            });
            #endregion

            #region 模板元素

            picture = FindPresenterByName<Picture>(Resources.StringDecryptor.GetStringAt(21572));
            #endregion
        }

        public void UpdateIcon(object source)
        {
            picture.Source = source;
        }
    }
}
