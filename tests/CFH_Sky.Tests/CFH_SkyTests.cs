/*
 * Runs xUnit tests that drive CFH_Sky the way a host does. Start fills the settings panel and
 * calls ParseConfigPanel and GetDataViewPanel, and Feed passes packet strings to ParsePacket. The
 * assertions then read back the CSV segments, the metadata lines, the data view labels and the
 * rawconfig XML. The comments beside each packet work out its decoded values, and the expected
 * strings follow from those figures. Each test builds its own plug-in, so no state carries over
 * between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using CFH_SkyPlugin;
using Xunit;

public class CFH_SkyTests
{
    //xdata=, instrument 08, daisy-chain index, 12 hex characters of fields, optics temperature 0x0800, battery 0x0200, 0000
    static string Packet(string index, string fields)
    {
        // Only the index and the twelve field characters vary, so every packet built here gives
        // the same optics and battery values seen in Row.
        return "xdata=08" + index + fields + "080002000000";
    }

    //data packet: mirror 0xA00000 * 190 / 2^24 - 140 = -21.25, detector 0x800000 * 5 / 2^24 = 2.5
    static readonly string Data = Packet("01", "A00000800000");
    /// <summary>
    /// These six packets together supply every housekeeping value that the metadata and data view
    /// tests check.
    /// </summary>
    static readonly string[] Housekeeping =
    {
        Packet("01", "FF0001F40BB8"), //serial 500, code version 3000 / 1000
        Packet("01", "FE00000A4000"), //Cal A 10, specular setpoint 16384 * 5 / 65536 = 1.25
        Packet("01", "FD0000140A00"), //Cal B 20, AD630 offset 2560 * 5 / 6553600 = 0.001953125
        Packet("01", "FC00001E6000"), //Cal C 30, detector signal 24576 * 5 / 65536 = 1.875
        Packet("01", "FB000028F000"), //Cal D 40, setpoint temperature -4096 / 655.36 = -6.25
        Packet("01", "FA0004D20000"), //PIC version 0x4D2 = 1234 / 1000
    };
    const string Row = ", -21.250, 2.50000, 33.230, 15.000"; //optics 53.23 - 2048 * 10 / 1024, battery 512 * 30 / 1024

    static CFH_Sky Start(int daisyChainIndex)
    {
        CFH_Sky plugin = new CFH_Sky();
        // The panel's first child is the CFH_Config control, so the cast fails if the panel is
        // laid out in any other way.
        CFH_Config config = (CFH_Config)plugin.GetConfigPanel().Controls[0];
        config.HygrometerNumber = "H42";
        config.PreFltDetSig = "2.1";
        config.PreFltSpecular = "1.3";
        config.DaisyChainIndex = daisyChainIndex;
        plugin.ParseConfigPanel();
        plugin.GetDataViewPanel();
        return plugin;
    }

    static void Feed(CFH_Sky plugin, params string[] packets)
    {
        foreach (string packet in packets) plugin.ParsePacket(packet, DateTime.UtcNow);
    }

    static string Shown(Control control)
    {
        // Walks the control tree depth first and appends each Label's text plus a space, so each
        // pair reads as "Name: value ".
        return String.Concat(control.Controls.Cast<Control>().Select(c => (c is Label ? c.Text + " " : "") + Shown(c)));
    }

    /// <summary>
    /// Wraps the plug-in's elements in a rawconfig root, as the host's Save does, and flushes so
    /// the StringWriter holds the full XML.
    /// </summary>
    static string Rawconfig(CFH_Sky plugin)
    {
        StringWriter text = new StringWriter();
        XmlTextWriter writer = new XmlTextWriter(text);
        writer.WriteStartElement("rawconfig");
        plugin.OutputRawconfigXML(writer);
        writer.WriteEndElement();
        writer.Flush();
        return text.ToString();
    }

    [Fact]
    public void Listing()
    {
        CFH_Sky plugin = new CFH_Sky();
        Assert.Equal("EnSci CFH", plugin.InstrumentName);
        Assert.StartsWith("EnSci Cryogenic Frostpoint Hygrometer", plugin.InstrumentDescription);
    }

    [Fact]
    public void ParseConfigPanelTakesSettingsAndResetsReadings()
    {
        CFH_Sky plugin = Start(0);
        Feed(plugin, Housekeeping);
        Feed(plugin, Data);
        ((CFH_Config)plugin.GetConfigPanel().Controls[0]).HygrometerNumber = "H43";
        plugin.ParseConfigPanel();

        // Readings fed before the second ParseConfigPanel are gone: the row shows NaN, integer
        // housekeeping values show 99999, doubles show NaN, and the index shows -1.
        Assert.Equal(", NaN, NaN, NaN, NaN", plugin.OutputCSVRowSegment(DateTime.UtcNow, null));
        string metadata = plugin.OutputCSVMetadataLines();
        Assert.Contains("CFH Hygrometer Number:, H43\nCFH PreFlight Detector Signal:, 2.1\nCFH PreFlight Specular:, 1.3\nCFH Transmitted Serial Number:, 99999\nCFH CodeVersion:, NaN\nCFH Cal A:, 99999\n", metadata);
        Assert.EndsWith("CFH PIC Version:, NaN\nCFH Daisy Chain Index:, -1", metadata);
    }

    [Fact]
    public void DataViewShowsSettingsAndEveryValue()
    {
        CFH_Sky plugin = Start(0);
        // Before any packet arrives, the value rows are empty, which leaves two spaces after the
        // mirror label.
        Assert.StartsWith("CFH Hygrometer Number: H42 CFH PreFlight Detector Signal: 2.1 CFH PreFlight Specular: 1.3 CFH Mirror Temperature [deg C]:  ", Shown(plugin.GetDataViewPanel()));

        Feed(plugin, Data);
        Feed(plugin, Housekeeping);
        // The index row reads 1, the index carried in the packets, even though Start was given 0.
        Assert.Equal("CFH Hygrometer Number: H42 CFH PreFlight Detector Signal: 2.1 CFH PreFlight Specular: 1.3 CFH Mirror Temperature [deg C]: -21.250 CFH Detector Signal [V]: 2.50000 CFH Optics Temperature [deg C]: 33.230 CFH Battery Voltage [V]: 15.000 CFH Daisy Chain Index: 1 CFH Transmitted Serial Number: 500 CFH CodeVersion: 3.000 CFH Cal A: 10 CFH Cal B: 20 CFH Cal C: 30 CFH Cal D: 40 CFH Detector Signal: 1.87500 CFH Specular Setpoint: 1.25000 CFH Setpoint Temperature: -6.250 CFH AD 630 Offset: 0.001953125 CFH PIC Version: 1.234 ", Shown(plugin.GetDataViewPanel()));
    }

    [Fact]
    public void ParsePacketDecodesDataAndHousekeepingPackets()
    {
        CFH_Sky plugin = Start(1);
        Feed(plugin, Data);
        Assert.Equal(Row, plugin.OutputCSVRowSegment(DateTime.UtcNow, null));

        //a housekeeping packet keeps the mirror and detector, and takes optics and battery from its own fields
        Feed(plugin, "xdata=0801FF0001F40BB8040001000000");
        // Optics 0x0400 = 1024 gives 53.23 - 1024 * 10 / 1024 = 43.23, and battery 0x0100 = 256
        // gives 256 * 30 / 1024 = 7.5.
        Assert.Equal(", -21.250, 2.50000, 43.230, 7.500", plugin.OutputCSVRowSegment(DateTime.UtcNow, null));
    }

    [Fact]
    public void ParsePacketIgnoresOtherInstrumentLengthAndIndex()
    {
        CFH_Sky plugin = Start(2);
        // Three packets are rejected: one from instrument 09 rather than 08, one with two extra
        // characters, and Data, which carries index 01 while Start set 02.
        Feed(plugin, "xdata=0902A00000800000080002000000", Packet("02", "A00000800000") + "00", Data);
        Assert.Equal(", NaN, NaN, NaN, NaN", plugin.OutputCSVRowSegment(DateTime.UtcNow, null));

        // The same fields with index 02 are accepted and give Row.
        Feed(plugin, Packet("02", "A00000800000"));
        Assert.Equal(Row, plugin.OutputCSVRowSegment(DateTime.UtcNow, null));
    }

    [Fact]
    public void CsvOutput()
    {
        CFH_Sky plugin = Start(0);
        Feed(plugin, Housekeeping);
        Feed(plugin, Data);

        Assert.Equal(", CFH Mirror Temperature [deg C], CFH Detector Signal [V], CFH Optics Temperature [deg C], CFH Battery Voltage [V]", plugin.OutputCSVHeaderSegment());
        Assert.Equal(Row, plugin.OutputCSVRowSegment(DateTime.UtcNow, null));
        // Metadata lines are joined with "\n" and the last line has no trailing newline; Program
        // adds one when it writes the file.
        Assert.Equal("CFH Plugin built:, Nov 2016\nCFH Hygrometer Number:, H42\nCFH PreFlight Detector Signal:, 2.1\nCFH PreFlight Specular:, 1.3\nCFH Transmitted Serial Number:, 500\nCFH CodeVersion:, 3.000\nCFH Cal A:, 10\nCFH Cal B:, 20\nCFH Cal C:, 30\nCFH Cal D:, 40\nCFH Detector Signal:, 1.87500\nCFH Specular Setpoint:, 1.25000\n"
            //reflectivity 100 * (1 - (2.5 - 1.875) / (2.5 - 1.25)) = 50
            + "CFH Reflectivity:, 50.00000\nCFH Setpoint Temperature:, -6.250\nCFH AD 630 Offset:, 0.001953125\nCFH PIC Version:, 1.234\nCFH Daisy Chain Index:, 1", plugin.OutputCSVMetadataLines());
    }

    [Fact]
    public void HousekeepingPacketsReoutputAndRawconfigHoldsTheirValues()
    {
        CFH_Sky plugin = Start(0);
        int reoutputs = 0;
        plugin.ReoutputHandler = () => reoutputs++;
        Feed(plugin, Data);
        Assert.Equal(0, reoutputs);
        Feed(plugin, Housekeeping);
        // Data packets trigger no reoutput, and each of the six housekeeping packets triggers one.
        Assert.Equal(6, reoutputs);

        XElement rawconfig = XElement.Parse(Rawconfig(plugin));
        Assert.Equal("H42", rawconfig.Element("CFH_HygrometerNumber").Value);
        Assert.Equal("500", rawconfig.Element("CFH_TransmittedSerialNumbe").Value);
        // Values appear in short form (1.875, 50), not with the fixed decimals used in the CSV
        // metadata.
        Assert.Equal("1.875", rawconfig.Element("CFH_DetectorSignal").Value);
        Assert.Equal("50", rawconfig.Element("CFH_Reflectivity").Value);
        Assert.Equal("1", rawconfig.Element("CFH_DaisyChainIndex").Value);
    }

    [Fact]
    public void ParseRawconfigRestoresSettings()
    {
        CFH_Sky first = Start(0);
        // Only Data is fed, so the rawconfig holds the settings and the index but no housekeeping
        // values.
        Feed(first, Data);
        string file = Path.GetTempFileName();
        File.WriteAllText(file, Rawconfig(first));

        CFH_Sky plugin = new CFH_Sky();
        // The panel is fetched before ParseRawconfig, which writes into it.
        CFH_Config config = (CFH_Config)plugin.GetConfigPanel().Controls[0];
        plugin.ParseRawconfig(file);
        File.Delete(file);

        Assert.True(plugin.Enabled);
        Assert.Equal(new[] { "H42", "2.1", "1.3" }, new[] { config.HygrometerNumber, config.PreFltDetSig, config.PreFltSpecular });
        // The restored index is 1, taken from the fed packet, not the 0 given to Start.
        Assert.Equal(1, config.DaisyChainIndex);
        Assert.StartsWith("CFH Plugin built:, Nov 2016\nCFH Hygrometer Number:, H42\nCFH PreFlight Detector Signal:, 2.1\nCFH PreFlight Specular:, 1.3\n", plugin.OutputCSVMetadataLines());
    }
}
