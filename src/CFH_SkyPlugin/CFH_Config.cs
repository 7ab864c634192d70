/*
 * Keeps the four settings in input controls laid out as label and box pairs, and each property
 * reads or writes its control directly, so the controls themselves are the only copy of the
 * values. In the tests, code sets these properties and then calls ParseConfigPanel to apply them,
 * while ParseRawconfig writes restored values back into them.
 */
using System;
using System.Windows.Forms;

namespace CFH_SkyPlugin
{
    //the plug-in's settings, shown by the host through GetConfigPanel
    public class CFH_Config : UserControl
    {
        private TextBox hygrometerNumberBox = new TextBox();
        private TextBox preFltDetSigBox = new TextBox();
        private TextBox preFltSpecularBox = new TextBox();
        private NumericUpDown daisyChainIndexBox = new NumericUpDown();

        public CFH_Config()
        {
            //0 takes every index; -1 comes from a rawconfig written before any CFH packet
            daisyChainIndexBox.Minimum = -1;
            // The upper bound is 255, the most one byte holds; the index travels as two hex
            // characters in each packet.
            daisyChainIndexBox.Maximum = 255;

            // The table fills its two columns row by row, so each label has to be added just
            // before its box.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            table.Controls.Add(new Label { Text = "Hygrometer Number:", AutoSize = true });
            table.Controls.Add(hygrometerNumberBox);
            table.Controls.Add(new Label { Text = "PreFlight Detector Signal:", AutoSize = true });
            table.Controls.Add(preFltDetSigBox);
            table.Controls.Add(new Label { Text = "PreFlight Specular:", AutoSize = true });
            table.Controls.Add(preFltSpecularBox);
            table.Controls.Add(new Label { Text = "Daisy Chain Index (0: any):", AutoSize = true });
            table.Controls.Add(daisyChainIndexBox);
            Controls.Add(table);
            AutoSize = true;
        }

        public string HygrometerNumber
        {
            get { return hygrometerNumberBox.Text; }
            set { hygrometerNumberBox.Text = value; }
        }

        public string PreFltDetSig
        {
            get { return preFltDetSigBox.Text; }
            set { preFltDetSigBox.Text = value; }
        }

        public string PreFltSpecular
        {
            get { return preFltSpecularBox.Text; }
            set { preFltSpecularBox.Text = value; }
        }

        public int DaisyChainIndex
        {
            get { return (int)daisyChainIndexBox.Value; }
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside -1 to 255.
            set { daisyChainIndexBox.Value = value; }
        }
    }
}
