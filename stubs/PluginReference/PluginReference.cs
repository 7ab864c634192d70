// Stand-in for the ground software's plug-in interface library (PluginReference):
// only the members that the CFH plug-in calls, written from those calls.
using System;
using System.Windows.Forms;
using System.Xml;

namespace PluginReference
{
    public abstract class PluginBase
    {
        public abstract String InstrumentName { get; }
        public abstract String InstrumentDescription { get; }
        public abstract Panel GetConfigPanel();
        public abstract void ParseConfigPanel();
        public abstract Panel GetDataViewPanel();
        public abstract String OutputCSVMetadataLines();
        public abstract void ParsePacket(String packet, DateTime dateTimeUTC);
        public abstract String OutputCSVHeaderSegment();
        public abstract String OutputCSVRowSegment(DateTime dateTimeUTC, RadiosondeFields radiosondeFields);
        public abstract void OutputRawconfigXML(XmlTextWriter xmlWriter);
        public abstract void ParseRawconfig(String filename);

        public bool Enabled { get; set; }

        //set by the host: writes the CSV metadata lines and the rawconfig file again
        public Action ReoutputHandler { get; set; }

        public void ReoutputCSVMetadataAndRawconfig()
        {
            if (ReoutputHandler != null) ReoutputHandler();
        }
    }

    public static class PluginHelper
    {
        //hex string, most significant byte first, as an unsigned number
        public static int IntFromMSBHexString(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }
    }

    public class RadiosondeFields
    {
    }
}
