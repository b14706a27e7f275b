/*
 * Once the window finishes initializing, it places the caret at the end of the first TextBox found
 * in it.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Input;
using CPF.Shapes;
using CPF.Drawing;
using CPF.Animation;
using CPF.Charts;

namespace BaseWindows
{
    using Imaging;

    internal class FocusingWindow : Window
    {
        public FocusingWindow()
        {
            Initialized += FocusFirstTextBox;
        }

        private void FocusFirstTextBox(object sender, EventArgs e)
        {
            // Only the first match gets focus. If the window holds no TextBox, focus is left
            // unchanged.
            var list = new List<TextBox>(Find<TextBox>());
            if (list != null&&list.Count>0)
            {
                ControlExtensions.FocusEnd(list[0]);
            }
        }
    }
}
