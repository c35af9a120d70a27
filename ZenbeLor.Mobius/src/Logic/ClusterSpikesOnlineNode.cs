using System;

#region Diagnostic Declarations

#if (PocketPC || Smartphone || WindowsCE)
using OpenNETCF.Diagnostics;
#else
#endif

#endregion

using System.Windows.Forms;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;


namespace ZenbeLor.Mobius.Logic
{
	public class ClusterSpikesOnlineNode : BaseConsumerNode
	{

		const int nChannels		      =	   64;
		const int maxNumClusters      =	   20;
        const int maxNj               =    100;

        const int maxShift            =    2;

        const int maxClusterShift     =    8;

        bool[] activeChannels;

        int previousSumNumClusters = -1;

        bool[] centroidsEmpty = new bool[nChannels];

        bool resetRequested;

        DataPacketEventArgs dpeaLast;
        bool haveLoadedCentroids;

		public  object              ssLock = new object(); // By default, pertinent data for ClusterSpikesOnlineNode
		                                                   // is stored in two different objects, thus requiring two
		                                                   // locks:  one for the fields of class "ClusterSpikesOnlineSettings"
						  								   // and another for the fields of class "ClusterSpikesOnlineState".
						  								   // To alleviate this complication, the "settings" and "state"
						  								   // objects are synchronized under one common lock.
						  								   // The tradeoff is in decreased thread concurrency:  it disallows
						  								   // running a "read clusterstate" in parallel with a
						  								   // "settings update", when in fact these two operations appear to
						  								   // be harmless and effectively concurrent.
						  								   
        public  ClusterSpikesOnlineSettings 
                                    settings = new ClusterSpikesOnlineSettings(maxNumClusters);
        public  ClusterSpikesOnlineState    
                                    state    = new ClusterSpikesOnlineState();


		public ClusterSpikesOnlineNode(Node node, Protocol protocol) : base(node, protocol)
		{
			ResetClusters();
		}
	
		public  override  void  ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if(resetRequested)
            {
                resetRequested = false;
                ResetClusters();
            }

            lock(ssLock)
            {
                if(!haveLoadedCentroids && settings.FilenameEnabled)
                {
                    LoadClustersFile(dpea);
                    haveLoadedCentroids = true;
                }
            }
            dpeaLast = dpea;

            TypeSpikeData spikeData = (TypeSpikeData) dpea.Data;
            ResetClustersOnSpikesMismatch(spikeData);

            TypeClusterMeans  typeClusterMeans  =  null;

		    lock(ssLock)
		    {

                activeChannels      =  spikeData.BlockInfo.ActiveChannels_ref;

                int numChannels     =  spikeData.BlockInfo.NumChannels;

				double wsamp_freq      = spikeData.BlockInfo.SamplingFreq_Hz;

                double samplingPeriod_ms = (1.0/wsamp_freq)*1000;


                if(!settings.FreezeCentroids && 
                    spikeData.BlockInfo.TypeOfBlock == BlockInfo.blockType.eAcq)
                {
                    for(int chan=0; chan<numChannels; chan++)
                    {
                        if(activeChannels[chan] == true)
                        {
                            int numSpikesThisChannel   = spikeData.NumSpikesInChannel(chan);

                            for(int spikeNum=0; spikeNum<numSpikesThisChannel; spikeNum++)
                            {
                                ClusterSpike(spikeData.GetSpikeVector(chan, spikeNum),
                                             spikeData.GetSpike(chan,     spikeNum).Sign,
                                             spikeData.GetSpike(chan,     spikeNum).PreSize_pts,
                                             spikeData.GetPosThreshold_mV(chan),
                                             spikeData.GetNegThreshold_mV(chan),
                                             state.ClustersAllChannels.GetClusters_ref(chan), 
                                             settings,
                                             chan,
                                             samplingPeriod_ms);

                            }
                        }
                    }

                }

                for(int chan=0; chan<numChannels; chan++)
                {
                    if(activeChannels[chan] == true)
                    {
                        MergeClusters(state.ClustersAllChannels.GetClusters_ref(chan), 
                                      settings.MaxDistance,
                                      spikeData.GetPre(chan),
                                      spikeData.GetPosThreshold_mV(chan),
                                      spikeData.GetNegThreshold_mV(chan),
                                      settings.MinNumSpikes);

                    }
                }

				double percentage  = 0.01;

                for(int chan=0; chan<numChannels; chan++)
                {
                    if(activeChannels[chan] == true)
                    {
						state.ClustersAllChannels.GetClusters_ref(chan).Prune(percentage, 1);
                    }
                }

				ClustersAllChannels localClustersAllChannels = state.ClustersAllChannels.GetRelevantClusters_cpy(settings.MinNumSpikes);
	
                typeClusterMeans = new TypeClusterMeans(localClustersAllChannels.ToArray(), 
                                                        localClustersAllChannels.GetMapping()); 

	            LabelAllSpikes(localClustersAllChannels, ref spikeData, settings);

        	}


