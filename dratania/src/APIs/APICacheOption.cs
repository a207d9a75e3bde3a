/*
 * Merges a newly fetched JSON array into a cached one, putting the new items first and trimming
 * the result to APIURL.CACHE_DATA_MAXNUM items. UpDateApiCacheArray compares both counts with that
 * limit and hands the work to one of three private helpers. A source array with no values leaves
 * the cache as it is.
 */
using System;
using Newtonsoft.Json.Linq;
namespace dratania.APIs
{
	public class APICacheOption
	{
		public static void UpDateApiCacheArray(JArray desArray, JArray souArray)
		{
			if (souArray.HasValues)
			{
				var desCount = desArray.Count;
				var souCount = souArray.Count;
				if (souCount >= APIURL.CACHE_DATA_MAXNUM || desCount == 0)
				{
					sCountGreaterThanMaxNUM_or_DesArrayEmpty(desArray, souArray);
				}
				else if (desCount + souCount <= APIURL.CACHE_DATA_MAXNUM)
				{
					TotalLessThanMaxNUM(desArray, souArray);
				}
				else
				{
					TotalGreaterThanMaxNUM(desArray, souArray);
				}
			}
		}

		private static void sCountGreaterThanMaxNUM_or_DesArrayEmpty(JArray desArray, JArray souArray)
		{
			if (desArray.Count>0)
			{
				desArray.RemoveAll();
			}
			for (int i = 0, n = souArray.Count >= APIURL.CACHE_DATA_MAXNUM ? APIURL.CACHE_DATA_MAXNUM : souArray.Count; i < n; i++)
			{
				desArray.Add(souArray[i]);
			}
		}

		private static void TotalLessThanMaxNUM(JArray desArray, JArray souArray)
		{
			int cnt = souArray.Count;
			for (int i = 0; i < cnt; i++)
			{
				desArray.Insert(i, souArray[i]);
			}
		}

		private static void TotalGreaterThanMaxNUM(JArray desArray, JArray souArray)
		{   
			try
			{
				int cnt = souArray.Count;
				// This is how far the merged array will pass the limit. With a limit of 20, 15
				// cached and 10 new items make 25, so 5 items are removed at index 20, which is
				// the cached end.
				int removeCnt = cnt + desArray.Count - APIURL.CACHE_DATA_MAXNUM;
				for (int i = 0; i < cnt; i++)
				{
					desArray.Insert(i, souArray[i]);
				}
				for (int i = 0; i < removeCnt; i++)
				{
					desArray.RemoveAt(APIURL.CACHE_DATA_MAXNUM);
				}
			}
			catch (Exception)
			{
			}
		}

	}
}
