using System;
using System.Collections.Generic;
using MelviRix.Osci;
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
	/// <summary>
	/// 闪变分析クラス
	/// </summary>
	public class FlickAnalyzer
	{
		private static object lockObject = new object();

		private AnalyzeParam param;
		private SystemElement system;
		private List<ProjectElementSetting> elements;
		private MonitorSetModel monitorSet;

		private List<Flicker> flickAnalyzers;
		private List<Switcher> switchAnalyzers;
		private List<double> flickVols;
		private List<double> flickFreqs;
		private bool isInitFreqAndVols;
		private SmoothData smooth = SmoothData.Instance;
		private FilterDataModel filterData = FilterDataModel.Instance;
		private int freqMode = 50;
		private int virIndex = -1;
		private FlickSetDataModel flickSet;

		public Action OnSwitchCalced;

		//瞬時のピーク値保護用
		private List<double> pinstList = new List<double>();

		public FlickAnalyzer()
		{
			this.param = null;
			this.system = null;
			this.elements = new List<ProjectElementSetting>();
			this.monitorSet = new MonitorSetModel();

			this.flickAnalyzers = new List<Flicker>();
			this.switchAnalyzers = new List<Switcher>();
			this.flickVols = new List<double>();
			this.flickFreqs = new List<double>();
			this.flickSet = null;
		}


		public bool Setup(AnalyzeParam param,
			SystemElement system,
			List<ProjectElementSetting> elementSetting,
			MonitorSetModel monitorSet,
			FlickSetDataModel flickset)
		{
			this.flickSet = flickset;
			this.param = param;
			this.system = system;
			this.elements = elementSetting;
			this.monitorSet = monitorSet;

			this.isInitFreqAndVols = false;
			this.flickAnalyzers.Clear();
			this.switchAnalyzers.Clear();
			this.flickVols = new List<double>();
			this.flickFreqs = new List<double>();
			for (int i = 0; 
				i < this.system.ElementData.Count; 
				++i)
			{
				this.flickAnalyzers.Add(null);
				this.switchAnalyzers.Add(null);
				this.flickVols.Add(0);
				this.flickFreqs.Add(0);
			}

			return true;
		}


		public void SetFlikcSet(FlickSetDataModel flickset)
		{
			this.flickSet = flickset;
		}


		public void SetFreqAndVols(double[] rmsArr, double[] freqArr)
		{
			if (!this.isInitFreqAndVols)
			{
				for (int i = 0;
					i < this.system.ElementData.Count;
					++i)
				{
					this.flickVols[i] = rmsArr[i];
					this.flickFreqs[i] = freqArr[i];
				}

				this.isInitFreqAndVols = true;
			}
		}


		public bool GetInitFlg()
		{
			return this.isInitFreqAndVols;
		}


		public void StartCalcFlick(List<int> elementsNo, int freqType, int volType, int virtualIndex)
		{
			foreach (int no in elementsNo)
			{
				bool measMode = (virtualIndex < 0) ? false : true;
				int elementFreqType = freqType;
				int elementVolType = volType;

				if (elementFreqType == 50)
				{
					elementFreqType = 0;
				}
				else if (elementFreqType == 60)
				{
					elementFreqType = 1;
				}
				else
				{
					if (this.flickFreqs[no - 1] >= 55 && this.flickFreqs[no - 1] <= 69)
					{
						elementFreqType = 1;
					}
					else if (this.flickFreqs[no - 1] >= 40 && this.flickFreqs[no - 1] < 55)
					{
						elementFreqType = 0;
					}
				}

				if (elementVolType == 230)
				{
					elementVolType = 1;
				}
				else if (elementVolType == 120)
				{
					elementVolType = 0;
				}
				else
				{
					if (this.flickVols[no - 1] >= 210 && this.flickVols[no - 1] <= 240)
					{
						elementVolType = 1;
					}
					else if (this.flickVols[no - 1] >= 100 && this.flickVols[no - 1] <= 130)
					{
						elementVolType = 0;
					}
				}


				Flicker func = new Flicker();
				func.Setup(this.filterData, this.flickSet, elementFreqType, elementVolType, measMode, virtualIndex, monitorSet.RatedU);
				
#if true
				lock (lockObject)
				{
#endif
				this.flickAnalyzers[no - 1] = func;
#if true
				}
#endif

				this.virIndex = virtualIndex;
			}
		}


		public void TestPause(bool isPause, List<int> elementsNo, int freqType, int volType, int virtualIndex)
		{
			if (this.flickAnalyzers != null 
				&& elementsNo.Exists(no => this.flickAnalyzers[no - 1] != null))
			{
				foreach (int no in elementsNo)
				{
#if true
					lock (lockObject)
					{
#endif
					this.flickAnalyzers[no - 1]?.SetPause(isPause);
#if true
					}
#endif
				}
			}
			else
			{
				this.StartCalcFlick(elementsNo, freqType, volType, virtualIndex);
			}
		}


		public void StopCalcFlick(List<int> elementsNo, int virtualIndex)
		{
			foreach (int no in elementsNo)
			{
#if true
				lock (lockObject)
				{
#endif
				this.flickAnalyzers[no - 1] = null;
#if true
				}
#endif
			}
		}


		public void StartSwitchTest(List<int> elementsNo, int freqType, int volType, int virtualIndex, int tp)
		{
			foreach (int no in elementsNo)
			{
				bool measMode = (virtualIndex < 0) ? false : true;
				int elementFreqType = freqType;
				int elementVolType = volType;

				if (elementFreqType == 50)
				{
					elementFreqType = 0;
				}
				else if (elementFreqType == 60)
				{
					elementFreqType = 1;
				}
				else
				{
					if (this.flickFreqs[no - 1] >= 55 && this.flickFreqs[no - 1] <= 69)
					{
						elementFreqType = 1;
					}
					else if (this.flickFreqs[no - 1] >= 40 && this.flickFreqs[no - 1] < 55)
					{
						elementFreqType = 0;
					}
				}

				if (elementVolType == 230)
				{
					elementVolType = 1;
				}
				else if (elementVolType == 120)
				{
					elementVolType = 0;
				}
				else
				{
					if (this.flickVols[no - 1] >= 210 && this.flickVols[no - 1] <= 240)
					{
						elementVolType = 1;
					}
					else if (this.flickVols[no - 1] >= 100 && this.flickVols[no - 1] <= 130)
					{
						elementVolType = 0;
					}
				}


				Switcher func = new Switcher();
				func.Setup(this.filterData, this.flickSet, elementFreqType, elementVolType, measMode, virtualIndex, monitorSet.RatedU, tp);

#if true
				lock (lockObject)
				{
#endif
				this.switchAnalyzers[no - 1] = func;
#if true
				}
#endif

				this.virIndex = virtualIndex;
			}
		}


		public void StopSwitchTest(List<int> elementsNo, int virtualIndex)
		{
			foreach (int no in elementsNo)
			{
#if true
				lock (lockObject)
				{
#endif
				this.switchAnalyzers[no - 1] = null;
#if true
				}
#endif
			}
		}


		public void StartCalcSwitch(List<int> elementsNo, int virtualIndex)
		{
			foreach (int no in elementsNo)
			{
#if true
				lock (lockObject)
				{
#endif
				this.switchAnalyzers[no - 1].SetSwitchTestStatus(SwitchStatus.SEARCH_START);
#if true
				}
#endif
			}
		}


		public void StopCalcSwitch(List<int> elementsNo, int virtualIndex)
		{
			foreach (int no in elementsNo)
			{
#if true
				lock (lockObject)
				{
#endif
				this.switchAnalyzers[no - 1].SetSwitchTestStatus(SwitchStatus.SEARCH_STOP);
#if true
				}
#endif
			}
		}


		/// <summary>
		/// フリッカ解析
		/// </summary>
		/// <param name="filterData"></param>
		/// <param name="startNo"></param>
		/// <param name="dataNum"></param>
		/// <param name="analyzedTimes"></param>
		/// <returns></returns>
		public void AnalyzeData(FilterDataModel filterData,
			long startNo,
			int dataNum,
			long analyzedTimes,
			out FlickAnalyzeData data,
			out bool pinstUpdated,
			out bool flickUpdated)
		{
			pinstUpdated = false;
			flickUpdated = false;
			this.filterData = filterData;
			data = null;
			{
				if (filterData.TagNum > 0)
				{
					data = new FlickAnalyzeData(this.system, filterData);
					for (int i = 0;
						i < this.elements.Count;
						++i)
					{
#if true
						lock (lockObject)
						{
#endif
						if (this.flickAnalyzers[i] != null)
						{
							double pinstMax = 0;
							double finstU = 0;
							double flongU = 0;
							double fdc = 0;
							double fdmax = 0;
							double ftdt33 = 0;
							List<double> pinstList = new List<double>();
							int iTagNum = 230;
							if (this.param.VolType == 0)
							{
								iTagNum = 120;
							}
							int iFreqTagNum = 50;
							if (this.param.FreqType == 1)
							{
								iFreqTagNum = 60;
							}
							this.flickAnalyzers[i].CalcFlickInst(
								2 * i,
								startNo,
								dataNum,
								iTagNum,
								iFreqTagNum,
								out pinstMax,
								out finstU,
								out flongU,
								out fdc,
								out fdmax,
								out ftdt33,
								out pinstList,
								out bool elementPinstUpdated,
								out bool elementFlickUpdated);
							pinstUpdated |= elementPinstUpdated;
							flickUpdated |= elementFlickUpdated;

							data.Flicks[i].FInstU = finstU;
							data.Flicks[i].FLongU = flongU;
							data.Flicks[i].FDc = fdc;
							data.Flicks[i].FDmax = fdmax;
							data.Flicks[i].FTdt33 = ftdt33;
							data.Flicks[i].PinstMax = pinstMax;
							data.Flicks[i].PinstList = pinstList;
						}
#if true
						}
#endif
					}

					bool bSwitchUpdate = false;
					for (int i = 0;
						i < this.elements.Count;
						++i)
					{
#if true
						lock (lockObject)
						{
#endif
						if (this.switchAnalyzers[i] != null)
						{
							double pinstMax = 0;
							double finstU = 0;
							double kf = 0;
							double ku = 0;
							double c = 0;
							double flongU = 0;
							double fdc = 0;
							double fdmax = 0;
							double ftdt33 = 0;

							int iTagNum = 230;
							if (this.param.VolType == 0)
							{
								iTagNum = 120;
							}
							int iFreqTagNum = 50;
							if (this.param.FreqType == 1)
							{
								iFreqTagNum = 60;
							}
							List<double> pinstList = new List<double>();
							this.switchAnalyzers[i].CalcFlickInst(2 * i, startNo, dataNum,
								iTagNum,
								iFreqTagNum,
								out kf,
								out ku,
								out c,
								out pinstMax,
								out finstU,
								out flongU,
								out fdc,
								out fdmax,
								out ftdt33,
								out pinstList,
								out bool elementFlickUpdated,
								out bool elementSwitchUpdate
								);
							flickUpdated |= elementFlickUpdated;
							bSwitchUpdate |= elementSwitchUpdate;


							data.Switch[i].FDmax = fdmax;
							data.Switch[i].FKf = kf;
							data.Switch[i].FKu = ku;
							data.Switch[i].C = c;
						}
#if true
						}
#endif
					}
					if (bSwitchUpdate)
					{
						if (this.OnSwitchCalced != null)
						{
							this.OnSwitchCalced();
						}
					}
				}
			}
		}


		/// <summary>
		/// フリッカの解析
		/// </summary>
		/// <param name="startDataNo"></param>
		/// <param name="dataNum"></param>
		/// <param name="filterData"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private FlickAnalyzeData CalcFlick(long startDataNo, int dataNum, FlickAnalyzeData data, FilterDataModel filterData, out bool pinstUpdated, out bool flickUpdated)
		{
			pinstUpdated = false;
			flickUpdated = false;

			for (int i = 0; i < this.elements.Count; ++i)
			{
#if true
				lock (lockObject)
				{
#endif
				if (this.flickAnalyzers[i] != null)
				{
					double pinstMax = 0;
					double finstU = 0;
					double flongU = 0;
					double fdc = 0;
					double fdmax = 0;
					double ftdt33 = 0;
					List<double> pinstList = new List<double>();

					int iTagNum = 230;
					if (this.param.VolType == 0)
					{
						iTagNum = 120;
					}
					int iFreqTagNum = 50;
					if (this.param.FreqType == 1)
					{
						iFreqTagNum = 60;
					}

					this.flickAnalyzers[i].CalcFlickInst(
						2 * i,
						startDataNo,
						dataNum,
						iTagNum,
						iFreqTagNum,
						out pinstMax,
						out finstU,
						out flongU,
						out fdc,
						out fdmax,
						out ftdt33,
						out pinstList,
						out bool elementPinstUpdated,
						out bool elementFlickUpdated);
					pinstUpdated |= elementPinstUpdated;
					flickUpdated |= elementFlickUpdated;

					data.Flicks[i].FInstU = finstU;
					data.Flicks[i].FLongU = flongU;
					data.Flicks[i].FDc = fdc;
					data.Flicks[i].FDmax = fdmax;
					data.Flicks[i].FTdt33 = ftdt33;
					data.Flicks[i].PinstMax = pinstMax;
					data.Flicks[i].PinstList = pinstList;
				}
#if true
				}
#endif
			}

			return data;
		}
	}


	public class FlickAnalyzeData
	{
		private SystemElement systemElement;
		private int totalElementNum;

		public int FreqMode { get; set; }
		public FlickData[] Flicks { get; set; }
		public SwitchData[] Switch { get; set; }
		public FlickAnalyzeData(SystemElement systemElement, FilterDataModel filterData)
		{
			this.systemElement = systemElement;
			for (int i = 0;
				i < this.systemElement.ElementData.Count;
				++i)
			{
				this.systemElement.GetElement(i).CheckElement(filterData.TagNum);
			}

			this.totalElementNum = this.systemElement.ElementData.Count;

			this.Flicks = new FlickData[this.totalElementNum];
			for (int i = 0; i < this.totalElementNum; ++i)
			{
				this.Flicks[i] = new FlickData();
			}

			this.Switch = new SwitchData[this.totalElementNum];
			for (int i = 0; i < this.totalElementNum; ++i)
			{
				this.Switch[i] = new SwitchData();
			}
		}


		public List<TagInfo> MakeTags()
		{
			int count = 0;
			List<TagInfo> tags = new List<TagInfo>();
			for (int elementNo = 0;
				elementNo < this.systemElement.ElementData.Count;
				++elementNo)
			{
				if (this.systemElement.GetElement(elementNo).IsElementValid())
				{
					tags.AddRange(this.Flicks[elementNo].MakeTags(elementNo + 1, ref count));
					tags.AddRange(this.Switch[elementNo].MakeTags(elementNo + 1, ref count));
				}
			}

			return tags;
		}


		public void MakeData(byte[] buffer)
		{
			int index = 0;
			for (int elementNo = 0;
				elementNo < this.systemElement.ElementData.Count;
				++elementNo)
			{
				if (this.systemElement.GetElement(elementNo).IsElementValid())
				{
					this.Flicks[elementNo].MakeData(buffer, ref index);
					this.Switch[elementNo].MakeData(buffer, ref index);
				}
			}
		}


		public static List<TagInfo> MakePinstTags(List<int> elementsNo)
		{
			int count = 0;
			List<TagInfo> tags = new List<TagInfo>();
			foreach (int no in elementsNo)
			{
				tags.AddRange(FlickData.MakePinstTags(no, ref count));
			}

			return tags;
		}

		public void MakePinstData(int elementNo, int pinstIndex, byte[] buffer, ref int index)
		{
			this.Flicks[elementNo - 1].MakePinstData(buffer, pinstIndex, ref index);
		}
	}
}