			bool newClusters = (previousSumNumClusters != spikeData.SumNumClusters());
			spikeData.HasNewClusters = newClusters;

            TypeSortedSpikeData sortedSpikeData = new TypeSortedSpikeData(spikeData, 
			                                                              typeClusterMeans);

            previousSumNumClusters   = spikeData.SumNumClusters();


            iNodeUi.UpdateDisplay();


		    DataPacketEventArgs  dpeaOut  =  new DataPacketEventArgs(sortedSpikeData);

            FirePacketReady(dpeaOut);
		}

        public bool[] ActiveChannels_cpy
        {
            get { if(activeChannels != null)
                      return (bool[]) activeChannels.Clone(); 
                  else
                      return null; }
        }

        public bool CentroidsEmpty(int channel)
        {
            if(channel < 0 || channel >= nChannels)
                return true;
            return centroidsEmpty[channel];
        }

        public int MaxNumClusters
        {
            get { return maxNumClusters; }
        }

        void ResetClustersOnSpikesMismatch(TypeSpikeData spikeData)
        {
            bool reset = false;

            lock(ssLock)
            {
                bool[] activeChannels      =  spikeData.BlockInfo.ActiveChannels_ref;

                int numChannels     =  spikeData.BlockInfo.NumChannels;

                for(int chan=0; chan<numChannels; chan++)
                {
                    if(activeChannels[chan] == true)
                    {
                        double[] spike =  spikeData.GetSpikeVector(chan, 0);
                        if(spike != null)
                        {
                            int size =  state.ClustersAllChannels.NumClusters(chan);
                            if(size != 0 && spike.Length != state.ClustersAllChannels.ClusterSize(chan))
                            {
                                reset = true;
                                PDebug.Tag(this, "Clusters reset due to spike length mismatch");
                                break;
                            }
                        }
                    }
                }
            }

            if(reset)
            {
                ResetClusters();
            }
        }

        void LabelAllSpikes(ClustersAllChannels localClustersAllChannels, 
		                    ref TypeSpikeData spikeData,
							ClusterSpikesOnlineSettings snapshotSettings)
        {
			int[][] mapping;
            bool[]  activeChannels;

			lock(ssLock)
			{
				mapping      =  state.ClustersAllChannels.GetMapping();
				activeChannels = spikeData.BlockInfo.ActiveChannels_ref;
			}

            int numChannels     =  spikeData.BlockInfo.NumChannels;

            for(int chan=0; chan<numChannels; chan++)
            {
                if(activeChannels[chan] == true)
                {
                    spikeData.SetNumClusters(chan, localClustersAllChannels.NumClusters(chan));
                    
                    int numSpikesThisChannel   = spikeData.NumSpikesInChannel(chan);

                    for(int spikeNum=0; spikeNum<numSpikesThisChannel; spikeNum++)
                    {
                        int    bestWinnerIndex;
                        int    bestShift;
                        double distancePartial;

                        LabelSpike(spikeData.GetSpikeVector(chan, spikeNum),
                                   spikeData.GetSpike(chan,     spikeNum).Sign, 
                                   spikeData.GetSpike(chan,     spikeNum).PreSize_pts,  

                                   spikeData.GetPosThreshold_mV(chan),
                                   spikeData.GetNegThreshold_mV(chan),

                                   localClustersAllChannels.GetClusters_ref(chan),
                                   out bestWinnerIndex, 
                                   out bestShift, 
                                   out distancePartial, 
								   snapshotSettings);

						if(bestWinnerIndex == -1)
						{
	                        spikeData.GetSpike(chan, spikeNum).Cluster = -1;
						}
						else
						{
							if(mapping[chan][bestWinnerIndex] == -2)
							{
								// was merged, but got pruned
		                        spikeData.GetSpike(chan, spikeNum).Cluster = -2;
							}
							else if(mapping[chan][bestWinnerIndex] == -1)
							{
								// was trained, did not get pruned
		                        spikeData.GetSpike(chan, spikeNum).Cluster = bestWinnerIndex;
							}
							else
							{
								// was merged, did not get pruned
		                        spikeData.GetSpike(chan, spikeNum).Cluster = mapping[chan][bestWinnerIndex];
							}
						}


                    }
                }
            }
        }
        
