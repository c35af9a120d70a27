/*
 * Holds one block of acquired data: a sample matrix, its x values, the DAQ voltage range and block
 * info. The constructor copies both arrays, so later changes to the caller's arrays don't reach
 * this object; the getters, however, hand out the internal arrays themselves.
 */
using System;

namespace ZenbeLor.Mobius.Logic
{
    public class TypeMed64Data : ICloneable
    {
        private double[,] dataMatrix;
        private double[] xValues;
        private readonly double daqVoltageRange_V;
        private DataBlockInfo blockInfo;

        public TypeMed64Data(double[] xValues, double[,] dataMatrix, double daqVoltageRange_V, DataBlockInfo blockInfo)
        {
            try
            {
                // A null array argument makes Clone throw, which the catch below passes on, so no
                // object with null arrays is built.
                this.xValues = (double[])xValues.Clone();
                this.dataMatrix = (double[,])dataMatrix.Clone();
                this.daqVoltageRange_V = daqVoltageRange_V;
                this.blockInfo = blockInfo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region --== ICloneable Members ==--

        public object Clone()
        {
            // The constructor copies the arrays again, so the clone's arrays are separate from
            // this one's, while blockInfo is passed on as it is.
            return new TypeMed64Data(xValues, dataMatrix, daqVoltageRange_V, blockInfo);
        }

        #endregion

        public int Length
        {
            get
            {
                // Length is the row count: a [1000, 64] matrix gives 1000.
                if (dataMatrix != null)
                    return dataMatrix.GetLength(0);
                else
                    return 0;
            }
        }

        public double[,] DataMatrix
        {
            get { return dataMatrix; }
        }

        public double[] XValues
        {
            get { return xValues; }
        }

        public double DaqVoltageRange_V
        {
            get { return daqVoltageRange_V; }
        }

        public DataBlockInfo BlockInfo
        {
            get { return blockInfo; }
        }
    }
}
