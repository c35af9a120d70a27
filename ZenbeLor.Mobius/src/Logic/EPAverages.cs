/*
 * Holds evoked-potential means and standard deviations as jagged arrays indexed
 * [channel][measure][phase], so each channel can have its own number of measures. Every cell
 * starts as NaN, which the text writers in TypeEPAverages print as a blank. Clone rebuilds the
 * same shape and copies every value, so a clone never shares arrays with its source.
 */
using System;

namespace ZenbeLor.Mobius.Logic {
  // ========================================================================
  // Class: EPAverages
  // Desc: A class that stores a EP averages results for passing to ComputeEPAveragesNode
  //  several types of data.
  // ========================================================================
  public class EPAverages : ICloneable {

    /// <summary>
    /// The public fields and both properties return the same arrays, so producers write their
    /// results straight into them.
    /// </summary>
    public double[][][] epAverages;
    public double[][][] epStdDevs;

    private int numChannels;
    private int[] numMeasuresPerChannel;
    private int numPhases;

    public EPAverages(int numChannels, 
                      int[] numMeasuresPerChannel, 
                      int numPhases) {
      this.numChannels = numChannels;
      // The array is kept as given, so it must hold at least numChannels entries or the loop below
      // throws IndexOutOfRangeException.
      this.numMeasuresPerChannel = numMeasuresPerChannel;
      this.numPhases = numPhases;

      epAverages = new double[numChannels][][];
      epStdDevs = new double[numChannels][][];

      for (int chanNum = 0; chanNum < numChannels; chanNum++) {
        int numMeasures = numMeasuresPerChannel[chanNum];
        epAverages[chanNum] = new double[numMeasures][];
        epStdDevs[chanNum] = new double[numMeasures][];
        for (int measureNum = 0; measureNum < numMeasures; measureNum++) {
          epAverages[chanNum][measureNum] = new double[numPhases];
          epStdDevs[chanNum][measureNum] = new double[numPhases];
          for (int phaseNum = 0; phaseNum < numPhases; phaseNum++) {
            // NaN marks a cell that has not been computed yet.
            epAverages[chanNum][measureNum][phaseNum] = double.NaN;
            epStdDevs[chanNum][measureNum][phaseNum] = double.NaN;
          }
        }
      }
    }

    public object Clone() {
      // The constructor allocates a NaN-filled copy of the shape and the loops overwrite every
      // cell. For 2 channels with {3, 1} measures and 2 phases, that copies 8 averages and 8
      // deviations.
      EPAverages clone = new EPAverages(numChannels, (int[])numMeasuresPerChannel.Clone(), numPhases);
      for (int chanNum = 0; chanNum < this.numChannels; chanNum++) {
        for (int measureNum = 0; measureNum < this.numMeasuresPerChannel[chanNum]; measureNum++) {
          for (int phaseNum = 0; phaseNum < this.numPhases; phaseNum++) {
            clone.epAverages[chanNum][measureNum][phaseNum] = epAverages[chanNum][measureNum][phaseNum];
            clone.epStdDevs[chanNum][measureNum][phaseNum] = epStdDevs[chanNum][measureNum][phaseNum];
          }
        }
      }
      return clone;
    }

    // Public properties
    public double[][][] EPAveragesData {
      get { return epAverages; }
    }

    public double[][][] EPStdDevsData {
      get { return epStdDevs; }
    }

  }
}
