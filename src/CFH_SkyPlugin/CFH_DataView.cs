/*
 * Shows one label row for each entry of Fields, with the value formatted by that entry's format
 * string. The constructor fills the first three rows with the settings once, and UpdateData fills
 * the other sixteen from position 3 on. The order of UpdateData's parameters must therefore match
 * the order of Fields from the mirror temperature on. Rows that have not yet been given a value
 * show empty text.
 */
using System;
using System.Windows.Forms;

namespace CFH_SkyPlugin
{
    //the plug-in's live data, shown by the host through GetDataViewPanel
    public class CFH_DataView : UserControl
    {
        //name and format of each field, formatted as in the CSV output
        private static readonly String[,] Fields =
        {
            { "CFH Hygrometer Number", "{0}" },
            { "CFH PreFlight Detector Signal", "{0}" },
            { "CFH PreFlight Specular", "{0}" },
            { "CFH Mirror Temperature [deg C]", "{0:0.000}" },
            { "CFH Detector Signal [V]", "{0:0.00000}" },
            { "CFH Optics Temperature [deg C]", "{0:0.000}" },
            { "CFH Battery Voltage [V]", "{0:0.000}" },
            { "CFH Daisy Chain Index", "{0}" },
            { "CFH Transmitted Serial Number", "{0}" },
            { "CFH CodeVersion", "{0:0.000}" },
            { "CFH Cal A", "{0}" },
            { "CFH Cal B", "{0}" },
            { "CFH Cal C", "{0}" },
            { "CFH Cal D", "{0}" },
            { "CFH Detector Signal", "{0:0.00000}" },
            { "CFH Specular Setpoint", "{0:0.00000}" },
            { "CFH Setpoint Temperature", "{0:0.000}" },
            { "CFH AD 630 Offset", "{0}" },
            { "CFH PIC Version", "{0:0.000}" },
        };

        /// <summary>
        /// There is one value label per row of Fields, and its size comes from the table, so the
        /// two stay the same length.
        /// </summary>
        private Label[] values = new Label[Fields.GetLength(0)];

        public CFH_DataView(string hygrometerNumber, string preFltDetSig, string preFltSpecular)
        {
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill };
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = new Label { AutoSize = true };
                table.Controls.Add(new Label { Text = Fields[i, 0] + ":", AutoSize = true });
                table.Controls.Add(values[i]);
            }
            Controls.Add(table);
            Dock = DockStyle.Fill;
            // Position 0 puts the three settings into the hygrometer number and preflight rows,
            // shown as given with "{0}".
            SetValues(0, hygrometerNumber, preFltDetSig, preFltSpecular);
        }

        public void UpdateData(double MirT, double DetS, double OptT, double BatV, int Idx, int SerNo, double CodeV, int CalA, int CalB, int CalC, int CalD, double DetSig, double SpecSP, double SPTemp, double ADOffs, double PICVers)
        {
            // The offset of 3 skips the settings rows. For example, MirT -21.25 goes to row 3 and
            // is shown as -21.250 through "{0:0.000}".
            SetValues(3, MirT, DetS, OptT, BatV, Idx, SerNo, CodeV, CalA, CalB, CalC, CalD, DetSig, SpecSP, SPTemp, ADOffs, PICVers);
        }

        private void SetValues(int first, params object[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // first plus the number of values must stay within the 19 rows of Fields, or
                // indexing throws IndexOutOfRangeException.
                values[first + i].Text = String.Format(Fields[first + i, 1], data[i]);
            }
        }
    }
}
