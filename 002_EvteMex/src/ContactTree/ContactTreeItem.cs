/*
 * Tree view row that binds an image, online badge, title and gray preview text.
 */
using System.Drawing;
using CPF;
using CPF.Behaviors;
using CPF.Controls;
using CPF.Drawing;
using Utilities;

namespace ContactTree
{
	internal class ContactTreeItem : TreeViewItem
	{
       



		protected override void InitializeComponent()
		{
            Width = 3154F;
            Height = 55F;
            MaxWidth = 41760F;
		    


			Children.Add(new Picture 
			{
				MarginLeft = 7.9F,
				Height = 40F,
				Width = 40F,
				Stretch = Stretch.Fill,
				Bindings = { { "Image", "Image" } }
            });


			Children.Add(new Picture
			{
				MarginLeft = 37.9F,
				MarginBottom = 8,
				Height = 10F,
				Width = 10F,
				Stretch = Stretch.Fill,
                Source = "avatarStates",
				Bindings = { { "Visibility", "IsOnline", null, BindingMode.OneWay, u => UiResources.ToVisibility((bool)u) } }
			});


			Children.Add(new TextBlock 
			{ 
				FontSize = 14F,
				MarginLeft = 63.5F,
				MarginTop = 7.3F,
				Text = "test1",
				TextTrimming = TextTrimming.CharacterEllipsis,
				MaxHeight = 20,
				MarginRight = 5,
				Bindings = { { "Text", "ShowText" } }
			});

			Children.Add(new TextBlock
			{
				Foreground = CPF.Drawing.KnownBrushes.Gray,
				MarginLeft = 62.1F,
                ClipToBounds=true,
				MarginTop = 30F,
				MarginRight = 5,
				Height = 16,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Text="钻粉修汗拉绿，还有那些高定，但总体来说大家看C位采访视频，里面一些登机牌作为装饰。不好垃圾。价值有限。二奢这笔钱，全部打到账上作为日常采购的商超积分。没有看视频，对林悦的印象的确停留在一半鬼一半美女的层面",
                Bindings = { { "Text", "Content" } }
            });




            Commands.Add("Select", (p, o) =>
            {
                SingleSelect();
            });

            Triggers.Add("PointerEntered", CPF.Relation.Me, null,
                ("PseudoClasses", "PointerOver"));
            Triggers.Add("PointerLeaving", CPF.Relation.Me, null,
                ("PseudoClasses", "PointerOver"));


		}
	}
}
