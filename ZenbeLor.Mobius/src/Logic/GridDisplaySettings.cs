/*
 * Holds the display settings of the channel grid: vertical and horizontal ranges, sampling rate,
 * block length, scaling flags and which channels are shown. Only the horizontal range, the
 * vertical range and the minor-division flag are saved. SaveToStream writes them as a
 * node_settings block, and ReadFromXml parses the same block back. Both take a lock on this object
 * while they touch those three fields, so a save and a load never interleave on them.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic {
  public class GridDisplaySettings : BaseNodeSettings {

    #region global fields

    private double yMaxRange_uV = 1000;
    private double xMaxRange_ms = 500;
    private double samplingFreq_Hz;
    private double blockDuration_ms = 500;
    private bool autoScale;
    private bool minorDivisions = true;
    private bool autoScaleOnce;

    #endregion

    /// <summary>
    /// One flag per channel; the grid display skips channels whose flag is false, so the array must
    /// be at least as long as the incoming channel count.
    /// </summary>
    private bool[] activeChannels;
    /// <summary>
    /// Hands out the stored array itself, so writes through the returned array change these
    /// settings directly.
    /// </summary>
    public bool[] ActiveChannels_ref {
      get {
        return activeChannels;
      }
      set {
        activeChannels = value;
      }
    }

    public double YMaxRange_uV {
      get {
        return this.yMaxRange_uV;
      }
      set {
        this.yMaxRange_uV = value;
      }
    }

    public double XMaxRange_ms {
      get {
        return this.xMaxRange_ms;
      }
      set {
        this.xMaxRange_ms = value;
      }
    }

    public double SamplingFreq_Hz {
      get {
        return this.samplingFreq_Hz;
      }
      set {
        this.samplingFreq_Hz = value;
      }
    }

    /// <summary>
    /// Data block duration in milliseconds
    /// </summary>
    /// 
    public double BlockDuration_ms {
      get {
        return this.blockDuration_ms;
      }
      set {
        this.blockDuration_ms = value;
      }
    }

    public bool AutoScale {
      get {
        return this.autoScale;
      }
      set {
        this.autoScale = value;
      }
    }

    public bool MinorDivisions {
      get {
        return this.minorDivisions;
      }
      set {
        this.minorDivisions = value;
      }
    }

    public bool AutoScaleOnce {
      get {
        return this.autoScaleOnce;
      }
      set {
        this.autoScaleOnce = value;
      }
    }


    #region ICloneable fields

    /// <summary>
    /// The copy takes over all ranges, flags and a separate copy of the active channel array.
    /// </summary>
    public override object Clone() {
      GridDisplaySettings settings = new GridDisplaySettings();
      settings.yMaxRange_uV = this.yMaxRange_uV;
      settings.xMaxRange_ms = this.xMaxRange_ms;
      settings.samplingFreq_Hz = this.samplingFreq_Hz;
      settings.blockDuration_ms = this.blockDuration_ms;
      settings.autoScale = this.autoScale;
      settings.minorDivisions = this.minorDivisions;
      settings.autoScaleOnce = this.autoScaleOnce;
      settings.activeChannels = this.activeChannels == null ? null : (bool[])this.activeChannels.Clone();
      return settings;
    }
    #endregion


    #region Read/Save settings
    /* Save format:
     * 
     * <node_settings>
     *      <max_x_ms>500</max_x_ms>
     *      <max_y_uv>1000</max_y_uv> 
     *      <minor_divs>True</minor_divs>
     * </node_settings>
     * 
     */

    public override void SaveToStream(StreamWriter sw) {
      // The indentation places the block inside the surrounding project XML; bools are written as
      // True or False, which ReadFromXml parses back with Convert.ToBoolean.
      sw.WriteLine("            <node_settings>");
      lock (this) {
        sw.WriteLine("                <max_x_ms>" + this.xMaxRange_ms + "</max_x_ms>");
        sw.WriteLine("                <max_y_uv>" + this.yMaxRange_uV + "</max_y_uv>");
        sw.WriteLine("                <minor_divs>" + this.minorDivisions + "</minor_divs>");
      }
      sw.WriteLine("            </node_settings>");
    }

    /// <summary>
    /// Expects the reader to sit just after the opening node_settings tag, and consumes nodes until
    /// that tag closes or the input ends. A start tag of a known element raises a flag, its text is
    /// parsed into a local, and its end tag lowers the flag; unknown elements, comments and
    /// whitespace are ignored.
    /// </summary>
    public override void ReadFromXml(XmlTextReader tr) {
      bool readmaxyuv = false;
      bool readmaxxms = false;
      bool readminordivs = false;
      // Elements missing from the XML leave the ranges at -1 and minor divisions at true, and
      // these values are still assigned at the end.
      double maxymuv = -1;
      double maxxms = -1;
      bool minordivisions = true;
      while (tr.Read()) {
          if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text) {

            if (tr.NodeType == XmlNodeType.Element) {
              if (tr.Name == "max_x_ms") {
                readmaxxms = true;
                continue;
              }
              if (tr.Name == "max_y_uv") {
                readmaxyuv = true;
                continue;
              }
              if (tr.Name == "minor_divs") {
                readminordivs = true;
                continue;
              }
            }
            if (tr.NodeType == XmlNodeType.EndElement) {
              if (tr.Name == "max_x_ms") {
                readmaxxms = false;
                continue;
              }
              if (tr.Name == "max_y_uv") {
                readmaxyuv = false;
                continue;
              }
              if (tr.Name == "minor_divs") {
                readminordivs = false;
                continue;
              }
              if (tr.Name == "node_settings") {
                break;
              }
            }
            if (tr.NodeType == XmlNodeType.Text) {
              if (readmaxxms) {
                maxxms = Convert.ToDouble(tr.Value);
              }
              if (readmaxyuv) {
                maxymuv = Convert.ToDouble(tr.Value);
              }
              if (readminordivs) {
                minordivisions = Convert.ToBoolean(tr.Value);
              }
            }
          }
      }
      // The three values are assigned together under the lock only after the whole block is read,
      // so a parse exception leaves the old values unchanged.
      lock (this) {
        this.xMaxRange_ms = maxxms;
        this.yMaxRange_uV = maxymuv;
        this.minorDivisions = minordivisions;
      }
    }
    #endregion


  }


}
