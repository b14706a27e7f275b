/*
 * Test control that draws over its base rendering. It draws blue one-pixel lines from the origin
 * to each point with a whole y value on the line through (1,1) and (9,9).
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Loggers;
using Controls;
using EvteMex;
using Dialogs3;
using CPF.Input;

namespace EvteMex.Flat.Linux.Views
{
	[CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Views/Stylesheet1.css")]
    public class TestControl : CPF.Controls.Control
    {
    	protected override void InitializeComponent()
    	{
    		
    	}
    	
    	protected override void OnRender(DrawingContext dc)
    	{
    		base.OnRender(dc);
    		
    		Point p0 = new Point(1, 1), p1 = new Point(9, 9);
    		for (int x = (int)p0.X +1;x<p1.X;x++)
    		{
    			// The slope here is (1-9)/(1-9) = 1, so y equals x for x from 2 to 8. frac is 0
    			// each time, so seven lines are drawn, to (2,2) through (8,8).
    			double k = (p0.Y - p1.Y)/(p0.X - p1.X); //除数不能为0
    			double y = k*(x - p0.X) + p0.Y; //由已知点算出直线上的坐标点
    			double frac = y - (int)y; //直接除会有小数表示不精准问题，去小数部分便于判断
    			if(0.001 > frac && frac > -0.001)
    			{
    				dc.DrawLine(new Stroke(1.0f), new SolidColorBrush(Color.Blue),
    				            new Point((float)0,(float)0),//起点坐标
    				            new Point((float)x,(float)y));//终点坐标
    			}
    		}
    	}
    }
}
