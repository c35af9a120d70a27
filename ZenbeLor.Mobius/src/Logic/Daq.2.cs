using System;
using NationalInstruments.DAQmx;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Abstraction of the NI DAQmx API
    /// </summary>
    public class Daq
    {
        // Software requirements for Daq.
        private const int nidaqMajorVersion = 9;
        private const int nidaqMinorVersion = 2;

        /// <summary>
        /// flags there are DAQ cards, set by first call to check for them
        /// </summary>
        private bool daqCardsPresent = false;
        public bool DaqCardsPresent
        {
            get { return daqCardsPresent; }
        }

        /// <summary> if there is an error, returns that error message
        /// returns null if success</summary>
        public string CheckForDaqCards()
        {

            if (daqCardsPresent)
                return null;

            try
            {
                if ((DaqSystem.Local.DriverMajorVersion < nidaqMajorVersion) ||
                    ((DaqSystem.Local.DriverMajorVersion == nidaqMajorVersion) &&
                    (DaqSystem.Local.DriverMinorVersion < nidaqMinorVersion)))
                    return String.Format("Incorrect NI-DAQmx driver. " +
                            "Current version {0}.{1}. Required version: {2}.{3}.",
                        DaqSystem.Local.DriverMajorVersion, DaqSystem.Local.DriverMinorVersion,
                        nidaqMajorVersion, nidaqMinorVersion);

                Device dev = DaqSystem.Local.LoadDevice("dev1");

                if (dev.ProductType != "PCI-6071E")
                    return "Invalid device type: " + dev.ProductType;

                Device dev2 = DaqSystem.Local.LoadDevice("dev2");

                if (dev2.ProductType != "PCI-6071E")
                    return "Invalid device type: " + dev2.ProductType;

                daqCardsPresent = true;
                return null;
            }
            catch (DaqException)
            {
                daqCardsPresent = false;
                return "Unable to find National Instruments PCI-6071E DAQ cards";
            }
            catch (Exception)
            {
                daqCardsPresent = false;
                return "Unable to validate National Instruments NI-DAQmx setup";
            }
        }


        /// <summary>
        /// Set the LED display on the analog output board to 10x
        /// </summary>
        public void SetAnalogOutputGain()
        {
            if (!daqCardsPresent)
                return;

            // Set for 10x output for chan 0 on both cards
            bool[] bits1 = { false, true, true, false, false };
            using (Task dwa = new Task("DigitalWriteTask"))
            {
                dwa.DOChannels.CreateChannel("Dev1/Port0/line0:4","",ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter dsw1 =
                    new DigitalSingleChannelWriter(dwa.Stream);
                dsw1.WriteSingleSampleMultiLine(true, bits1);
            }
            // Set for 10x output for chan 0 on both cards
            bool[] bits2 = { false, true, true, false, false };
            using (Task dwa = new Task("DigitalWriteTask"))
            {
                dwa.DOChannels.CreateChannel("Dev2/Port0/line0:4","",ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter dsw1 =
                    new DigitalSingleChannelWriter(dwa.Stream);
                dsw1.WriteSingleSampleMultiLine(true, bits2);
            }
            return;
        }

        /// <summary>
        /// Set the hi-pass filter to specified freq in Hz. Allows 0.1, 1, 10, 100 Hz only.
        /// </summary>
        public void SetLowCutFilter(double low_cut_freq_Hz) 
        {
            if (!daqCardsPresent)
                return; 

            bool[] bits = new bool[3];
            switch (low_cut_freq_Hz.ToString())
            {
                case "0.1":
                    bits[0] = true; bits[1] = false; bits[2] = true;
                    break;
                case "1":
                    bits[0] = false; bits[1] = true; bits[2] = false;
                    break;
                case "10":
                    bits[0] = false; bits[1] = false; bits[2] = false;
                    break;
                case "100":
                    bits[0] = false; bits[1] = false; bits[2] = true;
                    break;
                default:
                    throw PDebug.Ex(this, "Invalid low cut filter freq: " + low_cut_freq_Hz);
            }

            // Set low cut filter specified, line order is 5,6,7 only for card 1
            using (Task dwa = new Task("DigitalWriteTask"))
            {
                dwa.DOChannels.CreateChannel("Dev1/Port0/line5:7", "", ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter dsw =
                    new DigitalSingleChannelWriter(dwa.Stream);
                dsw.WriteSingleSampleMultiLine(true, bits);
            }
            return;
        }
    }
}
