/*
 * Defines a data grid column template: a 25-high gradient header with a text block that presents
 * the column, plus a 6-wide thumb on the right edge. The thumb's DragDelta command runs
 * ThumbDragDelta, and the thumb is visible only while the column's IsSpecial is true. Pressing the
 * mouse captures it and releasing frees it. Hover and focus triggers swap in a stronger gradient
 * and a drop shadow, and DelegateCache builds each shared delegate once, on first use.
 */
using System;
using System.Runtime.CompilerServices;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using CPF.Styling;

namespace DataGridStyles
{
	[CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
	internal class ResizableColumnTemplate : CPF.Controls.DataGridColumnTemplate
	{
		protected override void InitializeComponent()
		{
			base.BorderType = CPF.Controls.BorderType.BorderThickness;
			base.BorderFill = CPF.Drawing.Color.FromArgb(255, 197, 197, 197);
			float num = 0f;
			float num2 = 0f;
			float num3 = 0f;
			float num4 = 0f;
			base.BorderThickness = new CPF.Thickness(num, num2, num3, num4);
			base.Background = new CPF.LinearGradientFill
			{
				EndPoint = new CPF.PointField((CPF.FloatField)0, (CPF.FloatField)1),
				GradientStops = 
				{
					new CPF.Drawing.GradientStop(CPF.Drawing.Color.White, 0f),
					new CPF.Drawing.GradientStop(CPF.Drawing.Color.LightSkyBlue, 1f)
				}
			};
			this.Height = (CPF.FloatField)25;
			this.Children.Add<CPF.Controls.TextBlock>(new CPF.Controls.TextBlock
			{
				Name = "text",
				PresenterFor = this,
				Foreground = CPF.Drawing.Color.FromRgb(66, 139, 202)
			});
			CPF.UIElementCollection uielementCollection = this.Children;
			CPF.Controls.Thumb thumb = new CPF.Controls.Thumb();
			thumb.ZIndex = 2;
			thumb.Width = (CPF.FloatField)6;
			thumb.Height = (CPF.FloatField)1;
			thumb.Cursor = CPF.Cursors.SizeWestEast;
			thumb.MarginRight = (CPF.FloatField)(-2);
			thumb.Background = null;
			((CpfObject)thumb).Commands.Add("DragDelta", new Action<CpfObject, object>(this.ThumbDragDelta));
			((CpfObject)thumb).Bindings.Add("Visibility", "IsSpecial", this.Column, BindingMode.OneWay, DelegateCache.VisibilityConverter ?? (DelegateCache.VisibilityConverter = new Func<object, object>(DelegateCache.Instance.ToVisibility)), null, null, null);
			uielementCollection.Add<CPF.Controls.Thumb>(thumb);
			base.Commands.Add("MouseDown", DelegateCache.CaptureMouseAction ?? (DelegateCache.CaptureMouseAction = new Action<CpfObject, object>(DelegateCache.Instance.CaptureMouse4)));
			base.Commands.Add("MouseUp", DelegateCache.ReleaseMouseAction ?? (DelegateCache.ReleaseMouseAction = new Action<CpfObject, object>(DelegateCache.Instance.ReleaseMouse)));
			((Collection<Trigger>)base.Triggers).Add(new Trigger
			{
				Property = "MouseOver",
				Setters = 
				{
					{
						"Background",
						new CPF.LinearGradientFill
						{
							EndPoint = new CPF.PointField((CPF.FloatField)0, (CPF.FloatField)1),
							GradientStops = 
							{
								new CPF.Drawing.GradientStop(CPF.Drawing.Color.FromArgb(255, 153, 198, 233), 0f),
								new CPF.Drawing.GradientStop(CPF.Drawing.Color.FromArgb(255, 38, 155, 241), 1f)
							}
						}
					},
					{
						"Effect",
						"drop(0 0 5 0 rgb(25 103 154) 0.6)"
					}
				}
			});
			((Collection<Trigger>)base.Triggers).Add(new Trigger
			{
				Property = "HoverOrFocused",
				Setters = 
				{
					{
						"Background",
						new CPF.LinearGradientFill
						{
							EndPoint = new CPF.PointField((CPF.FloatField)0, (CPF.FloatField)1),
							GradientStops = 
							{
								new CPF.Drawing.GradientStop(CPF.Drawing.Color.FromArgb(255, 204, 235, 255), 0f),
								new CPF.Drawing.GradientStop(CPF.Drawing.Color.FromArgb(255, 102, 180, 242), 1f)
							}
						}
					},
					{
						"Effect",
						"drop(0 0 5 0 rgb(25 103 154) 0.6)"
					}
				}
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ResizableColumnTemplate()
		{
			
		}

		[Serializable]
		private sealed class DelegateCache
		{
			static DelegateCache()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public DelegateCache()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal object ToVisibility(object value)
			{
				// This is an unboxing cast, so a null or non-bool value throws instead of mapping
				// to Collapsed.
				return ((bool)value) ? CPF.Visibility.Visible : CPF.Visibility.Collapsed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void CaptureMouse4(CpfObject sender, object args)
			{
				(sender as CPF.UIElement).CaptureMouse();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void ReleaseMouse(CpfObject sender, object args)
			{
				(sender as CPF.UIElement).ReleaseMouseCapture();
			}

			public static readonly DelegateCache Instance = new DelegateCache();

			public static Action<CpfObject, object> CaptureMouseAction;

			public static Action<CpfObject, object> ReleaseMouseAction;

			public static Func<object, object> VisibilityConverter;
		}
	}
}
