using System;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Enables holding an array of double arrays of AcquireMed64R2Data outputs that would
	/// represent channels. The idea is to keep channel data distinct by keeping the data
	/// arrays from diferent channels seperated. Therefore, this data type holds an array
	/// of channels that contain buffers of data that represent the same time frame, with one
	/// channel for every element in the buffer[].
	/// </summary>
	public class TypeMed64Data : ICloneable
	{
		double[,]		dataMatrix;	
		double[]		xValues;
		readonly double	daqVoltageRange_V;
		DataBlockInfo	blockInfo;

        public TypeMed64Data(double[] xValues, double[,] dataMatrix, double daqVoltageRange_V, DataBlockInfo blockInfo)
		{
			try
			{
				this.xValues = (double[])xValues.Clone();
				this.dataMatrix = (double[,])dataMatrix.Clone();
				this.daqVoltageRange_V = daqVoltageRange_V;
				this.blockInfo = (DataBlockInfo)(blockInfo.Clone());
			}
			catch(Exception eX)
			{
				throw eX;
			}
		}

        public Object Clone()
        {
            return new TypeMed64Data(this.xValues, this.dataMatrix, this.daqVoltageRange_V, this.blockInfo);
        }

		/// <summary>
		/// The length of the first dimension of the data matrix.
		/// </summary>
        public int Length
        {
            get { if (this.dataMatrix != null) { return this.dataMatrix.GetLength(0); } else { return 0; } }
        }

        /// <summary>
        /// Meant to be read only, but not designated as such due to usage ease. Do not
        /// modify this matrix.
        /// </summary>
        public double[,] DataMatrix
        {
            get { return this.dataMatrix; }
        }

        /// <summary>
        /// Meant to be read only, but not designated as such due to usage ease. Do not
        /// modify this array.
        /// </summary>
        public double[] XValues
        {
            get { return this.xValues; }
        }

		/// <summary>
		/// The value in Volts that the DAQ returns.
		/// </summary>
        public double DaqVoltageRange_V
        {
            get { return this.daqVoltageRange_V; }
        }

		/// <summary>
		/// Meant to be read only, but not designated as such due to usage ease. Do not
		/// modify this DataBlockInfo.
		/// </summary>
        public DataBlockInfo BlockInfo
        {
            get { return this.blockInfo; }
        }
	} //end TypeMed64Data
}
