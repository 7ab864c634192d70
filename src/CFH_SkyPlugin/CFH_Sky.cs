/*
 * Decodes fixed-length hex telemetry packets, keeps the most recent readings and housekeeping
 * values in instance fields, and hands them to the host as CSV column segments, CSV metadata
 * lines, and XML raw-config elements. GetConfigPanel creates the settings control.
 * ParseConfigPanel reads the settings from that control and resets every decoded field to a "not
 * yet received" sentinel, so GetConfigPanel must run before it. ParsePacket filters packets,
 * updates the shared fields and pushes every value to the data view. ParseRawconfig reads back the
 * settings that OutputRawconfigXML wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using PluginReference;

namespace CFH_SkyPlugin
{
    public class CFH_Sky : PluginBase
    {
        private CFH_Config configControl;
        private Panel configPanel;

        private CFH_DataView dataViewControl;
        private Panel DataViewPanel;

        public override String InstrumentName
        {
            get
            {
                return "EnSci CFH";
            }
        }

        public override String InstrumentDescription
        {
            get
            {
                return "EnSci Cryogenic Frostpoint Hygrometer (plugin by LorvoNex, Nov 2016)";
            }
        }

        /// <summary>
        /// Builds the panel and its settings control on the first call only, so later calls return
        /// the same control and the values typed into it. ParseConfigPanel, ParsePacket and
        /// ParseRawconfig all read configControl.
        /// </summary>
        public override Panel GetConfigPanel()
        {
            if (configPanel == null)
            {
                configPanel = new Panel();
                configPanel.AutoSize = true;

                configControl = new CFH_Config();
                configPanel.Controls.Add(configControl);
            }
            return configPanel;
        }

        //nuisance variables that are provided by the plugin settings GUI
        private string HygrometerNumber;
        private string PreFltDetSig;
        private string PreFltSpecular;

        //nuisance variables to keep track of data fields; to be passed into
        //UpdateData() and CSV generation
        private double MirT;
        private double DetS;
        private double OptT;
        private double BatV;
        private double DetSig;
        private double SpecSP;
        private double ADOffs;
        private double SPTemp;
        private double CodeV;
        private double PICVers;

        private int SerNo;
        private int CalA;
        private int CalB;
        private int CalC;
        private int CalD;
        private int Idx;

        /// <summary>
        /// Copies the three text settings from the config control and resets every decoded value to
        /// a sentinel: NaN for doubles, 99999 for serial and calibration numbers, and -1 for the
        /// daisy-chain index. Until a matching packet arrives, the CSV and XML output shows these
        /// sentinels.
        /// </summary>
        public override void ParseConfigPanel()
        {
            HygrometerNumber = configControl.HygrometerNumber;
            PreFltDetSig = configControl.PreFltDetSig;
            PreFltSpecular = configControl.PreFltSpecular;
            MirT = Double.NaN;
            DetS = Double.NaN;
            OptT = Double.NaN;
            BatV = Double.NaN;
            DetSig = Double.NaN;
            SpecSP = Double.NaN;
            ADOffs = Double.NaN;
            SPTemp = Double.NaN;
            CodeV = Double.NaN;
            PICVers = Double.NaN;

            SerNo = 99999;
            CalA = 99999;
            CalB = 99999;
            CalC = 99999;
            CalD = 99999;
            Idx = -1;
        }

        /// <summary>
        /// The data view receives the three settings only when it is first built, so
        /// ParseConfigPanel should run before this call. Settings changed after the panel exists do
        /// not reach the view.
        /// </summary>
        public override Panel GetDataViewPanel()
        {
            if (DataViewPanel == null)
            {
                DataViewPanel = new Panel();
                DataViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;

                dataViewControl = new CFH_DataView(HygrometerNumber, PreFltDetSig, PreFltSpecular);
                DataViewPanel.Controls.Add(dataViewControl);
            }
            return DataViewPanel;
        }

        private string PluginBuilt = "Nov 2016";

        /// <summary>
        /// Each String.Format puts the previous text in {1} and the new line after it, so lines
        /// come out in call order, with the build line first.
        /// </summary>
        public override String OutputCSVMetadataLines()
        {
            //output instrument settings as commented lines

            String strHeader = "";
            // Example: DetSig 2.0 V and SpecSP 1.5 V give 100 * (1 - 0.5 / 1.0) = 50. DetSig equal
            // to SpecSP gives 0, and DetSig 2.5 gives 100.
            double CFH_Reflectivity = 100 * (1 - (2.5 - DetSig) / (2.5 - SpecSP));
            strHeader = String.Format("CFH Plugin built:, {0}", PluginBuilt);
            strHeader = String.Format("{1}\nCFH Hygrometer Number:, {0}", HygrometerNumber, strHeader);
            strHeader = String.Format("{1}\nCFH PreFlight Detector Signal:, {0}", PreFltDetSig, strHeader);
            strHeader = String.Format("{1}\nCFH PreFlight Specular:, {0}", PreFltSpecular, strHeader);

            strHeader = String.Format("{1}\nCFH Transmitted Serial Number:, {0}", SerNo.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH CodeVersion:, {0:0.000}", CodeV, strHeader);
            strHeader = String.Format("{1}\nCFH Cal A:, {0}", CalA.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH Cal B:, {0}", CalB.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH Cal C:, {0}", CalC.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH Cal D:, {0}", CalD.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH Detector Signal:, {0:0.00000}", DetSig, strHeader);
            strHeader = String.Format("{1}\nCFH Specular Setpoint:, {0:0.00000}", SpecSP, strHeader);
            strHeader = String.Format("{1}\nCFH Reflectivity:, {0:0.00000}", CFH_Reflectivity, strHeader);
            strHeader = String.Format("{1}\nCFH Setpoint Temperature:, {0:0.000}", SPTemp, strHeader);
            strHeader = String.Format("{1}\nCFH AD 630 Offset:, {0}", ADOffs.ToString(), strHeader);
            strHeader = String.Format("{1}\nCFH PIC Version:, {0:0.000}", PICVers, strHeader);
            strHeader = String.Format("{1}\nCFH Daisy Chain Index:, {0}", Idx.ToString(), strHeader);

            return strHeader;
        }

        /// <summary>
        /// The packet is a hex string. Characters 6-7 are the type byte and 8-9 are the daisy-chain
        /// index. Characters 10-15 and 16-21 are two 24-bit big-endian words, and 22-25 and 26-29
        /// are two 16-bit words, for 34 characters in all.
        /// </summary>
        public override void ParsePacket(String packet, DateTime dateTimeUTC)
        {
            byte D0 = System.Byte.Parse(packet.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            if (D0 != 0x08) return; //if not a CFH packet, return

            //parse CFH packet
            if (packet.Length != 34) { return; } //if not a full packet, return
            // Idx is stored before the index filter below, so a packet from another index still
            // changes the Idx shown in the metadata.
            Idx = System.Byte.Parse(packet.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);

            // A configured index of 0 or less accepts packets from every index.
            if (configControl.DaisyChainIndex > 0 && configControl.DaisyChainIndex != Idx)
                return;

            int PKT0 = PluginHelper.IntFromMSBHexString(packet.Substring(10, 6));
            int PKT1 = PluginHelper.IntFromMSBHexString(packet.Substring(16, 6));
            // The 4-hex-digit value (0 to 65535) is cast to Int16, so values of 0x8000 and above
            // become negative. For example, 0xFFFF becomes -1.
            Int16 PKT2 = (Int16)PluginHelper.IntFromMSBHexString(packet.Substring(22, 4));
            Int16 PKT3 = (Int16)PluginHelper.IntFromMSBHexString(packet.Substring(26, 4));

            // The first byte of PKT0 selects the packet kind. Values 0xFA-0xFF mark housekeeping
            // packets, so a measurement word whose top byte falls in that range is never decoded
            // as a reading.
            switch (System.Byte.Parse(packet.Substring(10, 2), System.Globalization.NumberStyles.HexNumber))
            {
                case 0xFF:
                    // In housekeeping packets, characters 12-17 hold a 24-bit value and 18-21 a
                    // 16-bit value. These overlap the end of PKT0 and the start of PKT1.
                    SerNo = PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    // The 16-bit value is read in thousandths: 1234 gives 1.234.
                    CodeV = 0.001 * (UInt16)PluginHelper.IntFromMSBHexString(packet.Substring(18, 4));
                    // OptT and BatV use the same formulas as in the measurement branch. Example:
                    // PKT2 = 100 gives 53.23 - 0.9765625 = 52.2534375, and PKT3 = 512 gives 15.0.
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    // Each housekeeping branch calls this after storing its value. The measurement
                    // branch below does not.
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                case 0xFE:
                    CalA = PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    // The scale is 5 V over 16 bits: 0x8000 gives 2.5.
                    SpecSP = (UInt16)PluginHelper.IntFromMSBHexString(packet.Substring(18, 4)) * (5.0 / 65536.0);
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                case 0xFD:
                    CalB = PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    // This is the same 16-bit scale as SpecSP divided by a further 100: 0x8000
                    // gives 0.025.
                    ADOffs = (UInt16)PluginHelper.IntFromMSBHexString(packet.Substring(18, 4)) * (5.0 / 6553600.0);
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                case 0xFC:
                    CalC = PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    DetSig = (UInt16)PluginHelper.IntFromMSBHexString(packet.Substring(18, 4)) * (5.0 / 65536.0);
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                case 0xFB:
                    CalD = PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    // A signed 16-bit value divided by 655.36, so 0xF000 (-4096) gives -6.25 and
                    // the range is about ±50.
                    SPTemp = (Int16)PluginHelper.IntFromMSBHexString(packet.Substring(18, 4)) / 655.36;
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                case 0xFA:
                    // Only the 24-bit value is used. OptT and BatV keep their previous values in
                    // this case.
                    PICVers = 0.001 * PluginHelper.IntFromMSBHexString(packet.Substring(12, 6));
                    ReoutputCSVMetadataAndRawconfig();
                    break;
                default:
                    // The scale equals 190 / 2^24, so the 24-bit range maps onto -140 to +50.
                    // Example: 0x800000 gives 95 - 140 = -45.
                    MirT = PKT0 * 11.32488250732421875e-6 - 140;
                    // 24-bit value over 5 V: 0xFFFFFF gives just under 5.0.
                    DetS = PKT1 * (5.0 / 16777216.0);
                    OptT = 53.23 - PKT2 * (10.0 / 1024.0);
                    BatV = PKT3 * (30.0 / 1024.0);
                    break;

            }

            // Runs for every accepted packet, so the view receives the newly decoded values
            // together with the last stored ones.
            dataViewControl.UpdateData(MirT, DetS, OptT, BatV, Idx, SerNo, CodeV, CalA, CalB, CalC, CalD, DetSig, SpecSP, SPTemp, ADOffs, PICVers);

        }

        /// <summary>
        /// The four column names match, in order, the four values written by OutputCSVRowSegment.
        /// Both start with a comma so they can be appended after the host's own columns.
        /// </summary>
        public override String OutputCSVHeaderSegment()
        {
            return ", CFH Mirror Temperature [deg C], CFH Detector Signal [V], CFH Optics Temperature [deg C], CFH Battery Voltage [V]";
        }

        /// <summary>
        /// Writes the most recent measurement values whatever the timestamp, so rows before the
        /// first measurement packet show NaN.
        /// </summary>
        public override String OutputCSVRowSegment(DateTime dateTimeUTC, RadiosondeFields radiosondeFields)
        {
            return String.Format(", {0:0.000}, {1:0.00000}, {2:0.000}, {3:0.000}", MirT, DetS, OptT, BatV);
        }


        /// <summary>
        /// The three text settings are written unchanged, and the daisy-chain index element is the
        /// one ParseRawconfig reads back. Numbers use default ToString formatting, unlike the fixed
        /// decimals in the CSV metadata.
        /// </summary>
        public override void OutputRawconfigXML(XmlTextWriter xmlWriter)
        {

            double CFH_Reflectivity = 100 * (1 - (2.5 - DetSig) / (2.5 - SpecSP));

            string CFH_HygrometerNumber = HygrometerNumber;
            string CFH_PreFlightDetectorSignal = PreFltDetSig;
            string CFH_PreFlightSpecular = PreFltSpecular;
            string CFH_Serial = SerNo.ToString();
            string CFH_CodeVersion = CodeV.ToString();
            string CFH_CalA = CalA.ToString();
            string CFH_CalB = CalB.ToString();
            string CFH_CalC = CalC.ToString();
            string CFH_CalD = CalD.ToString();
            string CFH_DetectorSignal = DetSig.ToString();
            string CFH_SpecSP = SpecSP.ToString();
            string CFH_Reflect = CFH_Reflectivity.ToString();
            string CFH_SPTemp = SPTemp.ToString();
            string CFH_Offset = ADOffs.ToString();
            string CFH_PICVersion = PICVers.ToString();
            string CFH_IndexNum = Idx.ToString();

            xmlWriter.WriteElementString("CFH_HygrometerNumber", CFH_HygrometerNumber);
            xmlWriter.WriteElementString("CFH_PreFlightDetectorSignal", CFH_PreFlightDetectorSignal);
            xmlWriter.WriteElementString("CFH_PreFlightSpecular", CFH_PreFlightSpecular);
            xmlWriter.WriteElementString("CFH_TransmittedSerialNumbe", CFH_Serial);
            xmlWriter.WriteElementString("CFH_CodeVersion", CFH_CodeVersion);
            xmlWriter.WriteElementString("CFH_CalA", CFH_CalA);
            xmlWriter.WriteElementString("CFH_CalB", CFH_CalB);
            xmlWriter.WriteElementString("CFH_CalC", CFH_CalC);
            xmlWriter.WriteElementString("CFH_CalD", CFH_CalD);
            xmlWriter.WriteElementString("CFH_DetectorSignal", CFH_DetectorSignal);
            xmlWriter.WriteElementString("CFH_SpecularSetpoint", CFH_SpecSP);
            xmlWriter.WriteElementString("CFH_Reflectivity", CFH_Reflect);
            xmlWriter.WriteElementString("CFH_SetpointTemperature", CFH_SPTemp);
            xmlWriter.WriteElementString("CFH_AD630Offset", CFH_Offset);
            xmlWriter.WriteElementString("CFH_PICVersion", CFH_PICVersion);
            xmlWriter.WriteElementString("CFH_DaisyChainIndex", CFH_IndexNum);
        }

        /// <summary>
        /// Any of the three text settings found in the file enables the plugin and, if the config
        /// control already exists, is copied into it. Only the first matching element anywhere in
        /// the document is used.
        /// </summary>
        public override void ParseRawconfig(String filename)
        {
            XDocument doc;
            IEnumerable<XElement> elements;

            doc = XDocument.Load(filename);

            elements = doc.Descendants("CFH_HygrometerNumber");
            if (elements.Count() > 0)
            {
                HygrometerNumber = elements.First().Value;
                if (configControl != null) configControl.HygrometerNumber = HygrometerNumber;
                this.Enabled = true;
            }

            elements = doc.Descendants("CFH_PreFlightDetectorSignal");
            if (elements.Count() > 0)
            {
                PreFltDetSig = elements.First().Value;
                if (configControl != null) configControl.PreFltDetSig = PreFltDetSig;
                this.Enabled = true;
            }

            elements = doc.Descendants("CFH_PreFlightSpecular");
            if (elements.Count() > 0)
            {
                PreFltSpecular = elements.First().Value;
                if (configControl != null) configControl.PreFltSpecular = PreFltSpecular;
                this.Enabled = true;
            }

            // A missing index element leaves 0, which ParsePacket treats as "accept every index".
            // Int32.Parse throws if the element is not an integer.
            int daisyChainIndex = 0;
            elements = doc.Descendants("CFH_DaisyChainIndex");
            if (elements.Count() > 0)
            {
                daisyChainIndex = Int32.Parse(elements.First().Value);
            }
            if (configControl != null) configControl.DaisyChainIndex = daisyChainIndex;
        }

    }
}
