using System;
using System.IO;
using System.Globalization;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// A single cluster of spiking
	/// </summary>
	public class Cluster : ICloneable
	{
		private double[] values;
		private readonly int sign;
		private int nWins;
		private int age;
		private int mappedTo;
		private double samplingPeriod_ms = 0.0;

		public Cluster(double[] values, int sign)
		{
			if (values == null)
			{
				this.values = null;
			}
			else
			{
				this.values = (double[])values.Clone();
			}
			this.sign = sign;
			this.samplingPeriod_ms = 0.0;
			nWins = 1;
			age = 0;
			mappedTo = -1;
		}

		public Cluster(double[] values, int sign, double samplingPeriod_ms)
		{
			if (values == null)
			{
				this.values = null;
			}
			else
			{
				this.values = (double[])values.Clone();
			}
			this.sign = sign;
			this.samplingPeriod_ms = samplingPeriod_ms;
			nWins = 1;
			age = 0;
			mappedTo = -1;
		}

		public void ResetMapping()
		{
			mappedTo = -1;
		}

		/// <summary>
		/// Whether this cluster has been "significantly" seen
		/// </summary>
		/// <param name="minWins"></param>
		/// <returns></returns>
		public bool IsRelevant(int minWins)
		{
			return nWins >= minWins;
		}

		public int MappedTo
		{
			get
			{
				return mappedTo;
			}
			set
			{
				if (value < -2)
					throw PDebug.Ex(this, "Invalid mapping target");
				mappedTo = value;
			}
		}

		/// <summary>
		/// What is the proportion of time frames for which this cluster won
		/// </summary>
		public double WinFrequency { get { return ((double)nWins) / age; } }

		/// <summary>
		/// The number of values in the waveform
		/// </summary>
		public int Size { get { if (values != null) return values.Length; return 0; } }

		/// <summary>
		/// Actual values of this waveform
		/// </summary>
		public double[] Values { get { return values; } }

		/// <summary>
		/// +1 / -1 / 0 to indicate whether this is a positive / negative / both spike waveform
		/// </summary>
		public int Sign { get { return sign; } }

		/// <summary>
		/// Number of wins so far
		/// </summary>
		public int NumWins { get { return nWins; } }

		/// <summary>
		/// Age of this cluster object in number of frames 
		/// </summary>
		public int Age { get { return age; } }

		public object Clone()
		{
			Cluster c = new Cluster(values, sign, samplingPeriod_ms);
			c.nWins = nWins;
			c.age = age;
			c.mappedTo = mappedTo; // ok since id will not be changed on the clone
			c.samplingPeriod_ms = samplingPeriod_ms;
			return c;
		}

		/// <summary>
		/// Merge in this cluster.  The difference between this and update
		/// is that we do not increment nWins.  Used by cluster prune operation
		/// </summary>
		/// <param name="c"></param>
		public void Merge(Cluster c)
		{
			if (values == null)
				return; // top-level cluster
			int total = c.NumWins + nWins;
			double w1 = ((double)(c.NumWins)) / total;
			double w2 = ((double)(nWins)) / total;
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = w1 * c.values[i] + w2 * values[i];
			}
			nWins = total;
			age = Math.Max(age, c.age);
		}

		/// <summary>
		/// The waveform is shifted by a given number of values
		/// </summary>
		/// <param name="shift"></param>
		public void Shift(int shift)
		{
			if (values == null)
				return; // top-level dummy cluster
			double[] newValues = new double[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				int oldIndex = i - shift;
				if ((oldIndex < 0) || (oldIndex >= values.Length))
				{ // invalid index
					newValues[i] = 0;
				}
				else
				{
					newValues[i] = values[oldIndex];
				}
			}
			values = newValues;
		}

		/// <summary>
		/// To be called when we receive a win.  
		/// </summary>
		public void IncrementWins()
		{
			if (nWins < int.MaxValue)
				nWins++;
		}

		public void IncrementAge()
		{
			if (age < int.MaxValue)
				age++;
		}

		/// <summary>
		/// To be called when we receive a win.  
		/// </summary>
		/// <param name="newValues"></param>
		public void Update(double[] newValues, int maxNj)
		{
			if ((values == null) || (newValues == null))
				return; // top-level dummy cluster
			int normNj = (nWins < maxNj ? nWins : maxNj);
			double w2 = (double)(1.0 / normNj);
			for (int i = 0; i < newValues.Length; i++)
			{
				values[i] = (1.0 - w2) * values[i] + w2 * newValues[i];
			}
		}

		public void Recenter(int pre, int maxShift)
		{
			int best = pre;
			int start = pre - maxShift < 0 ? 0 : pre - maxShift;
			int end = pre + maxShift >= Size ? Size - 1 : pre + maxShift;
			for (int ind = start; ind <= end; ind++)
			{
				if (sign > 0)
				{ // positive cluster
					if (values[ind] > values[best])
						best = ind;
				}
				else
				{ // negative cluster
					if (values[ind] < values[best])
						best = ind;
				}
			}
			Shift(pre - best);
		}

		/// <summary>
		/// Calculate the distance of this vector from a given vector.
		/// For PCA space, we may want to figure this out and apply uniformly
		/// to create max shifted waveform vectors.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public double Dist(double[] v, int pre, double minAmplitude)
		{
			if ((v == null) || (values == null))
				return double.NaN;
			int post = v.Length - pre;
			double dist = 0;
			double totalWeight = 0;
			for (int i = 0; i < v.Length; i++)
			{
				double weight;
				if (i <= pre)
					weight = (double)i / pre;
				else
					weight = ((double)(post - (i - pre))) / post;
				double delta = Math.Abs(v[i] - values[i]);
				double t = Math.Abs(values[i]);
				double mod = t < minAmplitude ? minAmplitude : t; // use this normalization factor instead
				dist += weight * delta / mod;
				totalWeight += weight;
			}
			return 100.0 * dist / totalWeight;
		}

		/// <summary>
		/// Calculate the distance of this vector from a given vector.
		/// For now presume that we're using RMS waveform.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public void ShiftedDist(double[] v, int pre, double minAmplitude, int maxClusterShift,
			out double minDist, out int bestShift)
		{
			minDist = Dist(v, pre, minAmplitude);
			bestShift = 0;
			for (int i = 1; i <= maxClusterShift; i++)
			{
				int delta;
				double dist;
				delta = i;
				Cluster c = (Cluster)Clone();
				c.Shift(delta);
				dist = c.Dist(v, pre, minAmplitude);
				if (dist < minDist)
				{
					minDist = dist;
					bestShift = delta;
				}

				delta = -i;
				c = (Cluster)Clone();
				c.Shift(delta);
				dist = c.Dist(v, pre, minAmplitude);
				if (dist < minDist)
				{
					minDist = dist;
					bestShift = delta;
				}
			}
		}

		#region Save and load

		public void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <cluster>");

			sw.WriteLine("                <{0}>{1}</{0}>", "sign", sign);
			sw.WriteLine("                <{0}>{1}</{0}>", "nWins", nWins);
			sw.WriteLine("                <{0}>{1}</{0}>", "age", age);
			sw.WriteLine("                <{0}>{1}</{0}>", "mappedTo", mappedTo);

			sw.Write("                <values>");
			int num_values = (values == null) ? 0 : values.Length;
			for (int i = 0; i < num_values; i++)
			{
				if (i < (num_values - 1))
				{
					sw.Write("{0},", values[i]);
				}
				else
				{
					sw.Write("{0}", values[i]);
				}
			}
			sw.WriteLine("</values>");

			sw.WriteLine("            </cluster>");
		}

		public void SaveToBinary(BinaryWriter bw)
		{
			bw.Write(sign);
			bw.Write(nWins);
			bw.Write(age);
			bw.Write(mappedTo);
			int num_values = (values == null) ? 0 : values.Length;
			bw.Write(num_values);
			for (int i = 0; i < num_values; i++)
				bw.Write(values[i]);
		}

		public static Cluster LoadFromBinary(BinaryReader br)
		{
			int sign = br.ReadInt32();
			int nWins = br.ReadInt32();
			int age = br.ReadInt32();
			int mappedTo = br.ReadInt32();
			int num_values = br.ReadInt32();
			double[] values = null;
			if ((num_values > 0) && (num_values < 1000000))
			{
				values = new double[num_values];
				for (int i = 0; i < num_values; i++)
					values[i] = br.ReadDouble();
			}
			Cluster c = new Cluster(values, sign);
			c.nWins = nWins;
			c.age = age;
			c.mappedTo = mappedTo;
			return c;
		}

		public void SaveToCSV(StreamWriter sw)
		{
			sw.WriteLine();
			sw.Write("sign, " + sign);
			sw.Write(",nWins, " + nWins);
			sw.Write(",age, " + age);
			sw.Write(",mappedTo, " + mappedTo);
			int num_values = (values == null) ? 0 : values.Length;
			sw.Write(",num_values, " + num_values);
			sw.WriteLine();
			sw.WriteLine("ms,mV");
			double time_ms = 0.0;
			for (int i = 0; i < num_values; i++)
			{
				time_ms = i * samplingPeriod_ms;
				sw.WriteLine(time_ms.ToString(CultureInfo.InvariantCulture) + "," + String.Format(CultureInfo.InvariantCulture, "{0:0.0000}", values[i]));
			}
		}

		public static Cluster LoadFromCSV(StreamReader sr)
		{
			string line = null;
			// cluster info
			line = sr.ReadLine();
			string[] parts = line.Split(',');
			int sign = Convert.ToInt32(parts[1]);
			int nWins = Convert.ToInt32(parts[3]);
			int age = Convert.ToInt32(parts[5]);
			int mappedTo = Convert.ToInt32(parts[7]);
			int num_values = Convert.ToInt32(parts[9]);
			// move on to data
			line = sr.ReadLine();
			double[] values = null;
			if ((num_values > 0) && (num_values < int.MaxValue))
			{
				values = new double[num_values];
				for (int i = 0; i < num_values; i++)
				{
					line = sr.ReadLine();
					string[] parts2 = line.Split(',');
					values[i] = Convert.ToDouble(parts2[1], CultureInfo.InvariantCulture);
				}
			}
			Cluster c = new Cluster(values, sign);
			c.nWins = nWins;
			c.age = age;
			c.mappedTo = mappedTo;
			return c;
		}

		#endregion
	}
}
