using System;
using System.Globalization;
using NationalInstruments.DAQmx;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class Daq
    {
        const int nidaqMajorVersion = 8;
        const int nidaqMinorVersion = 3;

        private bool daqCardsPresent = false;
        public bool DaqCardsPresent
        {
            get { return daqCardsPresent; }
        }

        // Returns null if everything looks ok or a string describing the problem
        public string CheckForDaqCards()
        {
            // If we already know the cards are present don't bother to check.
            if (daqCardsPresent == true)
                return (null);

            try
            {
                if (DaqSystem.Local.DriverMajorVersion < nidaqMajorVersion
                 || (DaqSystem.Local.DriverMajorVersion == nidaqMajorVersion
                  && DaqSystem.Local.DriverMinorVersion < nidaqMinorVersion))
                {
                    string message = string.Format("Incorrect NI-DAQmx driver. Current version {0}.{1}. Required version: {2}.{3}.",
                        DaqSystem.Local.DriverMajorVersion, DaqSystem.Local.DriverMinorVersion, nidaqMajorVersion, nidaqMinorVersion);
                    return message;
                }
                Device device1 = DaqSystem.Local.LoadDevice("dev1");
                if (device1.ProductType != "PCI-6071E")
                {
                    return "Invalid device type: " + device1.ProductType;
                }
                Device device2 = DaqSystem.Local.LoadDevice("dev2");
                if (device2.ProductType != "PCI-6071E")
                {
                    return "Invalid device type: " + device2.ProductType;
                }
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

        // The M-series Analog Output boards (PCI-6052E or PCI-6071E) have an adjustable Analog
        // Output gain.  Physically this is performed by resistors mounted directly on the board, 
        // but we can manually set the gain range for the EGS-RS device via digital I/O lines 
        // Dev/Port0/line0:4.  This is hard coded to 1x gain (10 volts into the Tecella amplifier).
        // The bits are read LSB --> MSB as follows:
        // bit 0 line0  Controls whether the board is "programmable" (1) or fixed to V Range (0).  Must be a 1.
        // bit 1 line1  Analog Output MSB
        // bit 2 line2  Analog Output LSB
        // bit 3 line3  Board status: 0 = peripheral, 1 = Iso-Sync
        // bit 4 line4  User output which is set to zero.
        // gain:         bit1      bit2
        //  0.5          0           0
        //  1            0           1
        //  2            1           0
        //  10           1           1
        public void SetAnalogOutputGain()
        {
            // If we don't have DAQ cards available don't try to set the resistors
            if (daqCardsPresent == false)
                return;

            bool[] digBitsLSBtoMSB = new bool[5];
            digBitsLSBtoMSB[0] = true;
            digBitsLSBtoMSB[1] = true;
            digBitsLSBtoMSB[2] = true;
            digBitsLSBtoMSB[3] = false;
            digBitsLSBtoMSB[4] = false;

            using (Task digitalWriteTask = new Task("DigitalWriteTask"))
            {
                digitalWriteTask.DOChannels.CreateChannel("Dev1/Port0/line0:4", "", ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter dscwriter = new DigitalSingleChannelWriter(digitalWriteTask.Stream);
                dscwriter.WriteSingleSampleMultiLine(true, digBitsLSBtoMSB);
            }
            {
                bool[] digBitsLSBtoMSB2 = new bool[5];
                digBitsLSBtoMSB2[0] = true;
                digBitsLSBtoMSB2[1] = true;
                digBitsLSBtoMSB2[2] = true;
                digBitsLSBtoMSB2[3] = false;
                digBitsLSBtoMSB2[4] = false;

                using (Task digitalWriteTask = new Task("DigitalWriteTask"))
                {
                    digitalWriteTask.DOChannels.CreateChannel("Dev2/Port0/line0:4", "", ChannelLineGrouping.OneChannelForAllLines);
                    DigitalSingleChannelWriter dscwriter = new DigitalSingleChannelWriter(digitalWriteTask.Stream);
                    dscwriter.WriteSingleSampleMultiLine(true, digBitsLSBtoMSB2);
                }
            }
        }

        // Sets the low cut filter in the amplifier, as well as the corresponding
        // Digital I/O bits on the NI DAQ card that control this setting via the Breakout Box:
        //     Frequency        bit5  bit6  bit7
        //     0.1 Hz  (   1 s)    T    F     T
        //       1 Hz  (0.16 s)    F    T     F
        //      10 Hz   (16 ms)    F    F     F
        //     100 Hz   (1.6 ms)   F    F     T
        public void SetLowCutFilter(double low_cut_freq_Hz)
        {
            // If we don't have DAQ cards available don't try to set the resistors
            if (daqCardsPresent == false)
                return;

            bool[] bits = new bool[3];
            switch (low_cut_freq_Hz.ToString(CultureInfo.InvariantCulture))
            {
                case "0.1":
                    bits[0] = true;
                    bits[1] = false;
                    bits[2] = true;
                    break;
                case "1":
                    bits[0] = false;
                    bits[1] = true;
                    bits[2] = false;
                    break;
                case "10":
                    bits[0] = false;
                    bits[1] = false;
                    bits[2] = false;
                    break;
                case "100":
                    bits[0] = false;
                    bits[1] = false;
                    bits[2] = true;
                    break;
                default:
                    throw PDebug.Ex(this, "Invalid low cut filter freq: " + low_cut_freq_Hz);
            }

            using (Task digitalWriteTask = new Task("DigitalWriteTask"))
            {
                digitalWriteTask.DOChannels.CreateChannel("Dev1/Port0/line5:7", "", ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter dscwriter = new DigitalSingleChannelWriter(digitalWriteTask.Stream);
                dscwriter.WriteSingleSampleMultiLine(true, bits);
            }
        }
    }
}