        public  void  ResetClusters()
        {
            lock(ssLock)
            {
                state.ClustersAllChannels.Reset();
                settings.FreezeCentroids = false;
            }
            for(int chan=0; chan<nChannels; chan++)
            {
                centroidsEmpty[chan] = true;
            }

            if(iNodeUi != null)
                iNodeUi.SetSettings();
        }
        

        void ShiftSpike(double[] spike, int shift, out double[] shiftedSpike) // parameter "spike" may be null
        {
            if(spike == null)
            {
                shiftedSpike = null;
                return;
            }

            int spikeLen = spike.Length;

            shiftedSpike = new double[spikeLen];

            for(int i=0; i<spikeLen; i++)
            {
                int indexOriginal = i - shift;
                if(indexOriginal < 0 || indexOriginal >= spikeLen)
                    shiftedSpike[i] = 0;
                else
                    shiftedSpike[i] = spike[indexOriginal];
            }
        }

        void  ComputeDists(double[] spike, Clusters clusters, int pre, 
		                   double posThreshold, double negThreshold, out double[] dists)
        {
            if(spike == null || spike.Length <1 || clusters.NumClusters < 1)
            {
                dists = null;
                return;
            }

            dists = new double[clusters.NumClusters];

            for(int i = 0; i < clusters.NumClusters; i++)
            {
                Cluster cluster = clusters.GetCluster_ref(i);

                double threshold = (cluster.Sign == 1 ? posThreshold : Math.Abs(negThreshold));

                dists[i] = cluster.Dist(spike, pre, threshold);

            }
        }


        void  FindClosestClusterToSpike(double[]   spike, int spikeSign, 
                                        Clusters clusters, int pre, 
                                        double posThreshold, double negThreshold, 
                                        out int closestClusterIndex, out double dist)
        {
            if(spike == null || clusters.NumClusters < 1)
            {
                closestClusterIndex =  -1;
                dist = -1;
                return;
            }

            double[] dists;
            ComputeDists(spike, clusters, pre, posThreshold, negThreshold, out dists);

            int closestCount = 0;
            int closestIndex = -1; // stays -1 when there are no clusters with proper sign

            for(int i = 0; i < clusters.NumClusters; i++)
            {
                if(spikeSign == clusters.GetCluster_ref(i).Sign)
                {
                    if(closestCount == 0 || dists[i] < dists[closestIndex])
                        closestIndex = i;
                    closestCount++;
                }
            }

            closestClusterIndex    = closestIndex ;

            if(closestIndex == -1)// no clusters with proper sign
            {
                dist = -1;
                return;
            }
            else
            {
                dist                   = dists[closestIndex];
            }
        }


