/*
 * Rounds value to digit significant figures by scaling it below one first: 1234.5 with digit 2
 * gives 0.12 times 10000, so 1200.
 */
using System;

namespace IxdaRex
{
	public static class BitmapQueue
	{	///<summary>四舍五入指定位置后</summary>
		public static double RoundToSignificant(double value, int digit){
			if(value == 0) return value;
				var factor = Math.Pow(10, Math.Floor(Math.Log10(value)) + 1);
			return factor * Math.Round(value / factor, digit);}  //Round
			}
}
