// Stands in for the radiosonde ground software: loads CFH_Sky as the host does, feeds it
// the XDATA packets of a file and writes NAME.csv and NAME.rawconfig.
// Usage: CFH_Host.exe PACKETS NAME [RAWCONFIG]
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CFH_SkyPlugin;
using PluginReference;

namespace CFH_Host
{
    static class Program
    {
        /// <summary>
        /// A single plug-in instance is shared by the settings dialog, the packet loop and Save.
        /// </summary>
        private static CFH_Sky plugin = new CFH_Sky();
        private static List<String> rows = new List<String>();
        private static String name;

        [STAThread]
        static void Main(String[] args)
        {
            name = args[1];
            Console.WriteLine("{0}: {1}", plugin.InstrumentName, plugin.InstrumentDescription);

            Form settings = new Form { Text = "CFH settings", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            Panel config = plugin.GetConfigPanel();
            config.Dock = DockStyle.Fill;
            settings.Controls.Add(config);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            settings.Controls.Add(ok);
            settings.AcceptButton = ok;
            if (args.Length > 2)
            {
                // The tests show that ParseRawconfig fills the panel returned by GetConfigPanel,
                // so the dialog opens with the restored settings.
                plugin.ParseRawconfig(args[2]);
                Console.WriteLine("Enabled: {0}", plugin.Enabled);
            }
            // Cancelling or closing the dialog ends the run without writing any file.
            if (settings.ShowDialog() != DialogResult.OK) return;
            plugin.ParseConfigPanel();

            Form main = new Form { Text = plugin.InstrumentName, Width = 400, Height = 500 };
            main.Controls.Add(plugin.GetDataViewPanel());
            // The plug-in calls this handler after each housekeeping packet, so both files are
            // rewritten during the run with the rows gathered so far.
            plugin.ReoutputHandler = Save;
            main.Shown += (sender, e) =>
            {
                foreach (String packet in File.ReadAllLines(args[0]))
                {
                    // One timestamp is used both for ParsePacket and for the time column.
                    DateTime now = DateTime.UtcNow;
                    plugin.ParsePacket(packet, now);
                    // Row segments start with a comma, so they follow the time column just as the
                    // header segment follows "time".
                    rows.Add(now.ToString("yyyy-MM-dd HH:mm:ss.fff") + plugin.OutputCSVRowSegment(now, new RadiosondeFields()));
                }
                // A final save covers any packets after the last housekeeping packet, or a file
                // that has none.
                Save();
            };
            Application.Run(main);
        }

        //writes the CSV and the rawconfig of the flight so far
        static void Save()
        {
            // The file holds the metadata, then the header line, then one line per row.
            File.WriteAllText(name + ".csv", String.Format("{0}\ntime{1}\n{2}\n", plugin.OutputCSVMetadataLines(), plugin.OutputCSVHeaderSegment(), String.Join("\n", rows)));
            using (XmlTextWriter writer = new XmlTextWriter(name + ".rawconfig", null))
            {
                writer.Formatting = Formatting.Indented;
                // The plug-in writes only child elements, so the host supplies the root element.
                writer.WriteStartElement("rawconfig");
                plugin.OutputRawconfigXML(writer);
                writer.WriteEndElement();
            }
        }
    }
}