        void  FindClosestClusterToShiftedSpike(double[]   spike, int spikeSign, 
                                               Clusters clusters, int pre, 
                                               double posThreshold, double negThreshold, 
                                               out int bestClusterIndex, out double bestDist, out int bestShift)
        {
            if(spike == null || clusters.NumClusters < 1)
            {
                bestClusterIndex =  -1;
                bestDist = -1;
                bestShift = 0;
                return;
            }
     
            double distThis;
            int    bci;
            int    shiftTmp = 0;
            double[]   spikeShifted;
            
            ShiftSpike(spike, shiftTmp, out spikeShifted);
            FindClosestClusterToSpike(spikeShifted, spikeSign, clusters, pre, posThreshold, negThreshold, out bci, out distThis);
            if(bci == -1)
            {
                bestClusterIndex =  -1;
                bestDist         =  -1;
                bestShift        =  0;
                return; // failure
            }

            bestClusterIndex = bci;
            bestShift        = shiftTmp;  // 0 at first
            bestDist         = distThis;

            for(int i=1; i<=maxShift; i++)
            {
                shiftTmp = i; // positive
                ShiftSpike(spike, shiftTmp, out spikeShifted);
                FindClosestClusterToSpike(spikeShifted, spikeSign, clusters, pre, posThreshold, negThreshold, out bci, out distThis);
                if(bci == -1)
                {
                    bestClusterIndex =  -1;
                    bestDist         =  -1;
                    bestShift        =  0;
                    return; // failure
                }
 
                if(distThis < bestDist)
                {
                    bestClusterIndex = bci;
                    bestDist         = distThis;
                    bestShift        = shiftTmp;
                }

                shiftTmp = -i; // negative
                ShiftSpike(spike, shiftTmp, out spikeShifted);
                FindClosestClusterToSpike(spikeShifted, spikeSign, clusters, pre, posThreshold, negThreshold, out bci, out distThis);
                if(bci == -1)
                {
                    bestClusterIndex =  -1;
                    bestDist         =  -1;
                    bestShift        =  0;
                    return; // failure
                }
 
                if(distThis < bestDist)
                {
                    bestClusterIndex = bci;
                    bestDist         = distThis;
                    bestShift        = shiftTmp;
                }
            }
        }




        void  ClusterSpike(double[]    spike, 
                           int    spikeSign,
                           int    pre,
                           double posThreshold,
                           double negThreshold,
                           Clusters clusters, 
						   ClusterSpikesOnlineSettings snapshotSettings,                           
                           int channel,
                           double samplingPeriod_ms)   
        {

            if(spike == null)
                return;

            int spikeLen     =  spike.Length;

            int    closestClusterIndex;
            double closestDist;
            int    shift;

            FindClosestClusterToShiftedSpike(spike,  spikeSign,
                                             clusters, pre, posThreshold, negThreshold,
                                             out closestClusterIndex,
                                             out closestDist, out shift);

            if(closestClusterIndex != -1 && closestDist < snapshotSettings.MaxDistance)
            {
                Cluster cluster = clusters.GetCluster_ref(closestClusterIndex);
                cluster.IncrementWins();

                double[] shiftedSpike;

                ShiftSpike(spike, shift, out shiftedSpike);
           
                cluster.Update(shiftedSpike, maxNj);
                                
                cluster.Recenter(pre, maxShift);

            }
            else 
            {
                if(clusters.NumClusters < maxNumClusters)
                {
                    Cluster ci = new Cluster(spike, spikeSign, samplingPeriod_ms);

                    clusters.Add_cpy(ci);

                    if(clusters.NumClusters == 1)
                        centroidsEmpty[channel] = false;
                }
            }

            clusters.IncrementAge();
        }
 

        void  LabelSpike( double[]       spike, 
                          int            spikeSign,
                          int            pre,
                          double         posThreshold,
                          double         negThreshold,
                          Clusters       clusters, 
                          out int        bestClusterIndex,
                          out int        bestShift,		// not used, but handy for testing
                          out double     dist,
						  ClusterSpikesOnlineSettings snapshotSettings)   
        {

            FindClosestClusterToShiftedSpike(spike,  spikeSign,
                                             clusters, pre, posThreshold, negThreshold,
                                             out bestClusterIndex,
                                             out dist, out bestShift);
 

            double maxDist = snapshotSettings.MaxDistance;

            if(dist > maxDist)
			{
				bestClusterIndex = -1;
                bestShift        = 0;
				dist        = -1;
			}
        }

