/*
 * Test control holding a 380 by 40 red WrapPanel named antichain. Any mouse press on the control
 * finds the panel by name and sets a margin of 200 on every side.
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
    public class test : CPF.Controls.Control
    {
    	protected override void InitializeComponent()
    	{
    		this.Width = 400;
    		this.Height = 400;
    		var c0 = Children;
    		Grid grid = new Grid()
    		{
    			Size = SizeField.Fill,
    			Background = Color.Transparent,
    		};
    			grid.Children.Add<WrapPanel>(new WrapPanel()
    					{
    						PresenterFor = this,
    						Name = "antichain",
    						Width = 380,
    						Height = 40,
    						Background = Color.Red,
    						Cursor = Cursors.Hand,
    					});
    		c0.Add(grid);
    	}	

    	protected override void OnMouseDown(MouseButtonEventArgs e)
    	{
    		base.OnMouseDown(e);
    		
    		var q= FindPresenterByName<WrapPanel>("antichain");
    		q.Margin = new Thickness(200);
    	}
    }
}