        void MergeClusters(Clusters clusters, double maxDist, int pre, 
		                   double posThreshold, double negThreshold, int minWins)
        {
            double distTol = 0.5*maxDist;

            for(int i=0; i<clusters.NumClusters; i++)
            {
                for(int j=i+1; j<clusters.NumClusters; j++)
                {                   
                    if(clusters.GetCluster_ref(i).Sign == clusters.GetCluster_ref(j).Sign &&
                       clusters.GetCluster_ref(i).NumWins >= minWins                      &&
                       clusters.GetCluster_ref(j).NumWins >= minWins)                     
                    {

                        Cluster cluster1 = clusters.GetCluster_ref(i);
                        Cluster cluster2 = clusters.GetCluster_ref(j);

                        double threshold = (cluster1.Sign == 1 ? posThreshold : Math.Abs(negThreshold));

                        double centerDist1 = cluster1.Dist(cluster2.Values, pre, threshold);

                        if(centerDist1 < distTol)
                        {
                            clusters.Merge(i,j);

                            PDebug.Tag(this, string.Format("Merged: {0} and {1}", i, j));
                        }
                    }
                }
            }


        }

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        public  override  void  ReadSettingsFromXml(XmlTextReader tr)
        {
			lock(ssLock)
			{
				settings.ReadFromXml(tr);
			}
        }

        public override void SaveSettingsToStream(StreamWriter swSettings)
        {
			lock(ssLock)
			{
				settings.SaveToStream(swSettings);
			}
        }

        protected override void CleanupOnStop()
        {
            if(protocol.settings.OutputEnabled && settings.FilenameEnabled)
                SaveClustersFile(dpeaLast);
        }

        void SaveClustersFile(DataPacketEventArgs dpea)   
        {
            Stream       stream = null;
            StreamWriter sw     = null;

            try
            {
				lock(ssLock)
				{
                    if(dpea!=null && dpea.Data != null)
                    {
                        stream = OpenOutputFile(((ITypeSaveSpikeData) dpea.Data).SessionStartTime, 
                                            ((ITypeSaveSpikeData) dpea.Data).FileNamePrefix);

                        if(stream != null)
                        {
                            stream.SetLength(0);
                            sw = new StreamWriter(stream);
                        }


                        if(sw != null)
                        {
                            state.ClustersAllChannels.SaveToCSV(sw);
                            sw.Close();
                        }

                        if(stream != null)
                            stream.Close();

                    }
				}
            }
            catch(Exception ex)
            {
                PDebug.Tag(ex.Message);
                if(sw != null)
                    sw.Close();
                if(stream != null)
                    stream.Close();
            }
        }


        public void LoadClustersFile(DataPacketEventArgs dpea)     
        {
            Stream       stream = null;
            StreamReader sr     = null;

            try
            {

				lock(ssLock)
				{
                    if(dpea!=null && dpea.Data != null)
                    {
                        stream = OpenOutputFile(((ITypeSaveSpikeData) dpea.Data).SessionStartTime, 
                                            ((ITypeSaveSpikeData) dpea.Data).FileNamePrefix);

                        if(stream != null)
                            sr = new StreamReader(stream);

                        if(sr != null)
                        {
                            state.ClustersAllChannels.LoadFromCSV(sr);
                            sr.Close();
                        }

                        if(stream != null)
                            stream.Close();
                    }
				}
            }
            catch(Exception ex)
            {
                PDebug.Tag(ex.Message);
                if(sr != null)
                    sr.Close();
                if(stream != null)
                    stream.Close();
            }
        }

        Stream OpenOutputFile(DateTime sessionStartTime, string fileNamePrefix)   
        {

            Stream fss = null;
            string settingsOutputFilename = null;
            string fileName;

			lock(ssLock)
			{
				settingsOutputFilename = settings.CentroidsFilename;
			}

            fileName = StringAids.GenerateFileName(
                            protocol.settings.BaseDirectory + "\\" + fileNamePrefix, 
                            protocol.settings.WorkflowBaseName,
                            node.Name,
                            StringAids.GetIDNumber(node.Id),
                            node.CustomName,
                            protocol.settings.OutputVersion.ToString(),
                            "cluster centroids",
                            settingsOutputFilename,
                            "csv");
          
            try
            {
                fss = File.Open(fileName,
                                      FileMode.OpenOrCreate, FileAccess.ReadWrite,
                                      FileShare.None);
            }
            catch(Exception e)
            {
                PDebug.Tag(e.Message);
 				MessageBox.Show("Failed to open cluster centroids file.");
                if(fss != null)
                    fss.Close();
                fss = null; // if the root data file name fails, down-stream nodes will sense and react accordingly
            }


            return fss;
         }
    }
		
}
